/*
 * Provides the track editing panel and a loader that builds a background image from recorded
 * video. Tracking keeps SelectedObjList and tracks_table in step, index for index, and runs a
 * small state machine of buttons and check boxes. Starting, clearing, undoing, saving and showing
 * a track are raised as events for subscribers, and SaveTrack takes a finished track. VideoLoader
 * first lists the recording sequences between StartingTime and EndingTime. Run then samples up to
 * 50 frames spread over them in proportion to their length, stores their per-pixel median in
 * BackgroundModel and estimates FPS from the spacing between frames.
 */
using Newtonsoft.Json;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using OpenCvSharp.Flann;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using VideoOS.Platform.Data;



namespace GalbeLor.Client
{
    /// <summary>
    /// Interaction logic for Tracking.xaml
    /// </summary>
    public partial class Tracking : System.Windows.Controls.UserControl
    {
        public event EventHandler SigNewTrack = delegate { };
        public event EventHandler SigSaveTrack = delegate { };
        public event EventHandler SigClearTrack = delegate { };
        public event EventHandler SigUndoTrack = delegate { };
        public event EventHandler SigShowTrack = delegate { };
        public bool DrawTrackEnabled { get; set; }
        public List<StructSelectObject> SelectedObjList { get; set; }
        public Tracking()
        {
            InitializeComponent();
            SelectedObjList = new List<StructSelectObject>();
            clear_btn.Visibility = Visibility.Hidden;
            undo_btn.Visibility = Visibility.Hidden;
            // The GDI handle is released once the image source is copied from it.
            IntPtr hBitmap = Properties.Resources.facitlogo.GetHbitmap();
            facitlogo.ImageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                     IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            facitlogo.Stretch = System.Windows.Media.Stretch.Uniform;
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public void SaveTrack(StructSelectObject tmpObj)
        {
            // The name is numbered from the count before adding, so with two tracks saved the new
            // one becomes "Track : 3". Numbers can repeat after a deletion.
            tmpObj.Itemname = "Track : " + (SelectedObjList.Count + 1).ToString();
            SelectedObjList.Add(new StructSelectObject(tmpObj));
            Reset();

            // The table row is the item just stored in the list, so row index and list index
            // match. Delete_btn_Click and Tracks_table_MouseButtonUp rely on this.
            tracks_table.Items.Add(SelectedObjList[SelectedObjList.Count - 1]);
        }

        private void Undo_btn_Click(object sender, RoutedEventArgs e)
        {
            SigUndoTrack(this, EventArgs.Empty);
        }

        private void Save_btn_Click(object sender, RoutedEventArgs e)
        {
            SigSaveTrack(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the panel to its idle state: no drawing, Save shown but disabled, New and Delete
        /// shown, Clear and Undo hidden. The inverse and blur options are unlocked again only while
        /// no track is saved. The blur option is unlocked only if neither inverse nor full screen
        /// is checked, because those modes fix its value.
        /// </summary>
        public void Reset()
        {
            if (SelectedObjList.Count == 0)
            {
                inverse_track_check.IsEnabled = true;
                if (inverse_track_check.IsChecked == false && 
                    full_screen_track_check.IsChecked == false)
                {
                    blur_current_track_check.IsEnabled = true;
                }
            }
            new_btn.Visibility = Visibility.Visible;
            save_btn.Visibility = Visibility.Visible;
            delete_btn.Visibility = Visibility.Visible;
            clear_btn.Visibility = Visibility.Hidden;
            undo_btn.Visibility = Visibility.Hidden;
            track_widget.IsEnabled = true;
            circle_track_enable.IsEnabled = true;
            DrawTrackEnabled = false;
            save_btn.IsEnabled = false;
        }

        public void ClearObjList()
        {
            // The list and the table are cleared together to keep their indexes matched.
            SelectedObjList.Clear();
            tracks_table.Items.Clear();
            Reset();
        }

        private void Blur_current_track_check_clicked(object sender, RoutedEventArgs e)
        {
            // No message is shown in inverse mode, because there the blur box is forced on and
            // disabled.
            if(blur_current_track_check.IsEnabled)
            {
                if(inverse_track_check.IsChecked == false)
                {
                    if (blur_current_track_check.IsChecked == false)
                    {
                        System.Windows.MessageBox.Show("Current track will unblur the area", "Information", MessageBoxButton.OK);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Current track will blur the area", "Information", MessageBoxButton.OK);
                    }
                    
                }
            }
        }

        private void Inverse_track_check_clicked(object sender, RoutedEventArgs e)
        {
            // Inverse and full screen exclude each other. Inverse forces blur on and locks it;
            // unchecking it clears and unlocks blur.
            if (inverse_track_check.IsChecked == true)
            {
                blur_current_track_check.IsChecked = true;
                blur_current_track_check.IsEnabled = false;
                full_screen_track_check.IsChecked = false;
                System.Windows.MessageBox.Show("Current track will be blur, remaining area will remain clear", "Information", MessageBoxButton.OK);
            }
            else
            {
                blur_current_track_check.IsChecked = false;
                blur_current_track_check.IsEnabled = true;
            }
        }

        private void New_btn_Click(object sender, RoutedEventArgs e)
        {
            // Reset and the clear signal come first so that any shown track is dropped. Drawing is
            // then enabled and the inverse and circle options are locked while a track is drawn.
            Reset();
            SigClearTrack(this, EventArgs.Empty);
            DrawTrackEnabled = true;
            new_btn.Visibility = Visibility.Hidden;
            delete_btn.Visibility = Visibility.Hidden;
            save_btn.IsEnabled = true;
            inverse_track_check.IsEnabled = false;
            clear_btn.Visibility = Visibility.Visible;
            undo_btn.Visibility = Visibility.Visible;
            circle_track_enable.IsEnabled = false;

            // Raised last, after the UI is already in drawing mode.
            SigNewTrack(this, EventArgs.Empty);
        }

        private void Clear_btn_Click(object sender, RoutedEventArgs e)
        {
            // Once tracks exist, the inverse option stays locked so that all saved tracks share
            // one mode.
            if (SelectedObjList.Count == 0)
            {
                inverse_track_check.IsEnabled = true;
            }
            Reset();
            SigClearTrack(this, EventArgs.Empty);
        }

        private void Delete_btn_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and then nothing is removed.
            int index = tracks_table.SelectedIndex;
            if(index > -1 && SelectedObjList.Count >= index)
            {
                SelectedObjList.RemoveAt(index);
                tracks_table.Items.RemoveAt(index);
                SigClearTrack(this, EventArgs.Empty);
                Reset();

            }
            // Deleting the last track unlocks the inverse option again.
            if (SelectedObjList.Count == 0)
            {
                inverse_track_check.IsEnabled = true;
            }
            
        }

        private void Tracks_table_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // While a new track is being drawn, clicks on the table are ignored so the drawing is
            // kept.
            if (DrawTrackEnabled)
            {
                return;
            }
            // Any other click first drops the shown track. A right click stops there.
            Reset();
            SigClearTrack(this, EventArgs.Empty);
            if (e.ChangedButton == MouseButton.Right)
            {
                return;
            }
            var tmpitem = (sender as DataGrid).ContainerFromElement(e.OriginalSource as DependencyObject) as DataGridRow;
            // A release outside a data row, such as on the header or empty space, finds no
            // DataGridRow and shows nothing.
            if (tmpitem == null) return;
            int index = tracks_table.SelectedIndex;
            if (index > -1 && SelectedObjList.Count > index)
            {
                // track_widget stays disabled while a saved track is shown, until the next Reset
                // enables it.
                track_widget.IsEnabled = false;
                SigShowTrack(this, EventArgs.Empty);
            }
        }

        private void full_screen_track_check_Click(object sender, RoutedEventArgs e)
        {
            // Full screen unchecks both blur and inverse and locks blur. Unchecking it leaves blur
            // off but unlocked.
            if (full_screen_track_check.IsChecked == true)
            {
                blur_current_track_check.IsChecked = false;
                inverse_track_check.IsChecked = false;
                blur_current_track_check.IsEnabled = false;
                System.Windows.MessageBox.Show("Current track will be clear, remaining area will remain blur", "Information", MessageBoxButton.OK);
            }
            else
            {
                blur_current_track_check.IsChecked = false;
                blur_current_track_check.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Samples recorded video from SelectedCameraItem between StartingTime and EndingTime. Run is
    /// meant to be called after the times and camera are set, and StopThread can end it early from
    /// outside.
    /// </summary>
    class VideoLoader
    {
        public DateTime StartingTime { get; set; }
        public DateTime EndingTime { get; set; }
        /// <summary>
        /// -1 means the sequences have not been listed yet. Run then lists them, and after Run it
        /// holds an estimate from 1 to 5.
        /// </summary>
        public double FPS { get; set; }
        public int Process_width { get; set; }
        public int Process_height { get; set; }
        /// <summary>
        /// Timestamps 200 ms apart across the recorded parts of the range, filled by
        /// GetTotalFramesCount.
        /// </summary>
        public List<DateTime> FramesList{ get; set; }
        /// <summary>
        /// Total recorded length in the range, used to give each sequence its share of the 50
        /// sampled frames.
        /// </summary>
        private double TotalMilliseconds { get; set; }
        private List<object> FrameSequenceList { get; set; }
        
        public event EventHandler SigBgImageCompleted = delegate { };
        public event EventHandler SigFrameCountCompleted = delegate { };
        public event EventHandler SigBackClick = delegate { };
        /// <summary>
        /// Both the number of frames sampled for the background and the cap on frames kept in RGB.
        /// </summary>
        private readonly int BGFRAMES = 50;
        
        public VideoLoader()
        {
            StartingTime = System.DateTime.Now;
            EndingTime = System.DateTime.Now;
            FPS = -1;
            Process_width = 320;
            Process_height = 240;
            SelectedCameraItem = null;
            StopThread = false;
            TotalMilliseconds = 0;
            FramesList = new List<DateTime>();
            FrameSequenceList = new List<object>();
        }
        public bool StopThread { get; set; }
        public VideoOS.Platform.Item SelectedCameraItem { get; set; }
        public Mat BackgroundModel { get; set; }

        public int Get_clip_starting()
        {
            return 0;
        }

        public double Get_clip_ending()
        {
            return EndingTime.Subtract(StartingTime).TotalSeconds;
        }

        /// <summary>
        /// Returns the number of 200 ms timestamps, or 1 while none exist or FPS is below 1. That
        /// includes the initial -1, so callers never get zero.
        /// </summary>
        public double Get_Expected_Frames()
        {
            if (FramesList.Count == 0 || FPS < 1)
            {
                return 1;
            }
            return FramesList.Count;
        }

        /// <summary>
        /// Converts a frame count to whole seconds at the current FPS, with FPS of 0 or less
        /// treated as 1. For example, 12 at FPS 5 gives 2.
        /// </summary>
        public int Get_TimeSeconds(int value)
        {
            double tfps = FPS;
            if (tfps <= 0)
            {
                tfps = 1;
            }
            return (int)Math.Floor(value / tfps);
        }

        public bool BgImageSet { get; set; }
        public int VectorSize { get; set; }
        private List<Mat> RGB;

        public void Run()
        {
            VectorSize = BGFRAMES;
            // Black 240×320 image kept as the result if no frame is received.
            BackgroundModel = Mat.Zeros(Process_height, Process_width, MatType.CV_8UC3);
            RGB = new List<Mat>();
            BgImageSet = false;
            StopThread = false;
            // Only the first Run lists the sequences. Later runs reuse FrameSequenceList because
            // FPS is no longer -1.
            if(FPS == -1)
            {//if not got total frames count then got it
                GetTotalFramesCount();
            }
            if(FrameSequenceList.Count == 0)
            {
                System.Windows.MessageBox.Show("No Recorded video found between selected time range", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                SigBackClick(this, EventArgs.Empty);
                return;
            }
            // Guards the share computed below against dividing by zero when every sequence has
            // zero length.
            if(TotalMilliseconds == 0)
            {
                TotalMilliseconds = 1;
            }
            try
            {
                
                var source = new BitmapVideoSource(SelectedCameraItem)
                    { Width = Process_width,Height = Process_height};
                // The source is asked for frames scaled to Process_width × Process_height, which
                // matches the size of the blank BackgroundModel.
                source.SetKeepAspectRatio(true, false);
                source.Init();
                int i = 0;
                int j = 0;
                try
                {
                    foreach (SequenceData sequenceData in FrameSequenceList)
                    {
                        if (StopThread)
                        {
                            break;
                        }
                        DateTime itemstarttime = sequenceData.EventSequence.StartDateTime;
                        DateTime itemendtime = sequenceData.EventSequence.EndDateTime;
                        // Each sequence is clipped to the selected range before its share is
                        // computed.
                        if (itemstarttime < StartingTime)
                        {
                            itemstarttime = StartingTime;
                        }
                        if (itemendtime > EndingTime)
                        {
                            itemendtime = EndingTime;
                        }
                        double milliseconds = (itemendtime - itemstarttime).TotalMilliseconds;
                        // The share is proportional to duration plus slots left over from the
                        // previous sequence. For example, 30000 ms of 60000 ms total with 0 left
                        // over gives ceil(25) = 25 frames.
                        int targetcount = (int)Math.Ceiling((milliseconds / TotalMilliseconds) * BGFRAMES + i);
                        // The leftover slots are used up here; only this sequence can leave new ones.
                        i = 0;
                        // Spacing between requested times; 30000 ms over 25 frames gives 1200 ms.
                        int increasetime = (int)Math.Ceiling(milliseconds / targetcount);
                        DateTime tmpsearchstarttime = itemstarttime;
                        DateTime prevreceivedtime = itemstarttime;
                        for (int bgsliced = 0; bgsliced < targetcount; bgsliced++)
                        {
                            if (StopThread)
                            {
                                break;
                            }
                            BitmapData receivedData = source.Get(tmpsearchstarttime) as BitmapData;
                            if (receivedData != null)
                            {
                                DateTime receivedtime = receivedData.NextDateTime;
                                if (receivedtime > EndingTime)
                                {
                                    receivedData.Dispose();
                                    break;
                                }
                                int bmpWidth = receivedData.GetPlaneWidth(0);
                                int bmpHeight = receivedData.GetPlaneHeight(0);
                                int bmpStride = receivedData.GetPlaneStride(0);
                                IntPtr bmpPtr = receivedData.GetPlanePointer(0);
                                // The Mat only wraps the plane memory of receivedData, so it must
                                // not be used after receivedData is disposed.
                                Mat receivedFrame = new Mat(bmpHeight, bmpWidth, MatType.CV_8UC3, bmpPtr, bmpStride);
                                if (RGB.Count < VectorSize)
                                {
                                    // MaintainImgVector stores a clone, so the frame stays valid
                                    // after the disposals below.
                                    MaintainImgVector(receivedFrame);
                                }
                                else
                                {
                                    receivedFrame.Dispose();
                                    receivedData.Dispose();
                                    break;
                                }

                                // Gap to the next frame gives an instantaneous rate. For example,
                                // 40 ms gives 25 fps. Rates of 50 and above are ignored, and j
                                // keeps the highest of the rest.
                                int ts = (int)(receivedtime - receivedData.DateTime).TotalMilliseconds;
                                int tempfps = 0;
                                if (ts > 0)
                                {
                                    tempfps = 1000 / ts;
                                }
                                if (tempfps < 50)
                                {
                                    if (j < tempfps)
                                    {
                                        j = tempfps;
                                    }
                                }

                                tmpsearchstarttime = tmpsearchstarttime.AddMilliseconds(increasetime);

                                // Never asks for a time before the next frame, so each request
                                // moves forward by at least one frame.
                                if (tmpsearchstarttime < receivedtime)
                                {
                                    tmpsearchstarttime = receivedtime;
                                }

                                receivedData.Dispose();
                                receivedFrame.Dispose();
                                // Stops this sequence once past its end, or when the same frame
                                // comes back twice. The unused slots are then carried over: with
                                // 25 slots and a stop at bgsliced 9, i becomes 15.
                                if (tmpsearchstarttime > itemendtime || prevreceivedtime == receivedtime)
                                {
                                    i = targetcount - bgsliced - 1;
                                    break;
                                }
                                prevreceivedtime = receivedtime;
                            }
                        }
                    }
                }
                catch(Exception e1)
                {
                }
                // The estimate is capped at 5 and floored at 1. With no usable gap, j stays 0 and
                // FPS becomes 1.
                if(j > 5)
                {
                    FPS = 5;
                }
                else if(j==0)
                {
                    FPS = 1;
                }
                else
                {
                    FPS = j;
                }
                
                if (source != null)
                    source.Close();
                // A stopped run leaves BgImageSet false and raises no completion event.
                if (!StopThread)
                {
                    if(RGB.Count > 0)
                    {
                        BackgroundModel = Extract_medianBG();
                    }
                    BgImageSet = true;
                    SigBgImageCompleted(this, EventArgs.Empty);
                }
                else
                {
                    BgImageSet = false;
                }
                // The sampled frames are dropped after the median is taken. Only BackgroundModel
                // keeps the result.
                RGB.Clear();
            }
            catch(Exception e)
            {
                // As in the program's own loader, completion is still signalled, and
                // BackgroundModel may still be the black image.
                BgImageSet = true;
                SigBgImageCompleted(this, EventArgs.Empty);
            }
        }

        private void MaintainImgVector(Mat img)
        {
            // Single-channel images are skipped, since the median works on three-channel pixels.
            if (img.Channels() != 1)
            {
                RGB.Add(img.Clone());
            }
        }

        /// <summary>
        /// For each pixel, gathers that pixel from every kept frame into a 1×N row and
        /// median-filters the row. It then takes the entry at the middle index, N/2. The kernel is
        /// the row length, made odd, so 50 frames use 51. The result has the size of the first
        /// frame.
        /// </summary>
        private Mat Extract_medianBG()
        {
            Mat bg = new Mat();
            if (RGB.Count > 0)
            {
                bg = Mat.Zeros(RGB[0].Size(), MatType.CV_8UC3);
                var imageIndexer = bg.GetGenericIndexer<Vec3b>();
                int index = RGB.Count / 2;
                for (int rows = 0; rows < RGB[0].Rows; rows++)
                {
                    for (int cols = 0; cols < RGB[0].Cols; cols++)
                    {
                        Mat<Vec3b> sample = new Mat<Vec3b>(Mat.Zeros(1, RGB.Count, MatType.CV_8UC3));
                        var sampleIndexer = sample.GetGenericIndexer<Vec3b>();
                        for (int frame = 0; frame < RGB.Count; frame++)
                        {
                            var rgb = RGB[frame].GetGenericIndexer<Vec3b>()[rows, cols];
                            var tmpsample = new Vec3b(0, 0, 0);
                            tmpsample[0] = rgb[0];
                            tmpsample[1] = rgb[1];
                            tmpsample[2] = rgb[2];
                            sampleIndexer[0, frame] = tmpsample;
                        }
                        int kernalsize = sample.Cols * sample.Rows;
                        if(kernalsize % 2 == 0)
                        {
                            kernalsize++;
                        }
                        Cv2.MedianBlur(sample, sample, kernalsize);
                        imageIndexer[rows, cols] = sampleIndexer[0, index];
                        sample.Dispose();
                    }
                }
            }
            return bg;
        }

        private void GetTotalFramesCount()
        {
            // Rebuilds the sequence list and the total length from scratch for the current range
            // and camera.
            FrameSequenceList.Clear();
            SequenceDataSource sequence = new SequenceDataSource(SelectedCameraItem);
            TimeSpan diff = EndingTime - StartingTime;
            FrameSequenceList = sequence.GetData(StartingTime, TimeSpan.Zero, 0, diff,
                1000000, DataType.SequenceTypeGuids.RecordingSequence);
            TotalMilliseconds = 0;
            foreach (SequenceData sequenceData in FrameSequenceList)
            {
                DateTime itemstarttime = sequenceData.EventSequence.StartDateTime;
                DateTime itemendtime = sequenceData.EventSequence.EndDateTime;
                if (itemstarttime < StartingTime)
                {
                    itemstarttime = StartingTime;
                }
                if (itemendtime > EndingTime)
                {
                    itemendtime = EndingTime;
                }
                double milliseconds = (itemendtime - itemstarttime).TotalMilliseconds;
                double seconds = (itemendtime - itemstarttime).TotalSeconds;
                TotalMilliseconds += milliseconds;
                // Adds up to seconds × 5 timestamps 200 ms apart, stopping past EndingTime. For
                // example, a 2 s sequence adds at most 10, all within the sequence.
                for (int index = 0; index < seconds * 5; index++)
                {
                    if (StopThread)
                    {
                        // A stop here returns without raising SigFrameCountCompleted. FramesList
                        // keeps what was added so far.
                        return;
                    }
                    if (itemstarttime > EndingTime)
                    {
                        break;
                    }
                    FramesList.Add(itemstarttime);
                    itemstarttime = itemstarttime.AddMilliseconds(200);
                }

            }
            // Signals that FramesList and TotalMilliseconds are ready.
            SigFrameCountCompleted(this, EventArgs.Empty);
        }
    }
}
