using System;
using System.IO;

namespace LOC.RABBIT
{
    /// <summary>
    /// Converts Tetracam MCA RAW files into 16-bit TIFFs.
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
            throw new NotImplementedException();
        }
    }
}
