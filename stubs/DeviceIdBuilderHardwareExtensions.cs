// Stand-in for DeviceId 5's DeviceIdBuilder.AddMotherboardSerialNumber() and AddSystemUUID(),
// which DeviceId 6.11 (the only version served here) no longer has. Each adds a component with
// the real value: WMI on Windows, the DMI file elsewhere; empty when it can't be read.
using System;
using System.Management;
using DeviceId.Components;

namespace DeviceId
{
    public static class DeviceIdBuilderHardwareExtensions
    {
        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", Hardware("Win32_BaseBoard", "SerialNumber", "board_serial"));
        }

        public static DeviceIdBuilder AddSystemUUID(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("SystemUUID", Hardware("Win32_ComputerSystemProduct", "UUID", "product_uuid"));
        }

        private static IDeviceIdComponent Hardware(string wmiClass, string property, string dmiFile)
        {
            if (!OperatingSystem.IsWindows())
            {
                return new FileContentsDeviceIdComponent("/sys/class/dmi/id/" + dmiFile, false);
            }
            return new DeviceIdComponent(() =>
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
            });
        }
    }
}
