/*
 * Copies a video file frame by frame into a new XVID file at a set frame rate and frame size, then
 * deletes the input. SetParameters must run before Run, which opens the writer, then the capture,
 * and writes each frame read. Per frame it raises SigExportPercent with an UpdateEventArgs
 * percentage. StopThread can end the loop early, and only a copy that reaches the end of the
 * stream raises SigResetCompleted and removes the input.
 */
using System;
using System.IO;
using OpenCvSharp;

namespace GalbeLor
{
    class ResetFPS
    {
        private int FrameHeight;
        private int FrameWidth;
        private int RunningFps;
        private int totalFrames;
        private string OutputPath;
        private string InputPath;
        /// <summary>
        /// Polled once per frame; Run clears it on entry, so a stop set before Run is ignored.
        /// </summary>
        public bool StopThread;

        private VideoWriter OutputVideo;
        private VideoCapture vid;

        public event EventHandler SigExportPercent = delegate { };
        public event EventHandler SigResetCompleted = delegate { };

        public ResetFPS()
        {
            StopThread = false;
            vid = new VideoCapture();
            OutputVideo = new VideoWriter();
        }

        public void SetParameters(int frames, int fps, int _frameWidth, int _frameHeight, string opath, string ipath)
        {
            FrameHeight = _frameHeight;
            FrameWidth = _frameWidth;
            RunningFps = fps;
            OutputPath = opath;
            totalFrames = frames;
            InputPath = ipath;

        }

        public void Run()
        {
            StopThread = false;
            //if record is running then stop it
            #region VideoReset
            if (OutputVideo.IsOpened())
            {
                OutputVideo.Release();
            }
            // If the writer cannot open, Run returns without reading, signalling or deleting
            // anything.
            if (!OutputVideo.Open(OutputPath, FourCC.XVID, RunningFps, new OpenCvSharp.Size(FrameWidth, FrameHeight)))
            {
                return;
            }
            Mat image = new Mat();
            int framecount = 0;
            vid.Open(InputPath);
            while (true)
            {
                if (StopThread)
                {
                    break;
                }
                vid.Read(image);
                framecount++;
                //Calculation of percentage of frame reset
                int val = (int)Math.Round((framecount * 100) / (double)totalFrames);
                if (val > 100) val = 100;
                if (SigExportPercent != null)
                    SigExportPercent(this, new UpdateEventArgs(val));

                if (image.Empty())
                    break; // end of video stream
                OutputVideo.Write(image);
            }
            //Releasing the writer and the capture once the reset is done
            if (OutputVideo.IsOpened())
            {
                OutputVideo.Release();
            }
            if (vid.IsOpened())
            {
                vid.Release();
            }
                #endregion
            // A stopped copy is incomplete: no completion is signalled and the input stays.
            if (StopThread)
            {
                return;
            }
                if (SigResetCompleted != null)
                SigResetCompleted(this, EventArgs.Empty);

            try
            {
                // Completion is signalled first, so handlers run while the input still exists; a
                // failed delete is silently ignored.
                File.Delete(InputPath);
            }
            catch { }
        
        }

        public class UpdateEventArgs : EventArgs
        {
            public UpdateEventArgs(int val)
            {
                Data = val;
            }
            public int Data { get; set; }
        }
    }
}
