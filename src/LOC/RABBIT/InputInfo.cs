using System.Collections.Generic;

namespace LOC.RABBIT
{
    /// <summary>
    /// The project and the settings that MainWindow hands over to RABBIT.
    /// </summary>
    public class InputInfo
    {
        public MultiSpectralCamera Camera;
        public List<Camera.ImageInfo> ImageList;
        /// <summary>
        /// When not multipage, SavePath[b] is band b's folder. Multipage files go to SaveFolder.
        /// </summary>
        public string[] SavePath;
        public string SaveFolder;
        public bool IsIndependent;
        public bool IsMultipage;
        public int FeaturePoints;
        public float MatchingThres;
    }
}
