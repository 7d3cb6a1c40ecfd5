/*
 * Builds the frames and clips the tests compare against. Background draws a checkerboard of
 * 8-pixel squares on a plain base, Frame adds the patch at PatchLeft(index), and Write encodes
 * frames 0 to frames-1 as an XVID AVI in a folder from NewFolder. CountFrames reads a file back,
 * and Difference gives the per-area score that the blur tests threshold.
 */
using System;
using System.IO;
using OpenCvSharp;

namespace GalbeLor.Tests
{
    /// <summary>
    /// Short test clips made with OpenCV: a still checkered background with a skin-coloured
    /// patch moving right by Step pixels a frame.
    /// </summary>
    public static class Clip
    {
        public const int Width = 320;
        public const int Height = 240;
        public const int PatchSize = 30;
        public const int PatchTop = 100;
        /// <summary>
        /// At 6 pixels a frame, frame 39 puts the patch at x 244, so a 40-frame clip keeps the
        /// 30-pixel patch inside the 320-pixel width.
        /// </summary>
        public const int Step = 6;

        public static readonly Scalar PatchColour = new Scalar(120, 150, 210);

        public static string NewFolder()
        {
            // A new GUID folder on each call keeps tests from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "galbelor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int PatchLeft(int frame)
        {
            return 10 + frame * Step;
        }

        public static Mat Background()
        {
            Mat frame = new Mat(Height, Width, MatType.CV_8UC3, new Scalar(70, 90, 60));
            for (int y = 0; y < Height; y += 8)
            {
                // Odd rows of squares start 8 pixels in, so the squares alternate like a
                // chessboard: the row at y 8 begins at x 8.
                for (int x = (y / 8 % 2) * 8; x < Width; x += 16)
                {
                    Cv2.Rectangle(frame, new Rect(x, y, 8, 8), new Scalar(160, 170, 150), -1);
                }
            }
            return frame;
        }

        public static Mat Frame(int index)
        {
            Mat frame = Background();
            Cv2.Rectangle(frame, new Rect(PatchLeft(index), PatchTop, PatchSize, PatchSize), PatchColour, -1);
            return frame;
        }

        public static string Write(string folder, int frames, double fps)
        {
            string path = Path.Combine(folder, "clip.avi");
            using VideoWriter writer = new VideoWriter(path, FourCC.XVID, fps, new Size(Width, Height));
            for (int i = 0; i < frames; i++)
            {
                using Mat frame = Frame(i);
                writer.Write(frame);
            }
            return path;
        }

        public static int CountFrames(string path)
        {
            using VideoCapture capture = new VideoCapture(path);
            int count = 0;
            using Mat frame = new Mat();
            // Counts frames actually decoded, stopping at a failed read or an empty frame, rather
            // than using the count the container reports.
            while (capture.Read(frame) && !frame.Empty())
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Mean absolute difference of one area of two images.
        /// </summary>
        public static double Difference(Mat a, Mat b, Rect area)
        {
            using Mat diff = new Mat();
            // Both images are cropped to the same area through ROI headers, so area must lie
            // inside both.
            Cv2.Absdiff(new Mat(a, area), new Mat(b, area), diff);
            Scalar mean = Cv2.Mean(diff);
            // Averages the first three channel means; for example, 30, 0 and 0 gives 10.
            return (mean.Val0 + mean.Val1 + mean.Val2) / 3;
        }
    }
}
