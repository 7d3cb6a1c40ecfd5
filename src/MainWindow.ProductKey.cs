/*
 * Decrypts an encoded licence response, Base64-decodes it to JSON and reads licence keys, a status
 * code, an analytics flag and an update flag from it. Changed keys and the analytics flag are
 * copied into CreditVerificationObj and the settings, which are saved once at most. The returned
 * product key is then checked against the device's offline product key. The outcome leaves through
 * the return value, the statusBit ref parameter, CreditVerificationObj.IsValid and user alerts.
 */
using DeviceId;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenCvSharp;
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;
using Point = System.Windows.Point;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Returns true when the product key matches or is absent, and false on any failure;
        /// statusBit keeps its incoming value when the JSON has no statusbit field.
        /// </summary>
        private bool DecodeProductKey(string encodedData, ref int statusBit)
        {
            try
            {
                // NUL characters are stripped before Base64 decoding, because
                // Convert.FromBase64String throws on characters outside the Base64 alphabet.
                string decryptData = EncgenObj.DecryptString(encodedData).Replace("\0", String.Empty);

                string decodedData = Encoding.UTF8.GetString(Convert.FromBase64String(decryptData));

                string onlineLicence = string.Empty;
                string offlineLicence = string.Empty;
                string deviceProductKey = string.Empty;
                bool analyticsStatus = false;
                // Collects whether any stored value changed, so SaveSettings runs at most once for
                // all the changes together.
                bool isFileUpdate = false;

                try
                {
                    // A malformed field, such as statusbit "4a" or analyticsstatus "yes", throws
                    // here and lands in the inner catch, which zeroes statusBit and marks the
                    // licence invalid.
                    var d = JObject.Parse(decodedData);

                    if (d.ContainsKey("onlinelicencekey"))
                        onlineLicence = (d["onlinelicencekey"]).ToString();

                    if (d.ContainsKey("offlinelicencekey"))
                    {
                        offlineLicence = (d["offlinelicencekey"]).ToString();

                        // The new offline key is set in memory at once but only persisted later by
                        // SaveSettings.
                        if (offlineLicence != CreditVerificationObj.GetOfflineLicenceKey().Trim())
                        {
                            CreditVerificationObj.SetOfflineLicenceKey(offlineLicence);
                            isFileUpdate = true;
                        }
                    }

                    if (d.ContainsKey("productkey"))
                        deviceProductKey = (d["productkey"]).ToString();

                    if (d.ContainsKey("statusbit"))
                        statusBit = Int32.Parse((d["statusbit"]).ToString());

                    if (d.ContainsKey("analyticsstatus"))
                        analyticsStatus = bool.Parse((d["analyticsstatus"]).ToString());

                    if (d.ContainsKey("updatestatus"))
                        UpdateStatus = bool.Parse((d["updatestatus"]).ToString());
                }
                catch (Exception e)
                {
                    CustomMessageBox("Error", "Error # 12" + e.Message, 0, true);

                    AnalyticsData(e.Message, false);

                    statusBit = 0;
                    CreditVerificationObj.IsValid = false;

                    return false;
                }

                // An empty or missing online key never overwrites the stored one.
                if (!String.IsNullOrEmpty(onlineLicence) && onlineLicence != CreditVerificationObj.GetLicenceKey().Trim())
                {
                    CreditVerificationObj.SetOnlineLicenceKey(onlineLicence);
                    isFileUpdate = true;
                }

                if (analyticsStatus != AnalyticsStatus)
                {
                    AnalyticsStatus = analyticsStatus;
                    isFileUpdate = true;
                }

                if (isFileUpdate)
                    SaveSettings(false);

                // A missing productkey skips this comparison and counts as a match; a mismatch
                // forces statusBit to 0 whatever the JSON said.
                if (!String.IsNullOrEmpty(deviceProductKey) && deviceProductKey != CreditVerificationObj.GetOfflineProductKey())
                {
                    statusBit = 0;
                    CreditVerificationObj.IsValid = false;

                    AnalyticsData("Invalid Product Key", false);
                    CommResponseAlerts(-11);

                }
                else
                {
                    // For status 9 the method still returns true but leaves IsValid at its
                    // previous value.
                    if (statusBit != 9)
                    {
                        // The inactive-device alert is shown only the first time status 4 is seen,
                        // yet IsValid is still set true for that status.
                        if (firstTimeCreditCheck == false && statusBit == 4)
                        {
                            firstTimeCreditCheck = true;

                            AnalyticsData("Device Inactive", false);
                            CommResponseAlerts(4);
                        }

                        CreditVerificationObj.IsValid = true;
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                // Catches failures in decryption or Base64 decoding; statusBit and IsValid are
                // left untouched before returning false.
                CustomMessageBox("Error", "Unable to get license key", 0, true);
            }

            return false;
        }       
        
    }
}
