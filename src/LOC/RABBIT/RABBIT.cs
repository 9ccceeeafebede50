using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LOC.Photogrammetry;

namespace LOC.RABBIT
{
    /// <summary>
    /// The fit of one slave band onto the master band.
    /// </summary>
    public class ReportInfo
    {
        public double RMSE;
        public int Matches;
        public double[] Coefs = new double[13];     // A1 A2 A3 B1 B2 B3 C1 C2 K1 K2 K3 P1 P2
        public string FileName;
    }

    /// <summary>
    /// Band-to-band registration of the captures of one camera: every slave band is fitted to
    /// the master band by an EPT and resampled onto it.
    /// </summary>
    public class RABBIT
    {
        public bool IsGPU;
        public InOrietation IO = new InOrietation();
        public InOrietation RGB_IO = new InOrietation();
        public ReportInfo[] Report;
        private InputInfo InputInfo;
        /// <summary>
        /// Bands.
        /// </summary>
        private GrayImage[] Bands;      // the images of the capture at hand

        public RABBIT(InputInfo inputInfo)
        {
            InputInfo = inputInfo;
        }

        /// <summary>
        /// Registers one capture and writes it. When independent, or when no transform is held yet,
        /// every slave band is fitted anew (Report in the camera's Report order); else the held
        /// Report is used again.
        /// </summary>
        public void BBR(Camera.ImageInfo imageInfo, bool isIndependent)
        {
            if (InputInfo.Camera == MultiSpectralCamera.FLIR_DUO_PRO_R)
            {
                // Only the first band of a FLIR capture is used.
                BBRFLIR(imageInfo.Bands[0], isIndependent);
                return;
            }
            Bands = imageInfo.Bands.Select(b => ImageFile.ReadTiff(b.FileName)).ToArray();
            // order[k] is the band fitted in Report[k].
            int[] order = ReportOrder(InputInfo.Camera, Bands.Length, out int master);
            GrayImage masterImage = Bands[master];
            // When not independent, the first capture's fits are reused for every later one.
            if (isIndependent || Report == null)
            {
                // The master points are detected once and shared by every slave.
                List<FeaturePoint> masterPoints = SURF.Detect(masterImage, InputInfo.FeaturePoints);
                Report = order.Select(b => Register(masterPoints, masterImage, Bands[b], imageInfo.Bands[b].ReName)).ToArray();
            }
            // The shallow copy keeps the master, and any band not in order, exactly as read.
            var registered = (GrayImage[])Bands.Clone();
            for (int k = 0; k < order.Length; k++)
            {
                registered[order[k]] = EPT.Resample(Bands[order[k]], Report[k].Coefs, masterImage.Width, masterImage.Height, IsGPU);
            }
            if (InputInfo.IsMultipage)
            {
                // Named after the master's ReName, with the pages in band order.
                ImageFile.WriteTiff(Path.Combine(InputInfo.SaveFolder, imageInfo.Bands[master].ReName), registered);
            }
            else
            {
                for (int b = 0; b < registered.Length; b++)
                {
                    ImageFile.WriteTiff(Path.Combine(InputInfo.SavePath[b], imageInfo.Bands[b].ReName), registered[b]);
                }
            }
        }

        /// <summary>
        /// FLIR Duo Pro R: the thermal image (IO) and the embedded visible image (RGB_IO, as gray)
        /// are lens-corrected into pinhole images at the thermal pixel scale, and the corrected
        /// thermal is fitted to the corrected visible. Writes Original, LOC and Aligned (with the
        /// visible grid as _RGB), or the visible grid and the aligned thermal as two pages.
        /// </summary>
        private void BBRFLIR(Camera.ImageInfo.BandInfo band, bool isIndependent)
        {
            RadiometricJpeg flir = RadiometricJpeg.Read(band.FileName);
            GrayImage visible = ImageFile.DecodeJpeg(flir.Visible);
            // Thermal focal in pixels is the common scale. With visible at 3000 px, ratio is
            // 0.3725, and a 4000-px-wide visible becomes 1490.
            double scale = IO.FocalLengthPixel, ratio = scale / RGB_IO.FocalLengthPixel;
            GrayImage thermal = Undistort(flir.Thermal, IO, scale, flir.Thermal.Width, flir.Thermal.Height);
            GrayImage master = Undistort(visible, RGB_IO, scale, (int)Math.Round(visible.Width * ratio), (int)Math.Round(visible.Height * ratio));
            // Raw thermal, corrected thermal, corrected visible.
            Bands = new[] { flir.Thermal, thermal, master };
            if (isIndependent || Report == null)
            {
                Report = new[] { Register(SURF.Detect(master, InputInfo.FeaturePoints), master, thermal, band.ReName) };
            }
            // FileName is reset to the input name even when the Report is reused.
            Report[0].FileName = Path.GetFileName(band.FileName);
            GrayImage aligned = EPT.Resample(thermal, Report[0].Coefs, master.Width, master.Height, IsGPU);
            if (InputInfo.IsMultipage)
            {
                ImageFile.WriteTiff(Path.Combine(InputInfo.SaveFolder, band.ReName), master, aligned);
            }
            else
            {
                ImageFile.WriteTiff(Path.Combine(InputInfo.SavePath[0], band.ReName), flir.Thermal);
                ImageFile.WriteTiff(Path.Combine(InputInfo.SavePath[1], band.ReName), thermal);
                ImageFile.WriteTiff(Path.Combine(InputInfo.SavePath[2], band.ReName), aligned);
                // The visible grid goes next to the aligned thermal with an "_RGB" suffix.
                ImageFile.WriteTiff(Path.Combine(InputInfo.SavePath[2], Path.GetFileNameWithoutExtension(band.ReName) + "_RGB.tif"), master);
            }
        }

