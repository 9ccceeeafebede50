using System;
using System.IO;
using System.Linq;
using System.Text;
using LOC.RABBIT;
using Xunit;

namespace Tests
{
    public class MCAConverterTests
    {
        [Fact]
        public void RawFilesBecomeSixteenBitTiffsWithTheSameSamples()
        {
            string folder = TestData.NewFolder();
            string save = TestData.NewFolder();
            var samples = new ushort[2][];
            for (int f = 0; f < 2; f++)
            {
                int columns = 5 + f, rows = 3;
                samples[f] = new ushort[columns * rows];
                var raw = new MemoryStream();
                var writer = new BinaryWriter(raw);
                writer.Write(columns * rows * 2);
                writer.Write((byte)10);
                writer.Write((byte)1);
                writer.Write((ushort)columns);
                writer.Write((ushort)rows);
                for (int i = 0; i < samples[f].Length; i++)
                {
                    samples[f][i] = (ushort)(i * 67 + f * 300);
                    writer.Write(samples[f][i]);
                }
                writer.Write(Encoding.ASCII.GetBytes("$GPGGA,000000,2400.0000,N,12100.0000,E"));
                writer.Write(Encoding.ASCII.GetBytes("Exposure 1000 us".PadRight(28)));
                File.WriteAllBytes(Path.Combine(folder, "TTC" + f + ".RAW"), raw.ToArray());
            }

            new MCAConverter(new DirectoryInfo(folder).GetFiles("*.RAW"), save).Convert();

            for (int f = 0; f < 2; f++)
            {
                float[] pixels = TestData.ReadTiff(Path.Combine(save, "TTC" + f + ".tif"), 16, out int width, out int height);
                Assert.Equal(5 + f, width);
                Assert.Equal(3, height);
                Assert.Equal(samples[f].Select(v => (float)v), pixels);
            }
        }
    }
}
