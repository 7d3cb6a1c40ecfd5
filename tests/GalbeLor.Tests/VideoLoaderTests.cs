/*
 * Tests VideoLoader on the shared clip: loading, seeking, trimming and the median background its
 * Run builds. Frames are compared with the ones Clip draws, and only in the area of the moving
 * patch, because that is where frames differ. The last test passes the loader's background to
 * ExportingVideo. It checks which areas ProcessFrame marks in skin mode and in full-body mode.
 */
using System.IO;
using OpenCvSharp;
using Xunit;

namespace GalbeLor.Tests
{
    [Collection("clip")]
    public class VideoLoaderTests
    {
        private readonly ClipFixture clip;

        public VideoLoaderTests(ClipFixture clip)
        {
            this.clip = clip;
        }

        /// <summary>
        /// The area where Clip draws the moving square in the given frame.
        /// </summary>
        private static Rect PatchArea(int frame)
        {
            return new Rect(Clip.PatchLeft(frame), Clip.PatchTop, Clip.PatchSize, Clip.PatchSize);
        }

        [Fact]
        public void LoadVideo_ReadsRateSizeAndFrames()
        {
            VideoLoader loader = new VideoLoader();

            Assert.True(loader.LoadVideo(clip.Path));
            // Precision 1 compares the rates rounded to one decimal place.
            Assert.Equal(ClipFixture.Fps, loader.GetFPS(), 1);
            // The loader keeps the last frame's index as the frame count.
            Assert.Equal(ClipFixture.Frames - 1, loader.GetExpectedFrames());
            Assert.Equal(Clip.Width, loader.Process_width);
            Assert.Equal(Clip.Height, loader.Process_height);

            using Mat fifth = loader.GetFrame(5);
            using Mat sixth = loader.GetNextFrame();
            Assert.True(Clip.Difference(fifth, Clip.Frame(5), PatchArea(5)) < 10);
            // The patch sits elsewhere in frame 9, so a large difference shows GetFrame(5)
            // returned frame 5 and not a nearby one.
            Assert.True(Clip.Difference(fifth, Clip.Frame(9), PatchArea(9)) > 30);
            // GetNextFrame goes on from the frame GetFrame last returned, giving frame 6.
            Assert.True(Clip.Difference(sixth, Clip.Frame(6), PatchArea(6)) < 10);
        }

        [Fact]
        public void LoadVideo_FalseForEmptyOrMissingName()
        {
            VideoLoader loader = new VideoLoader();

            Assert.False(loader.LoadVideo(""));
            Assert.False(loader.LoadVideo(null));
            Assert.False(loader.LoadVideo(Path.Combine(clip.Folder, "missing.avi")));
        }

        [Fact]
        public void Trim_ClipLengthFollowsStartAndEnd()
        {
            VideoLoader loader = new VideoLoader();
            loader.LoadVideo(clip.Path);

            loader.StartingTime = 10;
            loader.EndingTime = 30;
            Assert.Equal(20, loader.GetClipedFrames());
            Assert.Equal(2.0, loader.GetClipEnding(), 1);

            loader.EndingTime = 5;
            // An end before the start gives zero frames, not a negative count.
            Assert.Equal(0, loader.GetClipedFrames());
        }

        [Fact]
        public void Run_BuildsMedianBackgroundWithoutTheMovingPatch()
        {
            // Checks what the shared loader's Run already produced; this test builds no background
            // itself.
            Assert.True(clip.BgImageCompletedRaised);
            Assert.True(clip.Loader.BgImageSet);

            Mat background = clip.Loader.BackgroundModel;
            Assert.True(Clip.Difference(background, Clip.Background(), PatchArea(20)) < 10);
            // Frame 20 does show the patch in this area, so the background there was taken from
            // frames in which the patch had moved on.
            Assert.True(Clip.Difference(Clip.Frame(20), Clip.Background(), PatchArea(20)) > 30);
        }

        [Fact]
        public void ProcessFrame_MarksTheMovingAreaAgainstTheBackground()
        {
            // CreatePreview hands the loader's background to the exporter.
            ExportingVideo exporter = new ExportingVideo();
            // A clone, so nothing ProcessFrame does to the model reaches the shared loader's
            // background.
            exporter.BackgroundModel = clip.Loader.BackgroundModel.Clone();
            using Mat frame = clip.Loader.GetFrame(20);
            // A blue patch moves in too: it is no skin colour.
            Rect blue = new Rect(220, 170, 30, 30);
            // Thickness -1 fills the rectangle; OpenCV orders colours blue, green, red, so this
            // colour is mostly blue.
            Cv2.Rectangle(frame, blue, new Scalar(200, 80, 40), -1);

            // Skin detection and full-body detection both mark the skin patch and nothing far off;
            // only full-body detection marks the blue one.
            foreach (bool fullBody in new[] { false, true })
            {
                // A fresh zero mask for each mode, so marks from the first pass cannot carry into
                // the second.
                Mat mask = Mat.Zeros(Clip.Height, Clip.Width, MatType.CV_8UC1);
                exporter.ProcessFrame(frame, 7, fullBody, ref mask);

                Rect inside = new Rect(Clip.PatchLeft(20) + 5, Clip.PatchTop + 5, 20, 20);
                // The skin patch's 20 by 20 interior, inset 5 pixels; a mean of 255 means every
                // pixel there is marked.
                Assert.Equal(255, Cv2.Mean(new Mat(mask, inside)).Val0);
                // The blue rectangle's interior, inset 5 pixels.
                Assert.Equal(fullBody ? 255 : 0, Cv2.Mean(new Mat(mask, new Rect(225, 175, 20, 20))).Val0);
                // A corner away from both patches, which must stay unmarked in both modes.
                Assert.Equal(0, Cv2.CountNonZero(new Mat(mask, new Rect(10, 10, 60, 60))));
            }
        }
    }
}
