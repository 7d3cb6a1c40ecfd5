/*
 * Drives ExportingVideo.BlurVideo on a fresh checkered background and checks chosen areas with
 * Clip.Difference: a mean difference above 15 counts as blurred, and exactly 0 as untouched. Each
 * test loads tracks through SetObjectList or manual strokes through ManualBlurObj, then blurs
 * chosen frame positions. Detection is empty except in the inverse test. Key frames sit at 0 and
 * 10, so frame 5 shows each track halfway between them.
 */
using System.Collections.Generic;
using OpenCvSharp;
using Xunit;

namespace GalbeLor.Tests
{
    /// <summary>
    /// Tracks and manual strokes in 320x240 coordinates, blurred on a checkered frame of that
    /// size, as preview and export call BlurVideo.
    /// </summary>
    public class BlurTests
    {
        /// <summary>
        /// The same degree is used for every call, so results differ only by track, mask and mode.
        /// </summary>
        private const int Degree = 7;

        private static Mat Blur(ExportingVideo exporter, int position, Mat mask, bool inverse, bool fullScreen)
        {
            Mat frame = Clip.Background();
            // The frame is passed by ref and the method may replace it, so the helper returns
            // whatever frame holds afterwards.
            exporter.BlurVideo(ref frame, mask, position, inverse, fullScreen, Degree);
            return frame;
        }

        private static Mat NoDetection()
        {
            // An all-zero single-channel mask means nothing was detected, so only tracks, strokes
            // and modes decide what is blurred.
            return Mat.Zeros(Clip.Height, Clip.Width, MatType.CV_8UC1);
        }

        private static bool Blurred(Mat frame, Rect area)
        {
            // The background is rebuilt identically on each call, so any difference comes from the
            // blur.
            return Clip.Difference(frame, Clip.Background(), area) > 15;
        }

        private static bool Sharp(Mat frame, Rect area)
        {
            // Zero tolerance: a single changed pixel in the area makes it not sharp.
            return Clip.Difference(frame, Clip.Background(), area) == 0;
        }

        /// <summary>
        /// A rectangle track marked at frame 0 on the left and at frame 10 further right, saved
        /// the way Tracking.SaveTrack stores it; the editing copy is then cleared as ClearTracks does.
        /// </summary>
        private static StructSelectObject SavedRectangleTrack(bool blurTrack)
        {
            StructSelectObject editing = new StructSelectObject(false, false, false, "", 15);
            editing.StartNewTrack = true;
            editing.ObjectRects[0] = new Rect(20, 20, 40, 40);
            editing.FramePositions[0] = 0;
            editing.ObjectRects[10] = new Rect(100, 20, 40, 40);
            editing.FramePositions[10] = 10;
            editing.Blur_track = blurTrack;

            // The copy gets its own dictionaries, so clearing the three in editing below leaves
            // saved with both key frames.
            StructSelectObject saved = new StructSelectObject(editing);
            editing.FramePositions.Clear();
            editing.ObjectCircle.Clear();
            editing.ObjectRects.Clear();
            return saved;
        }

        /// <summary>
        /// At frame 5 the 40-pixel box is halfway between x 20 and x 100, at (60, 20), so this
        /// 30-pixel square at (65, 25) lies inside it.
        /// </summary>
        private static readonly Rect BoxAtFrameFive = new Rect(65, 25, 30, 30);
        /// <summary>
        /// This square is inside the frame-0 box but clear of the frame-5 box, which starts at x
        /// 60.
        /// </summary>
        private static readonly Rect BoxAtFrameZero = new Rect(20, 25, 30, 30);
        private static readonly Rect FarOff = new Rect(200, 150, 60, 60);

        [Fact]
        public void RectangleTrack_BlursTheInterpolatedBoxOnly()
        {
            ExportingVideo exporter = new ExportingVideo();
            exporter.SetObjectList(new List<StructSelectObject> { SavedRectangleTrack(true) });

            Mat between = Blur(exporter, 5, NoDetection(), false, false);
            Assert.True(Blurred(between, BoxAtFrameFive));
            Assert.True(Sharp(between, BoxAtFrameZero));
            Assert.True(Sharp(between, FarOff));

            // The mask's outer pixels are closed against a white border, so the inside is compared.
            Mat after = Blur(exporter, 15, NoDetection(), false, false);
            // Frame 15 is past the last key frame at 10, so the track no longer blurs anything.
            Assert.True(Sharp(after, new Rect(5, 5, Clip.Width - 10, Clip.Height - 10)));
        }

