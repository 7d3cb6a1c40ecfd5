/*
 * Tests exporting a synthetic clip the way the application runs it. A VideoLoader supplies the
 * trim, rate, frame counts, processing size and background model, and ExportingVideo writes the
 * result. Each test re-encodes the clip and reads frames back with OpenCV to compare them with the
 * source. The tests cover blurring and progress events, the trial cut-off, unprocessed output,
 * choosing a codec, and an export that fails. The tests share one loader through the "clip"
 * collection, so each test sets StartingTime and EndingTime itself before exporting.
 */
using System.Collections.Generic;
using System.IO;
using OpenCvSharp;
using Xunit;

namespace GalbeLor.Tests
{
    /// <summary>
    /// Exports as MainWindow.StartVideoProcess runs them: parameters from the loader, with the
    /// background model its Run built.
    /// </summary>
    [Collection("clip")]
    public class ExportTests
    {
        /// <summary>
        /// Passed as SetParameters' status argument: with Trial the exporter stops early, as
        /// TrialExport_StopsAfterTwentySecondsOfOutput shows, while FullLicence exports the whole
        /// trim.
        /// </summary>
        private const int FullLicence = 3;
        private const int Trial = 5;

        /// <summary>
        /// Shared with VideoLoaderTests through the "clip" collection; xUnit runs a collection's
        /// tests one after another, so changes to the shared loader's trim never overlap.
        /// </summary>
        private readonly ClipFixture clip;

        public ExportTests(ClipFixture clip)
        {
            this.clip = clip;
        }

        private static ExportingVideo Export(string source, VideoLoader loader, string destination, int status, bool fullScreen, bool unprocessed,
            string codec = "XVID", int degreeOfBlur = 7)
        {
            ExportingVideo exporter = new ExportingVideo();
            // The trim start, clipped and expected frame counts, rate, processing size and
            // background model all come from the loader, so it must be loaded and trimmed before
            // this call; the selection list is empty.
            exporter.SetParameters(source, destination, loader.StartingTime, loader.GetClipedFrames(), loader.GetFPS(), loader.BackgroundModel,
                false, fullScreen, false, loader.Process_width, loader.Process_height, loader.GetExpectedFrames(),
                new List<StructSelectObject>(), 7, degreeOfBlur, status, unprocessed, codec);
            return exporter;
        }

        private static Mat ReadFrame(string path, int index)
        {
            using VideoCapture capture = new VideoCapture(path);
            // Seeks by frame index before reading; the caller owns and disposes the returned Mat,
            // while the capture is released on return.
            capture.Set(VideoCaptureProperties.PosFrames, index);
            Mat frame = new Mat();
            capture.Read(frame);
            return frame;
        }

        [Fact]
        public void Export_WritesTheClipBlurredAndReportsProgressAndCompletion()
        {
            VideoLoader loader = clip.Loader;
            loader.StartingTime = 0;
            // GetExpectedFrames is the last frame's index, so the trim ends on the last frame and
            // GetClipedFrames counts frames from 0 to it.
            loader.EndingTime = (int)loader.GetExpectedFrames();
            string destination = Path.Combine(clip.Folder, "export.avi");
            ExportingVideo exporter = Export(clip.Path, loader, destination, FullLicence, false, false);
            List<int> percents = new List<int>();
            bool completed = false;
            exporter.SigExportPercent += (sender, e) => percents.Add(((ExportingVideo.UpdateEventArgs)e).Data);
            exporter.SigExportComplete += (sender, e) => completed = true;

            exporter.Run();

            Assert.True(completed);
            Assert.Equal(loader.GetClipedFrames(), Clip.CountFrames(destination));
            // One progress event per written frame, the last one reporting 100.
            Assert.Equal(loader.GetClipedFrames(), percents.Count);
            Assert.Equal(100, percents[percents.Count - 1]);
            using Mat written = ReadFrame(destination, 20);
            // The patch at frame 20 grown by 6 pixels on every side, so the blur's spread past the
            // patch edges falls inside the compared area.
            Rect aroundPatch = new Rect(Clip.PatchLeft(20) - 6, Clip.PatchTop - 6, Clip.PatchSize + 12, Clip.PatchSize + 12);
            using Mat source = ReadFrame(clip.Path, 20);
            // The moving patch is blurred, the still background only re-encoded.
            Assert.True(Clip.Difference(written, source, aroundPatch) > 8);
            Assert.True(Clip.Difference(written, source, new Rect(200, 20, 60, 60)) < 5);
        }

        [Fact]
        public void TrialExport_StopsAfterTwentySecondsOfOutput()
        {
            string folder = Clip.NewFolder();
            // 30 frames at 1 fps, longer than the trial lets through.
            string source = Clip.Write(folder, 30, 1);
            VideoLoader loader = new VideoLoader();
            loader.LoadVideo(source);
            loader.EndingTime = (int)loader.GetExpectedFrames();
            string destination = Path.Combine(folder, "trial.avi");

            Export(source, loader, destination, Trial, true, false).Run();

            // At 1 fps, frames 0 to 20 are written.
            Assert.Equal(21, Clip.CountFrames(destination));
        }

        [Fact]
        public void UnprocessedExport_WritesTheFramesUntouched()
        {
            VideoLoader loader = clip.Loader;
            loader.StartingTime = 10;
            loader.EndingTime = 30;
            string destination = Path.Combine(clip.Folder, "unprocessed.avi");

            Export(clip.Path, loader, destination, FullLicence, true, true).Run();

            // Trimming from 10 to 30 gives 20 frames, so written frame 5 is source frame 15, which
            // the reads below compare.
            Assert.Equal(20, Clip.CountFrames(destination));
            // Full-screen blur is asked for, yet the trimmed clip's frames come out as they were.
            using Mat written = ReadFrame(destination, 5);
            using Mat source = ReadFrame(clip.Path, 15);
            Rect aroundPatch = new Rect(Clip.PatchLeft(15) - 6, Clip.PatchTop - 6, Clip.PatchSize + 12, Clip.PatchSize + 12);
            Assert.True(Clip.Difference(written, source, new Rect(0, 0, Clip.Width, Clip.Height)) < 5);
            Assert.True(Clip.Difference(written, source, aroundPatch) < 5);
        }

        [Fact]
        public void MjpegExport_WritesMotionJpeg()
        {
            VideoLoader loader = clip.Loader;
            loader.StartingTime = 0;
            loader.EndingTime = 5;
            string destination = Path.Combine(clip.Folder, "mjpeg.avi");

            // The codec name is passed as given; the FourCC read back from the file shows which
            // encoder wrote it.
            Export(clip.Path, loader, destination, FullLicence, false, false, "MJPEG").Run();

            using VideoCapture capture = new VideoCapture(destination);
            Assert.Equal(VideoWriter.FourCC('M', 'J', 'P', 'G'), (int)capture.Get(VideoCaptureProperties.FourCC));
        }

        [Fact]
        public void FailedExport_ReportsItsErrorWithTheCompletion()
        {
            VideoLoader loader = clip.Loader;
            loader.StartingTime = 0;
            loader.EndingTime = 5;
            // The blur kernel must be odd, so an even degree fails on the first frame.
            ExportingVideo exporter = Export(clip.Path, loader, Path.Combine(clip.Folder, "failed.avi"), FullLicence, false, false, "XVID", 8);
            bool completed = false;
            exporter.SigExportComplete += (sender, e) => completed = true;

            exporter.Run();

            Assert.True(completed);
            // The failure is kept in ExportError and SigExportComplete is still raised, so a
            // listener has to check ExportError on completion.
            Assert.NotNull(exporter.ExportError);
        }
    }
}
