using System.Collections.Generic;

namespace GalbeLor {

    /// <summary>
    /// One track: its key frames as rectangles or circle centres in 320x240 coordinates, keyed by
    /// the clip frame they were marked on.
    /// </summary>
    public struct StructSelectObject {

        public Dictionary<int, int> FramePositions;
        public Dictionary<int, OpenCvSharp.Point> ObjectCircle;
        public Dictionary<int, OpenCvSharp.Rect> ObjectRects;
        public bool StartNewTrack;
        public bool Blur_track;
        public bool Circle_track_enabled;
        public int Circle_radius;
        public int PreviewTrackNumber;
        public string Itemname { get; set; }

        public StructSelectObject(bool _startNewTrack, bool _blurTrack, bool _circleTrackEnabled, string _itemname, int _circleRadius) : this() {

            FramePositions       = new Dictionary<int, int>();
            ObjectCircle         = new Dictionary<int, OpenCvSharp.Point>();
            ObjectRects          = new Dictionary<int, OpenCvSharp.Rect>();
            StartNewTrack        = _startNewTrack;
            Blur_track           = _blurTrack;
            Circle_track_enabled = _circleTrackEnabled;
            Itemname             = _itemname;
            Circle_radius        = _circleRadius;
            PreviewTrackNumber   = -1;
        }
        /// <summary>
        /// Copies the dictionaries too, so clearing the editing copy keeps a saved track whole.
        /// </summary>
        public StructSelectObject(StructSelectObject copy) : this(copy.StartNewTrack, copy.Blur_track, copy.Circle_track_enabled, copy.Itemname, copy.Circle_radius) {

            FramePositions     = new Dictionary<int, int>(copy.FramePositions);
            ObjectCircle       = new Dictionary<int, OpenCvSharp.Point>(copy.ObjectCircle);
            ObjectRects        = new Dictionary<int, OpenCvSharp.Rect>(copy.ObjectRects);
            PreviewTrackNumber = copy.PreviewTrackNumber;
        }
    }
}
