/*
 * Handles the replies that background communication threads deliver for update checks, sign-in,
 * credit checks, export authorization and analytics, plus the progress and completion events of
 * update downloads, video export and frame previews. Each response slot moves onto the UI thread
 * with Dispatcher.Invoke and closes any open waitingBarObj. It treats an empty string or
 * "Connection Error" as a failed call; otherwise it Base64-decodes the UTF-8 payload, usually
 * splitting it on ';'. A decoded first field longer than 60 characters goes to DecodeProductKey,
 * which fills a user type through ref that picks the follow-up. waitingBarObj is shared: slots
 * close it, and several open a new modal one whose ShowDialog blocks until another handler closes
 * it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using DeviceId;
using Newtonsoft.Json;
using System.Net;
using OpenCvSharp.Extensions;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using System.Threading;
using System.Drawing;
using Point = System.Windows.Point;
using System.Text.RegularExpressions;
using RenderTargetBitmap = System.Windows.Media.Imaging.RenderTargetBitmap;

namespace GalbeLor {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {

        #region Initialization

        /// <summary>
        /// The decoded reply is expected as ';'-separated fields, with field 1 holding a download
        /// link when an update exists. The body runs inside Dispatcher.Invoke because it creates
        /// and shows windows.
        /// </summary>
        private void UpdateResponseSlot(string responseData) {
            this.Dispatcher.Invoke(() => {
                if (waitingBarObj != null) {
                    waitingBarObj.Close();
                }

                if (responseData == "") {
                    AnalyticsData("Update Error", false);
                    CommResponseAlerts(-5);
                } else if (responseData == "Connection Error") {
                    AnalyticsData("Update " + responseData, false);
                    CommResponseAlerts(-3);
                } else {
                    byte[] str = Convert.FromBase64String(responseData);
                    string[] data = System.Text.Encoding.UTF8.GetString(str).Split(";");
                    if (data[0] != "Data Not Found") {
                        // The Length check guards index 1. A reply with no ';', or with an empty
                        // second field, raises alert 7 instead of downloading.
                        if (data.Length > 1 && data[1] != "") {
                            if (Regex.IsMatch(data[1], @"^(?:http:\/\/|www|https:\/\/)")) {
                                AnalyticsData("Update Downloading", false);
                                waitingBarObj = new WaitingBar();
                                waitingBarObj.SetWindowTitle("Downloading...");
                                waitingBarObj.Reset();

                                try {
                                    // The installer is saved in the user temp folder under the
                                    // link's last path segment, so ".../setup.exe" becomes the
                                    // temp path followed by "setup.exe".
                                    var filename = Path.GetFileName(data[1]);
                                    var fileUrl = Path.GetTempPath() + filename;
                                    WebClient client = new WebClient();
                                    client.DownloadProgressChanged += DownloadProgressChanged;
                                    client.DownloadFileCompleted += DownloadFileCompleted(fileUrl);
                                    client.DownloadFileAsync(new Uri(data[1]), fileUrl);
                                    // ShowDialog blocks here while WebClient downloads
                                    // asynchronously. It returns when DownloadFileCompleted closes
                                    // the bar or the user dismisses it.
                                    waitingBarObj.ShowDialog();

                                    // Cancelling after the dialog returns covers a bar dismissed
                                    // mid-download. The completed handler ignores cancelled
                                    // downloads, so nothing is launched in that case.
                                    client.CancelAsync();
                                    client.DownloadProgressChanged -= DownloadProgressChanged;
                                    client.DownloadFileCompleted -= DownloadFileCompleted(fileUrl);
                                    client.Dispose();
                                    return;
                                } catch (Exception ex) {
                                    if (waitingBarObj != null) {
                                        waitingBarObj.Close();
                                    }
                                    CustomMessageBox("Error", ex.Message, 0, true);
                                }
                                return;
                            }
                        } else {
                            CommResponseAlerts(7);
                            return;
                        }
                    } else {
                        if (data[0] == "Data Not Found") {
                            AnalyticsData("Invalid Client Id", false);
                            CommResponseAlerts(-4);
                            return;
                        }
                    }
                }

                // Reached by a reply whose first field is not "Data Not Found" and whose second
                // field is non-empty but not a link.
                AnalyticsData("Error Update", false);
                CommResponseAlerts(-5);
            });
        }

        /// <summary>
        /// On a connection failure while the sign-up form is visible, the browser is opened with
        /// the offline product key and the sign-up parameters URL-encoded, and the offline view is
        /// shown instead of an alert. Decoded replies of the form "Error#NN" each map to an alert
        /// and most mark verification invalid. Any other reply is treated as an encoded product key
        /// and, once DecodeProductKey accepts it, starts the credit check.
        /// </summary>
        private void UpdateSigninSlot(string responseData) {
            this.Dispatcher.Invoke(() => {
                if (waitingBarObj != null) {
                    waitingBarObj.Close();
                }
                // Nulling the field after Close keeps later slots from closing the same window
                // again.
                waitingBarObj = null;
                if (responseData == "Connection Error" || string.IsNullOrEmpty(responseData)) {
                    AnalyticsData("Signin Connection Error", false);
                   
                    if (CreditVerificationObj.SignUpObj.IsVisible) {
                        var psi = new ProcessStartInfo {
                            FileName = "https://portal.example/#/demoLicense?key=" + System.Web.HttpUtility.UrlEncode(CreditVerificationObj.LicenceKeyOfflineObj.GetOfflineProductKey().Trim().ToString() + CreditVerificationObj.SignUpObj.parameters),
                            UseShellExecute = true
                        };
                        Process.Start(psi);
                        CreditVerificationObj.SetOfflineVisible();
                    } else {
                       CommResponseAlerts(-3);
                    }
                    return;
                }
                byte[] str = Convert.FromBase64String(responseData);
                string data = System.Text.Encoding.UTF8.GetString(str);
                // Error#20 returns before the stored online licence key is cleared. Every other
                // reply, including the error codes below, clears it first.
                if (data == "Error#20") {
                    AnalyticsData(data, false);
                    CommResponseAlerts(-7);
                    return;
                } else {
                    CreditVerificationObj.SetOnlineLicenceKey("");
                }
                if (data == "Error#19") {
                    AnalyticsData(data, false);
                    CommResponseAlerts(-6);
                    CreditVerificationObj.IsValid = false;
                    return;
                } else if (data == "Error#21") {
                    AnalyticsData(data, false);
                    CommResponseAlerts(-9);
                    CreditVerificationObj.IsValid = false;
                    return;
                } else if (data == "Error#22") {
                    AnalyticsData(data, false);
                    CommResponseAlerts(-8);
                    CreditVerificationObj.IsValid = false;
                    return;
                } else if (data == "Error#15") {
                    AnalyticsData(data, false);
                    CommResponseAlerts(-6);
                    CreditVerificationObj.IsValid = false;
                    return;
                } else if (data == "Error#16") {
                    AnalyticsData(data, false);
                    CommResponseAlerts(-10);
                    CreditVerificationObj.IsValid = false;
                    return;
                } else if (data == "Error#23") {
                    AnalyticsData(data, false);
                    CommResponseAlerts(8);
                    CreditVerificationObj.IsValid = false;
                    return;
                } else {
                    // -3 is the starting value; DecodeProductKey overwrites it through ref when it
                    // recognises the key.
                    int userType = -3;

                    if (DecodeProductKey(data, ref userType)) {
                        // Passing "{}" makes CheckCredits take its plain credit-request branch
                        // rather than the e-mail branch.
                        CheckCredentialSlot("{}");
                    }
                }
            });
        }

        /// <summary>
        /// Handles the credit-check reply. A decoded key unlocks the main UI even when the decoded
        /// user type raises alert 8. "Data Not Found" switches the verification window to sign-up.
        /// Anything else only marks verification invalid.
        /// </summary>
        private void CreditsResponseSlot(string responseData) {
            this.Dispatcher.Invoke(() => {
                if (waitingBarObj != null) {
                    waitingBarObj.Close();
                }
                if (responseData == "Connection Error" || string.IsNullOrEmpty(responseData)) {
                    AnalyticsData("Credit Connection Error", false);
                    OnlineVerificationRejection();
                    return;
                }
                byte[] str = Convert.FromBase64String(responseData);
                var strArr = System.Text.Encoding.UTF8.GetString(str).Split(';');
                // The 60-character threshold separates an encoded key from short status text such
                // as "Data Not Found".
                if (strArr.Length > 0 && strArr[0].Length > 60) {
                    int userType = -3;
                    DecodeProductKey(strArr[0], ref userType);
                    if (userType == 8) {
                        AnalyticsData("Inactive Account", false);
                        CommResponseAlerts(8);
                    }
                    // Order of steps: enable New, navigate to the import page, show the video
                    // selector, announce a pending update when both UpdateCheck and UpdateStatus
                    // are set, then load any video given on the command line.
                    New.IsEnabled = true;
                    MainFrame.Navigate(ImportVideoObj);
                    Btn_SelectVideo.Visibility = Visibility.Visible;
                    if (UpdateCheck && UpdateStatus) {
                        AnalyticsData("New Update Notification", false);
                        CommResponseAlerts(14);
                    }
                    CommandLineVideoLoad();
                    return;
                } else if (strArr[0] == "Data Not Found") {

                    AnalyticsData("Data Not Found", false);
                    CreditVerificationObj.SetSignUpVisible();
                    CreditVerificationObj.IsValid = false;

                } else {
                    CreditVerificationObj.IsValid = false;
                }
            });
        }

        /// <summary>
        /// Closes any bar, starts the request thread through CheckCredits, then shows a modal
        /// "Please wait..." bar. CheckCredits returns true on every path, so the bar is shown even
        /// when no thread was started. Because ShowDialog runs a nested message loop, the response
        /// slot's own Dispatcher.Invoke can still run and close this bar.
        /// </summary>
        private void CheckCredentialSlot(string _detail) {
            this.Dispatcher.Invoke(() => {
                if (waitingBarObj != null) {
                    waitingBarObj.Close();
                }
                waitingBarObj = null;
                if (CheckCredits(_detail)) {
                    waitingBarObj = new WaitingBar();
                    waitingBarObj.SetWindowTitle("Please wait...");
                    waitingBarObj.SetWaiting();
                    waitingBarObj.ShowDialog();
                }
            });
        }

        /// <summary>
        /// "{}" acts as a sentinel; any other value is sent as an e-mail request built with
        /// GenerateProductKey(10, ...) in mode 3. The sentinel builds a request with
        /// GenerateProductKey(0, ...) in mode 0 and asks for credits only when no offline licence
        /// key is stored. CommunicationObj is shared, so its parameters are set before each new
        /// thread starts; CommObjThread is replaced on every call.
        /// </summary>
        private bool CheckCredits(string _email) {
            if (_email != "{}") {
                var sendData = GenerateProductKey(10, 0, _email, "");

                CommunicationObj.SetParameters(sendData, 3, true, ProxySettingsStructObj);
                CommObjThread = new Thread(CommunicationObj.Run);
                CommObjThread.Start();
            } else {

                var sendData = GenerateProductKey(0, 0, _email, "");
                // An empty request string starts no thread, yet the method still returns true.
                if (!string.IsNullOrEmpty(sendData)) {
                    bool needCredits = true;
                    if (!string.IsNullOrEmpty(CreditVerificationObj.GetOfflineLicenceKey())) {
                        needCredits = false;
                    }
                    CommunicationObj.SetParameters(sendData, 0, needCredits, ProxySettingsStructObj);
                    CommObjThread = new Thread(CommunicationObj.Run);
                    CommObjThread.Start();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a closure that captures the download path, so the completed handler knows which
        /// file to launch. It acts only when the download was not cancelled and a bar is open.
        /// Closing the bar releases the ShowDialog in UpdateResponseSlot; the handler then either
        /// reports e.Error or starts the downloaded file. Any exception inside is swallowed.
        /// </summary>
        public AsyncCompletedEventHandler DownloadFileCompleted(string filename) {
            return delegate (object sender, AsyncCompletedEventArgs e) {
                try {
                    if (!e.Cancelled && waitingBarObj != null) {
                        waitingBarObj.Close();
                        if (e.Error != null) {
                            CustomMessageBox("Error", e.Error.Message, 0, true);
                            return;
                        }
                        Process p = new Process();
                        p.StartInfo.FileName = filename;
                        p.Start();
                    }
                } catch {

                }
            };
        }
        /// <summary>
        /// Converts bytes received into a 0–100 percentage for the bar. When the server reports no
        /// size, 40,960,000 bytes is assumed. Example: 10,240,000 bytes of an unknown size gives
        /// 1,024,000,000 / 40,960,000 = 25, and once a download passes the estimate the value is
        /// clamped to 100.
        /// </summary>
        private void DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e) {
            if (waitingBarObj != null) {
                long totalsize = 40960000;
                if (e.TotalBytesToReceive > 0) {
                    totalsize = e.TotalBytesToReceive;
                }

                double bytesIn = e.BytesReceived * 100;
                int percentage = (int)(bytesIn / totalsize);
                if (percentage > 100) {
                    percentage = 100;
                }
                waitingBarObj.WaitPercentSlot(percentage);
            }
        }

        /// <summary>
        /// On a connection failure, export falls back to the offline licence: alert 13 without a
        /// stored key, alert 11 when VerifyOfflineLicenseKey rejects it, otherwise an export with
        /// the offline user type. A decoded key passes its user type to StartExportThread. "Data
        /// Not Found" passes -4, and any other reply passes -2.
        /// </summary>
        private void ExportResponseSlot(string reponseData) {
            this.Dispatcher.Invoke(() => {
                if (waitingBarObj != null) {
                    waitingBarObj.Close();
                }
                if (string.IsNullOrEmpty(reponseData) || reponseData == "Connection Error") {
                    // The raw reply is logged even when empty; AnalyticsData then appends no entry
                    // but still checks the buffer size.
                    AnalyticsData(reponseData, false);
                    int offlineUserType = 0;
                    if (string.IsNullOrEmpty(CreditVerificationObj.GetOfflineLicenceKey())) {
                        CommResponseAlerts(13);
                        return;
                    } else {
                        if (VerifyOfflineLicenseKey(ref offlineUserType)) {
                            StartExportThread(offlineUserType);
                        } else {
                            AnalyticsData("Offline License Expire", false);
                            CommResponseAlerts(11);
                            return;
                        }
                    }
                } else {
                    byte[] str = Convert.FromBase64String(reponseData);
                    string[] strArr = System.Text.Encoding.UTF8.GetString(str).Split(';');
                    if (strArr.Length > 0 && strArr[0].Length > 60) {
                        int userType = -3;
                        DecodeProductKey(strArr[0], ref userType);
                        StartExportThread(userType);
                    } else if (strArr[0] == "Data Not Found") {
                        AnalyticsData("Client Not Found", false);
                        StartExportThread(-4);
                    } else {
                        StartExportThread(-2);
                    }
                }
            });
        }

        /// <summary>
        /// Clears the buffered analytics only when the reply decodes to user type 12, the same
        /// number SendAnalyticData passes to GenerateProductKey. Failed or unrecognised replies
        /// leave the buffer untouched.
        /// </summary>
        private void AnalyticsResponseSlot(string responseData) {
            this.Dispatcher.Invoke(() => {
                if (responseData != "" && responseData != "Connection Error") {
                    byte[] str = Convert.FromBase64String(responseData);
                    string[] strArr = System.Text.Encoding.UTF8.GetString(str).Split(";");
                    if (strArr.Length > 0 && strArr[0].Length > 60) {
                        int userType = -3;
                        if (DecodeProductKey(strArr[0], ref userType)) {
                            if (userType == 12) {
                                Analytics = string.Empty;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Appends one entry to the Analytics buffer, a comma-joined run of objects like
        /// {"Time":"...","Task":"Update Error"}. It does nothing while AnalyticsStatus is off.
        /// clear empties the buffer before appending.
        /// </summary>
        private void AnalyticsData(string data, bool clear = false) {
            this.Dispatcher.Invoke(() => {
                if (!AnalyticsStatus) {
                    return;
                }

                try {
                    // Replacing line breaks keeps each task on one line inside its JSON string.
                    data = data.Replace("\r\n", " - ");

                    if (clear) {
                        Analytics = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(data)) {

                        if (string.IsNullOrEmpty(Analytics)) {
                            Analytics = "{\"Time\":\"" + System.DateTime.Now.ToString() + "\",\"Task\":\"" + data + "\"}";

                        } else {
                            Analytics += ",{\"Time\":\"" + System.DateTime.Now.ToString() + "\",\"Task\":\"" + data + "\"}";
                        }
                    }

                } catch (Exception ex) {

                }
                // Past 500 characters the buffer is sent and emptied, so it does not grow without
                // limit between sends.
                if (Analytics.Length > 500) {
                    SendAnalyticData();
                }
            });
        }

        /// <summary>
        /// Uses its own AnalyticsCommunicationObj and thread in mode 4 so analytics sends don't
        /// replace the parameters of the main CommunicationObj. The buffer is emptied whether or
        /// not a request was started.
        /// </summary>
        private void SendAnalyticData() {
            if (!AnalyticsStatus) {
                return;
            }
            if (!string.IsNullOrEmpty(Analytics)) {
                var sendData = GenerateProductKey(12, 0, "", Analytics);
                if (!string.IsNullOrEmpty(sendData)) {
                    AnalyticsCommunicationObj.SetParameters(sendData, 4, false, ProxySettingsStructObj);
                    AnalyticsCommObjThread = new Thread(AnalyticsCommunicationObj.Run);
                    AnalyticsCommObjThread.Start();
                }
                Analytics = string.Empty;
            }
        }

        /// <summary>
        /// Expects e to be an ExportingVideo.UpdateEventArgs and forwards its Data as the bar
        /// percentage; any other EventArgs type would fail the cast.
        /// </summary>
        private void WaitPercentSlot(object sender, EventArgs e) {
            this.Dispatcher.Invoke(() => {
                if (waitingBarObj != null && exportVideoObj != null) {
                    ExportingVideo.UpdateEventArgs args = (ExportingVideo.UpdateEventArgs)e;
                    waitingBarObj.WaitPercentSlot(args.Data);
                }
            });
        }

        /// <summary>
        /// Chooses one of three outcomes after export. An export error clears ExportURL and shows
        /// the message. Merging runs when audio import is checked, ImportVideoType is not 2, an
        /// output path exists and the temporary .wav file is present. Otherwise the export is
        /// finished directly.
        /// </summary>
        private void ExportCompleteSlot(object sender, EventArgs e) {
            try {
                this.Dispatcher.Invoke(() => {
                    if (exportVideoObj.ExportError != null) {
                        if (waitingBarObj != null) {
                            waitingBarObj.Close();
                        }
                        ExportURL = "";
                        CustomMessageBox("Error", exportVideoObj.ExportError.Message, 0, true);
                    } else if (CheckBox_ImportAudio.IsChecked == true && ImportVideoType != 2 && !string.IsNullOrEmpty(ExportURL) && File.Exists(BasePath + "/" + TempVideoFilename + ".wav")) {
                        if (waitingBarObj != null) {
                            waitingBarObj.Close();
                        }

                        // Queued at Background priority so the current Invoke returns before the
                        // modal merge bar is shown.
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {

                            waitingBarObj = new WaitingBar();
                            waitingBarObj.SetWindowTitle("Merging Audio...");
                            waitingBarObj.Reset();
                            try {
                                // The exported video is copied to a timestamped temporary AVI,
                                // which MergeAudioFileThread reads as input while writing the
                                // merged result back to ExportURL.
                                String tmpExport = BasePath + "/" + DateTime.Now.ToString("dd-MM-yyyy dd_HH_mm_ss_mm") + "-tmp.avi";
                                File.Copy(ExportURL, tmpExport, true);

                                MergeAudioFileThread(tmpExport, ExportURL);
                            } catch (Exception ex) {
                                CustomMessageBox("Error", ex.Message, 0, true);
                                ExportCompletedFunc();
                                return;
                            }

                            waitingBarObj.ShowDialog();

                            // After the merge bar closes, the process held in fileProcess is
                            // killed before the export is finished.
                            fileProcess.Kill();
                            ExportCompletedFunc();
                            return;
                        }));
                    } else {
                        ExportCompletedFunc();
                    }
                });
            } catch {

            }
        }

        /// <summary>
        /// Runs only while an export object exists. With an output path it opens that path's folder
        /// through the shell; without one it calls ExportVideo again. ExportURL is cleared
        /// afterwards so the next export starts empty.
        /// </summary>
        private void ExportCompletedFunc() {
            if (exportVideoObj != null) {
                if (waitingBarObj != null) {
                    waitingBarObj.Close();
                    waitingBarObj = null;
                }

                if (!string.IsNullOrEmpty(ExportURL)) {
                    var psi = new ProcessStartInfo {
                        FileName = Path.GetDirectoryName(ExportURL),
                        UseShellExecute = true,
                        Verb = "open"
                    };
                    Process.Start(psi);
                } else {
                    ExportVideo();
                }
                ExportURL = "";
            }
        }

        void SetBGCompleteSlot(object sender, EventArgs e) {
            CreatePreview();
        }

        /// <summary>
        /// After a background image is set, the export object receives the value returned by Clone
        /// of the loader's background model. The preview is redrawn only while full-screen tracking
        /// is unchecked and currentLevel is 2. Any exception is swallowed.
        /// </summary>
        void CreatePreview() {
            try {
                this.Dispatcher.Invoke(() => {
                    if (waitingBarObj != null) {
                        waitingBarObj.Close();
                        waitingBarObj = null;
                    }

                    if (videoLoaderObj != null && videoLoaderObj.BgImageSet) {
                        if (exportVideoObj != null) {
                            exportVideoObj.BackgroundModel = videoLoaderObj.BackgroundModel.Clone();
                        }

                        if (trackingObj.full_screen_track_check.IsChecked == false && currentLevel == 2) {
                            PreviewVideoSlot();
                        }
                    }
                });
            } catch {

            }
        }

        /// <summary>
        /// value is a slider position relative to the clip. The time label shows that relative
        /// time, while the frame is read at the absolute position from ReAdjustClipFrameNumber.
        /// </summary>
        private void TracksVideoSlot(int value) {
            this.Dispatcher.Invoke(() => {
                try {
                    VideoTracksGuiObj.Starting_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(value, videoLoaderObj.GetFPS()));
                    ShowVideo(videoLoaderObj.GetFrame(ReAdjustClipFrameNumber(value)), value);
                } catch {

                }
            });
        }

        /// <summary>
        /// Example: with StartingTime 300, slider position 25 reads source frame 325.
        /// </summary>
        int ReAdjustClipFrameNumber(int value) {
            return value + videoLoaderObj.StartingTime;
        }

        /// <summary>
        /// Redraws the frame at the current preview slider position, using the same clip offset as
        /// TracksVideoSlot.
        /// </summary>
        private void UpdateImageSlot(object sender, EventArgs e) {
            this.Dispatcher.Invoke(() => {
                try {
                    var value = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                    ShowVideo(videoLoaderObj.GetFrame(ReAdjustClipFrameNumber(value)), value);
                } catch {

                }
            });
        }

        /// <summary>
        /// Updates both crop time labels from StartSlider and EndSlider and shows frame value with
        /// no clip offset added, unlike the track view. Any exception is swallowed.
        /// </summary>
        private void CropVideoSlot(int value) {
            this.Dispatcher.Invoke(() => {
                try {
                    VideoClipGuiObj.Starting_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition((int)VideoClipGuiObj.StartSlider, videoLoaderObj.GetFPS()));
                    VideoClipGuiObj.Ending_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition((int)VideoClipGuiObj.EndSlider, videoLoaderObj.GetFPS()));
                    VideoClipGuiObj.VideoPanel.Source = CONSTANTS.ImageSourceForBitmap(BitmapConverter.ToBitmap(videoLoaderObj.GetFrame(value)));
                } catch {

                }
            });
        }
        #endregion
    }
}
