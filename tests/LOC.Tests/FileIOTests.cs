using System;
using System.Collections.Generic;
using System.IO;
using LOC;
using LOC.Photogrammetry;
using LOC.RABBIT;
using Xunit;

namespace Tests
{
    public class FileIOTests
    {
        [Fact]
        public void BandFoldersGiveOneCapturePerTiffInFolderOrder()
        {
            string folder = TestData.NewFolder();
            foreach (string band in new[] { "REG", "GRE", "RED", "NIR" })
            {
                Directory.CreateDirectory(Path.Combine(folder, band));
                File.WriteAllText(Path.Combine(folder, band, band + "_0002.TIF"), "");
                File.WriteAllText(Path.Combine(folder, band, band + "_0001.tif"), "");
                File.WriteAllText(Path.Combine(folder, band, band + "_0001.txt"), "");
            }

            new FileIO().ReadMultiSpectralList(folder, MultiSpectralCamera.SEQUOIA, out List<Camera.ImageInfo> list);

            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { "GRE_0001.tif", "NIR_0001.tif", "RED_0001.tif", "REG_0001.tif" }, list[0].Bands.ConvertAll(b => b.ReName));
            Assert.Equal("REG_0002.tif", list[1].Bands[3].ReName);
            Assert.Equal(Path.Combine(folder, "REG", "REG_0002.TIF"), list[1].Bands[3].FileName);
        }

        [Fact]
        public void FlirFolderGivesOneCapturePerRadiometricJpeg()
        {
            string folder = TestData.NewFolder();
            File.WriteAllText(Path.Combine(folder, "DJI_0002_R.JPG"), "");
            File.WriteAllText(Path.Combine(folder, "DJI_0001_r.jpg"), "");
            File.WriteAllText(Path.Combine(folder, "DJI_0001.JPG"), "");

            new FileIO().ReadMultiSpectralList(folder, MultiSpectralCamera.FLIR_DUO_PRO_R, out List<Camera.ImageInfo> list);

            Assert.Equal(2, list.Count);
            Assert.Equal("DJI_0001_r.tif", list[0].Bands[0].ReName);
            Assert.Single(list[1].Bands);

            new FileIO().ReadMultiSpectralList(TestData.NewFolder(), MultiSpectralCamera.RedEdge, out list);
            Assert.Null(list);
        }

        [Fact]
        public void AusEOIOReadsBothCamerasAndTheImages()
        {
            string file = Path.Combine(TestData.NewFolder(), "eoio.txt");
            File.WriteAllLines(file, new[]
            {
                "# visible first, thermal second",
                "IO RGB 4000 3000 0.00155 8.0 0.01 -0.02 1e-4 0 0 0 0 0 0 0.001 0.001 0.001",
                "",
                "IO TIR 640 512 0.017 13.0 0.0 0.034 -2e-4 0 0 1e-5 0 0 0 0.002 0.002 0.002",
                "EO DJI_0001 TIR 10.5 20.25 100 0.1 -0.2 1.5",
                "EO DJI_0002 TIR 11 21 101 0 0 3",
            });

            new FileIO().ReadAusEOIO(file, out List<InOrietation> io, out List<ExOrietation> eo);

            Assert.Equal(2, io.Count);
            Assert.Equal(1, io[1].ID);
            Assert.Equal("TIR", io[1].Camera);
            Assert.Equal(13.0, io[1].FocalLength);
            Assert.Equal(1e-5, io[1].P1);
            Assert.Equal(13.0 / 0.017, io[1].FocalLengthPixel, 9);
            Assert.Equal(256 - 2, io[1].Cy, 9);
            Assert.Equal(2, eo.Count);
            Assert.Equal(20.25, eo[0].Y);
            Assert.Equal(3, eo[1].Kappa);
        }

        [Theory]
        [InlineData("IO TIR 640 512 0.017 13.0")]
        [InlineData("EO DJI_0001 TIR 10.5 20.25 100 0.1 -0.2 x")]
        [InlineData("XX DJI_0001 TIR 10.5 20.25 100 0.1 -0.2 1")]
        public void MalformedAusEOIOThrows(string line)
        {
            string file = Path.Combine(TestData.NewFolder(), "eoio.txt");
            File.WriteAllLines(file, new[] { line });

            Assert.ThrowsAny<Exception>(() => new FileIO().ReadAusEOIO(file, out _, out _));
        }
    }
}
