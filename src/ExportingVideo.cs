/*
 * Exports a clip of a video with chosen areas blurred. SetParameters stores the settings, reopens
 * the source and seeks to the start frame. Run then reads frames up to the clip length. For each
 * frame it builds a mask: ProcessFrame finds motion against BackgroundModel and keeps either
 * skin-coloured pixels or whole dilated motion regions, and BlurVideo adds tracked objects and
 * manual circles before copying a Gaussian-blurred frame through the mask. Frames go to a
 * VideoWriter that is created at the first written frame. Progress and completion are reported
 * through SigExportPercent and SigExportComplete. Tracks and manual blurs share one frame index
 * that counts from 0 at the start frame and one 320x240 coordinate space.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalbeLor
{
    /// <summary>
    /// An instance keeps one VideoCapture, so SetParameters must come before each Run. If Run finds
    /// the capture closed, it writes nothing and still raises SigExportComplete.
    /// </summary>
    internal class ExportingVideo
    {
        /// <summary>
        /// Tracked objects whose keyframe shapes BlurUnblurTracks interpolates. Their coordinates
        /// are in 320x240 space and their keys are frame indices counted from the start frame.
        /// </summary>
        private List<StructSelectObject> objectList;
        /// <summary>
        /// Read only for the progress shown while unreadable frames are skipped. It is a double, so
        /// that division is not truncated.
        /// </summary>
        private double TotalExpectedFrames;
        /// <summary>
        /// Absolute frame index the capture seeks to. Frame numbers passed to tracks and to
        /// ManualBlurObj count from 0 at this frame.
        /// </summary>
        private int StartingTime { get; set; }
        /// <summary>
        /// Number of frames Run processes. It is also the divisor of the per-frame progress, so a
        /// value of 0 makes that integer division throw, and the exception ends up in ExportError.
        /// </summary>
        private int TotalClipedFrames { get; set; }
        /// <summary>
        /// Frames per second of the written file. SetParameters replaces values of 0 or less with
        /// 5, and Run also raises values below 1 to 5.
        /// </summary>
        private double OutputFPS { get; set; }
        /// <summary>
        /// Passed to BlurVideo as inverseTrack. When it is set and objects exist, only the tracked
        /// shapes are blurred and detection results are discarded.
        /// </summary>
        private bool UnBlurBackgroundAlgo { get; set; }
        /// <summary>
        /// When set, Run skips detection and BlurUnblurTracks starts from an all-white mask, so the
        /// whole frame is blurred except unblur tracks and manual unblur circles.
        /// </summary>
        private bool FullScreenBlur { get; set; }
        /// <summary>
        /// Chooses the dilated whole-motion mask over the skin-colour test in DetectSkinUsingYCbCr.
        /// </summary>
        private bool FullBodyBlur { get; set; }
        /// <summary>
        /// Gaussian kernel side used by BlurVideo. OpenCV requires it to be odd and positive.
        /// </summary>
        private int DegreeOfBlur { get; set; }
        /// <summary>
        /// Side of the square structuring element used for dilation in ExtractForeground_resized
        /// and in the full-body mask.
        /// </summary>
        private int BlurSize { get; set; }
        /// <summary>
        /// Output size. Run overwrites it with each source frame's size, so the 320x240 default
        /// only matters until the first frame is read.
        /// </summary>
        private int Export_width { get; set; }
        private int Export_height { get; set; }
        /// <summary>
        /// When empty, Run still reads frames and reports progress but neither processes nor writes
        /// anything.
        /// </summary>
        private string DestinationFile { get; set; }
        /// <summary>
        /// Reference frame for motion detection. If it is empty, ProcessFrame seeds it from the
        /// first processed frame. When it is not empty, its size also sets the size at which
        /// detection runs.
        /// </summary>
        public Mat BackgroundModel { get; set; }
        /// <summary>
        /// A value of 3 writes frames as they are. Any other value overlays text on each frame and
        /// ends the export once the frame index divided by OutputFPS exceeds 20.
        /// </summary>
        private int StatusBit { get; set; }
        /// <summary>
        /// When set, the source frames are written without detection or blurring.
        /// </summary>
        private bool UnProcess_output { get; set; }
        /// <summary>
        /// Names the writer's FourCC. Any name that Run does not recognise falls back to the JPEG
        /// code.
        /// </summary>
        private string Export_codec { get; set; }
        /// <summary>
        /// Both events start with an empty delegate, so raising them never finds a null list.
        /// SigExportPercent carries an UpdateEventArgs holding a percentage from 0 to 100.
        /// </summary>
        public event EventHandler SigExportPercent = delegate { };
        public event EventHandler SigExportComplete = delegate { };
        /// <summary>
        /// Run clears this at start and checks it on every loop pass and after ProcessFrame.
        /// Setting it ends the loop, and SigExportComplete is then not raised.
        /// </summary>
        public bool StopThread { get; set; }
        public Exception ExportError { get; private set; }
        /// <summary>
        /// Manual circles keyed by exact frame index counted from the start frame, with positions
        /// in 320x240 space. A frame with no key gets no manual circles.
        /// </summary>
        public Dictionary<int, List<ManualBlur>> ManualBlurObj { get; set; }

        /// <summary>
        /// Source capture. SetParameters reopens it and Run releases it at the end of a read pass.
        /// </summary>
        private OpenCvSharp.VideoCapture vid = new OpenCvSharp.VideoCapture();

        public ExportingVideo()
        {
            ManualBlurObj = new Dictionary<int, List<ManualBlur>>();
            BackgroundModel = new OpenCvSharp.Mat();
            TotalExpectedFrames = 0;
            StopThread = false;
            objectList = new List<StructSelectObject>();

            BlurSize = 7;
            DegreeOfBlur = 7;
            StatusBit = 0;
            StartingTime = 0;
            TotalClipedFrames = 0;
            FullBodyBlur = false;
            DestinationFile = "";
            UnProcess_output = false;
            UnBlurBackgroundAlgo = false;
            FullScreenBlur = false;
            Export_width = 320;
            Export_height = 240;
            Export_codec = "";
        }

        /// <summary>
        /// Stores the caller's list reference rather than a copy, so later changes the caller makes
        /// to the list are seen by BlurUnblurTracks.
        /// </summary>
        public void SetObjectList(List<StructSelectObject> _tmpObjList)
        {
            objectList = _tmpObjList;
        }

        /// <summary>
        /// _endFrame is used as the number of frames to export, not as an absolute index.
        /// _backgroundFrame must not be null because it is cloned, and the clone keeps later
        /// changes by the caller out of BackgroundModel.
        /// </summary>
        public void SetParameters(string filename, string _destPath, int _startFrame, int _endFrame, double _fps, OpenCvSharp.Mat _backgroundFrame, bool _unblur,
            bool _fullscreen, bool _fullbodyblur, int _exportWidth, int _exportHeight, double _expectedFrames,
            List<StructSelectObject> _tmpObjList, int _sizeOfBlur, int _degreeOfBlur, int tmpStatusBit, bool _unblur_ouput, string _export_codec)
        {

            TotalExpectedFrames = _expectedFrames;
            objectList = _tmpObjList;

            BlurSize = _sizeOfBlur;
            DegreeOfBlur = _degreeOfBlur;
            StatusBit = tmpStatusBit;

            StartingTime = _startFrame;
            TotalClipedFrames = _endFrame;
            FullBodyBlur = _fullbodyblur;
            DestinationFile = _destPath;
            UnProcess_output = _unblur_ouput;
            UnBlurBackgroundAlgo = _unblur;
            FullScreenBlur = _fullscreen;
            BackgroundModel = _backgroundFrame.Clone();
            Export_width = _exportWidth;
            Export_height = _exportHeight;
            Export_codec = _export_codec;
            // Releasing first lets a second export reopen the source and restart from its own
            // start frame.
            if (vid.IsOpened())
            {
                vid.Release();
            }
            if (!String.IsNullOrEmpty(filename))
            {
                vid.Open(filename);
                // Seeks to the first frame of the clip. Run counts frames from 0 at this position.
                vid.Set(OpenCvSharp.VideoCaptureProperties.PosFrames, StartingTime);
            }
            // A frame rate of 0 or less falls back to 5 so that the writer gets a usable rate.
            if (_fps > 0)
            {
                OutputFPS = _fps;
            }
            else
            {
                OutputFPS = 5;
                Console.WriteLine("Wrong output fps detected");
            }
        }

        public void Run()
        {
            OpenCvSharp.VideoWriter VidWriter = null;
            StopThread = false;
            ExportError = null;

            // -1 marks the detection size as unset. It is fixed at the first frame from
            // BackgroundModel if present, otherwise from the frame, and it stays fixed for the
            // rest of the run.
            int Img_width = -1;
            int Img_height = -1;
            int Progress = 0;
            int TmpFrmNumber = 0;

            if (OutputFPS < 1)
            {
                OutputFPS = 5;
            }

            // Maps the codec name to a FourCC for the writer. The comparison is exact, so a name
            // in a different case takes the JPEG default.
            int FourCC;
            if (Export_codec == "XVID")
            {
                FourCC = OpenCvSharp.VideoWriter.FourCC('X', 'V', 'I', 'D');
            }
            else if (Export_codec == "WMV1")
            {
                FourCC = OpenCvSharp.VideoWriter.FourCC('W', 'M', 'V', '1');
            }
            else if (Export_codec == "MJPEG")
            {
                FourCC = OpenCvSharp.VideoWriter.FourCC('M', 'J', 'P', 'G');
            }
            else if (Export_codec == "IYUV")
            {
                FourCC = OpenCvSharp.VideoWriter.FourCC('I', 'Y', 'U', 'V');
            }
            else if (Export_codec == "MSVC")
            {
                FourCC = OpenCvSharp.VideoWriter.FourCC('M', 'S', 'V', 'C');
            }
            else
            {
                FourCC = OpenCvSharp.VideoWriter.FourCC('J', 'P', 'E', 'G');
            }

            try
            {
                if (vid.IsOpened())
                {

                    // Each pass handles one source frame. The pass ends early on StopThread, after
                    // the clip length, or on the frame limit for StatusBit values other than 3.
                    while (!StopThread)
                    {
                        OpenCvSharp.Mat ImgOrg = new OpenCvSharp.Mat();
                        vid.Read(ImgOrg);    // same as cvQueryFrame
                        // An unreadable frame inside the clip is skipped by seeking to the next
                        // position, and progress uses TotalExpectedFrames. For example, index 49
                        // becomes 50, and 50/200*100 gives 25. An unreadable frame past the clip
                        // ends the loop.
                        if (ImgOrg.Empty())
                        {
                            if (TmpFrmNumber < TotalClipedFrames)
                            {
                                TmpFrmNumber++;
                                vid.Set(OpenCvSharp.VideoCaptureProperties.PosFrames, StartingTime + TmpFrmNumber);
                                Progress = (int)Math.Round((TmpFrmNumber / TotalExpectedFrames * 100), MidpointRounding.AwayFromZero);
                                if (Progress > 100)
                                {
                                    Progress = 100;
                                }
                                SigExportPercent?.Invoke(this, new UpdateEventArgs(Progress));
                                continue;
                            }
                            else
                            {
                                ImgOrg.Dispose();
                                break;
                            }
                        }
                        int tmpImgOrgWidth = ImgOrg.Cols;
                        int tmpImgOrgHeight = ImgOrg.Rows;

                        // Blurring is applied to this full-size copy, while detection runs on Img
                        // at the detection size. The two sizes are joined when BlurVideo resizes
                        // the mask.
                        Mat outputFrame = ImgOrg.Clone();
                        if ((!outputFrame.Empty()) && (!String.IsNullOrEmpty(DestinationFile)))
                        {
                            // Keeps the writer's size equal to the source frame so that written
                            // frames match the size the writer was opened with.
                            if ((Export_width != tmpImgOrgWidth) || (Export_height != tmpImgOrgHeight))
                            {
                                Export_height = tmpImgOrgHeight;
                                Export_width = tmpImgOrgWidth;       //if need to resize the img to the original image size
                            }
                            if ((Img_width == -1) || (Img_height == -1))
                            {
                                if (BackgroundModel.Empty())
                                {
                                    Img_height = ImgOrg.Rows;
                                    Img_width = ImgOrg.Cols;
                                }
                                else
                                {
                                    Img_height = BackgroundModel.Rows;
                                    Img_width = BackgroundModel.Cols;
                                }
                            }
                            if (!UnProcess_output)
                            {
                                OpenCvSharp.Mat Img = new OpenCvSharp.Mat();
                                // Brings the frame to the detection size. For example, a 1920x1080
                                // source with a 640x360 background is analysed at 640x360.
                                if ((ImgOrg.Width != Img_width) || (ImgOrg.Height != Img_height))
                                {
                                    Cv2.Resize(ImgOrg, Img, new OpenCvSharp.Size(Img_width, Img_height), 0, 0, OpenCvSharp.InterpolationFlags.Lanczos4);
                                }
                                else
                                {
                                    Img = ImgOrg.Clone();
                                }
                                //step 1 (detect the full object)
                                OpenCvSharp.Mat bgMask = OpenCvSharp.Mat.Zeros(Img_height, Img_width, OpenCvSharp.MatType.CV_8UC1);
                                // With full-screen blur the mask stays zero here, and
                                // BlurUnblurTracks turns it white.
                                if (!FullScreenBlur)   //only process if the full screen should not be blurred
                                {
                                    // ProcessFrame replaces bgMask through ref with the mask it
                                    // builds. This check lets a stop request made during that call
                                    // end the loop before the frame is written.
                                    ProcessFrame(Img, BlurSize, FullBodyBlur, ref bgMask);
                                    if (StopThread)
                                    {
                                        Img.Dispose();
                                        ImgOrg.Dispose();
                                        break;
                                    }
                                }
                                //step 2 (blur if needed)
                                BlurVideo(ref outputFrame, bgMask, TmpFrmNumber, UnBlurBackgroundAlgo, FullScreenBlur, DegreeOfBlur);
                                // Img is disposed after BlurVideo because BlurVideo only needs the
                                // mask and outputFrame.
                                Img.Dispose();
                                bgMask.Dispose();
                            }
                            else
                            {
                                // Unprocessed output only resizes the source frame when its size
                                // differs from the export size, which Run has already matched to
                                // the frame.
                                if ((ImgOrg.Width != Export_width) || (ImgOrg.Height != Export_height))
                                {
                                    Cv2.Resize(ImgOrg, ImgOrg, new OpenCvSharp.Size(Img_width, Img_height), 0, 0, OpenCvSharp.InterpolationFlags.Lanczos4);
                                }
                            }
                            //step 3 (write existing frame)
                            if (VidWriter == null)
                            {
                                // Created at the first frame, so its size comes from that frame. A
                                // writer that fails to open is kept, and frames are then not
                                // written.
                                VidWriter = new OpenCvSharp.VideoWriter(DestinationFile, FourCC, OutputFPS, new OpenCvSharp.Size(Export_width, Export_height));
                            }
                            if (VidWriter.IsOpened())
                            {
                                // With StatusBit 3 the frame is written as it is. Otherwise frames
                                // are overlaid with text until TmpFrmNumber/OutputFPS exceeds 20.
                                // At 25 fps, frames 0 to 500 are written and index 501 (20.04)
                                // stops the export.
                                if (StatusBit == 3)
                                {
                                    if (UnProcess_output)
                                    {
                                        VidWriter.Write(ImgOrg);
                                    }
                                    else
                                    {
                                        VidWriter.Write(outputFrame);
                                    }
                                }
                                else if (((TmpFrmNumber / OutputFPS) > 20))
                                {
                                    break;
                                }
                                else
                                {
                                    //Add watermark
                                    double fontMultiplied = 0.00125 * Export_width;
                                    // For unprocessed output the text goes on the source frame
                                    // instead of the blurred copy.
                                    if (UnProcess_output)
                                    {
                                        outputFrame = ImgOrg;
                                    }
                                    // Text is scaled by width, at 0.00125 per pixel, and placed
                                    // relative to the centre. At 640x480 the scale is 0.8, and
                                    // this line starts at x 320-112=208 and y 240-24=216.
                                    OpenCvSharp.Cv2.PutText(outputFrame, "Evlelor Data Systems", new OpenCvSharp.Point(Export_width / 2 - 140 * fontMultiplied, Export_height / 2 - 30 * fontMultiplied), OpenCvSharp.HersheyFonts.HersheyComplexSmall, fontMultiplied, new Scalar(255, 255, 255), 1);
                                    // The second line sits on the vertical centre, shifted left by
                                    // 380 times the scale. At 640 wide that is 320-304=16.
                                    OpenCvSharp.Cv2.PutText(outputFrame, "Please purchase the full version to remove the watermark", new OpenCvSharp.Point(Export_width / 2 - 380 * fontMultiplied, (double)(Export_height / 2)), OpenCvSharp.HersheyFonts.HersheyComplexSmall, fontMultiplied, new Scalar(255, 255, 255), 1);

                                    VidWriter.Write(outputFrame);
                                }
                            }
                        }
                        // The division is done in integers before rounding, so the result is
                        // truncated. For example, index 9 of a 30-frame clip gives 1000/30 = 33.
                        Progress = (int)Math.Round((double)((TmpFrmNumber + 1) * 100 / TotalClipedFrames), MidpointRounding.AwayFromZero);
                        if (Progress > 100)
                        {
                            Progress = 100;
                        }
                        SigExportPercent?.Invoke(this, new UpdateEventArgs(Progress));
                        ImgOrg.Dispose();
                        outputFrame.Dispose();
                        TmpFrmNumber++;
                        // TmpFrmNumber counts frames handled or skipped from 0, so the loop stops
                        // after exactly TotalClipedFrames indices.
                        if (TmpFrmNumber >= TotalClipedFrames)
                        {
                            break;
                        }
                    }
                    // After this release, another Run without a new SetParameters finds the
                    // capture closed and writes nothing.
                    vid.Release();
                }
            }
            catch (Exception ex)
            {
                // Any failure in reading, processing or writing stops the export. The exception is
                // kept here, and SigExportComplete is still raised below.
                ExportError = ex;
            }
            // Disposing the writer finishes the output file. Frames already written are kept even
            // after a stop or an error.
            if ((VidWriter != null) && (VidWriter.IsOpened()))
            {
                VidWriter.Dispose();
            }
            VidWriter = null;
            // A stopped export does not raise SigExportComplete. A finished or failed one does; a
            // failed one leaves its exception in ExportError.
            if (!StopThread)
            {
                SigExportComplete?.Invoke(this, EventArgs.Empty);

            }
        }

        /// <summary>
        /// Builds a CV_8UC1 mask at the size of _currImageRes in which white marks detected areas.
        /// If a step throws, the exception is swallowed and mask keeps the value it was passed in
        /// with.
        /// </summary>
        public void ProcessFrame(Mat _currImageRes, int _sizeOfBlur, bool _fullBodyBlur, ref Mat mask)
        {
            try
            {

                //only do the initial normalisation, when the background model is not being build
                if (BackgroundModel.Empty())
                {
                    // Seeding the background from the current frame makes the difference zero, so
                    // the first frame after an empty background yields no detected areas.
                    BackgroundModel = _currImageRes.Clone();
                }
                // The background is resized in place, so later frames of the same size skip this
                // step.
                if ((BackgroundModel.Cols != _currImageRes.Cols) || (BackgroundModel.Rows != _currImageRes.Rows))
                { //resize the background model, if the img size is different
                    Cv2.Resize(BackgroundModel, BackgroundModel, new OpenCvSharp.Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, OpenCvSharp.InterpolationFlags.Lanczos4);
                }

                // The foreground keeps original pixels only inside motion regions.
                // DetectSkinUsingYCbCr then tests those pixels for skin colour or takes the
                // regions whole.
                OpenCvSharp.Mat foreGround = ExtractForeground_resized(_currImageRes, _sizeOfBlur);
                mask = DetectSkinUsingYCbCr(_currImageRes, _sizeOfBlur, _fullBodyBlur, foreGround);
                foreGround.Dispose();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns a single-channel mask at the frame size, with 255 meaning blur. The full-body
        /// path marks every motion pixel, while the other path marks only skin-coloured motion
        /// pixels.
        /// </summary>
        private Mat DetectSkinUsingYCbCr(Mat _currImageRes, int _sizeOfBlur, bool _fullBodyBlur, Mat _foreGround)
        {

            OpenCvSharp.Mat ycrcb_img = new OpenCvSharp.Mat();
            OpenCvSharp.Mat mask = new OpenCvSharp.Mat();
            if (_fullBodyBlur)
            {
                // Full-body path: every nonzero foreground pixel is turned into mask. Three
                // dilations with a square of side _sizeOfBlur grow each region by about three
                // times its half-size. With size 7 that is 3 pixels per pass, 9 in all.
                Cv2.Resize(_foreGround, ycrcb_img, new Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);
                Cv2.CvtColor(ycrcb_img, ycrcb_img, ColorConversionCodes.RGB2GRAY);
                ycrcb_img.CopyTo(mask);
                Mat element = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(_sizeOfBlur, _sizeOfBlur));
                Cv2.Dilate(mask, mask, element, null, 1);
                Cv2.Dilate(mask, mask, element, null, 1);
                Cv2.Dilate(mask, mask, element, null, 1);
                // A threshold of 0 sends any grey value above 0 to 255, so dark motion pixels
                // count as well.
                Cv2.Threshold(mask, mask, 0, 255, ThresholdTypes.Binary);
            }
            else
            {
                OpenCvSharp.Mat bgr_img = new OpenCvSharp.Mat();
                OpenCvSharp.Mat _fgResized = new OpenCvSharp.Mat();
                _foreGround.ConvertTo(bgr_img, MatType.CV_8UC3);
                Cv2.CvtColor(bgr_img, _fgResized, ColorConversionCodes.BGR2YCrCb);
                // Smoothing with a 7x7 kernel, sigma 1, evens out chroma noise before the
                // per-pixel test, so single stray pixels are less likely to flip.
                Cv2.GaussianBlur(_fgResized, _fgResized, new Size(7, 7), 1, 1);
                OpenCvSharp.Mat<OpenCvSharp.Vec3b> ycrcbImg = new Mat<Vec3b>(_fgResized);
                MatIndexer<Vec3b> indexer = ycrcbImg.GetIndexer();
                for (int rowindex = 0; rowindex < _fgResized.Rows; rowindex++)
                {
                    for (int colindex = 0; colindex < _fgResized.Cols; colindex++)
                    {
                        Vec3b color = indexer[rowindex, colindex];
                        // After BGR2YCrCb, channel 1 is Cr and channel 2 is Cb. A pixel inside the
                        // five line bounds in the Cb-Cr plane, with Cb strictly between 85 and
                        // 255, is painted black as skin. All others are painted white. Pixels
                        // outside the motion blobs are zero, and black (Y 0, Cr and Cb 128) lies
                        // inside the bounds, so Y must be above 0.
                        if ((color[0] > 0) && (color[1] <= ((1.5862 * color[2]) + 20)) && (color[1] >= ((0.345 * color[2]) + 83.8069)) && (color[1] >= (-4.5652 * color[2] + 234.5652)) && (color[1] <= (-1.15 * color[2] + 301.75)) && (color[1] <= (-2.2857 * color[2] + 432.85)) && (color[2] > 85) && (color[2] < 255))
                        {
                            indexer[rowindex, colindex] = new Vec3b
                            {
                                Item0 = 0,
                                Item1 = 128,
                                Item2 = 128
                            };
                        }
                        else
                        {
                            indexer[rowindex, colindex] = new Vec3b
                            {
                                Item0 = 255,
                                Item1 = 128,
                                Item2 = 128
                            };
                        }
                    }
                }
                ycrcbImg.Dispose();
                // The foreground is built at the frame size, so this resize only runs if the sizes
                // differ.
                if ((_fgResized.Width != _currImageRes.Cols) || (_fgResized.Height != _currImageRes.Rows))
                {
                    Cv2.Resize(_fgResized, _fgResized, new Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);
                }

                Cv2.CvtColor(_fgResized, bgr_img, ColorConversionCodes.YCrCb2RGB);
                Cv2.CvtColor(bgr_img, ycrcb_img, ColorConversionCodes.RGB2GRAY);
                ycrcb_img.CopyTo(mask);
                // Black and white in YCrCb carry neutral chroma (128), so they come back as grey 0
                // and 255. An inverse threshold makes skin pixels (black above) white in the mask,
                // which means blur, and everything else zero.
                Cv2.Threshold(mask, mask, 0, 255, ThresholdTypes.BinaryInv);

                // Only the mask leaves this method. The temporary images are disposed here, and
                // ycrcb_img on both paths below.
                bgr_img.Dispose();
                _fgResized.Dispose();
            }
            ycrcb_img.Dispose();
            return mask;
        }

        /// <summary>
        /// Returns a copy of the frame that keeps original pixels inside regions that differ from
        /// BackgroundModel and zero elsewhere, with the same size and type as the input.
        /// </summary>
        private Mat ExtractForeground_resized(Mat _currImageRes, int _sizeOfBlur)
        {
            // The zero foreground is given the Absdiff result below, then replaced by the edge
            // mask.
            OpenCvSharp.Mat foreground = OpenCvSharp.Mat.Zeros(_currImageRes.Rows, _currImageRes.Cols, _currImageRes.Type());
            OpenCvSharp.Mat cleanMask2 = OpenCvSharp.Mat.Zeros(_currImageRes.Rows, _currImageRes.Cols, OpenCvSharp.MatType.CV_8UC1);
            OpenCvSharp.Mat _currImageResized = _currImageRes.Clone();
            OpenCvSharp.Mat _bgImageResized = BackgroundModel.Clone();
            if ((_bgImageResized.Cols != _currImageRes.Cols) || (_bgImageResized.Rows != _currImageRes.Rows))
            {
                Cv2.Resize(_bgImageResized, _bgImageResized, new Size(_currImageRes.Cols, _currImageRes.Cols), 0, 0, InterpolationFlags.Lanczos4);
            }
            // ConvertTo changes only the depth, so a three-channel frame becomes a three-channel
            // float image. Both operands then match for Absdiff.
            if (_bgImageResized.Type() != MatType.CV_32FC1)
            {
                _bgImageResized.ConvertTo(_bgImageResized, MatType.CV_32FC1);
            }
            if (_currImageResized.Type() != MatType.CV_32FC1)
            {
                _currImageResized.ConvertTo(_currImageResized, MatType.CV_32FC1);
            }
            // The per-pixel absolute difference is where motion shows. Unchanged background gives
            // values near zero.
            Cv2.Absdiff(_currImageResized, _bgImageResized, foreground);
            // A 3x3 blur suppresses single-pixel noise before edge detection.
            Cv2.GaussianBlur(foreground, foreground, new Size(3, 3), 0.0, 0.0, BorderTypes.Reflect101);
            // Canny needs 8-bit input. The conversion saturates differences above 255.
            foreground.ConvertTo(foreground, MatType.CV_8UC3);
            // Edges of the difference image, using hysteresis thresholds 70 and 100, outline the
            // moving areas.
            Cv2.Canny(foreground, cleanMask2, 70, 100);

            // Dilating with a square of side _sizeOfBlur joins broken edge fragments so that
            // contours close around each region.
            Mat element = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(_sizeOfBlur, _sizeOfBlur));
            Cv2.Dilate(cleanMask2, cleanMask2, element, null, 1);
            foreground = cleanMask2.Clone();
            // Tree mode returns every contour, including nested ones, and all of them are filled
            // below.
            Point[][] resultX = Cv2.FindContoursAsArray(foreground, RetrievalModes.Tree, ContourApproximationModes.ApproxSimple, new Point(0, 0));
            for (int i = 0; i < resultX.Length; i++)
            {
                // Each contour is filled with 255, so outlines become solid regions.
                Cv2.FillConvexPoly(foreground, resultX[i], new Scalar(255, 255, 255), LineTypes.Link8, 0);
            }
            // 255 becomes 1 and 0 stays 0. The threshold below turns any nonzero value, including
            // resize fringes, back into 255.
            Mat cleanMask = foreground & 1;
            if ((cleanMask.Width != _currImageRes.Cols) || (cleanMask.Height != _currImageRes.Rows))
            {
                Cv2.Resize(cleanMask, cleanMask, new Size(_currImageRes.Cols, _currImageRes.Rows), 0, 0, InterpolationFlags.Lanczos4);
            }
            Cv2.Threshold(cleanMask, cleanMask, 0, 255, ThresholdTypes.Binary);
            OpenCvSharp.Mat currImageResTmp = OpenCvSharp.Mat.Zeros(_currImageRes.Rows, _currImageRes.Cols, _currImageRes.Type());
            // Copies only frame pixels under the region mask. All other pixels stay zero from
            // Zeros.
            _currImageRes.CopyTo(currImageResTmp, cleanMask);

            foreground.Dispose();
            cleanMask2.Dispose();
            _bgImageResized.Dispose();
            _currImageResized.Dispose();
            cleanMask.Dispose();
            return currImageResTmp;
        }

        /// <summary>
        /// Draws tracked objects into bgMask for one frame. White adds blur and black removes it.
        /// Objects drawn later overwrite earlier ones where they overlap.
        /// </summary>
        private void BlurUnblurTracks(ref Mat bgMask, int FrameTime, bool inverseTrack, bool full_screen_blur)
        {
            // p becomes false only in inverse mode with objects. It turns true again when any
            // object is active at FrameTime, and otherwise the mask is cleared at the end.
            bool p = true;
            if ((inverseTrack) && (objectList.Count > 0))
            {
                p = false;
            }
            // A new white Mat replaces the mask, so detection results are dropped and unblur
            // tracks cut holes in full white.
            if (full_screen_blur) // reset the screen to full balck if the screen has to be blurred
            {
                bgMask = new OpenCvSharp.Mat(bgMask.Height, bgMask.Width, bgMask.Type(), new OpenCvSharp.Scalar(255, 255, 255));
            }

            // In inverse mode the first active object clears the mask once, so only track shapes
            // are blurred and later objects add to them.
            bool init_inverse = true;
            // Tracks are stored in 320x240 space. A 640x480 mask gives factors of 2 and 2.
            double s_width = bgMask.Width / 320d;
            double s_height = bgMask.Height / 240d;
            for (int ObjectIndex = 0; ObjectIndex < objectList.Count; ObjectIndex++)
            {
                double m, xd, yd;
                int xtmp, ytmp;
                int actualFramePosition = 0;
                int LocSelected = -1;
                if (objectList[ObjectIndex].Circle_track_enabled)
                {
                    // An object is drawn only while FrameTime lies between its first and last
                    // keyframe keys, inclusive.
                    if (FrameTime >= objectList[ObjectIndex].FramePositions.ElementAt(0).Key)
                    {
                        if (FrameTime <= objectList[ObjectIndex].FramePositions.ElementAt(objectList[ObjectIndex].FramePositions.Count - 1).Key)
                        {
                            // Picks the last keyframe before the final one whose key is not above
                            // FrameTime. With ascending keys, LocSelected and LocSelected+1
                            // bracket FrameTime. On the last key, t is 1 and the second point is
                            // used.
                            for (int i0 = 0; i0 < (objectList[ObjectIndex].FramePositions.Count - 1); i0++)
                            {
                                if (FrameTime >= objectList[ObjectIndex].FramePositions.ElementAt(i0).Key)
                                {
                                    LocSelected = i0;
                                }
                            }
                            if (LocSelected != -1)
                            {
                                // ObjectCircle is indexed in parallel with FramePositions, so the
                                // same position gives the shape for that keyframe.
                                OpenCvSharp.Point pt1 = objectList[ObjectIndex].ObjectCircle.ElementAt(LocSelected).Value;
                                pt1.X = (int)Math.Ceiling(pt1.X * s_width);
                                pt1.Y = (int)Math.Ceiling(pt1.Y * s_height);

                                OpenCvSharp.Point pt2 = objectList[ObjectIndex].ObjectCircle.ElementAt(LocSelected + 1).Value;
                                pt2.X = (int)Math.Ceiling(pt2.X * s_width);
                                pt2.Y = (int)Math.Ceiling(pt2.Y * s_height);

                                actualFramePosition = objectList[ObjectIndex].FramePositions.ElementAt(LocSelected).Key;
                                int nextFramePosition = objectList[ObjectIndex].FramePositions.ElementAt(LocSelected + 1).Key;

                                p = true;
                                // The radius is scaled by the width factor only, so it stays a
                                // circle when width and height scale differently.
                                int radius = (int)Math.Ceiling(objectList[ObjectIndex].Circle_radius * s_width);
                                if ((pt2.X - pt1.X) != 0)
                                {
                                    m = (double)(pt2.Y - pt1.Y) / (pt2.X - pt1.X);
                                }
                                else
                                {
                                    m = 0;
                                }
                                int x1 = 0;
                                // i1/i2 is the fraction t through the keyframe span. With keys 10
                                // and 20, FrameTime 15, pt1 (100,50) and pt2 (200,150): t=0.5,
                                // xd=150, m=1 and yd=1*(150-200)+150=100.
                                int i1 = FrameTime - actualFramePosition;
                                int i2 = nextFramePosition - actualFramePosition;
                                xd = (double)((pt1.X) * (1 - (double)(((double)i1 - x1) / ((double)i2 - x1)))
                                              + pt2.X * ((double)((double)i1 - x1) / ((double)i2 - x1)));
                                // Y is read off the line through pt1 and pt2, anchored at pt2. When
                                // both points share an X the line is vertical, so Y is blended
                                // like X.
                                yd = ((pt2.X - pt1.X) != 0) ? (double)(m * ((int)xd - pt2.X) + pt2.Y)
                                    : (double)(pt1.Y * (1 - (double)i1 / i2) + pt2.Y * ((double)i1 / i2));
                                // Truncating to int gives the circle centre in mask pixels.
                                xtmp = (int)xd;
                                ytmp = (int)yd;
                                // In inverse mode every active shape is drawn white whatever
                                // Blur_track says.
                                if (inverseTrack)
                                {
                                    if (init_inverse)
                                    {
                                        bgMask = OpenCvSharp.Mat.Zeros(bgMask.Rows, bgMask.Cols, bgMask.Type());   //reset the mask
                                        init_inverse = false;
                                    }
                                    OpenCvSharp.Cv2.Circle(bgMask, new OpenCvSharp.Point(xtmp, ytmp), radius, new Scalar(255, 255, 255), -1, OpenCvSharp.LineTypes.Link8, 0);
                                }
                                else if (objectList[ObjectIndex].Blur_track)
                                {
                                    // Blur tracks add a filled white circle on top of the
                                    // detection mask.
                                    OpenCvSharp.Cv2.Circle(bgMask, new OpenCvSharp.Point(xtmp, ytmp), radius, new Scalar(255, 255, 255), -1, OpenCvSharp.LineTypes.Link8, 0);
                                }
                                else
                                {
                                    // Unblur tracks paint black, which removes detected or
                                    // full-screen blur inside the circle.
                                    OpenCvSharp.Cv2.Circle(bgMask, new OpenCvSharp.Point(xtmp, ytmp), radius, new Scalar(0, 0, 0), -1, OpenCvSharp.LineTypes.Link8, 0);
                                }
                            }
                        }
                    }
                }
                else // rectangle
                {
                    if (FrameTime >= objectList[ObjectIndex].FramePositions.ElementAt(0).Key)
                    {
                        if (FrameTime <= objectList[ObjectIndex].FramePositions.ElementAt(objectList[ObjectIndex].FramePositions.Count - 1).Key)
                        {
                            for (int i0 = 0; i0 < (objectList[ObjectIndex].FramePositions.Count - 1); i0++)
                            {
                                if (FrameTime >= objectList[ObjectIndex].FramePositions.ElementAt(i0).Key)
                                {
                                    LocSelected = i0;
                                }
                            }
                            if (LocSelected != -1)
                            {
                                // ObjectRects is parallel to FramePositions in the same way as
                                // ObjectCircle.
                                OpenCvSharp.Rect rect1 = objectList[ObjectIndex].ObjectRects.ElementAt(LocSelected).Value;
                                rect1.X = (int)Math.Ceiling(rect1.X * s_width);
                                rect1.Y = (int)Math.Ceiling(rect1.Y * s_height);
                                rect1.Width = (int)Math.Ceiling(rect1.Width * s_width);
                                rect1.Height = (int)Math.Ceiling(rect1.Height * s_height);

                                OpenCvSharp.Rect rect2 = objectList[ObjectIndex].ObjectRects.ElementAt(LocSelected + 1).Value;
                                rect2.X = (int)Math.Ceiling(rect2.X * s_width);
                                rect2.Y = (int)Math.Ceiling(rect2.Y * s_height);
                                rect2.Width = (int)Math.Ceiling(rect2.Width * s_width);
                                rect2.Height = (int)Math.Ceiling(rect2.Height * s_height);

                                actualFramePosition = objectList[ObjectIndex].FramePositions.ElementAt(LocSelected).Key;
                                int nextFramePosition = objectList[ObjectIndex].FramePositions.ElementAt(LocSelected + 1).Key;

                                p = true;
                                OpenCvSharp.Rect rect3 = new OpenCvSharp.Rect(0, 0, 0, 0);
                                if ((rect2.X - rect1.X) != 0)
                                {
                                    m = (double)(rect2.Y - rect1.Y) / (rect2.X - rect1.X);
                                }
                                else
                                {
                                    m = 0;
                                }
                                int x1 = 0;
                                int i1 = FrameTime - actualFramePosition;
                                int i2 = nextFramePosition - actualFramePosition;
                                // For example, rect1 (10,20,30,40), rect2 (30,60,50,80) and t=0.25
                                // give X=15. The slope is m=2, so Y=2*(15-30)+60=30, width is 35
                                // and height is 50.
                                rect3.X = (int)(rect1.X * (1 - (double)(((double)i1 - x1) / ((double)i2 - x1)))
                                              + rect2.X * ((double)((double)i1 - x1) / ((double)i2 - x1)));
                                // Like the circle case, Y follows the slope from rect1 to rect2 at
                                // the blended X, or is blended when both share an X, while width
                                // and height are blended linearly on their own.
                                rect3.Y = ((rect2.X - rect1.X) != 0) ? (int)(m * (rect3.X - rect2.X) + rect2.Y)
                                    : (int)(rect1.Y * (1 - (double)i1 / i2) + rect2.Y * ((double)i1 / i2));
                                rect3.Width = (int)(rect1.Width * (1 - (double)(((double)i1 - x1) / ((double)i2 - x1)))
                                              + rect2.Width * ((double)((double)i1 - x1) / ((double)i2 - x1)));
                                rect3.Height = (int)(rect1.Height * (1 - (double)(((double)i1 - x1) / ((double)i2 - x1)))
                                              + rect2.Height * ((double)((double)i1 - x1) / ((double)i2 - x1)));

                                // Same three cases as the circle: inverse mode always draws white,
                                // blur tracks draw white and unblur tracks draw black.
                                if (inverseTrack)
                                {
                                    if (init_inverse)
                                    {
                                        bgMask = OpenCvSharp.Mat.Zeros(bgMask.Rows, bgMask.Cols, bgMask.Type());   //reset the mask
                                        init_inverse = false;
                                    }
                                    OpenCvSharp.Cv2.Rectangle(bgMask, rect3, new Scalar(255, 255, 255), -1, OpenCvSharp.LineTypes.Link8, 0);
                                }
                                else if (objectList[ObjectIndex].Blur_track)
                                {
                                    OpenCvSharp.Cv2.Rectangle(bgMask, rect3, new Scalar(255, 255, 255), -1, OpenCvSharp.LineTypes.Link8, 0);
                                }
                                else
                                {
                                    OpenCvSharp.Cv2.Rectangle(bgMask, rect3, new Scalar(0, 0, 0), -1, OpenCvSharp.LineTypes.Link8, 0);
                                }
                            }
                        }
                    }
                }

            }
            // Reached false only in inverse mode when no object was active at this frame. The
            // cleared mask then blurs nothing apart from manual circles added later.
            if (!p)
            {
                bgMask = OpenCvSharp.Mat.Zeros(bgMask.Rows, bgMask.Cols, bgMask.Type());   //reset the mat
            }
        }

        /// <summary>
        /// Blurs currImg in place wherever the final mask is nonzero. The mask is the detection
        /// mask plus tracks and then manual circles, so manual circles override tracks.
        /// </summary>
        public void BlurVideo(ref OpenCvSharp.Mat currImg, OpenCvSharp.Mat maskImg, int position, bool inverseTrack, bool full_screen_blur, int _degreeOfBlur)
        {
            // maskImg are the areas that should be blurred
            OpenCvSharp.Mat bgMask = maskImg.Clone(); // black img, blur area in white
            BlurUnblurTracks(ref bgMask, position, inverseTrack, full_screen_blur);
            ManualBlurImage(ref bgMask, position);
            OpenCvSharp.Mat bg_blurred = new Mat();
            // Kernels larger than 41 use sigma 50 and smaller ones use sigma 15, so large kernels
            // actually spread the blur. For example, 51 uses sigma 50 and 31 uses sigma 15.
            if (_degreeOfBlur > 41)
            {
                Cv2.GaussianBlur(currImg, bg_blurred, new Size(_degreeOfBlur, _degreeOfBlur), 50, 50);   // degree of blur
            }
            else
            {
                Cv2.GaussianBlur(currImg, bg_blurred, new Size(_degreeOfBlur, _degreeOfBlur), 15, 15);   // degree of blur
            }
            // The mask is at the detection size, so it is resized to the output frame. CopyTo
            // treats any nonzero value, including interpolation fringes, as part of the mask.
            if ((bgMask.Cols != currImg.Cols) || (bgMask.Rows != currImg.Rows))
            {
                Cv2.Resize(bgMask, bgMask, new Size(currImg.Cols, currImg.Rows), 0, 0, OpenCvSharp.InterpolationFlags.Lanczos4);
            }

            Mat element = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(3, 3), new Point(-1, -1));
            // Opening with a 3x3 square removes specks smaller than the square. The white constant
            // border keeps mask regions that touch the edge from being eaten away.
            Cv2.MorphologyEx(bgMask, bgMask, MorphTypes.Open, element, null, 1, BorderTypes.Constant, new Scalar(255, 255, 255));
            OpenCvSharp.Mat element2 = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(7, 7), new Point(-1, -1));
            // Closing with a 7x7 square fills small gaps and holes so that blurred areas come out
            // solid.
            Cv2.MorphologyEx(bgMask, bgMask, MorphTypes.Close, element2, null, 1, BorderTypes.Constant, new Scalar(255, 255, 255));
            element.Dispose();
            element2.Dispose();

            // Only pixels under the mask take the blurred values. All others keep the original
            // frame.
            bg_blurred.CopyTo(currImg, bgMask);
            bgMask.Dispose();
            bg_blurred.Dispose();

        }

        /// <summary>
        /// Draws the circles stored for this exact frame index. Blur circles are 255 and unblur
        /// circles are 0, scaled from 320x240 space with the radius scaled by width.
        /// </summary>
        private void ManualBlurImage(ref Mat locMat, int position)
        {
            if (ManualBlurObj.ContainsKey(position))
            {
                foreach (ManualBlur _manualBlur in ManualBlurObj[position])
                {
                    // For example, at 1280x720 the point (160,120) with radius 20 becomes centre
                    // (640,360) with radius 80.
                    double wratio = locMat.Width / 320d;
                    int x = (int)Math.Round(wratio * _manualBlur.Coordinated.X, 0);
                    int y = (int)Math.Round(locMat.Height * (_manualBlur.Coordinated.Y) / 240d, 0);
                    if (_manualBlur.Blur)//if it is a blurring thong
                    {
                        Cv2.Circle(locMat, new Point(x, y), (int)(wratio * _manualBlur.Radius), new Scalar(255), -1);
                    }
                    else //else it is an unblur thing
                    {
                        Cv2.Circle(locMat, new Point(x, y), (int)(wratio * _manualBlur.Radius), new Scalar(0), -1);

                    }

                }
            }
        }

        /// <summary>
        /// Removes every manual circle for every frame. The next export then uses only detection
        /// and tracks.
        /// </summary>
        public void ResetManualBlur()
        {
            ManualBlurObj.Clear();
        }

        /// <summary>
        /// Carries the export percentage, from 0 to 100, raised with SigExportPercent.
        /// </summary>
        public class UpdateEventArgs : EventArgs
        {
            public UpdateEventArgs(int val)
            {
                Data = val;
            }

            public int Data
            {
                get;
                set;
            }
        }

    }

}