        [Fact]
        public void CircleTrack_BlursAroundTheInterpolatedCentre()
        {
            StructSelectObject track = new StructSelectObject(false, true, true, "", 15);
            track.ObjectCircle[0] = new Point(50, 120);
            track.FramePositions[0] = 0;
            track.ObjectCircle[10] = new Point(150, 120);
            track.FramePositions[10] = 10;
            ExportingVideo exporter = new ExportingVideo();
            exporter.SetObjectList(new List<StructSelectObject> { track });

            Mat between = Blur(exporter, 5, NoDetection(), false, false);
            // At frame 5 the centre is halfway, at (100, 120), and this square's corners are about
            // 10 pixels from it, within radius 15. The sharp square sits around the frame-0 centre
            // at (50, 120).
            Assert.True(Blurred(between, new Rect(93, 113, 14, 14)));
            Assert.True(Sharp(between, new Rect(43, 113, 14, 14)));
        }

        [Fact]
        public void TracksMovingStraightDown_FollowTheKeyFrames()
        {
            StructSelectObject circle = new StructSelectObject(false, true, true, "", 15);
            circle.ObjectCircle[0] = new Point(100, 40);
            circle.FramePositions[0] = 0;
            circle.ObjectCircle[10] = new Point(100, 200);
            circle.FramePositions[10] = 10;
            StructSelectObject rectangle = new StructSelectObject(false, true, false, "", 15);
            rectangle.ObjectRects[0] = new Rect(220, 20, 40, 40);
            rectangle.FramePositions[0] = 0;
            rectangle.ObjectRects[10] = new Rect(220, 180, 40, 40);
            rectangle.FramePositions[10] = 10;
            ExportingVideo exporter = new ExportingVideo();
            exporter.SetObjectList(new List<StructSelectObject> { circle, rectangle });

            Mat between = Blur(exporter, 5, NoDetection(), false, false);
            // The circle runs from y 40 to y 200, so at frame 5 it is at (100, 120). The rectangle
            // runs from y 20 to y 180, so at frame 5 it spans y 100 to 140 and covers (225, 105,
            // 30, 30). Both frame-10 spots stay sharp.
            Assert.True(Blurred(between, new Rect(93, 113, 14, 14)));
            Assert.True(Sharp(between, new Rect(93, 193, 14, 14)));
            Assert.True(Blurred(between, new Rect(225, 105, 30, 30)));
            Assert.True(Sharp(between, new Rect(225, 185, 30, 30)));
        }

        [Fact]
        public void InverseAndFullScreen_TurnWhatTheTrackCovers()
        {
            ExportingVideo exporter = new ExportingVideo();
            exporter.SetObjectList(new List<StructSelectObject> { SavedRectangleTrack(true) });
            // A fully white mask reports detection everywhere, so only the inverse handling can
            // keep FarOff sharp.
            Mat everythingDetected = new Mat(Clip.Height, Clip.Width, MatType.CV_8UC1, new Scalar(255));

            // Inverse: only the track is blurred, whatever detection found; nothing once it ends.
            Mat inverse = Blur(exporter, 5, everythingDetected, true, false);
            Assert.True(Blurred(inverse, BoxAtFrameFive));
            Assert.True(Sharp(inverse, FarOff));
            Mat inverseAfter = Blur(exporter, 15, everythingDetected, true, false);
            Assert.True(Sharp(inverseAfter, FarOff));

            // Full screen: everything is blurred but an unblurring track.
            exporter.SetObjectList(new List<StructSelectObject> { SavedRectangleTrack(false) });
            // With Blur_track false the track unblurs, so in full-screen mode its interpolated box
            // stays sharp while the rest is blurred.
            Mat fullScreen = Blur(exporter, 5, NoDetection(), false, true);
            Assert.True(Sharp(fullScreen, BoxAtFrameFive));
            Assert.True(Blurred(fullScreen, FarOff));
        }

        [Fact]
        public void ManualStrokes_BlurOrKeepSharpACircleOnTheirFrame()
        {
            ExportingVideo exporter = new ExportingVideo();
            // Strokes are keyed by frame position: frame 3 holds a blurring stroke at (100, 100),
            // and frame 4 an unblurring one at the same spot.
            exporter.ManualBlurObj[3] = new List<ManualBlur> { new ManualBlur(true, 20, new Point(100, 100)) };
            exporter.ManualBlurObj[4] = new List<ManualBlur> { new ManualBlur(false, 20, new Point(100, 100)) };
            Rect stroke = new Rect(90, 90, 20, 20);

            Mat blurred = Blur(exporter, 3, NoDetection(), false, false);
            Assert.True(Blurred(blurred, stroke));
            Assert.True(Sharp(blurred, FarOff));

            // Full screen blurs everything, so on frame 4 the unblurring stroke shows only as a
            // sharp area around its point.
            Mat unblurred = Blur(exporter, 4, NoDetection(), false, true);
            Assert.True(Sharp(unblurred, stroke));
            Assert.True(Blurred(unblurred, FarOff));

            // Frame 5 has no stroke entry, so the area there stays untouched.
            Assert.True(Sharp(Blur(exporter, 5, NoDetection(), false, false), stroke));
        }
    }
}
