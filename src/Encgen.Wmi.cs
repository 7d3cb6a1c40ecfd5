using System;
using System.Management;

namespace GalbeLor
{
    internal partial class Encgen
    {
        /// <summary>
        /// The system UUID from WMI; empty where it can't be read.
        /// </summary>
        private string MachineUUID()
        {
            return ReadWmi("Win32_ComputerSystemProduct", "UUID");
        }

        /// <summary>
        /// The motherboard serial number from WMI; empty where it can't be read.
        /// </summary>
        private string SerialNumber()
        {
            return ReadWmi("Win32_BaseBoard", "SerialNumber");
        }

        private static string ReadWmi(string wmiClass, string property)
        {
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass);
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    return item[property]?.ToString().Trim() ?? string.Empty;
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
    }
}
