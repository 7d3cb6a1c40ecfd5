/*
 * Shows the current video frame in one of two views and runs the import pipeline that feeds those
 * views. At level 1, ShowVideo draws the object's keyframe path on a canvas over the frame. It
 * also draws the selection shape at the current frame, placed between the keyframes on either
 * side. At level 2 it shows a blurred preview built from a per-frame mask. In every case it keeps
 * a clone of the source frame in previousMImg. On import, a file can go through avprobe for size
 * and audio, then through avconv for re-encoding and optional WAV extraction, before
 * StartProcessing loads it. The fileProcess field is reused by the probe, the conversion and the
 * audio merge. TempVideoFilename, set during conversion, names the WAV that the later merge reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static System.Windows.Window;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Web;
using System.Management;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        //Handle Video Tracks View
        private void ShowVideo(Mat imageVid, int currentIndex)
        {
            // The work is done on a clone, so neither the overlay nor the blur touches the
            // caller's Mat. The clone's emptiness check returns before any panel or previousMImg
            // is updated.
            var imageTmp = imageVid.Clone();

            if (imageTmp.Empty())
            {
                return;
            }
            // The canvas size in pixels is used to scale stored coordinates, which are kept in
            // CoordinateResizeWidth × CoordinateResizeHeight space, up to screen space.
            var TrackWidth = VideoTracksGuiObj.trackScene.ActualWidth;
            var TrackHeight = VideoTracksGuiObj.trackScene.ActualHeight;
            if (currentLevel == 1)
            {
                //Show Selection Points
                VideoTracksGuiObj.trackScene.Children.Clear();
                var centerCircle = 5;
                // The same orange is used for the solid keyframe dots and, at alpha 20, for the
                // translucent fill of the current-frame selection.
                var strokeColor = new SolidColorBrush {Color = System.Windows.Media.Color.FromRgb(246, 143, 42)};
                var selectBackColor = new SolidColorBrush
                    {Color = System.Windows.Media.Color.FromArgb(20, 246, 143, 42)};
                // The circle and rectangle modes repeat the same steps on different collections.
                // They draw every keyframe as a dot joined to the previous one, find the last
                // keyframe at or before currentIndex, then draw the shape at the current frame.
                if (trackingObj.circle_track_enable.IsChecked == true)
                {
                    var kStart = 0;
                    var kEnd = tmpSelectObj.ObjectCircle.Count - 1;
                    bool hasKeyframeOnScreen = false;
                    int leftKeyFramePos = -1;
                    for (var k = kStart; k <= kEnd; k++)
                    {
                        var ptSelected = tmpSelectObj.ObjectCircle.ElementAt(k);
                        // Example: with a 640 px canvas and a CoordinateResizeWidth of 320, the
                        // factor is 2, so a stored X of 50 is drawn at 100.
                        var valx =
                            (TrackWidth / CoordinateResizeWidth) * ptSelected.Value.X;
                        var valy =
                            (TrackHeight / CoordinateResizeHeight) * ptSelected.Value.Y;
                        var ellipse = new Ellipse
                        {
                            Stroke = Brushes.White,
                            Fill = strokeColor,
                            Width = centerCircle * 2,
                            Height = centerCircle * 2
                        };


                        if (k == kStart)
                        {
                            VideoTracksGuiObj.trackScene.Children.Add(ellipse);
                            // The offset is centerCircle / 1.2, about 4.17 px, applied to a 10 px
                            // dot, so the dot's top-left is placed about 4.17 px up and left of
                            // the point.
                            ellipse.SetValue(Canvas.LeftProperty, valx - centerCircle / 1.2);
                            ellipse.SetValue(Canvas.TopProperty, valy - centerCircle / 1.2);
                        }
                        else
                        {
                            // The line runs from this keyframe back to the one before it in
                            // enumeration order, so the dots are chained into a path.
                            var prevPtSelected = tmpSelectObj.ObjectCircle.ElementAt(k - 1);
                            var line = new Line
                            {
                                X1 = valx,
                                Y1 = valy,
                                X2 = (TrackWidth / CoordinateResizeWidth) * prevPtSelected.Value.X,
                                Y2 = (TrackHeight / CoordinateResizeHeight) * prevPtSelected.Value.Y
                            };
                            line.StrokeThickness = 2d;
                            line.Stroke = strokeColor;
                            VideoTracksGuiObj.trackScene.Children.Add(ellipse);
                            ellipse.SetValue(Canvas.LeftProperty, valx - centerCircle / 1.2);
                            ellipse.SetValue(Canvas.TopProperty, valy - centerCircle / 1.2);
                            VideoTracksGuiObj.trackScene.Children.Add(line);
                        }

                        //Remember the last key frame at or before the current frame
                        if (currentIndex >= ptSelected.Key)
                        {
                            // Later matches overwrite earlier ones, so after the loop this holds
                            // the last index whose key is at or below currentIndex. Example: keys
                            // 10, 20, 30 with currentIndex 25 give index 1.
                            leftKeyFramePos = k;
                            hasKeyframeOnScreen = true;
                        }
                    }

                    //hasKeyframeOnScreen is true when the key frames of that rect is within the no of frames displayed
                    /*hasKeyframeOnScreen = true only when: (Because it needs at least one keyframe)
                     * if the first key-frame is bigger than the selected frame, and the track option is new
                     * if there's a keyframe before the selected frame*/
                    if (tmpSelectObj.ObjectCircle.Count > 0)
                    {   
                        // The default pair has Key 0 and point (0,0). It is only used when neither
                        // branch below assigns it, and in that case hasKeyframeOnScreen is false
                        // and nothing is drawn.
                        KeyValuePair<int, OpenCvSharp.Point> prevPtSelected = default;

                        //if the first key-frame is bigger than the selected frame, and the track option is new
                        if (!hasKeyframeOnScreen && tmpSelectObj.StartNewTrack)
                        {
                            // No keyframe lies at or before the current frame but a new track is
                            // starting, so the last element is used as the anchor. leftKeyFramePos
                            // stays -1 here.
                            prevPtSelected =
                                tmpSelectObj.ObjectCircle.ElementAt(kEnd);
                            hasKeyframeOnScreen = true;
                        }
                        //Not new track //Find the position of a key-frame that is within (x < current frame)
                        else if (leftKeyFramePos > -1)// if there's a keyframe before the selected frame
                        {
                            prevPtSelected = tmpSelectObj.ObjectCircle.ElementAt(leftKeyFramePos);
                            hasKeyframeOnScreen = true;
                        }
                        else
                        {
                            hasKeyframeOnScreen = false;
                        }

                        if (hasKeyframeOnScreen)
                        {
                            //If the position of the key-frame is not in the selected frame. (newly added keyframe for current frame)
                            if ((tmpSelectObj.StartNewTrack == true && prevPtSelected.Key <= currentIndex) ||
                                (tmpSelectObj.StartNewTrack == false && tmpSelectObj.ObjectCircle.ElementAt(kEnd).Key >= currentIndex))
                            {
                                // Without a following keyframe, the anchor's own position is used
                                // unchanged.
                                var x = prevPtSelected.Value.X;
                                var y = prevPtSelected.Value.Y;
                                var pt = prevPtSelected.Value;
                                // Interpolation toward the next keyframe happens unless
                                // leftKeyFramePos already points at the last element. When
                                // leftKeyFramePos is -1, index 0 is taken as the next point.
                                if (tmpSelectObj.ObjectCircle.Count - 1 > leftKeyFramePos)
                                {
                                    var nextPtSelected =
                                           tmpSelectObj.ObjectCircle.ElementAt(leftKeyFramePos + 1);
                                    double slope;
                                    // The slope is only used when the two X values differ. The
                                    // zero guard keeps a vertical pair from dividing by zero.
                                    if (nextPtSelected.Value.X - pt.X != 0)
                                    {
                                        slope = (double)(nextPtSelected.Value.Y - pt.Y) / (nextPtSelected.Value.X - pt.X);
                                    }
                                    else
                                    {
                                        slope = 0;
                                    }
                                    // t = (x1 - x2) / (x0 - x2) is the fraction of the way from
                                    // the anchor's frame to the next keyframe's frame, since x2 is
                                    // 0. Example: keys 10 and 20 with currentIndex 15 give x1 = 5,
                                    // x0 = 10, t = 0.5. X values of 100 and 200 then give x = 150.
                                    var x2 = 0;
                                    var x1 = currentIndex - prevPtSelected.Key;
                                    var x0 = nextPtSelected.Key - prevPtSelected.Key;
                                    x = (int)(pt.X * (1 - (double)(x1 - x2) / (x0 - x2)) +
                                              nextPtSelected.Value.X * ((x1 - x2) / (double)(x0 - x2)));
                                    // Y is read off the straight line through both key points at
                                    // the blended x. Example: from (100,50) to (200,150) the slope
                                    // is 1, so x = 150 gives y = 100. When both points share X,
                                    // y is blended with the same t as x.
                                    y = (nextPtSelected.Value.X - pt.X != 0) ? (int)(slope * (x - nextPtSelected.Value.X) + nextPtSelected.Value.Y)
                                        : (int)(pt.Y * (1 - (double)(x1 - x2) / (x0 - x2)) + nextPtSelected.Value.Y * ((x1 - x2) / (double)(x0 - x2)));
                                }

                                // The diameter scales with canvas width relative to CoordinateResizeWidth. Example:
                                // width 640 and radius slider 10 give 640/320*2*10 = 40 px.
                                var ellipse = new Ellipse
                                {
                                    Stroke = Brushes.White,
                                    Fill = selectBackColor,
                                    Width = TrackWidth / CoordinateResizeWidth * 2 * trackingObj.radius_slider.Value,
                                    Height = TrackWidth / CoordinateResizeWidth * 2 * trackingObj.radius_slider.Value
                                };
                                // The ellipse is added before it is positioned; the attached
                                // Canvas properties work either way.
                                VideoTracksGuiObj.trackScene.Children.Add(ellipse);

                                var left = TrackWidth / CoordinateResizeWidth * x;
                                var top = TrackHeight / CoordinateResizeHeight * y;
                                // Both offsets use ellipse.Width, which equals Height here, so the
                                // circle is centred on (left, top).
                                ellipse.SetValue(Canvas.LeftProperty, left - (ellipse.Width / 2));
                                ellipse.SetValue(Canvas.TopProperty, top - (ellipse.Width / 2));
                            }
                        }
                    }
                    
                }
                else
                {
                    // Rectangle mode tracks the centre of each stored rect for the path. The rect
                    // interpolated at the current frame is drawn by its top-left corner.
                    var kStart = 0;
                    var kEnd = tmpSelectObj.ObjectRects.Count - 1;

                    bool hasKeyframeOnScreen = false;
                    int leftKeyFramePos = -1;
                    for (var k = kStart; k <= kEnd; k++)
                    {
                        var ptSelected = tmpSelectObj.ObjectRects.ElementAt(k);
                        // Example: with a factor of 2, a rect at X 40 and width 20 has its centre
                        // drawn at 80 + 20 = 100.
                        var valx =
                            (TrackWidth / CoordinateResizeWidth) * ptSelected.Value.X + (TrackWidth / CoordinateResizeWidth)
                            * ptSelected.Value.Width / 2;
                        var valy =
                            (TrackHeight / CoordinateResizeHeight) * ptSelected.Value.Y + (TrackHeight / CoordinateResizeHeight)
                            * ptSelected.Value.Height / 2;
                        var ellipse = new Ellipse
                        {
                            Stroke = Brushes.White,
                            Fill = strokeColor,
                            Width = centerCircle * 2,
                            Height = centerCircle * 2
                        };


                        if (k == kStart)
                        {
                            VideoTracksGuiObj.trackScene.Children.Add(ellipse);
                            ellipse.SetValue(Canvas.LeftProperty, valx - centerCircle / 1.2);
                            ellipse.SetValue(Canvas.TopProperty, valy - centerCircle / 1.2);
                        }
                        else
                        {
                            var prevPtSelected = tmpSelectObj.ObjectRects.ElementAt(k - 1);
                            var prevPosx =
                            (TrackWidth / CoordinateResizeWidth) * prevPtSelected.Value.X + (TrackWidth / CoordinateResizeWidth)
                            * (prevPtSelected.Value.Width / 2);
                            var prevPosy =
                                (TrackHeight / CoordinateResizeHeight) * prevPtSelected.Value.Y + (TrackHeight / CoordinateResizeHeight)
                                * (prevPtSelected.Value.Height / 2);
                            var line = new Line
                            {
                                X1 = prevPosx,
                                Y1 = prevPosy,
                                X2 = valx,
                                Y2 = valy
                            };
                            line.StrokeThickness = 2d;
                            line.Stroke = strokeColor;
                            VideoTracksGuiObj.trackScene.Children.Add(ellipse);
                            ellipse.SetValue(Canvas.LeftProperty, valx - centerCircle / 1.2);
                            ellipse.SetValue(Canvas.TopProperty, valy - centerCircle / 1.2);
                            VideoTracksGuiObj.trackScene.Children.Add(line);
                        }

                        if (currentIndex >= ptSelected.Key)
                        {
                            // As in circle mode, this ends as the last rect whose key is at or
                            // below the current frame.
                            leftKeyFramePos = k;
                            hasKeyframeOnScreen = true;
                        }
                    }

                    //hasKeyframeOnScreen is true when the key frames of that rect is within the no of frames displayed
                    /*hasKeyframeOnScreen = true only when: (Because it needs at least one keyframe)
                     * if the first key-frame is bigger than the selected frame, and the track option is new
                     * if there's a keyframe before the selected frame*/
                    if (tmpSelectObj.ObjectRects.Count > 0)
                    {
                        KeyValuePair<int, OpenCvSharp.Rect> prevPtSelected = default;

                        //if the first key-frame is bigger than the selected frame, and the track option is new
                        if (!hasKeyframeOnScreen && tmpSelectObj.StartNewTrack)
                        {
                            // If no rect keyframe precedes the frame and the track is new, the
                            // last rect is used as the anchor.
                            prevPtSelected =
                                tmpSelectObj.ObjectRects.ElementAt(kEnd);
                            hasKeyframeOnScreen = true;
                        }
                        //Not new track //Find the position of a key-frame that is within (x < current frame)
                        else if (leftKeyFramePos > -1)// if there's a keyframe before the selected frame
                        {
                            prevPtSelected = tmpSelectObj.ObjectRects.ElementAt(leftKeyFramePos);
                            hasKeyframeOnScreen = true;
                        }
                        else
                        {
                            hasKeyframeOnScreen = false;
                        }

                        if (hasKeyframeOnScreen)
                        {
                            //If the position of the key-frame is not in the selected frame. (newly added keyframe for current frame)
                            if ((tmpSelectObj.StartNewTrack == true && prevPtSelected.Key <= currentIndex) ||
                                (tmpSelectObj.StartNewTrack == false && tmpSelectObj.ObjectRects.ElementAt(kEnd).Key >= currentIndex))
                            {
                                // pr is a copy of the anchor rect, a struct, so the assignments
                                // below don't change the stored keyframe.
                                var pr = prevPtSelected.Value;
                                //if the relevant keyframe is found and it's not the last keyframe, find the position of the frame based on the next keyframe
                                if (tmpSelectObj.ObjectRects.Count - 1 > leftKeyFramePos)
                                {
                                    var currentKeyframe =
                                           tmpSelectObj.ObjectRects.ElementAt(leftKeyFramePos).Value;
                                    var nextKeyframe =
                                        tmpSelectObj.ObjectRects.ElementAt(leftKeyFramePos+1).Value;
                                    // The frame numbers come from FramePositions at the same
                                    // indices, not from the ObjectRects keys. The two collections
                                    // have to stay index-aligned for the blend to land on the
                                    // right frames.
                                    var currentKeyframeFrameNo =
                                        tmpSelectObj.FramePositions.ElementAt(leftKeyFramePos).Key;
                                    var nextKeyframeFrameNo =
                                        tmpSelectObj.FramePositions.ElementAt(leftKeyFramePos + 1).Key;
                                    double slope;
                                    if (nextKeyframe.X - currentKeyframe.X != 0)
                                    {
                                        slope = (double)(nextKeyframe.Y - currentKeyframe.Y) / (nextKeyframe.X - currentKeyframe.X);
                                    }
                                    else
                                    {
                                        slope = 0;
                                    }
                                    var x2 = 0;
                                    var x1 = currentIndex - currentKeyframeFrameNo;
                                    var x0 = nextKeyframeFrameNo - currentKeyframeFrameNo;
                                    // X is blended with t. Y is then read off the line through the
                                    // two top-left corners, or blended with t when both share the
                                    // same X.
                                    pr.X = (int)(currentKeyframe.X * (1 - (double)(x1 - x2) / (x0 - x2)) +
                                              nextKeyframe.X * ((x1 - x2) / (double)(x0 - x2)));
                                    pr.Y = (nextKeyframe.X - currentKeyframe.X != 0) ? (int)(slope * (pr.X - nextKeyframe.X) + nextKeyframe.Y)
                                        : (int)(currentKeyframe.Y * (1 - (double)(x1 - x2) / (x0 - x2)) + nextKeyframe.Y * ((x1 - x2) / (double)(x0 - x2)));
                                    // Width and height are blended linearly with the same t.
                                    // Example: widths 40 and 60 with t = 0.25 give 40·0.75 +
                                    // 60·0.25 = 45.
                                    pr.Width = (int)(currentKeyframe.Width * (1 - (double)(x1 - x2) / (x0 - x2)) +
                                              nextKeyframe.Width * ((x1 - x2) / (double)(x0 - x2)));

                                    pr.Height = (int)(currentKeyframe.Height * (1 - (double)(x1 - x2) / (x0 - x2)) +
                                              nextKeyframe.Height * ((x1 - x2) / (double)(x0 - x2)));
                                }

                                // The rect is drawn in canvas scale from pr's top-left corner,
                                // with the same stroke and fill colours as the circle mode.
                                var rect = new System.Windows.Shapes.Rectangle
                                {
                                    Width = TrackWidth / CoordinateResizeWidth * pr.Width,
                                    Height = TrackHeight / CoordinateResizeHeight * pr.Height,
                                    Stroke = strokeColor,
                                    Fill = selectBackColor,
                                };
                                VideoTracksGuiObj.trackScene.Children.Add(rect);

                                double left = TrackWidth / CoordinateResizeWidth * pr.X;
                                double top = TrackHeight / CoordinateResizeHeight * pr.Y;
                                rect.SetValue(Canvas.LeftProperty, left);
                                rect.SetValue(Canvas.TopProperty, top);
                            }
                        }
                    }
                }

                // The frame itself is shown unmodified in trackPanel. The path and selection exist
                // only as shapes on trackScene.
                VideoTracksGuiObj.trackPanel.Source = CONSTANTS.ImageSourceForBitmap(imageTmp.ToBitmap());
            }
            else if (currentLevel == 2)
            {
                //Show Preview
                var GaussianSize = (int)VideoTracksGuiObj.Preview_sliderbar.Value;
                // Without exportVideoObj, the preview shows the frame unblurred.
                if (exportVideoObj != null)
                {
                    //Image Processing Starts Here
                    Mat mask = Mat.Zeros(imageTmp.Rows, imageTmp.Cols, MatType.CV_8UC1);
                    // With full-frame tracking, ProcessFrame is skipped and the mask stays all
                    // zero. BlurVideo is then told to process the full frame.
                    var processFullFrame = trackingObj.full_screen_track_check.IsChecked.Value;
                    if (!processFullFrame)
                    {
                        // ProcessFrame takes the mask by ref, and BlurVideo reads it afterwards.
                        // The blur-size slider and the full-body checkbox steer how the mask is
                        // built.
                        exportVideoObj.ProcessFrame(imageTmp, (int) previewObj.blur_size_slider.Value,
                            (bool) previewObj.full_body_check.IsChecked, ref mask);
                    }
                    // The inverse checkbox, the full-frame flag and the degree-of-blur slider are
                    // read here on each call, so slider changes show up on the next frame.
                    exportVideoObj.BlurVideo(ref imageTmp, mask, GaussianSize, (bool)trackingObj.inverse_track_check.IsChecked, processFullFrame, (int)previewObj.degree_of_blur_slider.Value);
                    // The mask is released after every frame, because a new one is allocated on
                    // the next call.
                    mask.Dispose();
                }

                VideoTracksGuiObj.previewPanel.Source = CONSTANTS.ImageSourceForBitmap(imageTmp.ToBitmap());
            }

            // Stores the unblurred source frame, not the preview or overlay.
            // imageVid may be previousMImg itself, so the old frame is released after the clone.
            imageTmp.Dispose();
            var replacedMImg = previousMImg;
            previousMImg = imageVid.Clone();
            replacedMImg?.Dispose();
            // Set only on the paths that reach this point; the empty-frame return leaves it
            // unchanged.
            ImageDisplayed = true;
        }

        /// <summary>
        /// The close is run through Dispatcher.Invoke because this handler may fire off the UI
        /// thread, and the WaitingBar window belongs to it.
        /// </summary>
        private void FrameCountCompleteSlot(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (waitingBarObj != null)
                    waitingBarObj.Close();
            });
        }


        /// <summary>
        /// Everything runs inside Dispatcher.Invoke, so the UI fields and controls below are
        /// touched on the window's thread whatever thread raised the load.
        /// </summary>
        private void LoadVideoFileSlot(string filename, int status)
        {
            Dispatcher.Invoke(() =>
            {
               
                try
                {
                    ImportVideoType = status;
                    // ResetValues runs before ImportURL is stored, so the new path is set after
                    // the reset.
                    ResetValues();
                    ImportURL = filename;
                    AnalyticsData(System.IO.Path.GetFileName(ImportURL), false);
                    if (status == 1)
                    {//convert file only. Status = 1 file, status = 2 youtube, status = 3 webcam
                        AnalyticsData("Codec Converting", false);
                        // Any earlier waiting bar is closed before a new one is made, so at most
                        // one is referenced by waitingBarObj.
                        if (waitingBarObj != null)
                            waitingBarObj.Close();
                        waitingBarObj = new WaitingBar();
                        waitingBarObj.SetWindowTitle("Importing File...");
                        waitingBarObj.Reset();

                        // At Background priority the conversion starts after pending UI work.
                        // ConvertFileThread launches avconv and returns without waiting.
                        // ShowDialog then blocks here until the bar is closed, for example by
                        // ConversionComplete.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            ConvertFileThread(filename);
                            if (waitingBarObj != null)
                                waitingBarObj.ShowDialog();
                            // The conversion process is ended once the dialog returns.
                            fileProcess.Kill();

                        }));
                    }
                    else
                    {
                        // Types other than 1 skip conversion and load ImportURL directly.
                        StartProcessing();
                    }
                }
                catch (Exception ex)
                {
                    // On any failure, the import screen is restored with Next hidden and export
                    // disabled.
                    if (waitingBarObj != null)
                        waitingBarObj.Close();
                    MainFrame.Navigate(ImportVideoObj);
                    Btn_next.Visibility = Visibility.Hidden;
                    Export_UnProcess.IsEnabled = false;
                    Btn_SelectVideo.Visibility = Visibility.Visible;
                    CustomMessageBox("Error", "Issue while loading video", 0, true);
                }

            });
        }

        /// <summary>
        /// The license menu is hidden as soon as loading starts, whatever the load result.
        /// </summary>
        private void StartProcessing()
        {
            Menu_LicenseKey.Visibility = Visibility.Hidden;
            // LoadVideo reports success as a bool, and the code branches on it.
            bool loadValue = videoLoaderObj.LoadVideo(ImportURL);
            if (loadValue)
            {
                Btn_next.Visibility = System.Windows.Visibility.Visible;
                Btn_SelectVideo.Visibility = System.Windows.Visibility.Hidden;
                Export_UnProcess.IsEnabled = true;
                MainFrame.Navigate(VideoClipGuiObj);
                ResetClipSliders();
                // With audio import checked, the clip step is advanced straight away unless the
                // type is 2. The click handler is called with this window as sender.
                if (CheckBox_ImportAudio.IsChecked == true && ImportVideoType != 2)
                { Btn_next_Click(this, new RoutedEventArgs()); }
            }
            else
            {
                // The failure is recorded and sent before the import screen is restored.
                AnalyticsData("Unable to load video", false);
                SendAnalyticData();
                
                Btn_next.Visibility = System.Windows.Visibility.Hidden;
                Btn_SelectVideo.Visibility = System.Windows.Visibility.Visible;
                Export_UnProcess.IsEnabled = false;
                MainFrame.Navigate(ImportVideoObj);
                CustomMessageBox("Error", "Unable to load video", 0, true);
            }


        }


        private void MergeAudioFileThread(string inputvideo, string outputvideo)
        {
            // -c:v copy -c:a copy muxes without re-encoding. -map 0:0 takes the first stream of
            // the video input and -map 1:0 the first stream of the WAV. -y overwrites outputvideo.
            var args = " -i \"" + inputvideo + "\" -i \"" + TempVideoFilename + ".wav\"   -c:v copy -c:a copy -map 0:0 -map 1:0 \"" + outputvideo + "\" -y";
            fileProcess = new Process();
            // BasePath is expected to contain avconv/avconv.exe; the same folder holds avprobe.exe
            // for GetResolution.
            fileProcess.StartInfo.FileName = string.Format("{0}/avconv/avconv.exe", BasePath);
            fileProcess.StartInfo.Arguments = args;
            // The encoder path is built from BasePath, and the relative temp file names resolve
            // against it as the working folder.
            fileProcess.StartInfo.WorkingDirectory = BasePath;
            fileProcess.StartInfo.RedirectStandardOutput = true;
            fileProcess.StartInfo.RedirectStandardError = true;
            fileProcess.StartInfo.UseShellExecute = false;
            fileProcess.StartInfo.CreateNoWindow = true;
            // Without EnableRaisingEvents, the Exited handler would never run and MergeComplete
            // would not close the waiting bar.
            fileProcess.EnableRaisingEvents = true;
            fileProcess.Exited += new EventHandler(MergeComplete);
            // avconv writes its progress lines to stderr, so both streams feed
            // UpdateFileConversionPercentage. Null data marks the end of a stream and is ignored.
            fileProcess.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e)
            {   if (e.Data != null) { UpdateFileConversionPercentage(e.Data); }   };
            fileProcess.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e)
            {   if (e.Data != null) { UpdateFileConversionPercentage(e.Data); }   };
            fileProcess.Start();
            // Asynchronous reads keep both pipes drained. The method returns at once, and
            // completion arrives through Exited on a worker thread.
            fileProcess.BeginOutputReadLine();
            fileProcess.BeginErrorReadLine();
        }

        

        private void ConvertFileThread(string inputvideo)
        {
            // The name is built from the current time and is relative, so it resolves under
            // BasePath, the process working directory. The WAV produced here is read back later by
            // MergeAudioFileThread.
            TempVideoFilename = DateTime.Now.ToString("dd-MM-yyyy dd_HH_mm_ss") + "-tmp.avi";
            var width = -1;
            var height = -1;
            var hasAudio = false;
            // -an strips audio from the video output, -r 5 re-times it to five frames per second,
            // and -q 1 asks for the best quality level of the mpeg4 encoder.
            var args = " -i \"" + inputvideo + "\" -c:v \"mpeg4\" -an -r 5 -q 1 \"" + TempVideoFilename +
                       "\"  -y";

            // With audio import checked, avconv writes a second output: a WAV of the same input,
            // named TempVideoFilename plus .wav.
            if (CheckBox_ImportAudio.IsChecked == true)
                args = " -i \"" + inputvideo + "\" -c:v \"mpeg4\" -an -r 5 -q 1 \"" + TempVideoFilename +
                       "\"  -f wav \"" + TempVideoFilename + ".wav\"  -y";
            try
            {
                // Any leftover temp files with the same name are deleted first. Failures there are
                // swallowed, and -y would overwrite them anyway.
                if (File.Exists(BasePath + "/" + TempVideoFilename))
                {
                    File.Delete(BasePath + "/" + TempVideoFilename);
                }
                if (File.Exists(BasePath + "/" + TempVideoFilename + ".wav"))
                {
                    File.Delete(BasePath + "/" + TempVideoFilename + ".wav");
                }

            }
            catch { }
            try
            {
                // GetResolution blocks until avprobe exits. If it throws, width and height stay at
                // -1, so no resize is applied.
                GetResolution(inputvideo, ref width, ref height, ref hasAudio);
                // If audio was requested but the probe found none, conversion stops here. Setting
                // waitingBarObj to null makes the queued caller skip ShowDialog.
                if (CheckBox_ImportAudio.IsChecked == true && !hasAudio)
                {
                    CustomMessageBox("Error", "No Audio found in the input file", 0, true);
                    if (waitingBarObj != null)
                    {
                        waitingBarObj.Close();
                        waitingBarObj = null;
                    }
                    return;
                }
            }
            catch(Exception ex1) {  }

            //Resize Video if wider than 1024
            if (width > 1024 && height > 320)
            {
                var value = 1024/(double) width;
                var multiWidth = (int)Math.Round(value * width);

                var multiHeight = (int)Math.Round(value * height);
                if (multiHeight > 0 && multiHeight > 0)
                {
                    //Scaling aspect ratio is different
                    var ratio = ((double)multiWidth / multiHeight).ToString(System.Globalization.CultureInfo.InvariantCulture);

                    if (CheckBox_ImportAudio.IsChecked == true)
                        args = " -i \"" + inputvideo + "\" -c:v \"mpeg4\" -an -r 5 -s " + multiWidth + "x" + multiHeight +
                               " -aspect " + ratio + " -q 1 \"" + TempVideoFilename + "\" -f wav \"" +
                               TempVideoFilename + ".wav\"  -y";
                    else
                        args = " -i \"" + inputvideo + "\" -c:v \"mpeg4\" -an -r 5 -s " + multiWidth + "x" + multiHeight +
                               " -aspect " + ratio + " -q 1 \"" + TempVideoFilename + "\"  -y";
                }
            }
            // This replaces the Process that GetResolution stored in fileProcess, so later Kill
            // calls target the converter.
            fileProcess = new Process();

            fileProcess.StartInfo.FileName = string.Format("{0}/avconv/avconv.exe", BasePath);
            fileProcess.StartInfo.Arguments = args;
            fileProcess.StartInfo.WorkingDirectory = BasePath;
            fileProcess.StartInfo.RedirectStandardOutput = true;
            fileProcess.StartInfo.RedirectStandardError = true;
            fileProcess.StartInfo.UseShellExecute = false;
            fileProcess.StartInfo.CreateNoWindow = true;
            fileProcess.EnableRaisingEvents = true;
            // ConversionComplete runs when avconv exits, on a worker thread because
            // EnableRaisingEvents is set.
            fileProcess.Exited += new EventHandler(ConversionComplete);
            fileProcess.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e)
            {   if (e.Data != null) { UpdateFileConversionPercentage(e.Data); }   };
            fileProcess.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e)
            {   if (e.Data != null) { UpdateFileConversionPercentage(e.Data); }   };
            fileProcess.Start();
            fileProcess.BeginOutputReadLine();
            fileProcess.BeginErrorReadLine();

        }


        /// <summary>
        /// Width and height return as -1 when no usable video stream is found. The audio flag is
        /// only ever set to true, so the caller's starting value survives when no audio line
        /// appears.
        /// </summary>
        private void GetResolution(string inputvideo, ref int width, ref int height, ref bool audio)
        {
            var videoWidth = -1;
            var videoHeight = -1;


            fileProcess = new Process();
            fileProcess.StartInfo.FileName = string.Format("{0}/avconv/avprobe.exe", BasePath);
            // -v 0 silences logging, and show_stream_entry limits the output to width, height,
            // codec type and codec name values, one per line.
            fileProcess.StartInfo.Arguments = " -v 0 -show_streams -show_stream_entry width,height,codec_type,codec_long_name " +
                                              "\"" + inputvideo;
            fileProcess.StartInfo.WorkingDirectory = BasePath;
            fileProcess.StartInfo.RedirectStandardOutput = true;
            fileProcess.StartInfo.RedirectStandardError = true;
            fileProcess.StartInfo.UseShellExecute = false;
            fileProcess.StartInfo.CreateNoWindow = true;
            fileProcess.EnableRaisingEvents = true;
            fileProcess.Start();
            // Both pipes are drained before waiting, so a full pipe can't block the probe.
            fileProcess.BeginErrorReadLine();
            // The call is synchronous: stdout is read to the end, then WaitForExit, so the method
            // returns only after the probe has finished.
            var output = fileProcess.StandardOutput.ReadToEnd();
            fileProcess.WaitForExit();

            if (!string.IsNullOrEmpty(output) && output.Length != 0)
            {
                // The output is split on Environment.NewLine, and at least three lines are needed
                // before any parsing is tried.
                var result = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                if (result.Length > 2)
                {
                    for (int i = 0; i < result.Length; i++)
                    {
                        // Any line that reads audio in any letter case marks the file as having
                        // audio.
                        if (result[i].ToLower() == "audio")
                        {
                            audio = true;
                        }
                        // A video line has to be followed by two all-digit lines, read as width
                        // then height. If several video streams qualify, the last one wins.
                        if (result[i].ToLower() == "video")
                        {
                            if(i + 2 < result.Length && result[i + 1].All(char.IsDigit) && result[i + 2].All(char.IsDigit))
                            {
                                int streamWidth = Convert.ToInt32(result[i + 1]);
                                int streamHeight = Convert.ToInt32(result[i + 2]);
                                // Zero dimensions are ignored, so a stream reporting 0×0 leaves
                                // the earlier values in place.
                                if (streamHeight > 0 && streamWidth > 0)
                                {
                                    videoWidth = streamWidth;
                                    videoHeight = streamHeight;
                                }
                                
                            }
                            
                        }
                    }
                }
            }

            height = videoHeight;
            width = videoWidth;
            // The raw probe text is logged whether or not parsing found a stream.
            AnalyticsData("Codec =" + output, false);
        }

        /// <summary>
        /// Runs when the merge process exits. The close is dispatched to the UI thread because
        /// Exited is raised on a worker thread.
        /// </summary>
        private void MergeComplete(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    if (waitingBarObj != null)
                        waitingBarObj.Close();
                }
                catch (Exception ex)
                {
                    if (waitingBarObj != null)
                        waitingBarObj.Close();

                }
            });
        }
    }
}
