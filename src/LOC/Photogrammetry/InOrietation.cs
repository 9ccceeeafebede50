/*
 * Holds the camera and image orientations that ReadAusEOIO fills; the derived properties are
 * computed from the stored values on every read.
 */
namespace LOC.Photogrammetry
{
    /// <summary>
    /// Inner orientation of a camera (Australis IO line); lengths in mm.
    /// The property order is the column order of NewWindow's DataGrid.
    /// </summary>
    public class InOrietation
    {
        public int ID { get; set; }
        public string Camera { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double PixelSize { get; set; }
        /// <summary>
        /// Sensor sizes are pixel counts times PixelSize, so 640 pixels of 0.017 mm give 10.88 mm.
        /// </summary>
        public double SensorWidth { get { return Width * PixelSize; } }
        public double SensorHeight { get { return Height * PixelSize; } }
        public double FocalLength { get; set; }
        /// <summary>
        /// Focal length in pixels: 19 mm over 0.017 mm is about 1117.6 pixels.
        /// </summary>
        public double FocalLengthPixel { get { return FocalLength / PixelSize; } }
        public double Xp { get; set; }
        public double Yp { get; set; }
        public double K1 { get; set; }
        public double K2 { get; set; }
        public double K3 { get; set; }
        public double P1 { get; set; }
        public double P2 { get; set; }
        public double B1 { get; set; }
        public double B2 { get; set; }
        public double SigmaC { get; set; }
        public double SigmaXp { get; set; }
        public double SigmaYp { get; set; }
        /// <summary>
        /// Principal point in pixels: the image centre shifted by Xp to the right and, since Cy
        /// subtracts, by Yp upward; 640 wide with Xp 0.034 mm and PixelSize 0.017 gives Cx = 320 +
        /// 2 = 322.
        /// </summary>
        public double Cx { get { return Width / 2.0 + Xp / PixelSize; } }
        public double Cy { get { return Height / 2.0 - Yp / PixelSize; } }
    }

    /// <summary>
    /// Exterior orientation of an image (Australis EO line).
    /// </summary>
    public class ExOrietation
    {
        public string Image { get; set; }
        public string Camera { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Omega { get; set; }
        public double Phi { get; set; }
        public double Kappa { get; set; }
    }
}
