/*
 * Turns mouse input on the track and preview canvases into per-frame edits and drives the preview
 * and export flow. A track being built lives in tmpSelectObj as circle centres or rectangles keyed
 * by frame number, with FramePositions recording the frames entered. The user can add to it, undo,
 * save, clear or reload it. Blur and erase brush points are stored per frame in
 * exportVideoObj.ManualBlurObj. Canvas points are scaled into frame coordinates by
 * CoordinateResizeWidth/Height divided by the canvas's actual size. Export checks the licence and
 * maps status codes to alerts, then runs exportVideoObj.Run on a worker thread while a modal
 * WaitingBar is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalbeLor {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        //TrackPanel events
        private void TrackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Set for a drag too small to record, so the slider stays on the same frame instead of
            // advancing.
            bool invalid = false;
            if (e.LeftButton == MouseButtonState.Released)
            {
                // Points are recorded only while a track is being built; NewTrackSlot sets this
                // flag, and both ClearTracks and ShowTrackSlot clear it.
                if (tmpSelectObj.StartNewTrack)
                {
                    int frameNumber = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                    double pWidth = VideoTracksGuiObj.trackCanvas.ActualWidth;
                    double pHeight = VideoTracksGuiObj.trackCanvas.ActualHeight;

                    // Scales the canvas-space selection into frame space and rounds it to whole
                    // pixels. For example, CoordinateResizeWidth 1280 with a canvas 640 wide gives
                    // a factor of 2, so canvas X 100 becomes frame X 200.
                    OpenCvSharp.Rect tmpRect = new OpenCvSharp.Rect()
                    {
                        X = (int)Math.Round((this.CoordinateResizeWidth / pWidth) * this.trackPositionRect.X, 0),
                        Y = (int)Math.Round((this.CoordinateResizeHeight / pHeight) * this.trackPositionRect.Y, 0),
                        Width = (int)Math.Round((this.CoordinateResizeWidth / pWidth) * this.trackPositionRect.Width, 0),
                        Height = (int)Math.Round((this.CoordinateResizeHeight / pHeight) * this.trackPositionRect.Height, 0)
                    };

                    int frameNumberTmp = frameNumber;

                    if (trackingObj.circle_track_enable.IsChecked == true)
                    {
                        // In circle mode the scaled top-left X/Y, which is the click point,
                        // becomes the centre, whatever the drag size. The radius comes from the
                        // slider.
                        this.tmpSelectObj.Circle_radius = (int)trackingObj.radius_slider.Value;
                        this.tmpSelectObj.ObjectCircle[frameNumberTmp] = new OpenCvSharp.Point(tmpRect.X, tmpRect.Y);
                        // FramePositions maps each frame to itself. Later code reads its values by
                        // position (ElementAt, Last) to find the most recent frames entered.
                        this.tmpSelectObj.FramePositions[frameNumberTmp] = frameNumberTmp; 
                    }
                    else
                    {
                        // case track
                        if (tmpRect.Width == 0 || tmpRect.Height == 0)
                        {
                            // A plain click has zero size, so it reuses the size of the last
                            // accepted rectangle, centred on the click. For example, a previous
                            // 40x20 and a click at (100,50) give Rect(80,40,40,20). This needs
                            // previousRectangle's X and Y to both be positive.
                            if (previousRectangle.X > 0 && previousRectangle.Y > 0)
                            {
                                OpenCvSharp.Rect rect = new OpenCvSharp.Rect(tmpRect.X - previousRectangle.Width / 2, tmpRect.Y - previousRectangle.Height / 2, previousRectangle.Width, previousRectangle.Height);
                                this.tmpSelectObj.ObjectRects[frameNumberTmp] = rect;
                                this.tmpSelectObj.FramePositions[frameNumberTmp] = frameNumberTmp;
                            }
                            else
                            {
                                // There is no earlier rectangle to copy, so the selection is
                                // reset, the overlay is cleared and the current frame is redrawn.
                                // The return leaves the slider where it is.
                                trackPositionRect = new OpenCvSharp.Rect(-1,-1,0,0);
                                VideoTracksGuiObj.trackCanvas.Children.Clear();
                                int number = (int)VideoTracksGuiObj.Preview_sliderbar.Value ;
                                this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(number)), number);
                                return;
                            }
                        }
                        else if (tmpRect.Width > 3 && tmpRect.Height > 3 )
                        {
                            // Only drags larger than 3 pixels in both frame dimensions are kept.
                            // The accepted rectangle becomes the size template for later single
                            // clicks.
                            this.tmpSelectObj.ObjectRects[frameNumberTmp] = tmpRect;
                            this.tmpSelectObj.FramePositions[frameNumberTmp] = frameNumberTmp;
                            this.previousRectangle = tmpRect;
                        }
                        else
                        {
                            // Drags of 1 to 3 pixels in a dimension are dropped without changing
                            // the track.
                            invalid = true;
                        }
                        
                    }
                    // (-1,-1,0,0) marks "no selection". The drawn rubber band is removed ready for
                    // the next frame.
                    trackPositionRect = new OpenCvSharp.Rect(-1, -1, 0, 0);
                    VideoTracksGuiObj.trackCanvas.Children.Clear();

                    // Keeps the old slider value so the code can tell whether assigning nextFrame
                    // actually changes it.
                    double sliderValue = VideoTracksGuiObj.Preview_sliderbar.Value;
                    // Advances by the frame-jump slider. For example, frame 40 with a jump of 5
                    // gives 45.
                    int nextFrame = frameNumber + (int)trackingObj.fame_jump.Value;
                    if (invalid)
                    {
                        nextFrame = frameNumber;
                    }
                    // If the current frame is earlier than the second-to-last recorded one, the
                    // user is editing back inside the track, so the slider stays put. For example,
                    // with positions 10, 20, 30 and an edit at 10, ElementAt(Count-2) is 20, and
                    // 10 < 20 keeps frame 10.
                    if (tmpSelectObj.FramePositions.Count > 1 && frameNumber < tmpSelectObj.FramePositions.Values.ElementAt<int>(tmpSelectObj.FramePositions.Count -2)) {
                        nextFrame = frameNumber;
                    }
                    // Past the end, the slider is clamped to Maximum and that last frame is shown
                    // directly.
                    if (nextFrame > (int)VideoTracksGuiObj.Preview_sliderbar.Maximum)
                    {

                        VideoTracksGuiObj.Preview_sliderbar.Value = (int)VideoTracksGuiObj.Preview_sliderbar.Maximum;
                        int number = (int)VideoTracksGuiObj.Preview_sliderbar.Maximum;
                        this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(number)), number);

                    }
                    else {
                        VideoTracksGuiObj.Preview_sliderbar.Value = nextFrame;
                        // Assigning an unchanged Value raises no WPF ValueChanged, so the frame is
                        // redrawn here explicitly in that case.
                        if (sliderValue == nextFrame) {
                            this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(nextFrame)), nextFrame);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The brush cursor is removed on leaving, unless the button is still held during a stroke.
        /// </summary>
        private void PreviewPanel_MouseLeave(object sender, MouseEventArgs e) {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                this.VideoTracksGuiObj.previewCanvas.Children.Clear();
            }
        }



        /// <summary>
        /// In blur or erase mode, a brush circle follows the pointer. It applies the brush while
        /// the button is held, or schedules an automatic advance-and-apply step in continuous mode.
        /// </summary>
        private void PreviewPanel_MouseMove(object sender, MouseEventArgs e) {
            if (this.previewObj.preview_blur_btn.IsChecked == true || this.previewObj.preview_erase_btn.IsChecked == true)
            {
                // Pointer offset from the preview panel's top-left corner. Negative components
                // mean the pointer is left of or above the panel, and the guard below skips those.
                var pPanelStart = this.VideoTracksGuiObj.previewPanel.TranslatePoint(new Point(), this.mainGrid);
                Vector v = e.GetPosition(this) - pPanelStart;
                if (v.X > -1 && v.Y > -1)
                {
                    double pWidth = this.VideoTracksGuiObj.previewCanvas.ActualWidth;
                    // Frame pixels per canvas pixel, used to map the pointer into frame
                    // coordinates.
                    double rWidth = this.CoordinateResizeWidth / pWidth;

                    double pHeight = this.VideoTracksGuiObj.previewCanvas.ActualHeight;
                    double rHeight = this.CoordinateResizeHeight / pHeight;

                    Ellipse ellipse = new Ellipse();
                    // Converts the brush radius from frame pixels to a canvas-pixel diameter. For
                    // example, a size of 20, a canvas 640 wide and a resize width of 1280 give a
                    // 20-pixel circle. Both axes use the horizontal scale, so the cursor stays
                    // round.
                    ellipse.Width = pWidth * 2 * this.previewObj.erase_size_slider.Value / this.CoordinateResizeWidth;
                    ellipse.Height = pWidth * 2 * this.previewObj.erase_size_slider.Value / this.CoordinateResizeWidth;
                    ellipse.Stroke = Brushes.White;
                    ellipse.StrokeThickness = 2;


                    // Centres the circle on the pointer. Top uses Width, which equals Height here.
                    Canvas.SetLeft(ellipse, v.X - ellipse.Width / 2);
                    Canvas.SetTop(ellipse, v.Y - ellipse.Width / 2);

                    // Only one brush cursor is kept on the canvas at a time.
                    this.VideoTracksGuiObj.previewCanvas.Children.Clear();
                    this.VideoTracksGuiObj.previewCanvas.Children.Add(ellipse);
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // The brush is applied only while the left button is held during a move.
                        this.CheckBlurPixel(new OpenCvSharp.Point(rWidth * v.X, rHeight * v.Y));
                    }
                    else if (this.previewObj.preview_continues_blur.IsChecked == true && this.ManualBlurCheck && this.ImageDisplayed)
                    {
                        // Cleared so further moves queue no more steps until ImageDisplayed is set
                        // true again. This limits pending automatic steps to one at a time.
                        this.ImageDisplayed = false;
                        // The delay is 560 minus the slider value, in milliseconds. A slider value
                        // of 280 gives 280 ms, and 400 gives 160 ms. The continuation runs off the
                        // UI thread, which is why DynamicBlurFrame marshals back through the
                        // Dispatcher.
                        System.Threading.Tasks.Task.Delay((int)(280 - (this.previewObj.dynamic_adjustment_slider.Value - 280))).ContinueWith((System.Threading.Tasks.Task t) =>
                        {
                            this.DynamicBlurFrame();
                        });

                    }
                }
            }
            else
            {
                this.VideoTracksGuiObj.previewCanvas.Children.Clear();
            }

        }

        /// <summary>
        /// One step of continuous blurring: move the preview to the next frame, then apply the
        /// brush at the pointer's current position on it.
        /// </summary>
        private void DynamicBlurFrame()
        {
            // Invoke is required because this is called from a Task continuation, and the UI
            // elements read here belong to the dispatcher thread.
            this.Dispatcher.Invoke((Action)(() =>
            {
                var pPanelStart = this.VideoTracksGuiObj.previewPanel.TranslatePoint(new Point(), this.mainGrid);
                // There are no event args here, so the live pointer position is read, relative to
                // the application's main window.
                Vector v = Mouse.GetPosition(System.Windows.Application.Current.MainWindow) - pPanelStart;
                if (v.X > -1 && v.Y > -1)
                {

                    double pWidth = this.VideoTracksGuiObj.previewCanvas.ActualWidth;
                    double rWidth = this.CoordinateResizeWidth / pWidth;

                    double pHeight = this.VideoTracksGuiObj.previewCanvas.ActualHeight;
                    double rHeight = this.CoordinateResizeHeight / pHeight;
                    // The next-frame button handler is called directly, so the brush point below
                    // is recorded against the advanced frame.
                    this.Btn_preview_next_Click(this, new RoutedEventArgs());
                    this.CheckBlurPixel(new OpenCvSharp.Point(rWidth * v.X, rHeight * v.Y));


                }
                else
                {
                    // With the pointer outside the panel, scheduling is re-armed so the next move
                    // inside can queue a step again.
                    this.ImageDisplayed = true;
                }

            }));
        }

        /// <summary>
        /// Applies the brush at the click. In continuous mode each click toggles ManualBlurCheck,
        /// which turns automatic advancing on mouse moves on or off; otherwise the flag is forced
        /// off.
        /// </summary>
        private void PreviewPanel_MouseDown(object sender, MouseEventArgs e) {
            var pPanelStart =this.VideoTracksGuiObj.previewPanel.TranslatePoint(new Point(), this.mainGrid);
            Vector v = e.GetPosition(this) - pPanelStart;
            double pWidth =this.VideoTracksGuiObj.previewCanvas.ActualWidth;
            double rWidth = this.CoordinateResizeWidth / pWidth;

            double pHeight =this.VideoTracksGuiObj.previewCanvas.ActualHeight;
            double rHeight = this.CoordinateResizeHeight / pHeight;
            // CheckBlurPixel does nothing when neither blur nor erase is selected, so this is
            // harmless in other modes.
            this.CheckBlurPixel(new OpenCvSharp.Point(rWidth * v.X, rHeight * v.Y));
            if (this.previewObj.preview_continues_blur.IsChecked == true)
            {
                this.ManualBlurCheck = !this.ManualBlurCheck;
            }
            else
            {
                this.ManualBlurCheck = false;
            }
        }

        /// <summary>
        /// Checks the blur pixel and triggers the respective blur.
        /// </summary>
        /// <param name="newPoints">The new pixel.</param>
        private void CheckBlurPixel(OpenCvSharp.Point newPoints) {
            // Marshals to the UI thread so it works from both event handlers and task
            // continuations. Blur takes precedence if both toggles are checked.
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (this.previewObj.preview_blur_btn.IsChecked == true)
                {
                    this.BlurOnPixel(newPoints);
                }
                else if (this.previewObj.preview_erase_btn.IsChecked == true)
                {
                    this.UnblurOnPixel(newPoints);
                }
            }));
        }
        /// <summary>
        /// Blurs the pixel.
        /// </summary>
        /// <param name="newPoint">The new pixel.</param>
        private void BlurOnPixel(OpenCvSharp.Point newPoint) {
            // Points are keyed by the raw slider value rather than the clip-adjusted frame number.
            int number = (int)this.VideoTracksGuiObj.Preview_sliderbar.Value;
            // Without an export object the point is not stored, but the frame is still
            // redisplayed.
            if (this.exportVideoObj != null)
            {
                // true marks a blur point; its size comes from the erase-size slider.
                ManualBlur tmp = new ManualBlur(true, (int)this.previewObj.erase_size_slider.Value, newPoint);
                // Each frame's list is created lazily on first use, and points accumulate in it.
                // Nothing in this code removes them.
                if (!this.exportVideoObj.ManualBlurObj.ContainsKey(number))
                {
                    this.exportVideoObj.ManualBlurObj[number] = new List<ManualBlur>();
                }
                this.exportVideoObj.ManualBlurObj[number].Add(tmp);
            }
            // Redisplays a clone of the last shown image for the current frame.
            this.ShowVideo(this.previousMImg.Clone(), number);
        }

        /// <summary>
        /// Unblurs on pixel.
        /// </summary>
        /// <param name="newPoint">The new pixel.</param>
        private void UnblurOnPixel(OpenCvSharp.Point newPoint)
        {
            int number = (int)this.VideoTracksGuiObj.Preview_sliderbar.Value;
            if (this.exportVideoObj != null)
            {
                // false marks an erase point, stored in the same per-frame list as blur points.
                ManualBlur tmp = new ManualBlur(false, (int)this.previewObj.erase_size_slider.Value, newPoint);
                if (!this.exportVideoObj.ManualBlurObj.ContainsKey(number))
                {
                    this.exportVideoObj.ManualBlurObj[number] = new List<ManualBlur>();
                }
                this.exportVideoObj.ManualBlurObj[number].Add(tmp);
            }
            this.ShowVideo(this.previousMImg, number);
        }
    
        /// <summary>
        /// Starts the background thread.
        /// </summary>
        private void StartBackgroundThread() {
            // Any running loader is told to stop via StopThread and joined before a new thread is
            // created. This keeps only one thread running videoLoaderObj.Run.
            if (this.bgLoaderObjThread != null)
            {
                if (this.bgLoaderObjThread.IsAlive)
                {
                    this.videoLoaderObj.StopThread = true;
                    try
                    {
                        this.bgLoaderObjThread.Join();
                    }
                    catch (ThreadAbortException e)
                    { }
                }
            }
            this.bgLoaderObjThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.videoLoaderObj.Run));
            // Cleared before the thread starts; ExportVideo checks it to know whether the loader
            // has finished its background image.
            this.videoLoaderObj.BgImageSet = false;
            this.bgLoaderObjThread.Start();
        }

        /// <summary>
        /// Starts the preview slot.
        /// </summary>
        private void PreviewVideoSlot() {
            this.VideoTracksGuiObj.Preview_sliderbar.Minimum = 0;
            this.VideoTracksGuiObj.Preview_sliderbar.Maximum = this.videoLoaderObj.GetClipedFrames();
            // Aims for about 30 ticks. For example, Maximum 900 gives a tick every 30 frames, and
            // 1000 gives Ceiling(33.3) = 34.
            this.VideoTracksGuiObj.Preview_sliderbar.TickFrequency = Math.Ceiling((this.VideoTracksGuiObj.Preview_sliderbar.Maximum / 30));
            this.VideoTracksGuiObj.Ending_time.Content = CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(this.videoLoaderObj.GetClipedFrames(), this.videoLoaderObj.GetFPS()));
            // Frame 0 is shown explicitly, since the value may already have been 0 and raise no
            // change.
            this.VideoTracksGuiObj.Preview_sliderbar.Value = 0;
            int number = (int)this.VideoTracksGuiObj.Preview_sliderbar.Value;
            this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(number)), number);

        }

       

        /// <summary>
        /// Exports the video.
        /// </summary>
        private void ExportVideo() {
            // The full path runs only when the loader's background is ready, an export was
            // requested and the export object exists. Otherwise, if export was requested, the else
            // branch shows a waiting dialog.
            if (this.videoLoaderObj != null && this.videoLoaderObj.BgImageSet && this.ExportThreadStarted && this.exportVideoObj != null)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // An empty ExportURL only resets the preview to frame 0 instead of exporting.
                    if (string.IsNullOrEmpty(this.ExportURL))
                    {
                        PreviewVideoSlot();
                    }
                    else
                    {
                        if (this.waitingBarObj != null)
                        {
                            this.waitingBarObj.Close();
                        }
                        // Saves settings, then derives totalDuration as the clip ending divided by
                        // 60, rounded up. For example, 150 gives 3.
                        this.SaveSettings(false);
                        int totalDuration = (int)Math.Ceiling((float)this.videoLoaderObj.GetClipEnding() / 60);
                        string offLicenseKey = this.CreditVerificationObj.GetOfflineLicenceKey().Trim();

                        // A licence key takes the online check path. Without one, an offline key
                        // is verified locally, and with neither, the sign-up panel and an error
                        // are shown.
                        if (!string.IsNullOrEmpty(this.CreditVerificationObj.GetLicenceKey()))
                        {
                            // An empty generated key aborts with an error message before any
                            // communication thread starts.
                            string encryptKeyChar = this.GenerateProductKey(1, totalDuration, "", "");

                            if (!string.IsNullOrEmpty(encryptKeyChar))
                            {
                                // waitingState is passed to CommunicationObj and is false whenever
                                // an offline key is also present.
                                bool waitingState = true;
                                if (!string.IsNullOrEmpty(offLicenseKey))
                                {
                                    waitingState = false;
                                }

                                // Closing this bar raises SigCloseWaitingBar, which runs
                                // ExportCancelSlot.
                                this.waitingBarObj = new WaitingBar();
                                this.waitingBarObj.SigCloseWaitingBar += this.ExportCancelSlot;
                                this.waitingBarObj.SetWindowTitle("Please wait...");
                                this.waitingBarObj.SetWaiting();
                                this.CommunicationObj.SetParameters(encryptKeyChar, 1, waitingState, this.ProxySettingsStructObj);
                                this.CommObjThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.CommunicationObj.Run));
                                // The worker is started before ShowDialog, because ShowDialog
                                // blocks this call until the bar is closed.
                                this.CommObjThread.Start();

                                this.waitingBarObj.ShowDialog();
                            }
                            else
                            {
                                this.CustomMessageBox("Error", "Code # 2", 0, true);
                            }

                        }
                        else if (!string.IsNullOrEmpty(offLicenseKey))
                        {
                            // Filled by VerifyOfflineLicenseKey through ref and passed on as the
                            // status for StartExportThread.
                            int statusResponse = 0;

                            if (this.VerifyOfflineLicenseKey(ref statusResponse))
                            {
                                this.StartExportThread(statusResponse);
                            }
                            else
                            {
                                // If offline verification fails, the offline panel is shown unless
                                // the credit window is already visible.
                                if (!this.CreditVerificationObj.IsVisible)
                                {
                                    this.CreditVerificationObj.SetOfflineVisible();
                                }
                            }

                        }
                        else
                        {
                            if (!this.CreditVerificationObj.IsVisible)
                            {
                                this.CreditVerificationObj.SetSignUpVisible();
                            }
                            this.CustomMessageBox("Error", "Code # 1", 0, true);
                        }
                    }
                }));
            }
            else if (this.videoLoaderObj != null && this.ExportThreadStarted)
            {
                // Reached when export was requested but setup is incomplete. Any old bar is
                // replaced by a fresh one wired to ExportCancelSlot.
                if (this.waitingBarObj != null)
                {
                    this.waitingBarObj.Close();
                }
                this.waitingBarObj = new WaitingBar();
                this.waitingBarObj.SigCloseWaitingBar += this.ExportCancelSlot;

                // While the background image is not ready, the bar shows an indefinite wait.
                // Otherwise it is titled for preview or export and reset.
                if (!this.videoLoaderObj.BgImageSet)
                {
                    this.waitingBarObj.SetWindowTitle("Please Wait...");
                    this.waitingBarObj.SetWaiting();
                }
                else {
                    if (string.IsNullOrEmpty(this.ExportURL))
                    {
                        this.waitingBarObj.SetWindowTitle("Preview Video...");
                        this.ExportURL = "";
                    }
                    else
                    {
                        this.waitingBarObj.SetWindowTitle("Exporting Video...");
                    }
                    this.waitingBarObj.Reset();
                }
                // Modal; this returns only once the bar is closed.
                this.waitingBarObj.ShowDialog();
            }
            
        }

        /// <summary>
        /// Starts the export thread.
        /// </summary>
        /// <param name="statusBit">The status response code.</param>
        private void StartExportThread(int statusBit) {
            // Only statuses 3 and 5 start processing, and 5 also logs the trial event and shows
            // the trial notice first. Every other status is reported through CommResponseAlerts,
            // and any waiting bar is closed.
            this.AnalyticsData("Start Exporting", false);
            if (statusBit == 3 || statusBit == 5)
            {
                if (statusBit == 5)
                {
                    this.AnalyticsData("Trail Version", false);
                    this.CommResponseAlerts(5);
                }
                this.StartVideoProcess(statusBit, false);
            }
            else
            {
                this.CommResponseAlerts(statusBit);
                if (this.waitingBarObj != null)
                {
                    this.waitingBarObj.Close();
                }
            }
        }

        /// <summary>
        /// Starts the video process and the export tasks.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        private void StartVideoProcess(int statusCode, Boolean _unprocessed)
        {
            // Any earlier bar is closed and dropped first, so this method decides whether a new
            // one appears.
            if (this.waitingBarObj != null)
            {
                this.waitingBarObj.Close();
                this.waitingBarObj = null;
            }
            // When no export is flagged as started, a still-running export thread is asked to stop
            // and joined, and no bar is created, so the ShowDialog at the end is skipped. When it
            // is flagged, a new progress bar is prepared instead.
            if (!this.ExportThreadStarted)
            {
                if (this.exportVideoObjThread != null)
                {
                    if (this.exportVideoObjThread.IsAlive)
                    {
                        this.exportVideoObj.StopThread = true;
                        try
                        {
                            this.exportVideoObjThread.Join();
                        }
                        catch (ThreadAbortException e)
                        { }
                        catch { }
                    }
                }
            }
            else
            {
                this.waitingBarObj = new WaitingBar();
                this.waitingBarObj.SigCloseWaitingBar += this.ExportCancelSlot;
                if (string.IsNullOrEmpty(this.ExportURL))
                {
                    this.waitingBarObj.SetWindowTitle("Preview Video...");
                }
                else
                {
                    this.waitingBarObj.SetWindowTitle("Exporting Video...");
                }
                this.waitingBarObj.Reset();
            }
            // Hands the clip range, FPS, background model, tracking options, saved tracks, blur
            // settings, status code and the _unprocessed flag to the export object. This must
            // happen before its thread starts. The codec string is passed as given.
            this.exportVideoObj.SetParameters(this.ImportURL, this.ExportURL, this.videoLoaderObj.StartingTime, this.videoLoaderObj.GetClipedFrames(), this.videoLoaderObj.GetFPS(), this.videoLoaderObj.BackgroundModel,
                        this.trackingObj.inverse_track_check.IsChecked.Value, this.trackingObj.full_screen_track_check.IsChecked.Value,
                        this.previewObj.full_body_check.IsChecked.Value, this.videoLoaderObj.Process_width, this.videoLoaderObj.Process_height, this.videoLoaderObj.GetExpectedFrames(), this.trackingObj.SelectedObjList, (int)this.previewObj.blur_size_slider.Value, (int)this.previewObj.degree_of_blur_slider.Value, statusCode, _unprocessed,"XVID");

            // A new thread is created on every call, running exportVideoObj.Run.
            this.exportVideoObjThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.exportVideoObj.Run));
            this.exportVideoObjThread.Start();

            // The dialog opens after the thread starts, so export runs while it is shown, and this
            // call returns when the bar closes.
            if (this.waitingBarObj != null)
            {
                this.waitingBarObj.ShowDialog();
            }
        }

        /// <summary>
        /// Commands the response alerts.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        private void CommResponseAlerts(int statusCode) {
            // Maps status codes to user messages. Calls passing 4 are used as yes/no questions
            // whose result triggers a follow-up: buying credits, updating, or retrying
            // verification. -4 only opens sign-up, 8 also opens sign-in, and any unlisted code
            // falls through to "Invalid Server Response".
            if (statusCode == 4)
            {
                this.CustomMessageBox("Error", "Your device is not activated.\nPlease contact at support@vendor.example", 0, true);
            }
            else if (statusCode == -11)
            {
                this.CustomMessageBox("Error", "Invalid Product key.\nPlease contact at support@vendor.example", 0, true);
            }
            else if (statusCode == 0 || statusCode == -1)
            {
                if (this.CustomMessageBox("Error", "You don't have enough credits to export the video, do you want to buy credits?", 4, true))
                {
                    this.OpenWebUrl(this.registerWebpageUrl);
                }
            }
            else if (statusCode == 14)
            {
                if (this.CustomMessageBox("Software Update", "A new update is avaiable, do you want to update?", 4, false))
                {
                    this.Update_Click(this, new RoutedEventArgs());
                }
            }
            else if (statusCode == 5)
            {
                this.CustomMessageBox("Trial", "You are currently using a trial version.\nVideo exports in this trial version are limited to 20 seconds, please fully activate your account to remove this restriction", 0, false);
            }
            else if (statusCode == -3)
            {
                this.CustomMessageBox("Error", "Unable to connect with the server", 0, true);
            }
            else if (statusCode == -4)
            {
                if (!this.CreditVerificationObj.IsVisible)
                {
                    this.CreditVerificationObj.SetSignUpVisible();
                }
            }
            else if (statusCode == 13)
            {
                if (this.CustomMessageBox("Error", "Unable to connect with the server!\nPlease check your internet or network firewall.\nDo you want to Retry?", 4, true))
                {
                    // Choosing Retry reruns the online licence check.
                    this.VerifyOnlineLicenseDetails();
                }
            }
            else if (statusCode == 8)
            {
                this.CustomMessageBox("Email Verification", "Please verify your email account ", 0, true);
                if (!this.CreditVerificationObj.IsVisible)
                {
                    this.CreditVerificationObj.SetSignInVisible();
                }
            }
            else if (statusCode == 11)
            {
                this.CustomMessageBox("Error", "Your licence has been expired! \nPlease contact at support@vendor.example", 0, true);
            }
            else if (statusCode == 6)
            {
                this.CustomMessageBox("Error", "Your trial version has been expired! \nPlease contact at support@vendor.example", 0, true);
            }
            else if (statusCode == -2)
            {
                this.CustomMessageBox("Error", "Unable to export the video", 0, true);
            }
            else if (statusCode == -5)
            {
                this.CustomMessageBox("Error", "Unable to update", 0, true);
            }
            else if (statusCode == 7)
            {
                this.CustomMessageBox("Update", "No new update found", 0, false);
            }
            else if (statusCode == -6)
            {
                this.CustomMessageBox("Error", "Invalid response", 0, true);
            }
            else if (statusCode == -8)
            {
                this.CustomMessageBox("Error", "Email already exist", 0, true);
            }
            else if (statusCode == -9 || statusCode == -7)
            {
                this.CustomMessageBox("Error", "Invalid credentials", 0, true);
            }
            else if (statusCode == -10)
            {
                this.CustomMessageBox("Error", "Error code 16", 0, true);
            }
            else
            {
                this.CustomMessageBox("Error", "Invalid Server Response", 0, true);
            }
        }

        /// <summary>
        /// ClearTracks sets StartNewTrack to false, so the flag must be set after it.
        /// </summary>
        private void NewTrackSlot(object sender, EventArgs e) {
            this.ClearTracks();
            tmpSelectObj.StartNewTrack = true;
        }

        /// <summary>
        /// Copies the current checkbox and slider settings into the temporary track, passes it to
        /// trackingObj.SaveTrack, then clears it and redraws. A track with no circles and no
        /// rectangles is rejected with an error.
        /// </summary>
        public void SaveTrackSlot(object sender, EventArgs e)
        {
            VideoTracksGuiObj.Preview_sliderbar.IsEnabled = true;
            if (tmpSelectObj.ObjectCircle.Count > 0 || tmpSelectObj.ObjectRects.Count > 0 ) {
                tmpSelectObj.Blur_track = this.trackingObj.blur_current_track_check.IsChecked.Value;
                tmpSelectObj.Circle_radius = (int)trackingObj.radius_slider.Value;
                tmpSelectObj.Circle_track_enabled = trackingObj.circle_track_enable.IsChecked.Value;
                this.trackingObj.SaveTrack(tmpSelectObj);
                this.ClearTracks();
                int sliderValue = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(sliderValue)), sliderValue);
            }
            else {
                this.CustomMessageBox("Error", "No track found", 0, true);
            }
        }

        /// <summary>
        /// The checkbox picks whether circles or rectangles are undone. If the preview is past the
        /// last frame entered, that last entry is removed and the slider jumps back to it.
        /// Otherwise the entry at the current frame is removed, which does nothing if none exists.
        /// </summary>
        private void UndoTrackSlot(object sender, EventArgs e) 
        {
            int previewFrame = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
            if (trackingObj.circle_track_enable.IsChecked == true && tmpSelectObj.ObjectCircle.Count > 0)
            {
                // The last value in FramePositions is the frame most recently added.
                int lastelement = tmpSelectObj.FramePositions.Values.Last<int>();
                if (previewFrame > lastelement)
                {
                    tmpSelectObj.ObjectCircle.Remove(lastelement);
                    tmpSelectObj.FramePositions.Remove(lastelement);

                    int currentFrame = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                    VideoTracksGuiObj.Preview_sliderbar.Value = lastelement;
                    // For example, with positions 10 and 20 while viewing 25, entry 20 is removed
                    // and the slider moves to 20. The frame is redrawn here only if the value did
                    // not change.
                    if (currentFrame == (int)VideoTracksGuiObj.Preview_sliderbar.Value) {
                        this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(currentFrame)), currentFrame);
                    }
                }
                else {
                    tmpSelectObj.ObjectCircle.Remove(previewFrame);
                    tmpSelectObj.FramePositions.Remove(previewFrame);
                    this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(previewFrame)), previewFrame);
                }  
            }
            else if (trackingObj.circle_track_enable.IsChecked == false && tmpSelectObj.ObjectRects.Count > 0)
            {
                int lastelement = tmpSelectObj.FramePositions.Values.Last<int>();
                if (previewFrame > lastelement) 
                {
                    tmpSelectObj.ObjectRects.Remove(lastelement);
                    tmpSelectObj.FramePositions.Remove(lastelement);

                    if (tmpSelectObj.ObjectRects.Count > 0) 
                    {
                        // previousRectangle is restored to the last remaining rectangle, so single
                        // clicks copy its size. If none remain, it keeps the removed one.
                        previousRectangle = tmpSelectObj.ObjectRects.Values.Last<OpenCvSharp.Rect>();
                    }

                    int currentFrame = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                    VideoTracksGuiObj.Preview_sliderbar.Value = lastelement;
                    if (currentFrame == (int)VideoTracksGuiObj.Preview_sliderbar.Value)
                    {
                        this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(currentFrame)), currentFrame);
                    }
                }
                else {
                    tmpSelectObj.ObjectRects.Remove(previewFrame);
                    tmpSelectObj.FramePositions.Remove(previewFrame);
                    if (tmpSelectObj.ObjectRects.Count > 0)
                    {
                        previousRectangle = tmpSelectObj.ObjectRects.Values.Last<OpenCvSharp.Rect>();
                    }
                    this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(previewFrame)), previewFrame);
                }  
            }
        }

        private void ClearTrackSlot( object sender, EventArgs e)
        {
            // Drops the temporary track and redraws the current frame without the overlay.
            this.ClearTracks();
            int sliderValue = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
            this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(sliderValue)), sliderValue);
        }

        //track selected track
        private void ShowTrackSlot(object sender, EventArgs e)
        {
            this.ClearTracks();
            // Rebuilds tmpSelectObj from the saved track selected in the table, then syncs the
            // checkboxes and radius slider to it.
            tmpSelectObj = new StructSelectObject(this.trackingObj.SelectedObjList[this.trackingObj.tracks_table.SelectedIndex]);
            this.trackingObj.circle_track_enable.IsChecked = tmpSelectObj.Circle_track_enabled;
            if(this.trackingObj.circle_track_enable.IsChecked == false) 
            {
                this.trackingObj.rect_track_enable.IsChecked = true;
            }
            this.trackingObj.radius_slider.Value = tmpSelectObj.Circle_radius;
            this.trackingObj.blur_current_track_check.IsChecked = tmpSelectObj.Blur_track;
            // The loaded track is shown rather than extended, so clicks on the track panel will
            // not add points. PreviewTrackNumber is 0 here, where ClearTracks uses -1.
            tmpSelectObj.StartNewTrack = false;
            tmpSelectObj.PreviewTrackNumber = 0;

            // The first recorded frame of the track, with a negative value clamped to 0.
            int elementPositionFirst = this.tmpSelectObj.FramePositions.ElementAt<KeyValuePair<int, int>>(0).Value;
            if (elementPositionFirst < 0) 
            {
                elementPositionFirst = 0;
            }

            // If the slider is already on that frame, the frame is redrawn directly, since
            // assigning the same Value raises no change.
            if (((int)VideoTracksGuiObj.Preview_sliderbar.Value == elementPositionFirst))
            {
                int sliderValue = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(sliderValue)), sliderValue);
            }
            else {
                VideoTracksGuiObj.Preview_sliderbar.Value = elementPositionFirst;
            }
        }

        // clear tmp track
        private void ClearTracks() {
            // Resets the temporary track to defaults: a radius of 15, the blur flag taken from the
            // checkbox, PreviewTrackNumber -1 and the "no selection" marker rect. It also
            // re-enables the slider.
            tmpSelectObj.Itemname = "";
            tmpSelectObj.FramePositions.Clear();
            tmpSelectObj.ObjectCircle.Clear();
            tmpSelectObj.ObjectRects.Clear();
            tmpSelectObj.Circle_radius = 15;
            tmpSelectObj.Blur_track = this.trackingObj.blur_current_track_check.IsChecked.Value;
            tmpSelectObj.StartNewTrack = false;
            tmpSelectObj.PreviewTrackNumber = -1;
            trackPositionRect = new OpenCvSharp.Rect(-1, -1, 0, 0);
            VideoTracksGuiObj.Preview_sliderbar.IsEnabled = true;
        }

        private void ReadjustTracks() {
            // The current frame is redrawn only when currentLevel is 1; otherwise this does
            // nothing.
            if (this.currentLevel == 1) {
                int number = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                this.ShowVideo(this.videoLoaderObj.GetFrame(this.ReAdjustClipFrameNumber(number)), number);
            }
           
        }



    }
}
