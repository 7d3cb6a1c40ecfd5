/*
 * Picks the frame size used for processing. A processing resolution of 0 gives a fixed 320x240.
 * Any other value uses the export size tables at the export resolution index. The constructors set
 * both choices and the tables.
 */
namespace GalbeLor {

    public struct StructProcessConfig {

        public int[] ExportWidth;
        public int[] ExportHeight;
        public int ProcessingResolution { get; set; }
        public int ExportResolution { get; set; }
        public int GetProcessingWidth {

            get {

                if(ProcessingResolution == 0) {

                    return 320;
                }
                else {

                    // ExportResolution indexes the two-entry tables, so 1 gives 1920. The tables
                    // are set only by a constructor, so a default struct has none.
                    return ExportWidth[ExportResolution];
                }
            }
        }
        public int GetProcessingHeight {

            get {

                if(ProcessingResolution == 0) {

                    return 240;
                }
                else {

                    return ExportHeight[ExportResolution];
                }
            }
        }

        public StructProcessConfig(int _processRes, int _exportRes) : this() {

            ProcessingResolution = _processRes;
            ExportResolution     = _exportRes;

            // "Export width and height must match export resolution: 0 = 720p and 1 = 1080p"
            ExportWidth  = new int[] { 1280, 1920 };
            ExportHeight = new int[] { 720, 1080 };
        }
        public StructProcessConfig(StructProcessConfig copy) : this() {

            ProcessingResolution = copy.ProcessingResolution;
            ExportResolution     = copy.ExportResolution;

            // These assignments share the source's arrays instead of copying them, so an element
            // change shows in both configs.
            ExportWidth  = copy.ExportWidth;
            ExportHeight = copy.ExportHeight;
        }
    }
}
