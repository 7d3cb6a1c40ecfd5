/*
 * Reads a camera recording between two times through the platform's BitmapVideoSource and uses
 * OpenCV to build a binary mask for each frame marking the regions to blur. The mask is either
 * stored in locMaskList keyed by frame time (when no destination file is set) or used to blur the
 * frame before it is written to a video file. SetParameters stores the settings and Run pulls
 * frames paced to the output frame rate. Run then passes each frame through ProcessFrame, which
 * calls UpdateModel, ExtractForeground_resized and DetectSkinUsingYCbCr in that order. BlurVideo
 * then adds tracked objects and manual circles to the mask before blurring. The background model
 * Accmdl, the reference frame PrevImage and ForeGround carry state from one frame to the next, and
 * progress and completion are reported through SigExportPercent and SigExportComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using VideoOS.Platform.Data;
using VideoOS.Platform;

namespace GalbeLor.Client
{
    /// <summary>
    /// One instance is reused across runs: Run reads every setting stored by SetParameters, and
    /// masks built by a preview run stay in locMaskList until ResetMaskList clears them.
    /// </summary>
    class ExportingVideo
    {//This class exports and blurs video
        
        /// <summary>
        /// Filled by a run with an empty destination path, one mask per frame time. A later export
        /// run with PreviewCompletedSet true reads it back by position, so the nth processed frame
        /// takes the nth stored mask.
        /// </summary>
        public Dictionary<DateTime, Mat> locMaskList;

        private DateTime StartingTime { get; set; }
        private DateTime EndingTime { get; set; }
        /// <summary>
        /// Count of frames processed in the current run. It drives the progress percentage, the
        /// refresh of PrevImage on every third frame, the text-overlay frame limit and the position
        /// used to read locMaskList.
        /// </summary>
        private int CurrFrameNumber { get; set; }
        private int OutputFPS { get; set; }
        private bool UnBlurBackgroundAlgo { get; set; }
        private bool FullScreenBlur { get; set; }
        private bool FullBodyBlur { get; set; }
        /// <summary>
        /// Weight kept by the old background value in the running average of UpdateModel. With the
        /// default 0.956771, a static pixel moves about 4.3% of the way toward the new frame on
        /// each update.
        /// </summary>
        private float FIWeight { get; set; }
        private int DegreeOfBlur { get; set; }
        /// <summary>
        /// Side of the square structuring element used for dilation while building masks. It does
        /// not set the blur strength, which comes from DegreeOfBlur.
        /// </summary>
        private int BlurSize { get; set; }
        private int Export_width { get; set; }
        private int Export_height { get; set; }
        private string DestinationFile { get; set; }
        /// <summary>
        /// Background model compared against each frame. It starts as the frame passed to
        /// SetParameters, or as the first decoded frame if that is empty, and UpdateModel turns it
        /// into 32-bit float.
        /// </summary>
        private Mat Accmdl { get; set; }
        /// <summary>
        /// Reference frame for frame differencing. It is set on the first call of
        /// ExtractDiffImage_resize and replaced on every third frame afterward.
        /// </summary>
        private Mat PrevImage { get; set; }
        /// <summary>
        /// The current frame kept only inside the foreground mask and black elsewhere, written by
        /// ExtractForeground_resized and read by DetectSkinUsingYCbCr.
        /// </summary>
        private Mat ForeGround { get; set; }
        /// <summary>
        /// True when no destination file is set. In that case every frame is processed, even when
        /// stored masks exist.
        /// </summary>
        private bool PreviewStatus { get; set; }
        private int StatusBit { get; set; }
        private bool Unblur_output { get; set; }
        private string Export_codec { get; set; }
        
        /// <summary>
        /// Run clears this at its start and checks it between frames and between the stages of
        /// ProcessFrame, so setting it to true ends the run at the next check.
        /// </summary>
        public bool StopThread { get; set; }
        /// <summary>
        /// Holds the exception caught by Run instead of rethrowing it. It is null after a run that
        /// did not fail.
        /// </summary>
        public Exception ExportError { get; private set; }
        private VideoOS.Platform.Item SelectedCameraItem { get; set; }
        /// <summary>
        /// Tracked objects, each with keyframe times and shapes given in 320x240 coordinates, that
        /// BlurUnblurTracks interpolates for each frame.
        /// </summary>
        private List<StructSelectObject> objectList;

        
        /// <summary>
        /// Manual blur circles keyed by frame time. ManualBlurImage uses them only when a key
        /// equals a frame's DateTime exactly.
        /// </summary>
        public Dictionary<DateTime, List<ManualBlur>> ManualBlurObj { get; set; }
        
        /// <summary>
        /// When true and the run is not a preview, Run reads masks from locMaskList instead of
        /// computing them.
        /// </summary>
        public bool PreviewCompletedSet { get; set; }
        private VideoWriter OutputVideo;
        /// <summary>
        /// Divisor for the progress percentage. For example, frame 30 of 120 expected reports 25.
        /// </summary>
        private double TotalExpectedFrames;

        /// <summary>
        /// Each event starts with an empty handler, so raising it never finds it null.
        /// </summary>
        public event EventHandler SigExportPercent = delegate { };
        public event EventHandler SigExportComplete = delegate { };

        /// <summary>
        /// Carries the progress percentage, clamped by Run to at most 100.
        /// </summary>
        public class UpdateEventArgs : EventArgs
        {
            public UpdateEventArgs(int val)
            {
                Data = val;
            }
            public int Data { get; set; }
        }

        //Initialize the class with default parameters
        public ExportingVideo()
        {
            // Defaults leave the object in preview mode at 320x240 with an empty codec name, which
            // Run maps to the JPEG FourCC.
            locMaskList = new Dictionary<DateTime, Mat>();
            ManualBlurObj = new Dictionary<DateTime, List<ManualBlur>>();
            PrevImage = new Mat();
            ForeGround = new Mat();
            Accmdl = new Mat();
            TotalExpectedFrames = 0;
            StopThread = false;
            objectList = new List<StructSelectObject>();
            CurrFrameNumber = 0;
            PreviewStatus = true;
            FIWeight = 0.956771F;
            BlurSize = 7;
            DegreeOfBlur = 7;
            StatusBit = 0;
            StartingTime = DateTime.MinValue;
            EndingTime = DateTime.MinValue;
            FullBodyBlur = false;
            DestinationFile = "";
            Unblur_output = false;
            if (String.IsNullOrEmpty(DestinationFile))
                PreviewStatus = true;
            UnBlurBackgroundAlgo = false;
            FullScreenBlur = false;
            Accmdl = new Mat();
            Export_width = 320;
            Export_height = 240;
            Export_codec = "";
            CurrFrameNumber = 0;
            OutputVideo = null;
            
        }

        //Setup all parameters for the current event
        public void SetParameters(VideoOS.Platform.Item _selectedItem, string _destPath, DateTime _startFrame, DateTime _endFrame, int _fps, Mat _backgroundFrame, bool _unblur, bool _fullscreen, bool _fullbodyblur, int _exportWidth, int _exportHeight, double _expectedFrames, List<StructSelectObject> _tmpObjList, float _imageWeight, int _sizeOfBlur, int _degreeOfBlur, int tmpStatusBit, bool _unblur_ouput, string _export_codec)
        {
            // Fresh reference and foreground images make a new run start its frame differencing
            // without the previous run's last frame.
            PrevImage = new Mat();
            ForeGround = new Mat();
            TotalExpectedFrames = _expectedFrames;
            objectList = _tmpObjList;
            CurrFrameNumber = 0;
            // A run writes a file only when a destination path is given; an empty path turns it
            // back into a preview run below.
            PreviewStatus = false;
            FIWeight = _imageWeight;
            BlurSize = _sizeOfBlur;
            DegreeOfBlur = _degreeOfBlur;
            StatusBit = tmpStatusBit;
            SelectedCameraItem = _selectedItem;
            StartingTime = _startFrame;
            EndingTime = _endFrame;
            FullBodyBlur = _fullbodyblur;
            DestinationFile = _destPath;
            Unblur_output = _unblur_ouput;

            if (String.IsNullOrEmpty(DestinationFile))
                PreviewStatus = true;
            UnBlurBackgroundAlgo = _unblur;
            FullScreenBlur = _fullscreen;
            // The background frame is cloned so that converting and resizing Accmdl later does not
            // change the caller's Mat; _backgroundFrame must not be null.
            Accmdl = _backgroundFrame.Clone();
            Export_width = _exportWidth;
            Export_height = _exportHeight;
            Export_codec = _export_codec;
            
            CurrFrameNumber = 0;
            // Releases a writer left open by an earlier run, so Run creates a new one for the new
            // destination.
            if ((OutputVideo != null) && (OutputVideo.IsOpened()))
                OutputVideo.Dispose();
            // Zero or negative frame rates fall back to 5 frames per second.
            if (_fps > 0)
                OutputFPS = _fps;
            else {
                OutputFPS = 5;
                System.Console.WriteLine("Wrong output fps detected");
            }

        }

        //This will be called when the event starts processing
        public void Run()
        {
            // Clearing the stop flag and the last error first keeps a previous run's state from
            // ending or failing this one.
            StopThread = false;
            ExportError = null;
            // The working frame size is fixed on the first decoded frame and every later frame is
            // resized to it, so the masks and the background model always share one size.
            int frameWidth_temp = -1, frameHeight_temp = -1;
            int countThreshold = 0;
            CurrFrameNumber = 0;
            if (OutputFPS < 1)
                OutputFPS = 5;
            int fourcc;

            // Maps the codec name to a FourCC code. Any other name, including an empty one, gets
            // the JPEG code.
            if (Export_codec == "XVID")
                fourcc = VideoWriter.FourCC('X', 'V', 'I', 'D');
            else if (Export_codec == "WMV1")
                fourcc = VideoWriter.FourCC('W', 'M', 'V', '1');
            else if (Export_codec == "MJPEG")
                fourcc = VideoWriter.FourCC('M', 'J', 'P', 'G');
            else if (Export_codec == "IYUV")
                fourcc = VideoWriter.FourCC('I', 'Y', 'U', 'V');
            else if (Export_codec == "MSVC")
                fourcc = VideoWriter.FourCC('M', 'S', 'V', 'C');
            else
                fourcc = VideoWriter.FourCC('J', 'P', 'E', 'G');
            
            BitmapVideoSource vs = null;
            try
            {
                // Frames are requested at the export size, but because the aspect ratio is kept,
                // the decoded size can differ; the loop below adopts the decoded size for the
                // writer.
                vs = new BitmapVideoSource(SelectedCameraItem)
                {
                    Width = Export_width,
                    Height = Export_height
                };
                vs.SetKeepAspectRatio(true, false);
                vs.Init();
                vs.GetAtOrBefore(StartingTime);

                // The loop chooses between seeking to a target time and stepping to the next
                // recorded frame. myGoToNext selects stepping and myActualSearchPos holds the
                // target time.
                DateTime myActualSearchPos = StartingTime;
                bool myGoToNext = false;
                while (!StopThread)
                {
                    BitmapData bitmap;
                    if (myGoToNext)
                        bitmap = (vs.GetNext()) as BitmapData;
                    else
                        bitmap = (vs.GetAtOrBefore(myActualSearchPos)) as BitmapData;
                    if (bitmap != null)
                    {
                        myGoToNext = false;
                        DateTime NextFrameTime = bitmap.NextDateTime;
                        DateTime CurrFrameTime = bitmap.DateTime;
                        // The loop ends before processing a frame whose successor lies after
                        // EndingTime, so that frame is neither stored nor written.
                        if (NextFrameTime > EndingTime)
                        {
                            bitmap.Dispose();
                            break;
                        }
                        // Frame spacing in milliseconds, rounded up: 5 fps gives 200 and 30 fps
                        // gives ceil(33.3) = 34.
                        int tsms = Convert.ToInt32(Math.Ceiling(1000.0 / OutputFPS));
                        myActualSearchPos = CurrFrameTime.AddMilliseconds(tsms);
                        // If the next recorded frame is already at or past the target, or reports
                        // the same time as this one, the loop steps to it. Otherwise it seeks the
                        // target time, skipping frames in between. Example: a frame at .000 at 5
                        // fps sets the target to .200; a next frame at .250 gives a step, while a
                        // next frame at .040 gives a seek to .200.
                        if ((CurrFrameTime == NextFrameTime) || (NextFrameTime >= myActualSearchPos))
                        {
                            myGoToNext = true;
                        }
                        int width = bitmap.GetPlaneWidth(0);
                        int height = bitmap.GetPlaneHeight(0);
                        int stride = bitmap.GetPlaneStride(0);
                        IntPtr ptr = bitmap.GetPlanePointer(0);
                        // This Mat wraps the bitmap's first plane as 8-bit three-channel data
                        // without copying it, so it is valid only until the bitmap is disposed.
                        // decodeImage is the copy that gets blurred.
                        Mat inputImageRaw = new Mat(height, width, MatType.CV_8UC3, ptr, stride);

                        // An empty frame still reports progress but does not advance
                        // CurrFrameNumber.
                        if (inputImageRaw.Empty())
                        {
                            countThreshold = (int)Math.Round((CurrFrameNumber / TotalExpectedFrames) * 100, MidpointRounding.AwayFromZero);
                            if (countThreshold > 100)
                                countThreshold = 100;
                            SigExportPercent?.Invoke(this, new UpdateEventArgs(countThreshold));
                            bitmap.Dispose();
                            inputImageRaw.Dispose();
                            continue;
                        }
                        Mat decodeImage = inputImageRaw.Clone();

                        if (!decodeImage.Empty())
                        {
                            
                            Mat inputImageRes = new Mat();
                            // The writer, created lazily below, takes its size from these fields,
                            // so they follow the size actually decoded.
                            if ((Export_width != width) || (Export_height != height))
                            {
                                Export_height = height;
                                Export_width = width;
                            }

                            if (frameWidth_temp == -1 || frameHeight_temp == -1)
                            {
                                if (Accmdl.Empty())
                                {
                                    frameHeight_temp = inputImageRaw.Rows;
                                    frameWidth_temp = inputImageRaw.Cols;
                                }
                                else
                                {
                                    frameHeight_temp = Accmdl.Rows;
                                    frameWidth_temp = Accmdl.Cols;
                                }
                            }

                            // Resizing with Lanczos interpolation brings each frame to the working
                            // size fixed above.
                            if ((inputImageRaw.Width != frameWidth_temp) || (inputImageRaw.Height != frameHeight_temp))
                            {
                                Cv2.Resize(inputImageRaw, inputImageRes, new OpenCvSharp.Size(frameWidth_temp, frameHeight_temp), 0, 0, InterpolationFlags.Lanczos4);
                            }
                            else
                            {
                                inputImageRes = inputImageRaw.Clone();
                            }

                            Mat outputImageRaw = Mat.Zeros(frameHeight_temp, frameWidth_temp, MatType.CV_8UC1);
                            // Masks are computed while previewing or when no completed preview
                            // exists. Otherwise the stored mask at this frame's position is used.
                            if (PreviewStatus || !PreviewCompletedSet)
                            {
                                if (Accmdl.Empty())
                                {
                                    // Without a supplied background, the first frame becomes the
                                    // initial model.
                                    Accmdl = inputImageRes.Clone();
                                }

                                // ProcessFrame disposes inputImageRes on every path, so only
                                // disposal follows for it here.
                                outputImageRaw = ProcessFrame(inputImageRes);

                                if (StopThread)
                                {
                                    bitmap.Dispose();
                                    inputImageRes.Dispose();
                                    inputImageRaw.Dispose();
                                    break;
                                }
                            }
                            else
                            {

                                locMaskList.ElementAt(CurrFrameNumber).Value.CopyTo(outputImageRaw);
                            }

                            // A preview stores the mask under the frame time, replacing any
                            // earlier mask for the same time.
                            if (String.IsNullOrEmpty(DestinationFile))
                            {
                                if (outputImageRaw.Cols != frameWidth_temp || outputImageRaw.Rows != frameHeight_temp)
                                {
                                    Cv2.Resize(outputImageRaw, outputImageRaw, new OpenCvSharp.Size(frameWidth_temp, frameHeight_temp), 0, 0, InterpolationFlags.Lanczos4);
                                }
                                locMaskList[CurrFrameTime] = outputImageRaw.Clone();
                            }

                            else
                            {
                                // decodeImage is blurred in place under the mask combined with
                                // tracked objects and manual circles; inputImageRaw stays
                                // unblurred.
                                BlurVideo(ref decodeImage, outputImageRaw, CurrFrameTime, UnBlurBackgroundAlgo, FullScreenBlur);
                                if (OutputVideo == null)
                                    OutputVideo = new VideoWriter(DestinationFile, fourcc, OutputFPS, new OpenCvSharp.Size(Export_width, Export_height));

                                if (OutputVideo.IsOpened())
                                {
                                    // StatusBit 3 writes the frame as is, or the unblurred raw
                                    // frame when Unblur_output is set. Any other value draws two
                                    // lines of text over the frame and ends the loop once
                                    // CurrFrameNumber / OutputFPS, in integer division, passes 20.
                                    // At 5 fps, frames 0 to 104 are written and frame 105 (105 / 5
                                    // = 21) stops the run.
                                    if (StatusBit == 3) // After the video is licensed
                                    {
                                        if (Unblur_output)
                                            OutputVideo.Write(inputImageRaw); //UnBlur the exported video in this case
                                        else
                                            OutputVideo.Write(decodeImage);
                                    }
                                    else
                                    {

                                        //Added watermark to the exported video 
                                        //Export stops after 20 seconds
                                        if ((CurrFrameNumber / OutputFPS) > 20)
                                            break;

                                        // Text size and offsets scale with width: at 640 pixels
                                        // the ratio is 0.8, so the first line starts 112 pixels
                                        // left of the centre.
                                        double ratio = 0.00125 * Export_width;
                                        if (Unblur_output)
                                            decodeImage = inputImageRaw;
                                        Cv2.PutText(decodeImage, "Evlelor Data Systems", new OpenCvSharp.Point(Export_width / 2 - 140 * ratio, Export_height / 2 - 30 * ratio), HersheyFonts.HersheyComplexSmall, ratio, new Scalar(255, 255, 255), 1, LineTypes.Link8);
                                        Cv2.PutText(decodeImage, "Please purchase the full version to remove the watermark", new OpenCvSharp.Point(Export_width / 2 - 380 * ratio, Export_height / 2), HersheyFonts.HersheyComplexSmall, ratio, new Scalar(255, 255, 255), 1, LineTypes.Link8);
                                        OutputVideo.Write(decodeImage);
                                    }
                                }
                            }

                            inputImageRes.Dispose();
                            outputImageRaw.Dispose();
                        }
                        // Computed before the increment, so the first frame reports 0. For
                        // example, frame 45 of 300 expected reports 15.
                        countThreshold = (int)Math.Round((CurrFrameNumber / TotalExpectedFrames) * 100, MidpointRounding.AwayFromZero);
                        if (countThreshold > 100)
                            countThreshold = 100;
                        SigExportPercent?.Invoke(this, new UpdateEventArgs(countThreshold));
                        CurrFrameNumber++;
                        inputImageRaw.Dispose();
                        decodeImage.Dispose();
                        bitmap.Dispose();
                    }
                    else
                    {
                        // No frame came back, so the next pass steps forward rather than
                        // requesting the same position again. A step forward that brings none
                        // means the recording has ended.
                        if (myGoToNext)
                            break;
                        myGoToNext = true;
                    }
                }
                if (vs != null)
                {
                    vs.Close();
                }
            }
            catch (Exception ex)
            {
                // The source is closed here as well, so a failure does not leave it open.
                ExportError = ex;
                if (vs != null)
                {
                    vs.Close();
                }
            }

            // Reached after a normal end, a break or any exception caught above, so the writer
            // is released and SigExportComplete raised in each case; a failed run leaves its
            // exception in ExportError.
            if ((OutputVideo != null) && (OutputVideo.IsOpened()))
                OutputVideo.Dispose();
            OutputVideo = null;
            // Only a run that was neither stopped nor failed and produced masks marks the preview
            // complete, which lets the next export reuse them.
            if (!StopThread && ExportError == null && (locMaskList.Count > 0))
            {
                PreviewCompletedSet = true;
            }
            SigExportComplete?.Invoke(this, EventArgs.Empty);
        }

        //The frames are processed here
        private Mat ProcessFrame(Mat _currImageRes)
        {

            // An all-zero mask is returned when a stop is requested between stages, so nothing
            // gets blurred for that frame.
            Mat one_channel_mask = Mat.Zeros(_currImageRes.Height, _currImageRes.Width, MatType.CV_8UC1);
            // The background model must match the frame size for the differencing and averaging
            // that follow.
            if (Accmdl.Cols != _currImageRes.Cols || Accmdl.Rows != _currImageRes.Rows)
            {
                Cv2.Resize(Accmdl, Accmdl, new OpenCvSharp.Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);
            }

            if (StopThread)
            {
                _currImageRes.Dispose();
                return one_channel_mask;
            }

            // The model is updated before foreground extraction, so the foreground is measured
            // against the model that already includes this frame's static pixels.
            UpdateModel(_currImageRes);
            if (StopThread)
            {
                _currImageRes.Dispose();
                return one_channel_mask;
            }
            ExtractForeground_resized(_currImageRes);

            if (StopThread)
            {
                _currImageRes.Dispose();
                return one_channel_mask;
            }

            one_channel_mask = DetectSkinUsingYCbCr(_currImageRes);
            // The input frame is disposed here on every path, so callers cannot use it after this
            // call.
            _currImageRes.Dispose();
            return one_channel_mask;
        }

        private Mat DetectSkinUsingYCbCr(Mat _currImageRes)
        {
            Mat dst = new Mat();
            Mat mask;
            // Full-body mode marks the whole foreground region. Otherwise only skin-coloured
            // pixels inside the foreground are marked.
            if (FullBodyBlur)
            {
                Cv2.Resize(ForeGround, dst, new OpenCvSharp.Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);
                Cv2.CvtColor(dst, dst, ColorConversionCodes.RGB2GRAY);
                mask = dst;

                // Three dilations with a BlurSize square grow the region by three times half the
                // side: a side of 7 grows it by 9 pixels on each side. Thresholding at 0 then sets
                // every non-black pixel to 255.
                Mat elementB = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(BlurSize, BlurSize));
                Cv2.Dilate(mask, mask, elementB, null, 1);
                Cv2.Dilate(mask, mask, elementB, null, 1);
                Cv2.Dilate(mask, mask, elementB, null, 1);
                Cv2.Threshold(mask, mask, 0, 255, ThresholdTypes.Binary);
            }
            else
            {
                Mat temp2 = new Mat();
                Mat temp = new Mat();
                // Works on an 8-bit copy because the YCrCb test below reads byte channels.
                ForeGround.ConvertTo(temp2, MatType.CV_8UC3);
                Cv2.CvtColor(temp2, temp, ColorConversionCodes.BGR2YCrCb);
                // A 7x7 Gaussian blur first smooths noise so that isolated pixels pass or fail the
                // test less often.
                Cv2.GaussianBlur(temp, temp, new OpenCvSharp.Size(7, 7), 1, 1, OpenCvSharp.BorderTypes.Reflect101);
                Mat<Vec3b> image_temp = new Mat<Vec3b>(temp);
                MatIndexer<Vec3b> indexer2 = image_temp.GetIndexer();
                for (int y = 0; y < temp.Rows; ++y)
                {
                    for (int x = 0; x < temp.Cols; ++x)
                    {
                        // After BGR2YCrCb the channels are Y, Cr, Cb, so pixel[1] is Cr and
                        // pixel[2] is Cb; brightness is tested only to leave out the black
                        // (Y 0, Cr and Cb 128) outside the foreground, which lies inside the
                        // bounds. The bounds cut a region in the Cr–Cb plane: at Cb = 120 a pixel
                        // counts as skin when Cr lies between about 125.2 and 158.6.
                        Vec3b pixel = indexer2[y, x];

                        if ((pixel[0] > 0) && (pixel[1] <= 1.5862 * pixel[2] + 20) && (pixel[1] >= 0.345 * pixel[2] + 83.8069) && (pixel[1] >= (-4.5652) * pixel[2] + 234.5652)
                            && (pixel[1] <= (-1.15) * pixel[2] + 301.75) && (pixel[1] <= (-2.2857) * pixel[2] + 432.85) && (pixel[2] > 85) && (pixel[2] < 255))
                        {
                            // Skin is painted black and all other pixels white, both with neutral
                            // chroma, so the later grey conversion separates them.
                            indexer2[y, x] = new Vec3b(0, 128, 128);
                        }
                        else
                        {
                            indexer2[y, x] = new Vec3b(255, 128, 128);
                        }
                    }
                }
                image_temp.Dispose();
                if (temp.Width != _currImageRes.Cols || temp.Height != _currImageRes.Rows)
                {
                    // The image is resized back to the frame size in case the foreground was
                    // stored at a different size.
                    Cv2.Resize(temp, temp, new OpenCvSharp.Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);
                }
                Cv2.CvtColor(temp, temp2, ColorConversionCodes.YCrCb2RGB);
                Cv2.CvtColor(temp2, dst, ColorConversionCodes.RGB2GRAY);
                // Black and white with neutral chroma come back as grey 0 and 255.
                mask = dst;
                // With threshold 0 and BinaryInv, only pixels that came back as grey 0 (the skin)
                // become 255; anything brighter becomes 0.
                Cv2.Threshold(mask, mask, 0, 255, ThresholdTypes.BinaryInv);
            }

            return mask;
        }

        /// <summary>
        /// Selective running average: pixels marked as moving are left alone, and static pixels are
        /// blended into the background model.
        /// </summary>
        private void UpdateModel(Mat _currImageRes)
        {
            // The returned mask is 255 where motion was found. It is empty on the first frame,
            // which leaves the model unchanged.
            Mat diffImage = ExtractDiffImage_resize(_currImageRes);
            if (!diffImage.Empty())
            {
                // Inverting the mask makes 255 mark the static pixels, the only ones that get
                // averaged.
                Cv2.Threshold(diffImage, diffImage, 0, 255, ThresholdTypes.BinaryInv);

                Mat maskedImage = new Mat(diffImage.Rows, diffImage.Cols, diffImage.Type());
                // Only static pixels of the frame are copied; CopyTo reallocates maskedImage to
                // the frame's type.
                _currImageRes.CopyTo(maskedImage, diffImage);

                // ConvertTo changes only the depth, so the three-channel images become 32-bit
                // float with three channels, matching the Vec3f views below.
                if (maskedImage.Type() != MatType.CV_32FC1)
                    maskedImage.ConvertTo(maskedImage, MatType.CV_32FC1);
                if (Accmdl.Type() != MatType.CV_32FC1)
                    Accmdl.ConvertTo(Accmdl, MatType.CV_32FC1);

                Mat<byte> mask1Byte = new Mat<byte>(diffImage);

                Mat<Vec3f> model1 = new Mat<Vec3f>(Accmdl);
                Mat<Vec3f> input1 = new Mat<Vec3f>(maskedImage);
                MatIndexer<Vec3f> modelIndexer = model1.GetIndexer();
                MatIndexer<Vec3f> inputIndexer = input1.GetIndexer();
                MatIndexer<byte> mask1Indexer = mask1Byte.GetIndexer();

                for (int r = 0; r < maskedImage.Rows; r++)
                {
                    for (int c = 0; c < maskedImage.Cols; c++)
                    {
                        if (mask1Indexer[r, c] == 255)
                        {
                            Vec3f tmp;
                            tmp = new Vec3f(0, 0, 0);
                            Vec3f inputPix = inputIndexer[r, c];
                            Vec3f modelPix = modelIndexer[r, c];

                            // Example with FIWeight 0.956771: a model value of 100 and an input of
                            // 200 give 95.68 + 8.65 = 104.32.
                            tmp[0] = (modelPix[0] * FIWeight) + (inputPix[0] * (1 - FIWeight));
                            tmp[1] = (modelPix[1] * FIWeight) + (inputPix[1] * (1 - FIWeight));
                            tmp[2] = (modelPix[2] * FIWeight) + (inputPix[2] * (1 - FIWeight));

                            modelIndexer[r, c] = tmp;
                        }
                    }
                }
                model1.Dispose();
                input1.Dispose();
                mask1Byte.Dispose();
                diffImage.Dispose();
            }
        }

        /// <summary>
        /// Finds regions that differ from the background model and leaves ForeGround holding the
        /// frame inside them and black outside.
        /// </summary>
        private void ExtractForeground_resized(Mat _currImageRes)
        {

            Mat diffImage = Mat.Zeros(_currImageRes.Rows, _currImageRes.Cols, _currImageRes.Type());
            Mat DifferenceIMG = Mat.Zeros(_currImageRes.Rows, _currImageRes.Cols, MatType.CV_8UC1);

            Mat Accmdl_temp = Accmdl.Clone();
            Mat _currImageRes1 = _currImageRes.Clone();

            if (Accmdl_temp.Cols != _currImageRes.Cols || Accmdl_temp.Rows != _currImageRes.Rows)
            {
                Cv2.Resize(Accmdl_temp, Accmdl_temp, new OpenCvSharp.Size(_currImageRes.Cols, _currImageRes.Cols), 0, 0, InterpolationFlags.Lanczos4);
            }

            if (Accmdl_temp.Type() != MatType.CV_32FC1)
                Accmdl_temp.ConvertTo(Accmdl_temp, MatType.CV_32FC1);
            if (_currImageRes1.Type() != MatType.CV_32FC1)
                _currImageRes1.ConvertTo(_currImageRes1, MatType.CV_32FC1);

            // The difference is taken in float so it is not clipped before smoothing; the
            // conversion back to 8-bit below saturates it.
            Cv2.Absdiff(_currImageRes1, Accmdl_temp, diffImage);
            Cv2.GaussianBlur(diffImage, diffImage, new OpenCvSharp.Size(3, 3), 0);
            diffImage.ConvertTo(diffImage, MatType.CV_8UC3);

            // Edges of the difference, found with thresholds 70 and 100, outline changed regions;
            // dilation then joins nearby edges.
            Cv2.Canny(diffImage, DifferenceIMG, 70, 100, 3);

            Mat elementA = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(BlurSize, BlurSize));

            Cv2.Dilate(DifferenceIMG, DifferenceIMG, elementA, null, 1);
            diffImage = DifferenceIMG.Clone();

            OpenCvSharp.Point[][] contour;
            HierarchyIndex[] hierarchyIndexes;

            // Each contour of the dilated edges is filled, turning outlines into solid regions.
            Cv2.FindContours(diffImage, out contour, out hierarchyIndexes, RetrievalModes.Tree, ContourApproximationModes.ApproxSimple, new OpenCvSharp.Point());
            for (int x = 0; x < contour.Length; x++)
            {
                Cv2.FillConvexPoly(diffImage, contour[x], new Scalar(255, 255, 255), LineTypes.Link8);
            }
            // ANDing with 1 leaves 0 or 1, and the threshold at 0 below turns every 1 into 255.
            Mat mask = diffImage & 1;

            if (mask.Width != _currImageRes.Cols || mask.Height != _currImageRes.Rows)
            {
                Cv2.Resize(mask, mask, new OpenCvSharp.Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);
            }
            Cv2.Threshold(mask, mask, 0, 255, ThresholdTypes.Binary);

            // ForeGround is cleared before the copy, so pixels outside the mask are black rather
            // than left over from the previous frame.
            ForeGround = Mat.Zeros(ForeGround.Rows, ForeGround.Cols, ForeGround.Type());
            _currImageRes.CopyTo(ForeGround, mask);
        }

        /// <summary>
        /// Frame differencing against PrevImage. The first call only stores the frame and returns
        /// an empty Mat; later calls return a filled motion mask at the frame size.
        /// </summary>
        private Mat ExtractDiffImage_resize(Mat _currImageRes)
        {

            Mat OutputImage1 = new Mat();
            Mat cannyImage = new Mat();
            if (PrevImage.Empty())
            {
                PrevImage = _currImageRes.Clone();
            }
            else
            {
                Mat prevImageA = new Mat();
                if (!PrevImage.Empty())
                {
                    prevImageA = PrevImage.Clone();
                }

                Cv2.Absdiff(_currImageRes, prevImageA, cannyImage);

                Cv2.GaussianBlur(cannyImage, cannyImage, new OpenCvSharp.Size(3, 3), 0);
                // Greyscale conversion is needed because Canny here runs on one channel. The lower
                // threshold of 40 makes this detector more sensitive than the foreground one.
                Cv2.CvtColor(cannyImage, cannyImage, ColorConversionCodes.RGB2GRAY);
                Cv2.Canny(cannyImage, cannyImage, 40, 100, 3);

                Mat elementD = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(BlurSize, BlurSize));
                // Two dilations with the BlurSize square close gaps so that contours enclose whole
                // moving regions.
                Cv2.Dilate(cannyImage, cannyImage, elementD, null, 1);
                Cv2.Dilate(cannyImage, cannyImage, elementD, null, 1);

                if (!cannyImage.Empty())
                {
                    OpenCvSharp.Point[][] contourA;
                    HierarchyIndex[] hierarchyIndexesA;

                    Cv2.FindContours(cannyImage, out contourA, out hierarchyIndexesA, RetrievalModes.Tree, ContourApproximationModes.ApproxSimple, new OpenCvSharp.Point());
                    for (int x = 0; x < contourA.Length; x++)
                    {
                        Cv2.FillConvexPoly(cannyImage, contourA[x], new Scalar(255, 255, 255), LineTypes.Link8);
                    }

                    // The reference advances only every third frame, so motion is measured over up
                    // to three frames. The reference is set at frame 0, frames 1 and 2 compare
                    // against it, and frame 3 compares against it before becoming the new
                    // reference.
                    if (CurrFrameNumber % 3 == 0)
                        PrevImage = _currImageRes.Clone();

                }

            }
            if (!cannyImage.Empty())
                Cv2.Resize(cannyImage, OutputImage1, new OpenCvSharp.Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);

            cannyImage.Dispose();
            return OutputImage1;
        }


        /// <summary>
        /// Draws tracked objects onto the mask at positions interpolated for FrameTime. In normal
        /// mode, a shape with Blur_track adds blur and one without removes it. In inverse mode, the
        /// mask is cleared and only active shapes are blurred; if no object is active at this time,
        /// the mask ends all zero.
        /// </summary>
        private void BlurUnblurTracks(ref Mat bgMask, DateTime FrameTime, bool inverseTrack, bool full_screen_blur)
        {
            bool not_blur_all = true;
            if (inverseTrack && objectList.Count > 0)
            {
                not_blur_all = false;
            }

            if (full_screen_blur)
            {
                // Full-screen blur starts from a mask that is 255 everywhere, so only shapes drawn
                // in black stay sharp.
                bgMask = new Mat(bgMask.Rows, bgMask.Cols, bgMask.Type(), new Scalar(255, 255, 255));
            }

            bool enterFlag = true; // Make sure that bgMask is completely reset once
            // Track coordinates are stored for 320x240. A 640x480 mask gives ratios of 2, so a
            // point at (100, 50) is drawn at (200, 100).
            double ratio_x = (bgMask.Width / 320.0);
            double ratio_y = (bgMask.Height / 240.0);

            for (int i = 0; i < objectList.Count; i++)
            {
                DateTime tmpDate = DateTime.MinValue, tmpDate2 = DateTime.MinValue;
                int now = -1;
                double slope = 0;
                int newX = 0, newY = 0;

                if (objectList[i].Circle_track_enabled)
                {
                    if (FrameTime >= objectList[i].FramePositions.ElementAt(0).Key)
                    {
                        if (FrameTime <= objectList[i].FramePositions.ElementAt(objectList[i].FramePositions.Count - 1).Key)
                        {
                            // Finds the last keyframe, excluding the final one, that is at or
                            // before FrameTime; the segment runs from it to the next. This relies
                            // on ascending keys and on ObjectCircle sharing their order. With a
                            // single keyframe the loop never runs and nothing is drawn.
                            for (int z = 0; z < objectList[i].FramePositions.Count - 1; z++)
                            {
                                if (FrameTime >= objectList[i].FramePositions.ElementAt(z).Key)
                                {
                                    now = z;
                                }
                            }

                            if (now != -1)
                            {
                                Point pt1 = objectList[i].ObjectCircle.ElementAt(now).Value;
                                pt1.X = (int)(Math.Ceiling(pt1.X * ratio_x));
                                pt1.Y = (int)(Math.Ceiling(pt1.Y * ratio_y));
                                Point pt2 = objectList[i].ObjectCircle.ElementAt(now + 1).Value;
                                pt2.X = (int)(Math.Ceiling(pt2.X * ratio_x));
                                pt2.Y = (int)(Math.Ceiling(pt2.Y * ratio_y));
                                tmpDate = objectList[i].FramePositions.ElementAt(now).Key;
                                tmpDate2 = objectList[i].FramePositions.ElementAt(now + 1).Key;
                                not_blur_all = true;

                                // The radius scales with the width ratio only.
                                int newCircleRadius = (int)(Math.Ceiling(objectList[i].Circle_radius * ratio_x));

                                if ((pt2.X - pt1.X) != 0)
                                {
                                    slope = (double)(pt2.Y - pt1.Y) / (double)(pt2.X - pt1.X);
                                }
                                else
                                {
                                    slope = 0;
                                }
                                int i_startTime = 0;
                                int i_currentTime = (int)((FrameTime - tmpDate).TotalMilliseconds);
                                int i_endTime = (int)((tmpDate2 - tmpDate).TotalMilliseconds);
                                // X is interpolated linearly in time. With keyframes at 0 and 1000
                                // ms, X going from 100 to 200 and a frame at 250 ms, t is 0.25 and
                                // X is 125. With points (100, 50) and (200, 150), the slope is 1
                                // and Y = 1 * (125 - 200) + 150 = 75.
                                newX = (int)((pt1.X) * (1 - ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime))) + pt2.X * ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime)));
                                // When both points share an X, Y is interpolated in time like X.
                                newY = ((pt2.X - pt1.X) != 0) ? (int)((slope) * (newX - pt2.X) + pt2.Y)
                                    : (int)(pt1.Y * (1 - ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime))) + pt2.Y * ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime)));

                                if (inverseTrack)
                                {
                                    // enterFlag makes the inverse-mode mask be cleared only once,
                                    // before the first active shape, so later shapes add to it.
                                    if (enterFlag)
                                    {
                                        bgMask = Mat.Zeros(bgMask.Rows, bgMask.Cols, bgMask.Type());
                                        enterFlag = false;
                                    }
                                    Cv2.Circle(bgMask, new OpenCvSharp.Point(newX, newY), newCircleRadius, new Scalar(255, 255, 255), -1);
                                }
                                else
                                {
                                    if (objectList[i].Blur_track)
                                        Cv2.Circle(bgMask, new OpenCvSharp.Point(newX, newY), newCircleRadius, new Scalar(255, 255, 255), -1);
                                    else
                                        Cv2.Circle(bgMask, new OpenCvSharp.Point(newX, newY), newCircleRadius, new Scalar(0, 0, 0), -1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (FrameTime >= objectList[i].FramePositions.ElementAt(0).Key)
                    {
                        if (FrameTime <= objectList[i].FramePositions.ElementAt(objectList[i].FramePositions.Count - 1).Key)
                        {
                            for (int z = 0; z < objectList[i].FramePositions.Count - 1; z++)
                            {
                                if (FrameTime >= objectList[i].FramePositions.ElementAt(z).Key)
                                {
                                    now = z;
                                }
                            }
                            if (now != -1)
                            {
                                Rect p1 = objectList[i].ObjectRects.ElementAt(now).Value;
                                p1.X = (int)(Math.Ceiling(p1.X * ratio_x));
                                p1.Y = (int)(Math.Ceiling(p1.Y * ratio_y));
                                p1.Width = (int)(Math.Ceiling(p1.Width * ratio_x));
                                p1.Height = (int)(Math.Ceiling(p1.Height * ratio_y));
                                Rect p2 = objectList[i].ObjectRects.ElementAt(now + 1).Value;
                                p2.X = (int)(Math.Ceiling(p2.X * ratio_x));
                                p2.Y = (int)(Math.Ceiling(p2.Y * ratio_y));
                                p2.Width = (int)(Math.Ceiling(p2.Width * ratio_x));
                                p2.Height = (int)(Math.Ceiling(p2.Height * ratio_y));
                                tmpDate = objectList[i].FramePositions.ElementAt(now).Key;
                                tmpDate2 = objectList[i].FramePositions.ElementAt(now + 1).Key;
                                not_blur_all = true;
                                Rect newRect = new Rect(0, 0, 0, 0);

                                if ((p2.X - p1.X) != 0)
                                    slope = (double)(p2.Y - p1.Y) / (double)(p2.X - p1.X);
                                else
                                    slope = 0;

                                int i_startTime = 0;
                                int i_currentTime = (int)((FrameTime - tmpDate).TotalMilliseconds);
                                int i_endTime = (int)((tmpDate2 - tmpDate).TotalMilliseconds);

                                // Rectangles use the same position interpolation as circles, and
                                // their width and height are blended linearly in time as well.
                                newRect.X = (int)((p1.X) * (1 - ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime))) + p2.X * ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime)));
                                newRect.Y = ((p2.X - p1.X) != 0) ? (int)((slope) * (newRect.X - p2.X) + p2.Y)
                                    : (int)(p1.Y * (1 - ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime))) + p2.Y * ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime)));
                                newRect.Width = (int)(p1.Width * (1 - ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime))) + p2.Width * ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime)));
                                newRect.Height = (int)(p1.Height * (1 - ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime))) + p2.Height * ((double)(i_currentTime - i_startTime) / (double)(i_endTime - i_startTime)));

                                if (inverseTrack)
                                {
                                    if (enterFlag)
                                    {
                                        bgMask = Mat.Zeros(bgMask.Rows, bgMask.Cols, bgMask.Type());
                                        enterFlag = false;
                                    }
                                    Cv2.Rectangle(bgMask, newRect, new Scalar(255, 255, 255), -1);
                                }
                                else
                                {
                                    if (objectList[i].Blur_track)
                                        Cv2.Rectangle(bgMask, newRect, new Scalar(255, 255, 255), -1);
                                    else
                                        Cv2.Rectangle(bgMask, newRect, new Scalar(0, 0, 0), -1);
                                }
                            }
                        }
                    }
                }
            }

            if (!not_blur_all)
            {
                bgMask = Mat.Zeros(bgMask.Rows, bgMask.Cols, bgMask.Type());
            }
        }

        /// <summary>
        ///The function uses the calculated mask and blurs the original image within the mask using Blur_setting values
        /// </summary>
        /// <param name="currImg"></param>
        /// <param name="maskImg"></param>
        /// <param name="position"></param>
        public void BlurVideo(ref Mat currImg, Mat maskImg, DateTime position, bool inverseTrack, bool full_screen_blur)
        {
            // The mask is copied so the stored or computed mask stays unchanged. Manual circles
            // are drawn after the tracks, so they override tracked shapes where they overlap.
            Mat new_mask = maskImg.Clone();
            BlurUnblurTracks(ref new_mask, position, inverseTrack, full_screen_blur);
            ManualBlurImage(ref new_mask, position);


            Mat blurredFrame = new Mat();
            // The whole frame is blurred with a DegreeOfBlur kernel and sigma 15; OpenCV's
            // GaussianBlur needs an odd kernel size, or zero to derive it from the sigma.
            Cv2.GaussianBlur(currImg, blurredFrame, new OpenCvSharp.Size(DegreeOfBlur, DegreeOfBlur), 15, 15);
            
            if (new_mask.Cols != currImg.Cols || new_mask.Rows != currImg.Rows)
            {
                Cv2.Resize(new_mask, new_mask, new OpenCvSharp.Size(currImg.Cols, currImg.Rows), 0, 0, InterpolationFlags.Lanczos4);
            }

            Mat element = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(3, 3), new OpenCvSharp.Point(-1, -1));
            // A 3x3 opening removes isolated specks, then a 7x7 closing fills small holes. The
            // border value of 255 keeps mask regions that touch the edge from shrinking.
            Cv2.MorphologyEx(new_mask, new_mask, MorphTypes.Open, element, new OpenCvSharp.Point(-1, -1), 1, BorderTypes.Constant, new Scalar(255, 255, 255));

            Mat element2 = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(7, 7), new OpenCvSharp.Point(-1, -1));
            Cv2.MorphologyEx(new_mask, new_mask, MorphTypes.Close, element2, new OpenCvSharp.Point(-1, -1), 1, BorderTypes.Constant, new Scalar(255, 255, 255));

            // Blurred pixels replace the frame only where the mask is non-zero, changing the
            // caller's Mat in place.
            blurredFrame.CopyTo(currImg, new_mask);
            blurredFrame.Dispose();

        }

        /// <summary>
        /// Function creates a circle over the image using the ManualBlur class. 
        /// </summary>
        /// <param name="locMat"></param>
        /// <param name="position"></param>
        private void ManualBlurImage(ref Mat locMat, DateTime position)
        {
            // Circles are stored in 320x240 coordinates. A 640x360 mask maps (160, 120) with
            // radius 20 to (320, 180) with radius 40, the radius scaling with width only.
            if (ManualBlurObj.ContainsKey(position))
            {
                foreach (ManualBlur elem in ManualBlurObj[position])
                {
                    double ratio = ((double)locMat.Width / 320);
                    int lx = (int)Math.Round((ratio * elem.Coordinated.X), 0);
                    int ly = (int)Math.Round((((double)locMat.Height * elem.Coordinated.Y) / (double)240), 0);
                    // A Blur circle paints 255 to add blur; any other circle paints 0, cutting an
                    // unblurred hole in the mask.
                    if (elem.Blur)
                    {
                        Cv2.Circle(locMat, new OpenCvSharp.Point(lx, ly), (int)(ratio * elem.Radius), new Scalar(255), -1);
                    }
                    else
                    {
                        Cv2.Circle(locMat, new OpenCvSharp.Point(lx, ly), (int)(ratio * elem.Radius), new Scalar(0), -1);
                    }
                }
            }
        }

        public void ResetMaskList()
        {
            // Clearing the flag makes the next export recompute masks instead of reading positions
            // from an empty list.
            locMaskList.Clear();
            PreviewCompletedSet = false;
        }
        public void ResetManualBlur()
        {
            ManualBlurObj.Clear();
        }
    }
}
