using System;
using System.IO;
using System.Linq;
using LOC.RABBIT;
using Xunit;

namespace Tests
{
    public class FLIRConverterTests
    {
        [Fact]
        public void RadiometricJpegGivesVisibleJpegTemperatureAndGray()
        {
            string folder = TestData.NewFolder();
            int width = 6, height = 4;
            ushort[] raw = Enumerable.Range(0, width * height).Select(i => (ushort)(12000 + 150 * i)).ToArray();
            byte[] visible = TestData.Jpeg(16, 16, (col, row) => col * 16);
            File.WriteAllBytes(Path.Combine(folder, "DJI_0001_R.JPG"), TestData.RadiometricJpeg(width, height, raw, visible));
            File.WriteAllBytes(Path.Combine(folder, "DJI_0001.JPG"), visible);
            string[] save = { TestData.NewFolder(), TestData.NewFolder(), TestData.NewFolder() };

            new FLIRConverter(new DirectoryInfo(folder).GetFiles("*.JPG"), save).Convert();

            Assert.Equal(visible, File.ReadAllBytes(Path.Combine(save[0], "DJI_0001_R.jpg")));
            Assert.Single(Directory.GetFiles(save[0]));
            float[] temperature = TestData.ReadTiff(Path.Combine(save[1], "DJI_0001_R.tif"), 32, out _, out _);
            double reflected = TestData.PlanckR1 / (TestData.PlanckR2 * (Math.Exp(TestData.PlanckB / TestData.ReflectedTemperature) - TestData.PlanckF)) - TestData.PlanckO;
            double obj = (raw[7] - (1 - TestData.Emissivity) * reflected) / TestData.Emissivity;
            double expected = TestData.PlanckB / Math.Log(TestData.PlanckR1 / (TestData.PlanckR2 * (obj + TestData.PlanckO)) + TestData.PlanckF) - 273.15;
            Assert.Equal(expected, temperature[7], 3);
            float[] gray = TestData.ReadTiff(Path.Combine(save[2], "DJI_0001_R.tif"), 8, out _, out _);
            Assert.Equal(0, gray.Min());
            Assert.Equal(255, gray.Max());
        }
    }
}
