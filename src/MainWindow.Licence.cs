/*
 * Handles licence checks and settings persistence for the main window. Settings are written as
 * JSON to the config file, with the proxy password encrypted first. A stored offline key is
 * decrypted and accepted only if it matches this machine's hardware ID, carries type "S" and has
 * not expired; a valid key opens the video import page and loads any video given on the command
 * line. GetMacAddress caches the chosen adapter address in locMac, and GenerateProductKey includes
 * that address in an encrypted request blob.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using Size = OpenCvSharp.Size;
using Newtonsoft.Json;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Windows.Input;
using System.Net.Cache;
using System.Text;
using System.Windows.Controls;
using System.Net.NetworkInformation;

namespace GalbeLor {
	public partial class MainWindow : System.Windows.Window {
		private void SaveSettings( bool creditCheck ) {
			JObject json = new JObject(
				new JProperty("Settings",
					new JObject(
						new JProperty("ProductId", CreditVerificationObj.GetLicenceKey()),
						new JProperty("License", CreditVerificationObj.GetOfflineLicenceKey()),
						new JProperty("ProxySettings",
							new JObject(
								new JProperty( "Enable", ProxySettingsStructObj.Enable ),
								new JProperty("Address", ProxySettingsStructObj.Address ),
								new JProperty("Port", ProxySettingsStructObj.Port ),
								new JProperty("Username", ProxySettingsStructObj.Username ),
								new JProperty("Password", ENCRYTION.Encrypt(ProxySettingsStructObj.Password, "PASSPHRASE_PLACEHOLDER") )
							 )
						)
					)
				),
				new JProperty("AdvanceSettings",
					new JObject(
						new JProperty("BlurSize", previewObj.blur_size_slider.Value ),
						new JProperty("DegreeOfBlur", previewObj.degree_of_blur_slider.Value )
					)
				),
				new JProperty("AnalyticsStatus",
					AnalyticsStatus
				)
			);

			// Any write failure, such as a locked or read-only file, is reported to the user
			// instead of being thrown.
			try {
				File.WriteAllText(ConfigFileName, JsonConvert.SerializeObject(json));
			} catch (Exception) {
				CustomMessageBox("Error", "Unable to save settings");
			}
		}
		private void VerifyOnlineLicenseDetails() {
			CheckCredentialSlot("{}");
		}
		/// <summary>
		/// Called when online verification fails. Without a stored offline key the user can retry
		/// or fall back to demo mode. With a key, the offline check decides whether the app
		/// unlocks.
		/// </summary>
		private void OnlineVerificationRejection() {
			int rejection_key = 0;
			if(string.IsNullOrEmpty(CreditVerificationObj.GetOfflineLicenceKey())){
				AnalyticsData("Unable to connect with the server", false);
				if (CustomMessageBox("Error", "Unable to connect with the server!\nPlease check your internet or network firewall.\nDo you want to Retry?", (int)MessageBoxButton.YesNo)) {
					VerifyOnlineLicenseDetails();
				} else {
					// The first failure only reveals the offline entry panel. An error appears
					// only when that panel is already showing, meaning the user has entered the
					// key.
					if(!CreditVerificationObj.IsVisible) {
						CreditVerificationObj.SetDemoVisible();
					}
				}
			}
			else{
				if (!VerifyOfflineLicenseKey(ref rejection_key)) {
					if (!CreditVerificationObj.IsVisible) {
						CreditVerificationObj.SetOfflineVisible();
					}
					else{
						AnalyticsData("Offline Invalid Licence Key", false);
						CustomMessageBox("Error", "Invalid Licence Key");
					}
				}
				else {
					New.IsEnabled = true;
					MainFrame.Navigate(ImportVideoObj);
					Btn_SelectVideo.Visibility = Visibility.Visible;
					CommandLineVideoLoad();
				}
			}
		}
		private void CommandLineVideoLoad() {
			// Element 0 is the executable path, so a file argument starts at index 1.
			string[] arguments = Environment.GetCommandLineArgs();
			if (arguments.Length > 1) {
				string filePath = arguments[1];
				string e = Path.GetExtension(filePath).ToLower();
				if (CONSTANTS.VideoExtension.Contains(e)) {
					AnalyticsData("Import Command Line File", false);
					LoadVideoFileSlot(filePath, 1);
				}
			}

		}
		/// <summary>
		/// Also records the result on CreditVerificationObj as 1 or 0, so it stays in step with the
		/// returned value.
		/// </summary>
		private bool VerifyOfflineLicenseKey(ref int status_bit) {
			bool status = false;
			if (OfflineLicenseKeyStatus(ref status_bit)) {
				status = true;
				CreditVerificationObj.SetOfflineLicenceKeyStatus(1);
			}
			else {
				CreditVerificationObj.SetOfflineLicenceKeyStatus(0);
			}
			return status;
		}
		bool OfflineLicenseKeyStatus( ref int status_bit ) {
			bool status = false;
			// Any parse or range failure lands in the catch and yields false. For example,
			// Substring(48, 24) needs at least 72 characters, while the padding guarantees only
			// 64.
			try {
				string licence_key = CreditVerificationObj.GetOfflineLicenceKey();
				if (!string.IsNullOrEmpty(licence_key)) {
					string decrypted_license_key = EncgenObj.DecryptString(licence_key);
					if (!string.IsNullOrEmpty(decrypted_license_key)) {
						decrypted_license_key = decrypted_license_key.PadRight(64, '0');
						// Builds a 50-character ID from characters 32–43, 48–71 and 0–13, which
						// must equal the hardware UUID exactly.
						string product_id = decrypted_license_key.Substring(32, 12) + decrypted_license_key.Substring(48, 24) + decrypted_license_key.Substring(0, 14);
						string hardware_id = EncgenObj.GetHardwareUUIAddress();
						if( hardware_id != "" &&  hardware_id == product_id ) {
							// Expiry is stored as day, month and two-digit year digits at offsets
							// 19, 21 and 23. For example, "150325" gives 15 March 2025. An
							// impossible day makes the DateTime constructor throw, which the catch
							// handles.
							int date = Convert.ToInt32(decrypted_license_key.Substring(19, 2)), month = Convert.ToInt32(decrypted_license_key.Substring(21, 2)), year = Convert.ToInt32(decrypted_license_key.Substring(23, 2)) + 2000;
							if (month <= 0 || month > 12) {
								status = false;
							}
							else {
								string type = decrypted_license_key.Substring(44, 1);
								if (type != "S") {
									return false;
								}
								else {
									DateTime trial_date = DateTime.Now;
									// The expiry date is at midnight, so a key stops being valid
									// as soon as its expiry day begins.
									if (new DateTime(year, month, date) >= trial_date) {
										status = true;
										status_bit = Convert.ToInt32(decrypted_license_key.Substring(28, 1));
									}
								}
							}
						}
					}
				}
			}
			catch (Exception) {
				status = false;
			}
			return status;
		}
		void CheckLicenceKey(object sender, EventArgs e) {
			// Dispatcher.Invoke runs the block synchronously on the UI thread. Settings are saved
			// before the check so that the newly entered key is persisted.
			this.Dispatcher.Invoke((Action)(() => {
				AnalyticsData("Online License Save", false);
				SaveSettings( false );
				CheckCredentialSlot("{}");
			}));
				
		}
		void CheckOfflineLicenceKey(object sender, EventArgs e) {
			AnalyticsData("Offline License Save", false);
			SaveSettings(false);			
			int rejection_key = 0;
			if (!VerifyOfflineLicenseKey(ref rejection_key)) {
				AnalyticsData("Offline License Invalid", false);
				CustomMessageBox("Error", "Invalid Licence Key");
			} else {
				New.IsEnabled = true;			
				MainFrame.Navigate(ImportVideoObj);
				Btn_SelectVideo.Visibility = Visibility.Visible;
				CheckCredentialSlot("{}");
			}
		}
		private string GetMacAddress() {
			string macAddresses = string.Empty;
			// Scans only until something is cached. If every interface is loopback, locMac stays
			// empty and the next call scans again.
			if (string.IsNullOrEmpty(locMac)) {
				int index = 0;
				foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces()) {
					if (string.Compare(nic.NetworkInterfaceType.ToString(), "Loopback") != 0) {
						string mac = nic.GetPhysicalAddress().ToString();
						// A non-virtual Ethernet adapter with an address wins immediately.
						if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet && !nic.Description.Contains("Virtual") && !string.IsNullOrEmpty(mac)) {
							locMac = mac;
							return mac;
						} else if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && !nic.Description.Contains("Virtual") && !string.IsNullOrEmpty(mac) || index == 0) {
							locMac = mac;
							macAddresses = mac;
						}
						index++;
					}
				}
			} else {
				macAddresses = locMac;
			}
			return macAddresses;
		}
		private string GenerateProductKey(int status,int _videoLen, string _email = "", string _analytics = "" ) {			
			// Fixed-width fields: the MAC is padded to 12 characters and the licence key to 36. A
			// video length of 95 becomes "0095".
			string mac = GetMacAddress().ToUpper().PadRight(12, '0');
			string time = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
			string licencekey = CreditVerificationObj.GetLicenceKey().Trim().PadRight(36, '0');
			string vidlen = _videoLen.ToString().PadLeft(4, '0');
			// The upper bound is exclusive, so the digit is 0 to 8.
			string rndm = new Random().Next(0, 9).ToString();
			string productinfo = "";
			JObject generateproductkey = new JObject(
				new JProperty("random", rndm),
				new JProperty("productkey", CreditVerificationObj.GetOfflineProductKey()),
				new JProperty("onlinelicencekey", licencekey),
				new JProperty("mac", mac),
				new JProperty("time", time),
				new JProperty("vidlength", vidlen),
				new JProperty("statusbit", status.ToString()),
				new JProperty("version", APPVERSION),
				new JProperty("hostname", EncgenObj.HostName),
				new JProperty("email", _email),
				new JProperty("analytics",_analytics),
				new JProperty("analyticsstatus",AnalyticsStatus),
				new JProperty("updatestatus", false),
				new JProperty("type","3")
			);
			// The JSON is Base64-encoded and then encrypted. On failure the user is told, and an
			// empty string is returned.
			try {
				productinfo = JsonConvert.SerializeObject( generateproductkey );
				string base64EncodedValue = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(productinfo));
				return EncgenObj.EncryptString(base64EncodedValue);
			}catch(Exception){
				CustomMessageBox("Error","Unable to Serialized");
			}
			return "";
		}
	}
}
