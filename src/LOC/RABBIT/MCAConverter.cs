using System;
using System.IO;

namespace LOC.RABBIT
{
    /// <summary>
    /// Converts Tetracam MCA RAW files into 16-bit TIFFs &lt;name&gt;.tif in the save folder.
    /// RAW: bytes 0-3 image size, 4 bits per pixel, 5 format tag, 6-7 columns, 8-9 rows,
    /// then rows x columns 16-bit little-endian samples; the GPS and exposure text after them is ignored.
    /// </summary>
    public class MCAConverter
    {
        private FileInfo[] Files;
        private string SavePath;

        public MCAConverter(FileInfo[] files, string savePath)
        {
            Files = files;
            SavePath = savePath;
        }

        public void Convert()
        {
            foreach (FileInfo file in Files)
            {
                byte[] data = File.ReadAllBytes(file.FullName);
                int columns = BitConverter.ToUInt16(data, 6);
                int rows = BitConverter.ToUInt16(data, 8);
                var image = new GrayImage(columns, rows, 16);
                // Sample i starts at byte 10 + 2i. 1280 x 1024 needs 10 + 2,621,440 bytes.
                for (int i = 0; i < columns * rows; i++)
                {
                    image.Pixels[i] = BitConverter.ToUInt16(data, 10 + 2 * i);
                }
                // The output keeps the input's base name, so a file of the same name is
                // overwritten.
                ImageFile.WriteTiff(Path.Combine(SavePath, Path.GetFileNameWithoutExtension(file.Name) + ".tif"), image);
            }
        }
    }
}
