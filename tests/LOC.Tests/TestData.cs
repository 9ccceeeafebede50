using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BitMiracle.LibJpeg;
using BitMiracle.LibTiff.Classic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the tests share: fresh folders, and JPEGs and FLIR radiometric JPEGs built here.
    /// </summary>
    internal static class TestData
    {
        public const float Emissivity = 0.95f, ReflectedTemperature = 293.15f, PlanckR1 = 17096.453f, PlanckR2 = 0.0125f, PlanckB = 1428f, PlanckF = 1f;
        public const int PlanckO = -342;

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rabbit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A smooth random texture, -1..1, that can be read at any point: a sum of waves of
        /// 8 to 40 pixels.
        /// </summary>
        public static Func<double, double, double> Texture(int seed)
        {
            var random = new Random(seed);
            var waves = Enumerable.Range(0, 60).Select(i =>
            {
                double angle = random.NextDouble() * Math.PI, frequency = 2 * Math.PI / (8 + 32 * random.NextDouble());
                return (Kx: frequency * Math.Cos(angle), Ky: frequency * Math.Sin(angle), Phase: random.NextDouble() * 2 * Math.PI);
            }).ToArray();
            // Dividing the 60-wave sum by 4 and applying Tanh keeps the result smooth and strictly
            // inside -1..1.
            return (x, y) => Math.Tanh(waves.Sum(w => Math.Sin(w.Kx * x + w.Ky * y + w.Phase)) / 4);
        }

        /// <summary>
        /// A gray JPEG of gray(col, row), 0..255.
        /// </summary>
        public static byte[] Jpeg(int width, int height, Func<int, int, double> gray)
        {
            var rows = new SampleRow[height];
            for (int row = 0; row < height; row++)
            {
                byte[] line = Enumerable.Range(0, width).Select(col => (byte)Math.Max(0, Math.Min(255, Math.Round(gray(col, row))))).ToArray();
                rows[row] = new SampleRow(line, width, 8, 1);
            }
            using (var image = new JpegImage(rows, Colorspace.Grayscale))
            {
                var stream = new MemoryStream();
                image.WriteJpeg(stream, new CompressionParameters() { Quality = 95 });
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A radiometric JPEG: a small JPEG whose APP1 FLIR segments hold, split in two, an FFF
        /// (big-endian header) with little-endian RawData, CameraInfo and EmbeddedImage records.
        /// </summary>
        public static byte[] RadiometricJpeg(int width, int height, ushort[] raw, byte[] visible)
        {
            // Nothing checks raw.Length against width * height.
            var rawData = new byte[0x20 + 2 * raw.Length];
            Put(rawData, 0, BitConverter.GetBytes((short)2), BitConverter.GetBytes((short)width), BitConverter.GetBytes((short)height));
            // BitConverter and BlockCopy use host byte order, so the records come out
            // little-endian only on little-endian hosts.
            Buffer.BlockCopy(raw, 0, rawData, 0x20, 2 * raw.Length);
            var camera = new byte[0x310];
            Put(camera, 0, BitConverter.GetBytes((short)2));
            Put(camera, 0x20, BitConverter.GetBytes(Emissivity));
            Put(camera, 0x28, BitConverter.GetBytes(ReflectedTemperature));
            Put(camera, 0x58, BitConverter.GetBytes(PlanckR1), BitConverter.GetBytes(PlanckB), BitConverter.GetBytes(PlanckF));
            // PlanckO and PlanckR2 fill 0x308..0x30F, which is exactly the end of the 0x310
            // buffer.
            Put(camera, 0x308, BitConverter.GetBytes(PlanckO), BitConverter.GetBytes(PlanckR2));
            var embedded = new byte[0x20 + visible.Length];
            Put(embedded, 0, BitConverter.GetBytes((short)2));
            Put(embedded, 0x20, visible);

            var records = new[] { (Type: 0x01, Data: rawData), (Type: 0x20, Data: camera), (Type: 0x0E, Data: embedded) };
            // The layout is a 0x40 header, then a 0x20 index entry per record, then the record
            // data; with three records the data starts at 0xA0.
            var fff = new byte[0x40 + 0x20 * records.Length + records.Sum(r => r.Data.Length)];
            Put(fff, 0, new byte[] { (byte)'F', (byte)'F', (byte)'F', 0 });
            // From 0x14 the header holds, big-endian, 100, the index offset 0x40 and the record
            // count.
            Put(fff, 0x14, Big(100), Big(0x40), Big(records.Length));
            int offset = 0x40 + 0x20 * records.Length;
            for (int r = 0; r < records.Length; r++)
            {
                Put(fff, 0x40 + 0x20 * r, new byte[] { 0, (byte)records[r].Type });
                // Each index entry keeps the data offset at +0x0C and the length at +0x10.
                Put(fff, 0x40 + 0x20 * r + 0x0C, Big(offset), Big(records[r].Data.Length));
                Put(fff, offset, records[r].Data);
                offset += records[r].Data.Length;
            }

            var file = new List<byte> { 0xFF, 0xD8 };
            // With an odd length, the second part gets the extra byte.
            int half = fff.Length / 2;
            foreach (var (number, part) in new[] { (0, fff.Take(half)), (1, fff.Skip(half)) })
            {
                // After "FLIR\0", the only byte that changes is this part's number, 0 or 1.
                byte[] payload = new byte[] { (byte)'F', (byte)'L', (byte)'I', (byte)'R', 0, 1, (byte)number, 1 }.Concat(part).ToArray();
                // The APP1 length is big-endian and counts its own two bytes, so it is the payload
                // length plus 2.
                file.AddRange(new byte[] { 0xFF, 0xE1, (byte)((payload.Length + 2) >> 8), (byte)(payload.Length + 2) });
                file.AddRange(payload);
            }
            // Skip(2) drops the second JPEG's FFD8 start marker, so the file has one start marker
            // and the FLIR segments come right after it.
            file.AddRange(Jpeg(8, 8, (col, row) => 128).Skip(2));
            return file.ToArray();
        }

        /// <summary>
        /// The first page of a TIFF, read with LibTiff; its depth must be bits.
        /// </summary>
        public static float[] ReadTiff(string path, int bits, out int width, out int height)
        {
            using (Tiff tiff = Tiff.Open(path, "r"))
            {
                Assert.Equal(bits, tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
                width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                byte[] line = new byte[tiff.ScanlineSize()];
                var pixels = new float[width * height];
                for (int row = 0; row < height; row++)
                {
                    tiff.ReadScanline(line, row);
                    for (int col = 0; col < width; col++)
                    {
                        // This assumes one sample per pixel.
                        pixels[row * width + col] = bits == 32 ? BitConverter.ToSingle(line, 4 * col) : bits == 16 ? BitConverter.ToUInt16(line, 2 * col) : line[col];
                    }
                }
                return pixels;
            }
        }

        private static byte[] Big(int value)
        {
            return BitConverter.GetBytes(value).Reverse().ToArray();
        }

        private static void Put(byte[] target, int at, params byte[][] fields)
        {
            foreach (byte[] field in fields)
            {
                Buffer.BlockCopy(field, 0, target, at, field.Length);
                at += field.Length;
            }
        }
    }
}
