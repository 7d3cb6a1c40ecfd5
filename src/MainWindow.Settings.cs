/*
 * Loads the application's JSON config file and applies it: the product ID and the optional licence
 * key go to CreditVerificationObj, the proxy settings go to ProxySettingsStructObj, the blur
 * values go to the preview sliders, and an optional top-level flag sets AnalyticsStatus. Any error
 * not caught locally ends the load silently, so only the steps before it take effect.
 */
using System;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalbeLor
{
    public partial class MainWindow : Window
    {
      
        private void LoadSettings()
        {
            try
            {
                using (StreamReader sr = new StreamReader(ConfigFileName))
                {
                    string content = sr.ReadToEnd();
                    var data = JsonConvert.DeserializeObject(content);
                    dynamic jsonResult = JObject.Parse(content);

                    // ProductId lies outside an inner try, so if it is missing the whole load
                    // stops in the outer catch.
                    string Licence = (string)jsonResult.Settings.ProductId.ToString();

                    string offlineLicenceKey = "";
                    // License is optional; if it is missing, the key stays empty and no offline
                    // key is set below.
                    try
                    {
                        offlineLicenceKey = (string)jsonResult.Settings.License.ToString();
                    }
                    catch { }

                    string proxySettingsText = jsonResult.Settings.ProxySettings.ToString();
                    string blur_index = jsonResult.AdvanceSettings.BlurSize.ToString();
                    string degree_of_blur = jsonResult.AdvanceSettings.DegreeOfBlur.ToString();

                    // The defaults are disabled, port 80 and empty strings. The fields are set in
                    // order, so if decrypting Password throws, Enable, Address and Username are
                    // kept and Port stays 80.
                    ProxySettingsStruct proxyStruct = new ProxySettingsStruct(false, "", 80, "", "");
                    try
                    {
                       var proxyObj = jsonResult.Settings.ProxySettings;
                       proxyStruct.Enable = Convert.ToBoolean(proxyObj.Enable.ToString());
                       proxyStruct.Address = proxyObj.Address.ToString();
                       proxyStruct.Username = proxyObj.Username.ToString();
                       proxyStruct.Password = (string)ENCRYTION.Decrypt(proxyObj.Password.ToString(), "PASSPHRASE_PLACEHOLDER");
                       proxyStruct.Port = (int)int.Parse(proxyObj.Port.ToString());

                    }
                    catch
                    {
                    }
                    // This runs even if the proxy block failed part-way, so any defaults that
                    // remain are stored.
                    ProxySettingsStructObj = new ProxySettingsStruct(proxyStruct);
                    if (!String.IsNullOrEmpty(offlineLicenceKey))
                    {
                        CreditVerificationObj.SetOfflineLicenceKey(offlineLicenceKey);
                    }
                    if (!String.IsNullOrEmpty(Licence))
                    {
                        CreditVerificationObj.SetOnlineLicenceKey(Licence);
                    }
                    if (!String.IsNullOrEmpty(blur_index))
                    {
                        // A non-integer value such as "3.5" makes int.Parse throw, which skips
                        // ResetMenuButton and the analytics step.
                        previewObj.blur_size_slider.Value = int.Parse(blur_index);
                    }
                    if (!String.IsNullOrEmpty(degree_of_blur))
                    {
                        previewObj.degree_of_blur_slider.Value = int.Parse(degree_of_blur);
                    }
                    ResetMenuButton();
                    // The key is read at the top level, not under Settings; if it is absent,
                    // AnalyticsStatus keeps its current value.
                    if (jsonResult.ContainsKey("AnalyticsStatus"))
                    {
                        AnalyticsStatus = (bool)jsonResult.AnalyticsStatus;
                    }
                }
            }
            catch (Exception)
            {


            }
        }
    }
    
}
