/*
 * Drives the controls of a three-step video wizard. The steps are clip selection, object tracking
 * and preview/export, with currentLevel holding 0, 1 and 2. The Next and Previous handlers swap
 * pages, panels and buttons, and restart or stop the export thread when the clip range changes.
 * Conversion progress text is parsed into a waiting-bar percentage, and the completed file is
 * loaded. Preview playback is a self-rescheduling one-shot timer loop gated by PauseVideo and
 * ImageDisplayed. Mouse handlers draw track rectangles or circles in trackPositionRect, and window
 * closing deletes temporary video files.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using System.Web;
using System.Windows.Media;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loads the converted temporary file (BasePath plus TempVideoFilename) and starts
        /// processing. On any failure it logs the message to analytics, closes the waiting bar and
        /// shows an error box instead of rethrowing.
        /// </summary>
        private void ConversionComplete(System.Object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, so all UI and field work is marshalled
            // through the Dispatcher, which blocks the raiser until it finishes.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    ImportURL = BasePath + "\\" + TempVideoFilename;
                    StartProcessing();
                    if (waitingBarObj != null) waitingBarObj.Close();
                }
                catch (Exception ex)
                {
                    AnalyticsData(ex.Message, false);
                    if (waitingBarObj != null) waitingBarObj.Close();
                    CustomMessageBox("Error", "Issue while loading video", 0, true);
                }
            });
        }

        /// <summary>
        /// Parses one chunk of progress text into a percentage for the waiting bar. A "Duration:"
        /// field sets TotalFileDuration. That field is kept, so a later chunk holding only "time="
        /// still gets a percentage.
        /// </summary>
        private void UpdateFileConversionPercentage(string buf)
        {
            try
            {
                // Dispatcher.Invoke rethrows exceptions from the delegate. Any parse failure, such
                // as a Substring past the end of buf or a time that is not a plain number,
                // therefore lands in the empty catch and leaves the bar unchanged.
                Dispatcher.Invoke(() =>
                {
                    int i1 = buf.IndexOf("time=");
                    int j1 = buf.IndexOf("Duration:");
                    // Both IndexOf checks use > 0, so a field found at index 0 of the chunk is
                    // ignored.
                    if (j1 > 0)
                    {
                        // Skips the 10 characters of "Duration: " and takes the next 15, then cuts
                        // at ", ". For "Duration: 00:01:30.00, start" the first token is
                        // "00:01:30.00", which parses to 90 seconds.
                        string[] timeArr = buf.Substring(j1 + 10, 15).Split(", ");
                        if (timeArr.Length > 0)
                        {
                            TimeSpan t = TimeSpan.Parse(timeArr[0]);
                            TotalFileDuration = t.TotalSeconds;
                        }
                    }

                    if (i1 > 0)
                    {
                        string[] timeArr = buf.Substring(i1 + 5, 10).Split(" ");
                        if (timeArr.Length > 0)
                        {
                            var time = Convert.ToDouble(timeArr[0]);
                            if (TotalFileDuration > 0)
                            {
                                // For example, time 45 with a total of 90 gives 50. Values past
                                // the end are clamped to 100. No bar update happens until a
                                // duration has been seen.
                                int percent = (int)((time * 100) / TotalFileDuration);
                                if (percent > 100) percent = 100;
                                if (waitingBarObj != null) waitingBarObj.WaitPercentSlot(percent);
                            }
                        }
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// Puts the clip page back to the full video: frame 0 is shown, both slider ranges span 0
        /// to the expected frame count, and the time labels show the matching start and end times.
        /// </summary>
        private void ResetClipSliders()
        {
            // The frame from the loader is converted to a Bitmap and then to a WPF image source
            // for the panel.
            VideoClipGuiObj.VideoPanel.Source = CONSTANTS.ImageSourceForBitmap(OpenCvSharp.Extensions.BitmapConverter.ToBitmap(videoLoaderObj.GetFrame(0)));//re-initailization
            VideoClipGuiObj.MinSlider = 0;
            VideoClipGuiObj.StartSlider = 0;
            VideoClipGuiObj.MaxSlider = (int)videoLoaderObj.GetExpectedFrames();
            VideoClipGuiObj.EndSlider = (int)videoLoaderObj.GetExpectedFrames();

            VideoClipGuiObj.Starting_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(0, videoLoaderObj.GetFPS()));
            VideoClipGuiObj.Ending_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition((int)videoLoaderObj.GetExpectedFrames(), videoLoaderObj.GetFPS()));
        }

        /// <summary>
        /// Opens a URL through the shell, so the system's default handler for the link is used.
        /// </summary>
        private void OpenWebUrl(string url)
        {
            // UseShellExecute must be true. Otherwise Process.Start would try to run the URL text
            // directly as an executable file.
            ProcessStartInfo sInfo = new ProcessStartInfo(url)
            {
                FileName = url,
                UseShellExecute = true,
                Verb = "open"
            };

            Process.Start(sInfo);
        }

        /// <summary>
        /// Cleanup on close: listeners are removed, values reset and this instance's temporary
        /// files deleted. Every error is swallowed so that closing is never blocked.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                RemoveApplicationEventListeners();
                ResetValues();
                if (File.Exists(BasePath + "/" + TempVideoFilename))
                {
                    File.Delete(BasePath + "/" + TempVideoFilename);
                }
                // The recorder file is deleted only when its name ends with "tmp.avi", so a
                // user-chosen video path stored here is left alone.
                if (TempRecorderFilename.EndsWith("tmp.avi") && File.Exists(TempRecorderFilename))
                {
                    File.Delete(TempRecorderFilename);
                }
                //If this is last instance then remove all tmp.avi files
                if (Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count() == 1)
                {
                    //Remove all other remaining tmp.avi
                    try
                    {
                        // This runs only when the process count for the entry assembly's name is
                        // 1, meaning no other instance is running whose temporary files might
                        // still be in use. The EndsWith re-check keeps only names that end exactly
                        // with the suffix.
                        foreach (String file in Directory.GetFiles(BasePath, "*tmp.avi"))
                        {
                            if (file.EndsWith("tmp.avi") && File.Exists(file))
                            {
                                File.Delete(file);
                            }
                        }
                        // Audio side files named after the temporary videos are removed the same
                        // way.
                        foreach (String file in Directory.GetFiles(BasePath, "*tmp.avi.wav"))
                        {
                            if (file.EndsWith("tmp.avi.wav") && File.Exists(file))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Copies the given proxy settings into a new ProxySettingsStruct on the UI thread and
        /// persists the settings. Errors are ignored.
        /// </summary>
        private void SaveProxySettings(ProxySettingsStruct _value)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    ProxySettingsStructObj = new ProxySettingsStruct(_value);
                    SaveSettings(false);
                });
            }
            catch { }
        }

        /// <summary>
        /// Advances the wizard by one step. Level 1 opens tracking and, if the clip range changed,
        /// reloads the clip and restarts background work. Level 2 opens preview, settles any
        /// unsaved track, hands the selected objects to the exporter and either previews or
        /// renders. Analytics are sent after either branch.
        /// </summary>
        private void Btn_next_Click(object sender, RoutedEventArgs e)
        {
            ExportThreadStarted = false;
            ManualBlurCheck = false;
            currentLevel += 1;
            Btn_previous.Visibility = Visibility.Visible;
            // Previous sets this column to width 0 at level 0, so each forward step reopens it to
            // its maximum.
            SidePanelColumn.Width = new GridLength(SidePanelColumn.MaxWidth);
            // Clearing ExportURL means a render started from here is not a user export, so
            // ExportCancelSlot will not stop it.
            ExportURL = string.Empty;

            if (currentLevel == 1)
            {
                AnalyticsData("Tracking Interface", false);
                // Type 2 is what RecordedVideoCompleteSlot passes. For other imports with audio
                // checked, going back to the clip step is hidden.
                if (CheckBox_ImportAudio.IsChecked == true && ImportVideoType != 2)
                {
                    Btn_previous.Visibility = Visibility.Hidden;
                }
                trackingObj.Reset();
                _sidePanel.Navigate(trackingObj);
                MainFrame.Navigate(VideoTracksGuiObj);
                VideoTracksGuiObj.trackPanel.Visibility = Visibility.Visible;
                VideoTracksGuiObj.previewPanel.Visibility = Visibility.Hidden;

                int tmpStartSlider = (int)VideoClipGuiObj.StartSlider;
                int tmpEndSlider = (int)VideoClipGuiObj.EndSlider;
                // The clip is rebuilt only when the slider range differs from the loader's current
                // start and end. Moving Next again without changes keeps existing tracks and
                // threads.
                if (tmpStartSlider != videoLoaderObj.StartingTime || tmpEndSlider != videoLoaderObj.EndingTime)
                {
                    videoLoaderObj.EndingTime = tmpEndSlider;
                    videoLoaderObj.StartingTime = tmpStartSlider;

                    VideoTracksGuiObj.Preview_sliderbar.Minimum = 0;
                    VideoTracksGuiObj.Preview_sliderbar.Maximum = videoLoaderObj.GetClipedFrames();
                    // Maximum is a double, so the ceiling is real. 450 frames give a tick every 15
                    // frames, and 451 give 16.
                    VideoTracksGuiObj.Preview_sliderbar.TickFrequency = Math.Ceiling(VideoTracksGuiObj.Preview_sliderbar.Maximum / 30);
                    VideoTracksGuiObj.Preview_sliderbar.Value = 0;
                    VideoTracksGuiObj.Ending_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(videoLoaderObj.GetClipedFrames(), videoLoaderObj.GetFPS()));
                    AnalyticsData("Video Length " + VideoTracksGuiObj.Ending_time.Content, false);
                    trackingObj.ClearObjList();

                    // The running export thread is stopped through its StopThread flag and joined,
                    // blocking the UI until it exits. This must finish before ClearTracks and
                    // StartBackgroundThread, so the old thread no longer runs while state is
                    // cleared and new work starts.
                    if (exportVideoObjThread != null && exportVideoObjThread.IsAlive)
                    {
                        exportVideoObj.StopThread = true;
                        try
                        {
                            exportVideoObjThread.Join();
                        }
                        catch (ThreadAbortException) { }
                    }

                    ClearTracks();
                    if (exportVideoObj != null)
                    {
                        exportVideoObj.ResetManualBlur();
                    }

                    StartBackgroundThread();
                }
                VideoTracksGuiObj.Starting_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(0, videoLoaderObj.GetFPS()));
                // Shows the frame for slider position 0, fetched through ReAdjustClipFrameNumber
                // as the back and refresh handlers do.
                ShowVideo(videoLoaderObj.GetFrame(ReAdjustClipFrameNumber(0)), 0);
            }
            else if (currentLevel == 2)
            {
                AnalyticsData("Preview Interface", false);
                Refresh_panel.Visibility = Visibility.Visible;
                Btn_next.Visibility = Visibility.Collapsed;
                Btn_export.Visibility = Visibility.Visible;
                VideoTracksGuiObj.trackPanel.Visibility = Visibility.Hidden;
                VideoTracksGuiObj.previewPanel.Visibility = Visibility.Visible;

                _sidePanel.Navigate(previewObj);

                // Background model parameters are hidden when full-screen tracking is checked.
                if (trackingObj.full_screen_track_check.IsChecked == true)
                {
                    previewObj.BackgroundModelParameters.Visibility = Visibility.Collapsed;
                }
                else
                {
                    previewObj.BackgroundModelParameters.Visibility = Visibility.Visible;
                }

                //Remove unsaved tracked size
                if (tmpSelectObj.ObjectRects.Count > 0 || tmpSelectObj.ObjectCircle.Count > 0)
                {
                    // A pending track with drawn shapes is saved or cleared after a prompt. This
                    // runs before SetObjectList, so a saved track is included in what the exporter
                    // receives.
                    if (tmpSelectObj.StartNewTrack)
                    {
                        if (CustomMessageBox("Unsaved Track", "Do you want to save track ?", 4))
                        {
                            SaveTrackSlot(this, EventArgs.Empty);
                        }
                        else
                        {
                            ClearTracks();
                        }
                    }
                }

                // The exporter gets the selected object list before any preview or render starts.
                exportVideoObj.SetObjectList(trackingObj.SelectedObjList);

                if (trackingObj.full_screen_track_check.IsChecked == false)
                {
                    // Without full-screen tracking, an already rendered video (BgImageSet) goes
                    // straight to preview. Otherwise ExportVideo renders it first. With
                    // full-screen tracking checked, preview starts directly.
                    ExportThreadStarted = true;

                    //Check if video is already rendered
                    if (videoLoaderObj != null && videoLoaderObj.BgImageSet)
                    {
                        if (trackingObj.full_screen_track_check.IsChecked == false)
                        {
                            PreviewVideoSlot();
                        }
                        else
                        {
                            ExportVideo();
                        }
                    }
                    else
                    {
                        ExportVideo();
                    }
                }
                else
                {
                    PreviewVideoSlot();
                }
            }

            SendAnalyticData();
        }

        /// <summary>
        /// Steps the wizard back by one. It first pauses playback and resets blur buttons, then
        /// restores either the clip page (level 0) or the tracking page (level 1).
        /// </summary>
        private void Btn_previous_Click(object sender, RoutedEventArgs e)
        {
            PauseVideo = true;
            Btn_preview_pause.Visibility = Visibility.Collapsed;
            Btn_preview_play.Visibility = Visibility.Visible;
            ExportThreadStarted = false;
            previewObj.ResetBlurButtons();
            currentLevel -= 1;

            if (currentLevel == 0)
            {
                AnalyticsData("Crop Interface", false);
                Btn_previous.Visibility = Visibility.Collapsed;
                // Width 0 hides the side panel on the clip page. Next restores it.
                SidePanelColumn.Width = new GridLength(0);
                MainFrame.Navigate(VideoClipGuiObj);
                VideoTracksGuiObj.trackPanel.Visibility = Visibility.Hidden;
                //Remove unsaved tracked size
                if ((tmpSelectObj.ObjectRects.Count > 0 || tmpSelectObj.ObjectCircle.Count > 0) && tmpSelectObj.StartNewTrack)
                {
                    // Unlike the level 1 branch, leaving tracking for the clip page asks before
                    // discarding an unsaved track.
                    if (CustomMessageBox("Unsaved Track", "Do you want to save track ?", 4))
                    {
                        SaveTrackSlot(this, EventArgs.Empty);
                    }
                    else
                    {
                        ClearTracks();
                    }
                }
            }
            else if (currentLevel == 1)
            {
                AnalyticsData("Tracking Interface", false);
                trackingObj.Reset();
                _sidePanel.Navigate(trackingObj);
                MainFrame.Navigate(VideoTracksGuiObj);
                //Destroy Selection
                if (tmpSelectObj.FramePositions.Count > 0)
                {
                    // Returning from preview discards any pending selection frames without asking.
                    ClearTracks();
                }

                if (CheckBox_ImportAudio.IsChecked == true && ImportVideoType != 2)
                {
                    Btn_previous.Visibility = Visibility.Hidden;
                }
                VideoTracksGuiObj.trackPanel.Visibility = Visibility.Visible;
                VideoTracksGuiObj.previewPanel.Visibility = Visibility.Hidden;

                // Rebuilds the preview slider for the clipped length with the same 1/30 tick
                // spacing as Next, and rewinds to frame 0.
                VideoTracksGuiObj.Preview_sliderbar.Minimum = 0;
                VideoTracksGuiObj.Preview_sliderbar.Maximum = videoLoaderObj.GetClipedFrames();
                VideoTracksGuiObj.Preview_sliderbar.TickFrequency = Math.Ceiling(VideoTracksGuiObj.Preview_sliderbar.Maximum / 30);
                VideoTracksGuiObj.Preview_sliderbar.Value = 0;
                VideoTracksGuiObj.Ending_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(videoLoaderObj.GetClipedFrames(), videoLoaderObj.GetFPS()));
                Refresh_panel.Visibility = Visibility.Hidden;
                VideoTracksGuiObj.Starting_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(0, videoLoaderObj.GetFPS()));
                ShowVideo(videoLoaderObj.GetFrame(ReAdjustClipFrameNumber(0)), 0);
            }
            // The export button is visible only at level 2, so leaving that level swaps it back
            // for Next.
            if (Btn_export.IsVisible)
            {
                Btn_export.Visibility = Visibility.Collapsed;
                Btn_next.Visibility = Visibility.Visible;
            }
        }

        //If Export canceled (unsubscribing)
        private void ExportCancelSlot(System.Object sender, EventArgs e)
        {
            // Handles the waiting bar's close signal. A running thread is stopped only for a user
            // export, which has a non-empty ExportURL. The handler always unsubscribes and drops
            // the bar, so later null checks on waitingBarObj skip it.
            Dispatcher.Invoke(() =>
            {
                if (!string.IsNullOrEmpty(ExportURL) && exportVideoObjThread != null && exportVideoObjThread.IsAlive)
                {
                    AnalyticsData("Cancel Export", false);
                    exportVideoObj.StopThread = true;
                }
                waitingBarObj.SigCloseWaitingBar -= ExportCancelSlot;
                waitingBarObj = null;
            });
        }

        /// <summary>
        /// When the video is already rendered, playback pauses and a save dialog asks for an .avi
        /// name, defaulting to a date-time string. Export runs only on OK, but blur buttons reset
        /// either way. When not yet rendered, ExportVideo runs with the current ExportURL.
        /// </summary>
        private void Btn_export_Clicked(object sender, RoutedEventArgs e)
        {
            ExportThreadStarted = true;

            //Check if video is already rendered
            if (videoLoaderObj != null && videoLoaderObj.BgImageSet)
            {
                PauseVideo = true;
                Btn_preview_pause.Visibility = Visibility.Collapsed;
                Btn_preview_play.Visibility = Visibility.Visible;
                exportFile.Filter = "avi|*.avi;";
                exportFile.FileName = DateTime.Now.ToString("dd-MM-yyyy dd_HH_mm_ss");
                if (exportFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                //Get file name for saving
                {
                    ExportURL = exportFile.FileName;
                    AnalyticsData("Export Button", false);
                    SendAnalyticData();
                    ExportVideo();
                }
                previewObj.ResetBlurButtons();
            }
            else
            {
                ExportVideo();
            }
        }

        /// <summary>
        /// One tick of preview playback. It steps a frame if the previous one was shown, then
        /// schedules the next tick. Playback stops and the play button returns when the level is
        /// not 2, the slider reaches its maximum or PauseVideo is set.
        /// </summary>
        private void PlayVideo()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    // Btn_preview_next_Click clears ImageDisplayed, so no further step happens
                    // until the flag is set again. This keeps ticks from outrunning frame display.
                    if (ImageDisplayed)
                    {
                        Btn_preview_next_Click(this, new RoutedEventArgs());
                    }
                    if (currentLevel == 2 && VideoTracksGuiObj.Preview_sliderbar.Value < VideoTracksGuiObj.Preview_sliderbar.Maximum && !PauseVideo)
                    {
                        // The variable is declared first so the callback can dispose its own
                        // one-shot timer. The callback runs on a pool thread, and PlayVideo
                        // marshals back through the Dispatcher.
                        Timer timer = null;
                        // The delay is 1000 / play_speed milliseconds, so a speed of 25 gives 40
                        // ms between frames. Timeout.Infinite makes each timer fire once.
                        timer = new Timer((obj) =>
                        {
                            PlayVideo();
                            timer.Dispose();
                        }, null, (int)(1000 / (previewObj.play_speed.Value)), Timeout.Infinite);
                    }
                    else
                    {
                        PauseVideo = true;
                        Btn_preview_pause.Visibility = Visibility.Collapsed;
                        Btn_preview_play.Visibility = Visibility.Visible;
                    }
                });
            }
            catch { }
        }

        private void Btn_preview_play_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsData("Preview Play Button", false);
            // Setting ImageDisplayed makes the first PlayVideo call step a frame immediately.
            ImageDisplayed = true;
            PauseVideo = false;
            Btn_preview_play.Visibility = Visibility.Collapsed;
            Btn_preview_pause.Visibility = Visibility.Visible;
            PlayVideo();
        }

        private void Btn_preview_pause_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsData("Preview Pause Button", false);
            // Only the flag changes. The pending timer tick sees PauseVideo and ends the loop.
            PauseVideo = true;
            Btn_preview_pause.Visibility = Visibility.Collapsed;
            Btn_preview_play.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Advances the slider by one and reads the loader's next frame sequentially instead of
        /// seeking. The loader's read position must therefore already match the slider. Errors are
        /// ignored.
        /// </summary>
        private void Btn_preview_next_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    ImageDisplayed = false;
                    int index = (int)VideoTracksGuiObj.Preview_sliderbar.Value + 1;
                    VideoTracksGuiObj.Preview_sliderbar.Value = index;
                    VideoTracksGuiObj.Starting_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(index, videoLoaderObj.GetFPS()));
                    ShowVideo(videoLoaderObj.GetNextFrame(), index);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }

        /// <summary>
        /// Steps back by one and seeks with GetFrame through ReAdjustClipFrameNumber, since
        /// sequential reading cannot go backwards. Errors are ignored.
        /// </summary>
        private void Btn_preview_back_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = (int)VideoTracksGuiObj.Preview_sliderbar.Value - 1;
                VideoTracksGuiObj.Preview_sliderbar.Value = index;
                VideoTracksGuiObj.Starting_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(index, videoLoaderObj.GetFPS()));
                ShowVideo(videoLoaderObj.GetFrame(ReAdjustClipFrameNumber(index)), index);
            }
            catch { }
        }

        /// <summary>
        /// Pauses preview and clears ExportURL. If manual blur or unblur regions exist and the user
        /// confirms, it clears them and redraws the current frame without them.
        /// </summary>
        private void Btn_preview_refresh_Click(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                PauseVideo = true;
                Btn_preview_pause.Visibility = Visibility.Collapsed;
                Btn_preview_play.Visibility = Visibility.Visible;
                ExportThreadStarted = true;
                if (exportVideoObj != null)
                {
                    ExportURL = string.Empty;                    
                    if (exportVideoObj.ManualBlurObj.Count > 0)
                    {
                        if (CustomMessageBox("Clear", "Do you want to clear Manual Blur / Unblur ?", 4))
                        {
                            exportVideoObj.ResetManualBlur();
                            int index = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                            ShowVideo(videoLoaderObj.GetFrame(ReAdjustClipFrameNumber(index)), index);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Asks for a single video file and loads it with the given status. Cancelling does
        /// nothing, and a load failure shows an error box.
        /// </summary>
        private void ImportVideo(int status)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Select Video File",
                Filter = "All|*.avi;*.mp4;*.mkv;*.VOB;*.cva;*.mov;*.asf;| avi|*.avi;|mp4|*.mp4;|mkv|*.mkv;|vob|*.VOB;|cva|*.cva;|mov|*.mov;|asf|*.asf;",
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    AnalyticsData("Import File", false);
                    LoadVideoFileSlot(openFileDialog.FileName, status);
                }
                catch (Exception)
                {
                    CustomMessageBox("Error", "Unable to open video file", 0, true);
                }
            }
        }

        private void ImportVideoSlot(object sender, MouseButtonEventArgs e)
        {
            // Both import triggers pass status 0. Recordings use 2.
            ImportVideo(0);
        }

        private void Btn_SelectVideo_Click(object sender, RoutedEventArgs e)
        {
            ImportVideo(0);
        }

        /// <summary>
        /// Receives the finished recording's path on the UI thread and loads it as type 2.
        /// Window_Closing later deletes this file if its name ends with "tmp.avi".
        /// </summary>
        private void RecordedVideoCompleteSlot(String url)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    AnalyticsData("Screen Recording", false);
                    //File path returned by Recorder
                    TempRecorderFilename = url;
                    LoadVideoFileSlot(TempRecorderFilename, 2);
                });
            }
            catch { }
        }

        private void TrackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // The overlay is kept while the left button is held, so a drag leaving the panel does
            // not lose its rectangle.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                VideoTracksGuiObj.trackCanvas.Children.Clear();
            }
        }

        //For any Mouse Movement
        private void TrackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // The panel's offset within the root grid is subtracted from the cursor position
            // relative to the window. This gives panel-relative coordinates.
            Point tmpPoint = VideoTracksGuiObj.trackPanel.TranslatePoint(new Point(), mainGrid);//mainGrid is root of window
            Vector vectorPoint = e.GetPosition(this) - tmpPoint;
            // Width and height are measured from the drag origin set in TrackPanel_MouseDown.
            int width = (int)vectorPoint.X - trackPositionRect.Left;
            int height = (int)vectorPoint.Y - trackPositionRect.Top;
            if (e.LeftButton == MouseButtonState.Pressed && tmpSelectObj.StartNewTrack && trackingObj.circle_track_enable.IsChecked == false)
            {
                // Only positive sizes are drawn, which means dragging right and down from a
                // non-negative origin. Any other drag leaves the previous rectangle in place.
                if (vectorPoint.X > -1 && vectorPoint.Y > -1 && width > 0 && height > 0 && trackPositionRect.Left > -1 && trackPositionRect.Top > -1)
                {
                    trackPositionRect = new OpenCvSharp.Rect(trackPositionRect.Left, trackPositionRect.Top, width, height);
                    Rectangle rect = new Rectangle
                    {
                        Stroke = new SolidColorBrush(Colors.White),
                        Width = trackPositionRect.Width,
                        Height = trackPositionRect.Height
                    };
                    Canvas.SetLeft(rect, trackPositionRect.Left);
                    Canvas.SetTop(rect, trackPositionRect.Top);

                    // The canvas holds one shape at a time, so it is cleared before the new one is
                    // added.
                    VideoTracksGuiObj.trackCanvas.Children.Clear();
                    VideoTracksGuiObj.trackCanvas.Children.Add(rect);
                }
            }
            else if (tmpSelectObj.StartNewTrack)
            {
                if (trackingObj.circle_track_enable.IsChecked == true)
                {
                    if (vectorPoint.X > -1 && vectorPoint.Y > -1)
                    {

                        // In circle mode the preview follows the cursor without a button press.
                        // Its diameter is canvas width × radius ÷ CoordinateResizeWidth × 2. A
                        // canvas width of 800, radius 20 and CoordinateResizeWidth 400 give 80
                        // pixels, centred on the cursor.
                        double canvasSize = VideoTracksGuiObj.trackCanvas.ActualWidth;
                        Ellipse circle = new Ellipse
                        {
                            Width = canvasSize * trackingObj.radius_slider.Value / CoordinateResizeWidth * 2,
                            Height = canvasSize * trackingObj.radius_slider.Value / CoordinateResizeWidth * 2,
                            Stroke = System.Windows.Media.Brushes.White,
                            StrokeThickness = 2
                        };

                        Canvas.SetLeft(circle, vectorPoint.X - circle.Width / 2);
                        Canvas.SetTop(circle, vectorPoint.Y - (circle.Width / 2));

                        VideoTracksGuiObj.trackCanvas.Children.Clear();
                        VideoTracksGuiObj.trackCanvas.Children.Add(circle);
                        // The origin is kept, and the cursor offset from it becomes the size.
                        trackPositionRect = new OpenCvSharp.Rect(trackPositionRect.Left, trackPositionRect.Top, width, height);
                    }
                }
            }
        }

        //For mouse down and hold
        private void TrackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left press while a new track is pending starts a drag. The origin is set to the
            // panel-relative cursor point with zero size, and only for non-negative coordinates.
            if (e.LeftButton == MouseButtonState.Pressed && tmpSelectObj.StartNewTrack)
            {
                Point tmpPoint = VideoTracksGuiObj.trackPanel.TranslatePoint(new Point(), mainGrid);//mainGrid is root of window
                Vector vectorPoint = e.GetPosition(this) - tmpPoint;
                if (vectorPoint.X > -1 && vectorPoint.Y > -1)
                {
                    trackPositionRect = new OpenCvSharp.Rect((int)vectorPoint.X, (int)vectorPoint.Y, 0, 0);
                }
            }
        }
    }
}
