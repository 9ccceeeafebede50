/*
 * Builds the capture list of a camera folder and parses Australis EO/IO text into orientation
 * objects. ReadMultiSpectralList groups files into Camera.ImageInfo captures, using Sorted so that
 * bands and captures line up by ordinal name, and Band to name each output after its input with a
 * .tif extension. ReadAusEOIO parses whitespace-separated records, reading numbers through Number
 * in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LOC.RABBIT;

namespace LOC.Photogrammetry
{
    /// <summary>
    /// Reads a camera folder into captures and an Australis EO/IO text into orientations.
    /// </summary>
    public class FileIO
    {
        /// <summary>
        /// Every camera but the FLIR: one sub-folder a band in ordinal name order, capture k is
        /// the k-th TIFF of every band folder. FLIR: one capture a *_R.JPG. Nothing found: null.
        /// </summary>
        public void ReadMultiSpectralList(string folder, MultiSpectralCamera camera, out List<Camera.ImageInfo> list)
        {
            list = new List<Camera.ImageInfo>();
            if (camera == MultiSpectralCamera.FLIR_DUO_PRO_R)
            {
                // Only files ending in _R.JPG, in any case, count; each becomes a capture with a
                // single band.
                foreach (string file in Sorted(Directory.GetFiles(folder), f => f.EndsWith("_R.JPG", StringComparison.OrdinalIgnoreCase)))
                {
                    var imageInfo = new Camera.ImageInfo();
                    imageInfo.Bands.Add(Band(file));
                    list.Add(imageInfo);
                }
            }
            else
            {
                // Band b is the b-th sub-folder by name, and within it only .tif and .tiff files
                // count.
                string[][] bands = Sorted(Directory.GetDirectories(folder), d => true)
                    .Select(d => Sorted(Directory.GetFiles(d), IsTiff)).ToArray();
                // The shortest band folder caps the number of captures: folders with 10, 10 and 9
                // TIFFs give 9, leaving the extra files out; no sub-folders gives 0.
                int captures = bands.Length == 0 ? 0 : bands.Min(b => b.Length);
                for (int k = 0; k < captures; k++)
                {
                    var imageInfo = new Camera.ImageInfo();
                    foreach (string[] band in bands)
                    {
                        imageInfo.Bands.Add(Band(band[k]));
                    }
                    list.Add(imageInfo);
                }
            }
            // An empty result comes back as null, not as an empty list.
            if (list.Count == 0)
            {
                list = null;
            }
        }

        /// <summary>
        /// Reads the IO and EO lines of an Australis EO/IO text; anything malformed throws.
        /// </summary>
        public void ReadAusEOIO(string file, out List<InOrietation> IOList, out List<ExOrietation> EOList)
        {
            IOList = new List<InOrietation>();
            EOList = new List<ExOrietation>();
            foreach (string line in File.ReadAllLines(file))
            {
                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // the gaps left by repeated spaces or tabs.
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#"))
                {
                    continue;
                }
                // An IO line needs exactly 18 fields: tag, camera, width and height in pixels,
                // then 14 numbers in the order below; ID is the line's zero-based index among IO
                // lines.
                if (f[0] == "IO" && f.Length == 18)
                {
                    IOList.Add(new InOrietation()
                    {
                        ID = IOList.Count,
                        Camera = f[1],
                        Width = int.Parse(f[2], CultureInfo.InvariantCulture),
                        Height = int.Parse(f[3], CultureInfo.InvariantCulture),
                        PixelSize = Number(f[4]),
                        FocalLength = Number(f[5]),
                        Xp = Number(f[6]),
                        Yp = Number(f[7]),
                        K1 = Number(f[8]),
                        K2 = Number(f[9]),
                        K3 = Number(f[10]),
                        P1 = Number(f[11]),
                        P2 = Number(f[12]),
                        B1 = Number(f[13]),
                        B2 = Number(f[14]),
                        SigmaC = Number(f[15]),
                        SigmaXp = Number(f[16]),
                        SigmaYp = Number(f[17]),
                    });
                }
                else if (f[0] == "EO" && f.Length == 9)
                {
                    EOList.Add(new ExOrietation()
                    {
                        Image = f[1],
                        Camera = f[2],
                        X = Number(f[3]),
                        Y = Number(f[4]),
                        Z = Number(f[5]),
                        Omega = Number(f[6]),
                        Phi = Number(f[7]),
                        Kappa = Number(f[8]),
                    });
                }
                else
                {
                    // Any other uncommented line, including an IO or EO line with a wrong field
                    // count, throws and ends the read.
                    throw new FormatException("Invalid AusEOIO line: " + line);
                }
            }
        }

        /// <summary>
        /// NumberStyles.Float allows a sign, a decimal point and an exponent such as 1.5e-3, but no
        /// thousands separators.
        /// </summary>
        private static double Number(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static bool IsTiff(string file)
        {
            string extension = Path.GetExtension(file);
            return extension.Equals(".tif", StringComparison.OrdinalIgnoreCase) || extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sorts the kept paths by character code, so "B10" comes before "B2" and uppercase comes
        /// before lowercase.
        /// </summary>
        private static string[] Sorted(string[] paths, Func<string, bool> keep)
        {
            string[] kept = paths.Where(keep).ToArray();
            Array.Sort(kept, StringComparer.Ordinal);
            return kept;
        }

        private static Camera.ImageInfo.BandInfo Band(string file)
        {
            // ReName keeps the base name and forces .tif: IMG_0001_R.JPG becomes IMG_0001_R.tif.
            return new Camera.ImageInfo.BandInfo()
            {
                FileName = file,
                ReName = Path.GetFileNameWithoutExtension(file) + ".tif",
            };
        }
    }
}
