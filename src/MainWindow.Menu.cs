/*
 * Menu and window-level handlers of the main window: they reset the editing session, open modal
 * dialogs (screen recorder, about, message alert, proxy settings), start an update check on a
 * background thread and export an unprocessed clip. ResetValues does the central teardown: it
 * clears loader times and frame rate, hides the editing controls, shows a black preview frame,
 * stops the loader and export threads and resets the helper objects. New_Click calls it before
 * returning to the import page. Several handlers change shared state around a blocking call and
 * restore it afterwards, such as the loader times around an export or the window state around the
 * recorder dialog.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every SizeChanged, so the track display is laid out again for the new window
            // size.
            ReadjustTracks();
        } //Resize Window

        private void ResetValues()
        {
            videoLoaderObj.EndingTime = 0;
            videoLoaderObj.StartingTime = 0;

            videoLoaderObj.VideoFPS = -1;

            TotalFileDuration = -1;

            ManualBlurCheck = false;

            PauseVideo = true;

            Btn_preview_pause.Visibility = Visibility.Hidden;
            Btn_preview_play.Visibility = Visibility.Visible;

            Btn_previous.Visibility = Visibility.Hidden;
            Btn_export.Visibility = Visibility.Hidden;

            SidePanelColumn.Width = new GridLength(0);

            VideoTracksGuiObj.trackPanel.Visibility = Visibility.Collapsed;
            VideoTracksGuiObj.previewPanel.Visibility = Visibility.Collapsed;

            // Rows come from CoordinateResizeHeight and columns from CoordinateResizeWidth, giving
            // an all-black 8-bit 3-channel frame. previousMImg is therefore a valid image, and the
            // preview is blank until a video is loaded.
            previousMImg = Mat.Zeros((int)CoordinateResizeHeight, (int)CoordinateResizeWidth, MatType.CV_8UC3);
            VideoTracksGuiObj.previewPanel.Source = CONSTANTS.ImageSourceForBitmap(previousMImg.ToBitmap());

            Refresh_panel.Visibility = Visibility.Hidden;

            if (trackingObj != null)
            {
                trackingObj.Init();
            }

            currentLevel = 0;
            // A rectangle at (-1,-1) with zero size replaces both rectangles, so no tracked region
            // from the last video carries over.
            trackPositionRect = new OpenCvSharp.Rect(-1, -1, 0, 0);
            previousRectangle = new OpenCvSharp.Rect(-1, -1, 0, 0);

            // StopThread is set before Abort so the loader can also exit on its own. Join then
            // waits for the thread to end before videoLoaderObj.Reset runs below. Exceptions from
            // Abort or Join are swallowed so the rest of the reset still happens.
            if (bgLoaderObjThread != null)
            {
                if (bgLoaderObjThread.IsAlive)
                {
                    videoLoaderObj.StopThread = true;
                    try
                    {
                        bgLoaderObjThread.Abort();
                        bgLoaderObjThread.Join();
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception) { }
                }
            }

            // Errors from Reset are ignored so the export and menu reset further down still run.
            try
            {
                if (videoLoaderObj != null)
                    videoLoaderObj.Reset();
            }
            catch { }

            if (exportVideoObj != null)
                exportVideoObj.ResetManualBlur();

            // The export thread is stopped in the same order as the loader thread: flag, then
            // Abort, then Join.
            if (exportVideoObjThread != null)
            {
                if (exportVideoObjThread.IsAlive)
                {
                    exportVideoObj.StopThread = true;
                    try
                    {
                        exportVideoObjThread.Abort();
                        exportVideoObjThread.Join();
                    }
                    catch (ThreadAbortException) { }
                    catch { }
                }
            }

            ResetMenuButton();
        }

        private void Screen_Recorder_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsData("Screen Recorder Button Click");

            // The main window is minimized to clear it from the screen. The 200 ms sleep gives it
            // time to do so before the recorder opens.
            this.WindowState = WindowState.Minimized;

            Thread.Sleep(200);

            ScreenRecorder sc = new ScreenRecorder();
            // The completion handler is attached only while the modal recorder is open. ShowDialog
            // blocks until it closes, after which the window is maximized and the handler removed.
            // Removing it with a new delegate works because delegates compare equal by target and
            // method.
            sc.SigCompletePath += new ScreenRecorder.CompleteEvent(RecordedVideoCompleteSlot);
            sc.Topmost = true;

            sc.ShowDialog();

            this.WindowState = WindowState.Maximized;
            sc.SigCompletePath -= new ScreenRecorder.CompleteEvent(RecordedVideoCompleteSlot);
        }

        private void Btn_SelectVideoAdvance_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsData("Advance Button Click");

            ImportVideo(1);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            ResetValues();
            MainFrame.Navigate(ImportVideoObj);

            Btn_next.Visibility = Visibility.Hidden;

            Export_UnProcess.IsEnabled = false;
            Btn_SelectVideo.Visibility = Visibility.Visible;

            AnalyticsData("New Button Click");
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            About aboutObj = new About();

            aboutObj.Version.Content = "Version: " + APPVERSION;
            aboutObj.LicenseKey.Text = CreditVerificationObj.GetLicenceKey();

            aboutObj.ShowDialog();

            AnalyticsData("Checking About");
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // Any waiting bar still open from an earlier check is closed first, so only one
            // exists.
            if (waitingBarObj != null)
            {
                waitingBarObj.Close();
                waitingBarObj = null;
            }

            AnalyticsData("Checking Updates");

            // An empty identifier from GenerateProductKey skips the server call and shows alert -5
            // instead.
            string ident = GenerateProductKey(9, 0);

            if (ident != "")
            {
                waitingBarObj = new WaitingBar();
                waitingBarObj.SetWindowTitle("Connecting to the server...");
                waitingBarObj.SetWaiting();

                CommunicationObj.SetParameters(ident, 2, true, ProxySettingsStructObj);

                // CommunicationObj.Run runs on its own thread while the waiting bar below blocks
                // the UI modally.
                CommObjThread = new Thread(CommunicationObj.Run);
                CommObjThread.Start();

                waitingBarObj.ShowDialog();
                return;
            }

            AnalyticsData("Product Key Issue");
            CommResponseAlerts(-5);
        }

        private void Export_UnProcess_Click(object sender, RoutedEventArgs e)
        {
            PauseVideo = true;
            Btn_preview_pause.Visibility = Visibility.Hidden;
            Btn_preview_play.Visibility = Visibility.Visible;

            exportFile.Filter = "avi|*.avi;";
            // The default file name is built from the current date and time.
            exportFile.FileName = DateTime.Now.ToString("dd-MM-yyyy dd_HH_mm_ss");

            if (exportFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExportURL = exportFile.FileName;

                ExportThreadStarted = true;

                // The loader's start and end times are swapped for the clip sliders' values
                // (truncated to int) only for the duration of StartVideoProcess, then restored.
                // For example, sliders at 12.7 and 40.2 export from 12 to 40 and leave the
                // loader's own range as it was.
                int savedEndingTime = videoLoaderObj.EndingTime, savedStartingTime = videoLoaderObj.StartingTime;

                videoLoaderObj.EndingTime = (int)VideoClipGuiObj.EndSlider;
                videoLoaderObj.StartingTime = (int)VideoClipGuiObj.StartSlider;

                StartVideoProcess(3, true);

                videoLoaderObj.EndingTime = savedEndingTime;
                videoLoaderObj.StartingTime = savedStartingTime;

                ExportThreadStarted = false;

                AnalyticsData("Exporting Un Process");
            }

            // Runs whether or not the save dialog was confirmed, so the blur buttons are reset
            // after every attempt.
            previewObj.ResetBlurButtons();
        }

        private void CheckBox_ImportAudio_Checked(object sender, RoutedEventArgs e)
        {
            // The screen recorder is unavailable while audio import is checked and is enabled
            // again on uncheck.
            Btn_Screen_Recorder.IsEnabled = false;
            AnalyticsData("Audio Option Check");
        }

        private void CheckBox_ImportAudio_Unchecked(object sender, RoutedEventArgs e)
        {
            Btn_Screen_Recorder.IsEnabled = true;
            AnalyticsData("Audio Option UnCheck");
        }

        private void Menu_LicenseKey_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Content = CreditVerificationObj;
            // SetOnlineVisible is called only when the license page is not already visible.
            if (!CreditVerificationObj.IsVisible)
            {
                CreditVerificationObj.SetOnlineVisible();
            }

            Btn_SelectVideo.Visibility = Visibility.Collapsed;

            AnalyticsData("Licence Menu Click");
        }

        void ResetMenuButton()
        {
            Menu_LicenseKey.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the alert's DialogResult after its modal dialog closes; _buttons defaults to 0
        /// and _error to false.
        /// </summary>
        bool CustomMessageBox(string _title, string _message, int _buttons = 0, bool _error = false)
        {
            MessageAlert ca = new MessageAlert();

            ca.SetParamterts(_title, _message, _buttons, _error);

            ca.ShowDialog();

            return ca.DialogResult.Value;
        }
  
        private void Proxy_settings_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is built on each click and filled from the current
            // ProxySettingsStructObj. SaveProxySettings is subscribed on that instance only.
            ProxySettingsObj = new ProxySettings();
            AnalyticsData("Proxy Button Clicked");
            ProxySettingsObj.SetParameters(ProxySettingsStructObj);

            ProxySettingsObj.SigSaveSettings += new ProxySettings.SaveSettings(SaveProxySettings);

            ProxySettingsObj.ShowDialog();
        }
    }
}
