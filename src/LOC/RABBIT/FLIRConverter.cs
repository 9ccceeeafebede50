using System;
using System.IO;

namespace LOC.RABBIT
{
    /// <summary>
    /// Converts FLIR radiometric JPEGs into the visible JPEG, a temperature TIFF and a gray TIFF.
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
            throw new NotImplementedException();
        }
    }
}
