using System.Collections.Generic;

namespace LOC.RABBIT
{
    /// <summary>
    /// The captures of a camera folder: one ImageInfo a capture, one BandInfo a band.
    /// </summary>
    public class Camera
    {
        public class ImageInfo
        {
            /// <summary>
            /// Bands are in folder order. Index b means the same band in ReportOrder and SavePath.
            /// </summary>
            public List<BandInfo> Bands = new List<BandInfo>();

            public class BandInfo
            {
                /// <summary>
                /// FileName and ReName.
                /// </summary>
                public string FileName;     // full input path
                public string ReName;       // output file name
            }
        }
    }
}
