using System;
using System.Collections.Generic;
using LOC.RABBIT;

namespace LOC.Photogrammetry
{
    /// <summary>
    /// Reads a camera folder into captures and an Australis EO/IO text into orientations.
    /// </summary>
    public class FileIO
    {
        public void ReadMultiSpectralList(string folder, MultiSpectralCamera camera, out List<FENLEVEL.ImageInfo> list)
        {
            throw new NotImplementedException();
        }

        public void ReadAusEOIO(string file, out List<InOrietation> IOList, out List<ExOrietation> EOList)
        {
            throw new NotImplementedException();
        }
    }
}
