/*
 * Reads a video's properties with OpenCvSharp and builds a background image from the per-pixel
 * median of sampled frames. LoadVideo opens a temporary capture and passes it to
 * ExtractAttributes, which sets the frame count, duration, frame rate and processing size. Run
 * then reopens the file on its own capture, samples up to BGFRAMES evenly spaced frames into RGB,
 * has Extract_medianBG combine them into BackgroundModel, and raises SigBgImageCompleted. GetFrame
 * and GetNextFrame read from a third capture that opens lazily on FileName. StopThread is checked
 * inside the long loops so another thread can end them early.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using System.Diagnostics;

namespace GalbeLor
{
    class VideoLoader
    {
        /// <summary>
        /// Each event starts with an empty delegate, so raising it never meets a null handler list;
        /// SigExportPercent carries a progress value from 0 to 10.
        /// </summary>
        public event EventHandler SigExportPercent = delegate { };
        public event EventHandler SigBgImageCompleted = delegate { };
        public event EventHandler SigFrameCountCompleted = delegate { };
        public event EventHandler SigBackClick = delegate { };
        /// <summary>
        /// Size that sampled frames are resized to; it starts at 640x480 and is replaced by
        /// ExtractAttributes, which keeps the width at 1024 or less.
        /// </summary>
        public int Process_width { get; set; }
        public int Process_height { get; set; }
        public bool BgImageSet { get; set; }
        public int VectorSize { get; set; }
        /// <summary>
        /// Run, Extract_medianBG and GetTotalFramesCount check this on each pass and stop once it
        /// is true; Run sets it back to false when it starts.
        /// </summary>
        public bool StopThread { get; set; }
        /// <summary>
        /// Cloned colour samples that exist only during Run; they are cleared before Run returns.
        /// </summary>
        private List<Mat> RGB;
        public Mat BackgroundModel { get; set; }

        public int StartingTime;
        public int EndingTime;

        /// <summary>
        /// Upper limit on the number of sampled frames, and the divisor for the sampling stride in
        /// Run.
        /// </summary>
        private readonly int BGFRAMES = 50;
        private string FileName;
        /// <summary>
        /// -1 marks a value not yet measured; ExtractAttributes replaces it.
        /// </summary>
        public double VideoFPS = -1;
        private int VideoTotalDuration = -1;
        private int VideoFrameCount = -1;
        private int VideoWidth = -1;
        private int VideoHeight = -1;
        /// <summary>
        /// vid is used for sampling and counting, and locVid for single-frame access, so each keeps
        /// its own read position.
        /// </summary>
        private VideoCapture vid = new VideoCapture();
        private VideoCapture locVid = new VideoCapture();

        public VideoLoader()
        {
            this.Process_width = 640;
            this.Process_height = 480;
            this.BackgroundModel = new Mat();

            this.StopThread = false;
            this.FileName = string.Empty;

        }
        public int GetClipStarting()
        {
            return StartingTime;
        }
        public double GetFPS()
        {
            return VideoFPS;
        }
        public double GetClipEnding()
        {
            // Clip length in seconds, e.g. StartingTime 30, EndingTime 330 and 30 fps give 300 /
            // 30 = 10.
            double temp = this.GetClipedFrames() / this.GetFPS();
            return temp;
        }
        public int GetClipedFrames()
        {
            // An end before the start counts as an empty clip rather than a negative one.
            int getFrameLen = EndingTime - StartingTime;
            if (getFrameLen < 0)
            {
                getFrameLen = 0;
            }
            return getFrameLen;
        }
        public double GetExpectedFrames()
        {
            // Falls back to 1 when the count is 0 or the rate is below 1, which includes the state
            // before any load when VideoFPS is -1.
            if (VideoFrameCount == 0 || VideoFPS < 1)
            {
                return 1;
            }
            return VideoFrameCount;
        }
        public bool LoadVideo(string filename)
        {
            bool returnVal = false;
            try
            {
                FileName = filename;
                // The properties are reset first, so an empty file name leaves all of them at -1.
                VideoFPS = -1;
                VideoTotalDuration = -1;
                VideoFrameCount = -1;
                VideoWidth = -1;
                VideoHeight = -1;

                if (string.IsNullOrEmpty(filename))
                {
                    return false;
                }
                Trace.WriteLine("1");
                VideoCapture DumVid = new VideoCapture();

                // The properties are read through a throwaway capture that is released below.
                DumVid.Open(filename, OpenCvSharp.VideoCaptureAPIs.ANY);

                if (ExtractAttributes(ref DumVid) == true)
                {
                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
                if (DumVid.IsOpened() == true)
                {
                    DumVid.Release();
                }
                // Releasing locVid makes the next GetFrame or GetNextFrame reopen it on the new
                // FileName.
                if (locVid.IsOpened() == true)
                {
                    locVid.Release();
                }
            }
            catch (Exception)
            { }
            // returnVal stays false if an exception is thrown before ExtractAttributes returns.
            return returnVal;
        }
        public Mat GetFrame(int index)
        {
            // The zero image is returned if opening or reading fails; a successful read puts in
            // the frame at the video's own size, not the processing size.
            Mat retImg = Mat.Zeros(Process_height, Process_width, MatType.CV_8UC3);
            try
            {
                if (locVid.IsOpened() == false)
                {
                    locVid.Open(FileName, OpenCvSharp.VideoCaptureAPIs.ANY);
                }
                // Seeks to the frame index and reads that one frame, so a later GetNextFrame
                // continues from the frame after it.
                locVid.Set(VideoCaptureProperties.PosFrames, index);
                locVid.Read(retImg);

            }
            catch (Exception)
            {
            }
            return retImg;
        }
        public Mat GetNextFrame()
        {
            Mat retImg = Mat.Zeros(Process_height, Process_width, MatType.CV_8UC3);
            try
            {
                if (locVid.IsOpened() == false)
                {
                    locVid.Open(FileName, OpenCvSharp.VideoCaptureAPIs.ANY);
                }
                locVid.Read(retImg);
            }
            catch (Exception)
            { }
            return retImg;
        }
        /// <summary>
        /// Reads the first frame, then seeks to the end so that the position in milliseconds gives
        /// the duration. For example, 300 frames, 10000 ms at the end and a reported rate of 30
        /// give dtime 10, countDuration 10 and measuredFps 30. The frame count becomes 299 and the
        /// duration 10. With a reported rate of 25, the lower value of 25 is kept.
        /// </summary>
        private bool ExtractAttributes(ref VideoCapture _AttrVid)
        {
            Mat img = new Mat();
            _AttrVid.Read(img);
            double dframes = _AttrVid.Get(VideoCaptureProperties.FrameCount);
            _AttrVid.Set(VideoCaptureProperties.PosFrames, dframes);
            double dtime = _AttrVid.Get(VideoCaptureProperties.PosMsec) / 1000.0;
            // fps
            double framePerSec = _AttrVid.Get(VideoCaptureProperties.Fps);
            if (framePerSec <= 0)
                framePerSec = 1;
            // The duration in seconds that the frame count gives at that rate.
            double countDuration = (double)dframes / framePerSec;

            // With no usable duration, dtime becomes 1, so measuredFps equals the frame count,
            // e.g. 300, and is then lowered to the reported rate.
            if (dtime <= 0)
            {
                dtime = 1;
            }

            double measuredFps = dframes / dtime;
            if (framePerSec > 0)
            {
                if (framePerSec < measuredFps)
                {
                    measuredFps = framePerSec;
                }
            }
            // Stored as the count minus one, and never below 1.
            VideoFrameCount = (int)(dframes) - 1;
            if (VideoFrameCount <= 0)
                VideoFrameCount = 1;
            VideoTotalDuration = (int)(dtime);
            // The duration is the larger of the seek time and the count-based time, truncated to
            // whole seconds and at least 1.
            if (countDuration > VideoTotalDuration)
            {
                VideoTotalDuration = (int)(countDuration);
            }
            if (VideoTotalDuration <= 0)
            {
                VideoTotalDuration = 1;
            }
            VideoFPS = measuredFps;

            // Rewinds to frame index 1. If the first read gave no image, the code reads the last
            // frame instead, or frame 1 when the video has one frame or fewer.
            _AttrVid.Set(VideoCaptureProperties.PosFrames, 1);
            if (img.Rows == 0 || img.Cols == 0)
            {
                if (dframes > 1)
                {
                    _AttrVid.Set(VideoCaptureProperties.PosFrames, dframes - 1);
                }
                _AttrVid.Read(img);

            }

            Process_width = VideoWidth = img.Cols;
            Process_height = VideoHeight = img.Rows;

            Console.WriteLine("Width " + VideoWidth.ToString() + " " + VideoHeight.ToString());
            if (VideoWidth == 0 || VideoHeight == 0)
            {
                Console.WriteLine("Issue In img Size");
                return false;
            }

            // Wide videos are scaled down with the aspect ratio kept, e.g. 1920x1080 uses ratio
            // 0.5333 and becomes 1024x576.
            if (VideoWidth > 1024)
            {
                double ratio = 1024.0 / VideoWidth;
                Process_width = (int)Math.Round(ratio * VideoWidth);
                Process_height = (int)Math.Round(ratio * VideoHeight);
            }
            return true;
        }
        /// <summary>
        /// Converts a frame index to whole seconds, e.g. 95 at 30 fps gives floor(3.17) = 3; an
        /// unknown rate counts as 1.
        /// </summary>
        public int Get_TimeSeconds(int value)
        {
            double frameSec = VideoFPS;
            if (frameSec <= 0)
            {
                frameSec = 1;
            }
            return ((int)(Math.Floor(value / frameSec)));
        }
        /// <summary>
        /// Samples frames at a fixed stride and builds the median background from them. Sampling
        /// begins at frame 0 and stops after BGFRAMES images or after a failed read past the end.
        /// Completion is then reported through BgImageSet and SigBgImageCompleted unless StopThread
        /// was set.
        /// </summary>
        public void Run()
        {
            double samplePosition = 0.0;
            this.VectorSize = this.BGFRAMES;
            this.BackgroundModel = Mat.Zeros(Process_height, Process_width, MatType.CV_8UC3);
            RGB = new List<Mat>();
            BgImageSet = false;
            this.StopThread = false;
            // A count of 0 becomes 1, so the stride is ceil(1 / 50) = 1 rather than 0.
            if (this.VideoFrameCount == 0)
            {
                VideoFrameCount = 1;
            }


            if (vid.IsOpened() == true)
            {
                vid.Release();
            }
            vid.Open(FileName, OpenCvSharp.VideoCaptureAPIs.ANY);

            try
            {
                // The stride spreads the samples over the whole video, e.g. 299 frames give
                // ceil(5.98) = 6, with samples at 0, 6, 12 and so on.
                int skipFrameCount = (int)Math.Ceiling((double)VideoFrameCount / BGFRAMES);
                try
                {
                    while (true)
                    {
                        if (this.StopThread == true)
                        {
                            break;
                        }

                        Mat img = new Mat();
                        vid.Read(img);
                        if (img.Empty() == false)
                        {
                            // Every sample must have the same size for the per-pixel median, so
                            // each one is resized to the processing size.
                            if (img.Rows != Process_height || img.Cols != Process_width)
                            {
                                Cv2.Resize(img, img, new OpenCvSharp.Size(Process_width, Process_height), 0, 0, InterpolationFlags.Lanczos4);
                            }
                            // The limit is checked after a read, so the frame read once the list
                            // is full is thrown away.
                            if (RGB.Count >= VectorSize)
                            {
                                img.Dispose();
                                break;
                            }
                            MaintainImgVector(img);
                            img.Dispose();
                            samplePosition += skipFrameCount;
                            vid.Set(VideoCaptureProperties.PosFrames, samplePosition);
                        }
                        else
                        {
                            // A failed read moves one stride forward, and sampling ends only after
                            // the position passes the frame count.
                            if (samplePosition > VideoFrameCount)
                            {
                                break;
                            }
                            samplePosition += skipFrameCount;
                            vid.Set(VideoCaptureProperties.PosFrames, samplePosition);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // With no samples, BackgroundModel stays the zero image but is still reported as
                // set. A stop during the median leaves the partly filled result in
                // BackgroundModel, with no flag set and no event raised.
                if (this.StopThread == false)
                {
                    if (this.RGB.Count > 0)
                    {
                        BackgroundModel = Extract_medianBG();
                    }

                    if (this.StopThread == false)
                    {
                        this.BgImageSet = true;
                        SigBgImageCompleted?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    this.BgImageSet = false;
                }
                this.RGB.Clear();
            }
            catch (Exception)
            {
                // Any other exception still marks the background as set and raises the completion
                // event.
                this.BgImageSet = true;
                SigBgImageCompleted?.Invoke(this, EventArgs.Empty);
            }
            if (vid.IsOpened() == true)
            {
                vid.Release();
            }

        }
        /// <summary>
        /// Only multi-channel frames are kept. The clone is needed because Run disposes the
        /// original right after this call.
        /// </summary>
        private void MaintainImgVector(Mat img)
        {
            if (img.Channels() != 1)
            {
                RGB.Add(img.Clone());
            }
        }
        /// <summary>
        /// For each pixel, that pixel from every sample is copied into a 1xN row. The row is
        /// median-filtered with an odd aperture of at least N, and the value at the middle column
        /// is taken, e.g. N = 50 gives aperture 51 and mid 25. A stop leaves the remaining pixels
        /// black.
        /// </summary>
        private Mat Extract_medianBG()
        {
            Mat bg = new Mat();
            if (RGB.Count > 0)
            {
                bg = Mat.Zeros(RGB[0].Size(), MatType.CV_8UC3);
                var bgIndexer = bg.GetGenericIndexer<Vec3b>();
                int mid = (RGB.Count) / 2;
                for (int _row = 0; _row < RGB[0].Rows; _row++)
                {
                    if (this.StopThread == true)
                    {
                        break;
                    }
                    for (int _col = 0; _col < RGB[0].Cols; _col++)
                    {
                        if (this.StopThread == true)
                        {
                            break;
                        }
                        Mat<Vec3b> tempMatrix = new Mat<Vec3b>(Mat.Zeros(1, RGB.Count, MatType.CV_8UC3));
                        var tempMatrixIndexer = tempMatrix.GetGenericIndexer<Vec3b>();
                        for (int im_cnt = 0; im_cnt < RGB.Count; im_cnt++)
                        {
                            if (this.StopThread == true)
                            {
                                break;
                            }
                            tempMatrixIndexer[0, im_cnt] = RGB[im_cnt].GetGenericIndexer<Vec3b>()[_row, _col];

                        }
                        int kernel = tempMatrix.Cols * tempMatrix.Rows;
                        if (kernel % 2 == 0)
                            kernel = kernel + 1;
                        Cv2.MedianBlur(tempMatrix, tempMatrix, kernel);
                        bgIndexer[_row, _col] = tempMatrixIndexer[0, mid];
                        tempMatrix.Dispose();
                    }
                }
            }
            return bg;
        }
        /// <summary>
        /// Decodes every frame to count the frames, reporting progress scaled to 0 to 10, e.g. 150
        /// of 300 gives 5. The rate is then lowered to count divided by duration when that is
        /// smaller, e.g. 290 / 10 gives 29 in place of 30. The result is held between 1 and 50, and
        /// any rate above 50 becomes 15.
        /// </summary>
        private void GetTotalFramesCount()
        {
            if (vid.IsOpened() == true)
            {
                vid.Release();
            }
            vid.Open(FileName, OpenCvSharp.VideoCaptureAPIs.ANY);

            int countedFrames = 0;
            while (true)
            {
                if (this.StopThread == true)
                {
                    break;
                }

                Mat img = new Mat();
                vid.Read(img);
                if (img.Empty() == true)
                {
                    break;
                }
                int progress = (int)Math.Round(((countedFrames * 10.0) / VideoFrameCount), MidpointRounding.AwayFromZero);
                if (progress > 10)
                {
                    progress = 10;
                }
                SigExportPercent?.Invoke(this, new ExportingVideo.UpdateEventArgs(progress));
                countedFrames = countedFrames + 1;
                img.Dispose();
            }
            Console.WriteLine("Total Frames" + countedFrames.ToString());

            VideoFrameCount = countedFrames;
            // VideoTotalDuration is at least 1 after a successful load, so this division has a
            // nonzero divisor.
            double framespersecond = (VideoFrameCount) / (double)(VideoTotalDuration);

            if (VideoFPS > framespersecond)
            {
                VideoFPS = framespersecond;
            }

            if (VideoFPS <= 0)
            {
                VideoFPS = 1;
            }
            if (VideoFPS > 50)
            {
                VideoFPS = 15;
            }

            Console.WriteLine("Fps" + VideoFPS.ToString());
        }
        /// <summary>
        /// After release, the next GetNextFrame reopens the file and reads from the first frame.
        /// </summary>
        public void Reset()
        {
            if (locVid.IsOpened() == true)
            {
                locVid.Release();
            }
        }
    }
}
