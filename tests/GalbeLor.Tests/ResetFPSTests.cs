/*
 * Tests ResetFPS, which rewrites a recorded file at a new frame rate. After a full run the output
 * holds every frame at the new rate, the input is deleted and completion is raised. If the run is
 * stopped, the input is kept and no completion is raised.
 */
using System.IO;
using OpenCvSharp;
using Xunit;

namespace GalbeLor.Tests
{
    public class ResetFPSTests
    {
        [Fact]
        public void Run_RewritesTheRecordingAtTheMeasuredRateAndDeletesTheInput()
        {
            // As the screen recorder saves: a raw capture at 15 fps, re-timed to 6 fps.
            string folder = Clip.NewFolder();
            string recording = Clip.Write(folder, 20, 15);
            string output = Path.Combine(folder, "retimed.avi");
            ResetFPS reset = new ResetFPS();
            bool completed = false;
            reset.SigResetCompleted += (sender, e) => completed = true;
            // 6 is the rate the output is written at, as the Fps check below confirms.
            reset.SetParameters(20, 6, Clip.Width, Clip.Height, output, recording);

            reset.Run();

            Assert.True(completed);
            Assert.False(File.Exists(recording));
            Assert.Equal(20, Clip.CountFrames(output));
            using VideoCapture capture = new VideoCapture(output);
            // Precision 1 compares the rates rounded to one decimal place.
            Assert.Equal(6, capture.Get(VideoCaptureProperties.Fps), 1);
        }

        [Fact]
        public void Run_StoppedWhileCopying_KeepsTheInputAndRaisesNoCompletion()
        {
            string folder = Clip.NewFolder();
            string recording = Clip.Write(folder, 20, 15);
            ResetFPS reset = new ResetFPS();
            bool completed = false;
            reset.SigResetCompleted += (sender, e) => completed = true;
            // The waiting bar is closed while the first frames are copied.
            reset.SigExportPercent += (sender, e) => reset.StopThread = true;
            reset.SetParameters(20, 6, Clip.Width, Clip.Height, Path.Combine(folder, "retimed.avi"), recording);

            reset.Run();

            Assert.False(completed);
            Assert.True(File.Exists(recording));
        }
    }
}