        /// <summary>
        /// The pinhole image (width x height, scale pixels per unit of focal length) of an image
        /// corrected by its Australis lens model; the correction is inverted per pixel by fixed point.
        /// </summary>
        private GrayImage Undistort(GrayImage image, InOrietation io, double scale, int width, int height)
        {
            var result = new GrayImage(width, height, image.Bits);
            EPT.Rows(height, IsGPU, row =>
            {
                for (int col = 0; col < width; col++)
                {
                    // Pinhole pixel to image-plane mm. Rows run down and y runs up.
                    double xc = (col - width / 2.0) / scale * io.FocalLength, yc = -(row - height / 2.0) / scale * io.FocalLength;
                    double xb = xc, yb = yc;
                    // Five fixed-point passes solve xb + dx(xb, yb) = xc. The lens terms are only
                    // known in the distorted coordinates.
                    for (int i = 0; i < 5; i++)
                    {
                        double r2 = xb * xb + yb * yb, k = io.K1 * r2 + io.K2 * r2 * r2 + io.K3 * r2 * r2 * r2;
                        double dx = xb * k + io.P1 * (r2 + 2 * xb * xb) + 2 * io.P2 * xb * yb + io.B1 * xb + io.B2 * yb;
                        double dy = yb * k + 2 * io.P1 * xb * yb + io.P2 * (r2 + 2 * yb * yb);
                        xb = xc - dx;
                        yb = yc - dy;
                    }
                    // Back to pixels of the input image through the principal point offset.
                    result.Pixels[row * width + col] = EPT.Bilinear(image, image.Width / 2.0 + (xb + io.Xp) / io.PixelSize, image.Height / 2.0 - (yb + io.Yp) / io.PixelSize);
                }
            });
            return result;
        }

        /// <summary>
        /// Releases the images of the last capture; the Report stays for the next run.
        /// </summary>
        public void Dispose()
        {
            Bands = null;
        }

        /// <summary>
        /// The slave bands in Report order, and the master band, of each camera.
        /// </summary>
        private static int[] ReportOrder(MultiSpectralCamera camera, int bands, out int master)
        {
            switch (camera)
            {
                // Twelve bands: master 9 plus the 11 listed, each once.
                case MultiSpectralCamera.MCA_12:
                    master = 9;
                    return new[] { 0, 10, 11, 8, 5, 4, 3, 2, 6, 7, 1 };
                case MultiSpectralCamera.RedEdge:
                case MultiSpectralCamera.ALTUM:
                case MultiSpectralCamera.Sentera:
                    master = 4;
                    return new[] { 3, 1, 2, 0 };
                case MultiSpectralCamera.SEQUOIA:
                    master = 3;
                    return new[] { 2, 0, 1 };
                // MCA_4, MCA_6 and the rest: band 0 is the master, the others go in index order.
                default:
                    master = 0;
                    return Enumerable.Range(1, bands - 1).ToArray();
            }
        }

        /// <summary>
        /// Matches a slave image to the master points and fits its EPT.
        /// </summary>
        private ReportInfo Register(List<FeaturePoint> masterPoints, GrayImage master, GrayImage slave, string name)
        {
            List<FeaturePoint> slavePoints = SURF.Detect(slave, InputInfo.FeaturePoints);
            double masterScale = EPT.Scale(master.Width, master.Height), slaveScale = EPT.Scale(slave.Width, slave.Height);
            // Each side is normalized by its own image's scale.
            List<double[]> matches = SURF.Match(masterPoints, slavePoints, InputInfo.MatchingThres).Select(m => new[]
            {
                (m.Master.X - master.Width / 2.0) / masterScale, (m.Master.Y - master.Height / 2.0) / masterScale,
                (m.Slave.X - slave.Width / 2.0) / slaveScale, (m.Slave.Y - slave.Height / 2.0) / slaveScale,
            }).ToList();
            // slaveScale puts the inlier limit and RMSE in slave pixels.
            return EPT.Fit(matches, slaveScale, name);
        }
    }
}
