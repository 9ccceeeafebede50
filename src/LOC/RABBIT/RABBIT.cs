using System;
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
    /// Band-to-band registration of the captures of one camera.
    /// </summary>
    public class RABBIT
    {
        public bool IsGPU;
        public InOrietation IO = new InOrietation();
        public InOrietation RGB_IO = new InOrietation();
        public ReportInfo[] Report;
        private InputInfo InputInfo;

        public RABBIT(InputInfo inputInfo)
        {
            InputInfo = inputInfo;
        }

        public void BBR(FENLEVEL.ImageInfo imageInfo, bool isIndependent)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
