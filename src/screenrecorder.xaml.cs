/*
 * Records the primary screen to a temporary video file, then has it rewritten at the measured
 * frame rate and reports the final path. A DispatcherTimer calls DisplayDesktopImg about every 10
 * ms. While stopped, that method only previews the screenshot in ScreenImage. While recording, it
 * crops the screenshot to the selected rectangle, scales it down to at most 1024 pixels wide and
 * appends it to OutputVideo, which it opens on the first frame. Stop, or choosing to save on
 * close, releases the writer and calls RunResettingFPS, which hands both temp paths to ResetFPS on
 * a worker thread while a modal WaitingBar shows progress. When ResetFPS finishes,
 * ResetFPSCompleteSlot raises SigCompletePath and closes the window; the shared stopRecording flag
 * gates both capture and selection editing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Resources;
using System.Threading;
using Size = System.Windows.Size;
using Microsoft.Win32;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using WinForms = System.Windows.Forms;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for ScreenRecorder.xaml
    /// </summary>
    public partial class ScreenRecorder : System.Windows.Window
    {
        #region Variables

        /// <summary>
        /// True while idle; it selects preview or capture in DisplayDesktopImg and allows the
        /// selection rectangle to be edited.
        /// </summary>
        bool stopRecording;
        /// <summary>
        /// Both are -1 until the first recorded frame sets them to the written frame size, which is
        /// then passed to ResetFPS.
        /// </summary>
        int frameHeight, frameWidth;

        /// <summary>
        /// Rate the temporary file is opened with, whatever the real capture speed is.
        /// </summary>
        int fps = 15;
        /// <summary>
        /// Frames actually written divided by recorded seconds, computed in RunResettingFPS.
        /// </summary>
        int runningFps = 15;

        int framesCounter = 0;

        /// <summary>
        /// Grows by one second each time the wall-clock second changes between written frames.
        /// </summary>
        TimeSpan RecordedTime;

        DispatcherTimer playTimer = new DispatcherTimer();

        /// <summary>
        /// Last seen DateTime.Now.Second, or -1 before any recording starts.
        /// </summary>
        int Seconds;

        string ResetFPSOutputPath;
        string tmpOutputPath;
        VideoWriter OutputVideo;
        WaitingBar waitingBarObj;

        /// <summary>
        /// Selection in ScreenImage display coordinates; zero width or height means the whole
        /// screen is recorded, and a left and top of -1 mean no anchor has been set.
        /// </summary>
        OpenCvSharp.Rect RecordPositionRect;
        ResetFPS ResetFPSObj;
        Thread ResetFPSObjThread;


        #endregion Variables


        public delegate void CompleteEvent(string path);
        /// <summary>
        /// The empty delegate default means the event is never null, even with no subscribers.
        /// </summary>
        public event CompleteEvent SigCompletePath = delegate { };


        /// <summary>
        /// Initializes the screen recorder
        /// </summary>
        public ScreenRecorder()
        {
            InitializeComponent();

            frameWidth = -1;
            frameHeight = -1;
            Seconds = -1;

            stopRecording = true;

            fps = 15;
            runningFps = 15;

            framesCounter = 0;

            RecordedTime = new TimeSpan(0, 0, 0);
            RecordPositionRect = new OpenCvSharp.Rect(-1, -1, 0, 0);

            ResetFPSObj = new ResetFPS();
            ResetFPSObj.SigResetCompleted += ResetFPSCompleteSlot;
            ResetFPSObj.SigExportPercent += WaitPercentSlot;

            ResetFPSObjThread = null;
            OutputVideo = new VideoWriter();

            // Both temp files are placed next to the executable and named from the current time;
            // the suffix 1-tmp marks the raw capture and 2-tmp the re-timed output.
            tmpOutputPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/" + DateTime.Now.ToString("dd-MM-yyyy dd_HH_mm_ss") + "1-tmp.avi";
            ResetFPSOutputPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/" + DateTime.Now.ToString("dd-MM-yyyy dd_HH_mm_ss") + "2-tmp.avi";

            // stopRecording is true here, so this only shows an initial still image and writes
            // nothing.
            DisplayDesktopImg();
        }

        private void RunResettingFPS()
        {
            // Integer division: 100 frames over 7 seconds gives 14 fps. A recording shorter than a
            // second is treated as 1 second, so it avoids division by zero and uses the frame
            // count as the rate.
            int Secs = (int)RecordedTime.TotalSeconds;
            if (Secs == 0)
            {
                Secs = 1;
            }

            runningFps = framesCounter / Secs;

            waitingBarObj = new WaitingBar();
            waitingBarObj.SetWindowTitle("Saving File...");
            waitingBarObj.Reset();
            // Closing the bar also ends in the completion slot, which stops ResetFPS and closes
            // this window without raising SigCompletePath.
            waitingBarObj.SigCloseWaitingBar += ResetFPSCompleteSlot;
            // A previous run is only told to stop; it is not waited for.
            if (ResetFPSObjThread != null && ResetFPSObjThread.IsAlive)
            {
                ResetFPSObj.StopThread = true;
            }

            // The writer is released first so the temp file is finished before ResetFPS reads it.
            if (OutputVideo.IsOpened())
            {
                OutputVideo.Release();
            }

            // Arguments: frame count, measured rate, frame size, destination path, then the raw
            // capture path.
            ResetFPSObj.SetParameters(framesCounter, runningFps, frameWidth, frameHeight, ResetFPSOutputPath, tmpOutputPath);
            ResetFPSObjThread = new Thread(ResetFPSObj.Run);
            ResetFPSObjThread.Start();
            // ShowDialog blocks here until the bar closes; progress and completion arrive from the
            // worker and reach the UI through Dispatcher.Invoke in the slots.
            waitingBarObj.ShowDialog();
        }

        /// <summary>
        /// Stops capture, signals the worker and unsubscribes from ResetFPS and the waiting bar
        /// before releasing the writer, so later events from either no longer reach this window.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (playTimer != null)
                playTimer.Stop();

            if (ResetFPSObjThread != null && ResetFPSObjThread.IsAlive)
            {
                ResetFPSObj.StopThread = true;
            }

            if (ResetFPSObj != null)
            {
                ResetFPSObj.SigResetCompleted -= ResetFPSCompleteSlot;
                ResetFPSObj.SigExportPercent -= WaitPercentSlot;
            }
            if (waitingBarObj != null)
            {
                waitingBarObj.SigCloseWaitingBar -= ResetFPSCompleteSlot;
                waitingBarObj.Close();
            }

            stopRecording = true;
            Thread.Sleep(100);

            if (OutputVideo.IsOpened())
            {
                OutputVideo.Release();
            }
        }
        /// <summary>
        /// Runs on the worker thread and marshals progress to the UI thread; the cast assumes
        /// ResetFPS always sends UpdateEventArgs.
        /// </summary>
        private void WaitPercentSlot(Object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (waitingBarObj != null)
                {
                    ResetFPS.UpdateEventArgs arg = (ResetFPS.UpdateEventArgs)e;
                    waitingBarObj.WaitPercentSlot(arg.Data);
                }
            });
        }
        private void ExportCancelSlot(Object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (waitingBarObj != null)
                    {
                        waitingBarObj.SigCloseWaitingBar -= ExportCancelSlot;
                        waitingBarObj = null;
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles both normal completion and closing of the waiting bar; only completion, raised by
        /// ResetFPS, reports the path. Any exception, including one from a SigCompletePath
        /// subscriber, is swallowed.
        /// </summary>
        private void ResetFPSCompleteSlot(Object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    stopRecording = true;

                    ResetFPSObj.StopThread = true;
                    if (OutputVideo.IsOpened())
                    {
                        OutputVideo.Release();
                    }
                    // Only ResetFPS as sender reports the output path; a sender of the waiting
                    // bar, which closed early, does not.
                    if (sender == ResetFPSObj)
                    {
                        SigCompletePath?.Invoke(ResetFPSOutputPath);
                    }
                    // Closing runs OnWindowClosing, which repeats the cleanup and closes the
                    // waiting bar.
                    this.Close();
                });
            }
            catch
            {
            }
        }


        private void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            // A frame size of -1 and a released writer make the first tick reopen the file at the
            // current crop size.
            frameWidth = -1;
            frameHeight = -1;

            stopRecording = false;
            framesCounter = 0;

            RecordedTime = new TimeSpan(0, 0, 0);

            if (OutputVideo != null && OutputVideo.IsOpened())
            {
                OutputVideo.Release();
            }

            // Removing the handler before adding it keeps a single subscription across repeated
            // starts.
            playTimer.Tick -= DisplayDesktopImgEvent;
            playTimer.Tick += DisplayDesktopImgEvent;
            // 10 ms is only a request; the achieved rate depends on capture cost, which is why
            // runningFps is measured afterward.
            playTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            playTimer.Start();

            // Seeding with the current second makes the first recorded second count when the clock
            // second next changes.
            Seconds = DateTime.Now.Second;

            Btn_Start.Visibility = Visibility.Collapsed;
            Btn_Stop.Visibility = Visibility.Visible;
        }
        private void Btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            stopRecording = true;
            Btn_Start.Visibility = Visibility.Visible;
            Btn_Stop.Visibility = Visibility.Collapsed;
            Thread.Sleep(100);
            playTimer.Stop();

            // The writer is open only if at least one frame opened the file; otherwise Stop only
            // halts the timer and nothing is saved.
            if (OutputVideo != null && OutputVideo.IsOpened())
            {
                OutputVideo.Release();
                RunResettingFPS();
            }
        }

        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        /// <summary>
        /// Shrinks the window to zero size, takes a fresh screenshot, then restores the previous
        /// actual size.
        /// </summary>
        private void Refresh()
        {
            double OldWidth = ActualWidth;
            double OldHeight = ActualHeight;

            Width = 0; Height = 0;
            DisplayDesktopImg();

            Width = OldWidth;
            Height = OldHeight;
        }
        /// <summary>
        /// While recording, Yes stops capture and re-times the file, and completion then closes the
        /// window; No releases the writer and closes without raising SigCompletePath.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (!stopRecording)
            {
                if (WinForms.MessageBox.Show("Do you want to save recording ?", "Unsaved Recording", WinForms.MessageBoxButtons.YesNo, WinForms.MessageBoxIcon.Question) == WinForms.DialogResult.Yes)
                {
                    // As Stop does: no tick may reopen the temp file while it is re-timed.
                    stopRecording = true;
                    playTimer.Stop();
                    RunResettingFPS();
                }
                else
                {
                    if (OutputVideo.IsOpened())
                    {
                        OutputVideo.Release();
                    }
                    this.Close();
                }
            }
            else
            {
                if (OutputVideo.IsOpened())
                {
                    OutputVideo.Release();
                }
                this.Close();
            }
        }


        /// <summary>
        /// Captures the desktop image
        /// </summary>
        private void DisplayDesktopImgEvent(object sender, EventArgs e)
        {
            DisplayDesktopImg();
        }

        /// <summary>
        /// Captures the desktop image
        /// </summary>
        private void DisplayDesktopImg()
        {
            try
            {
                using Bitmap desktopImg = new Bitmap(WinForms.Screen.PrimaryScreen.Bounds.Width, WinForms.Screen.PrimaryScreen.Bounds.Height);

                using Graphics graphics1 = Graphics.FromImage(desktopImg);

                // Copies the whole primary screen, starting at its origin, into the bitmap.
                graphics1.CopyFromScreen(0, 0, 0, 0, desktopImg.Size);


                RecordingTime.Content = "Recorded: " + RecordedTime.ToString();

                if (stopRecording == true)
                {
                    // While idle the screenshot is only shown as a preview.
                    ScreenImage.Source = CONSTANTS.ImageSourceForBitmap(desktopImg);
                }
                else
                {
                    //Convert screen shot to Mat Format
                    Mat captureimg = BitmapConverter.ToMat(desktopImg);
                    if (!captureimg.Empty())
                    {
                        if (RecordPositionRect.Width > 0 && RecordPositionRect.Height > 0)
                        {
                            int offsetX = 0;
                            int offsetY = 0;
                            OpenCvSharp.Rect r = RecordPositionRect;

                            if (ScreenImage.ActualWidth > 0 && ScreenImage.ActualHeight > 0)
                            {
                                // This maps display coordinates to screen pixels. For example,
                                // with a 1920-pixel screen shown 960 wide, a selection X of 100
                                // becomes 200.
                                r.X = (int)Math.Round((RecordPositionRect.X - offsetX) * desktopImg.Width / ScreenImage.ActualWidth);
                                r.Y = (int)Math.Round((RecordPositionRect.Y - offsetY) * desktopImg.Height / ScreenImage.ActualHeight);
                                r.Width = (int)Math.Round((RecordPositionRect.Width) * desktopImg.Width / ScreenImage.ActualWidth);
                                r.Height = (int)Math.Round((RecordPositionRect.Height) * desktopImg.Height / ScreenImage.ActualHeight);
                            }

                            // The cropped Mat replaces captureimg, and the full-frame Mat is
                            // disposed.
                            Mat wholeimg = captureimg;
                            captureimg = new Mat(wholeimg, r);
                            wholeimg.Dispose();
                        }

                        // Example: a 1920x1080 frame gives a ratio of about 0.533 and becomes
                        // 1024x576.
                        if (captureimg.Width > 1024)
                        {
                            int w = captureimg.Width;
                            int h = captureimg.Height;
                            double ratio = 1024.0 / w;
                            int w1 = (int)Math.Round(ratio * w);
                            int h1 = (int)Math.Round(ratio * h);

                            Cv2.Resize(captureimg, captureimg, new OpenCvSharp.Size(w1, h1), 0, 0, InterpolationFlags.Lanczos4);
                        }


                        // The writer takes its size from the first recorded frame. Later frames
                        // keep that size because the selection cannot be edited while recording.
                        if (!OutputVideo.IsOpened())
                        {
                            frameWidth = captureimg.Width;
                            frameHeight = captureimg.Height;

                            if (frameWidth != 0 && frameHeight != 0)
                            {
                                if (!OutputVideo.Open(tmpOutputPath, VideoWriter.FourCC('X', 'V', 'I', 'D'), fps, new OpenCvSharp.Size(frameWidth, frameHeight), true))
                                {
                                    // Recording stops before the message, so no later tick opens another.
                                    stopRecording = true;
                                    playTimer.Stop();
                                    Btn_Start.Visibility = Visibility.Visible;
                                    Btn_Stop.Visibility = Visibility.Collapsed;
                                    captureimg.Dispose();
                                    WinForms.MessageBox.Show("Don't have the permission to write file", "Error", WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Error);
                                    return;
                                }
                            }
                        }

                        using Mat dst = new Mat();
                        // The screenshot has four channels, and the writer, opened for color, is
                        // given three.
                        Cv2.CvtColor(captureimg, dst, ColorConversionCodes.BGRA2BGR);
                        OutputVideo.Write(dst);
                        Cv2.WaitKey(1);

                        framesCounter++;

                        // Counts distinct wall-clock seconds in which a frame was written; a stall
                        // of several seconds between ticks adds only one.
                        if (this.Seconds != DateTime.Now.Second)
                        {
                            this.Seconds = DateTime.Now.Second;
                            RecordedTime = RecordedTime.Add(new TimeSpan(0, 0, 1));
                        }
                    }
                    captureimg.Dispose();
                }
            }
            catch (Exception msg)
            {
                // Any capture error stops recording and the timer and restores the Start button.
                MessageBox.Show(msg.Message.ToString());
                stopRecording = true;
                Btn_Start.Visibility = Visibility.Visible;
                Btn_Stop.Visibility = Visibility.Collapsed;
                Thread.Sleep(100);
                playTimer.Stop();
            }
        }
        /// <summary>
        /// A left press while idle sets a new zero-size anchor relative to ScreenImage; a right
        /// press while idle clears the selection and its overlay and refreshes the preview.
        /// </summary>
        public void ScreenImageCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The selection is fixed while recording, since the writer's frame size is.
            if (e.LeftButton == MouseButtonState.Pressed && stopRecording)
            {
                System.Windows.Point diff = ScreenImage.TranslatePoint(default(System.Windows.Point), mainGrid);
                System.Windows.Vector position = e.GetPosition(this) - diff;

                if (position.X > -1 && position.Y > -1)
                {
                    RecordPositionRect = new OpenCvSharp.Rect((int)(position.X), (int)(position.Y), 0, 0);
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                if (stopRecording)
                {
                    RecordPositionRect = new OpenCvSharp.Rect(-1, -1, 0, 0);

                    ScreenImageCanvas.Children.Clear();
                    Refresh();
                }
            }
        }
        public void ScreenImageCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point diff = ScreenImage.TranslatePoint(default(System.Windows.Point), mainGrid);
            System.Windows.Vector position = e.GetPosition(this) - diff;

            // Only dragging down and to the right of the anchor grows the selection; each move
            // replaces the single overlay rectangle on the canvas.
            int diffx = (int)position.X - RecordPositionRect.Left;
            int diffy = (int)position.Y - RecordPositionRect.Top;

            if (e.LeftButton == MouseButtonState.Pressed && stopRecording)
            {
                if (position.X > -1 && position.Y > -1)
                {
                    if (diffx > 0 && diffy > 0)
                    {
                        if (RecordPositionRect.Left > -1 && RecordPositionRect.Top > -1)
                        {
                            RecordPositionRect = new OpenCvSharp.Rect(RecordPositionRect.Left, RecordPositionRect.Top, (diffx), (diffy));

                            System.Windows.Shapes.Rectangle recorder = new System.Windows.Shapes.Rectangle
                            {
                                Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(246, 143, 42)),
                                Stroke = new SolidColorBrush(Colors.White),
                                Opacity = 0.5,
                                Width = RecordPositionRect.Width,
                                Height = RecordPositionRect.Height
                            };

                            Canvas.SetLeft(recorder, RecordPositionRect.Left);
                            Canvas.SetTop(recorder, RecordPositionRect.Top);

                            ScreenImageCanvas.Children.Clear();
                            ScreenImageCanvas.Children.Add(recorder);
                        }
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Topmost = false;
        }
    }
}
