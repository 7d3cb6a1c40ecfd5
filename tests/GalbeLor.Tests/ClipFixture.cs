using System;
using Xunit;

namespace GalbeLor.Tests
{
    /// <summary>
    /// One clip of 40 frames at 10 fps, loaded and with its background model built, as
    /// MainWindow does on import and on leaving the trim step.
    /// </summary>
    public class ClipFixture
    {
        public const int Frames = 40;
        public const double Fps = 10;

        public string Folder { get; }
        public string Path { get; }
        internal VideoLoader Loader { get; }
        public bool BgImageCompletedRaised { get; }

        public ClipFixture()
        {
            Folder = Clip.NewFolder();
            Path = Clip.Write(Folder, Frames, Fps);
            Loader = new VideoLoader();
            if (!Loader.LoadVideo(Path))
            {
                throw new InvalidOperationException("the test clip did not load");
            }
            bool raised = false;
            Loader.SigBgImageCompleted += (sender, e) => raised = true;
            Loader.Run();
            BgImageCompletedRaised = raised;
        }
    }

    [CollectionDefinition("clip")]
    public class ClipCollection : ICollectionFixture<ClipFixture>
    {
    }
}
