using System;
using System.IO;
using System.Linq;

namespace LOC.RABBIT
{
    /// <summary>
    /// Converts FLIR radiometric JPEGs: SavePath[0] the embedded visible JPEG, [1] a float TIFF
    /// of deg C, [2] an 8-bit TIFF of the raw values stretched from their minimum to their maximum.
    /// JPEGs without FLIR data are passed over.
    /// </summary>
    public class FLIRConverter
    {
        private FileInfo[] Files;
        private string[] SavePath;

        public FLIRConverter(FileInfo[] files, string[] savePath)
        {
            Files = files;
            SavePath = savePath;
        }

        public void Convert()
        {
            foreach (FileInfo file in Files)
            {
                RadiometricJpeg flir = RadiometricJpeg.Read(file.FullName);
                // Null means the JPEG has no FLIR data.
                if (flir == null)
                {
                    continue;
                }
                string name = Path.GetFileNameWithoutExtension(file.Name);
                File.WriteAllBytes(Path.Combine(SavePath[0], name + ".jpg"), flir.Visible);

                GrayImage raw = flir.Thermal;
                var temperature = new GrayImage(raw.Width, raw.Height, 32);
                var gray = new GrayImage(raw.Width, raw.Height, 8);
                // The stretch uses this image's own range, so gray levels do not compare across
                // files.
                float min = raw.Pixels.Min(), max = raw.Pixels.Max();
                for (int i = 0; i < raw.Pixels.Length; i++)
                {
                    temperature.Pixels[i] = (float)flir.Temperature(raw.Pixels[i]);
                    // With min 7000 and max 8000, 7500 gives 127.5 and is written as 128. A flat
                    // image is divided by 1 and comes out all 0.
                    gray.Pixels[i] = (raw.Pixels[i] - min) * 255f / Math.Max(1, max - min);
                }
                ImageFile.WriteTiff(Path.Combine(SavePath[1], name + ".tif"), temperature);
                ImageFile.WriteTiff(Path.Combine(SavePath[2], name + ".tif"), gray);
            }
        }
    }
}
