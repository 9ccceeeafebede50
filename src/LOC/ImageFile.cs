/*
 * Converts between gray images held as float samples and image files: ReadTiff and DecodeJpeg fill
 * a GrayImage row by row, and WriteTiff turns one or more GrayImage objects into TIFF pages.
 * GrayImage is the shared carrier, with Pixels row-major and Bits deciding how each page is
 * encoded. Reading keeps raw values unscaled, so a 16-bit TIFF yields values up to 65535 and a
 * JPEG up to 255.
 */
using System;
using System.IO;
using BitMiracle.LibJpeg;
using BitMiracle.LibTiff.Classic;

namespace LOC
{
    /// <summary>
    /// A one-band image: samples row by row, and the depth (8, 16 or 32 = float) it is written in.
    /// </summary>
    internal class GrayImage
    {
        public int Width;
        public int Height;
        public int Bits;
        public float[] Pixels;

        public GrayImage(int width, int height, int bits)
        {
            Width = width;
            Height = height;
            Bits = bits;
            // Row-major: sample (row, col) sits at row * width + col, so col 3 of row 2 in a
            // 10-wide image is index 23.
            Pixels = new float[width * height];
        }
    }

    /// <summary>
    /// Reads and writes the image files of RABBIT: gray TIFFs (LibTiff.NET) and JPEGs (LibJpeg.NET).
    /// </summary>
    internal static class ImageFile
    {
        /// <summary>
        /// The first page of a TIFF as gray, 8 or 16 bit.
        /// </summary>
        public static GrayImage ReadTiff(string path)
        {
            using (Tiff tiff = Tiff.Open(path, "r"))
            {
                // A null from Tiff.Open means the file could not be opened; it surfaces as an
                // IOException naming the path.
                if (tiff == null)
                {
                    throw new IOException("Cannot read the TIFF " + path);
                }
                int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int bits = tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                var image = new GrayImage(width, height, bits);
                byte[] line = new byte[tiff.ScanlineSize()];
                for (int row = 0; row < height; row++)
                {
                    tiff.ReadScanline(line, row);
                    for (int col = 0; col < width; col++)
                    {
                        // Depth 16 reads two bytes per column with BitConverter, in the machine's
                        // byte order; every other depth reads one byte per column. Values stay
                        // raw: a 16-bit sample of 40000 becomes 40000f.
                        image.Pixels[row * width + col] = bits == 16 ? BitConverter.ToUInt16(line, 2 * col) : line[col];
                    }
                }
                return image;
            }
        }

        /// <summary>
        /// A JPEG decoded to 8-bit gray (colour by its luminance).
        /// </summary>
        public static GrayImage DecodeJpeg(byte[] data)
        {
            using (var jpeg = new JpegImage(new MemoryStream(data)))
            {
                int components = jpeg.ComponentsPerSample;
                var image = new GrayImage(jpeg.Width, jpeg.Height, 8);
                for (int row = 0; row < jpeg.Height; row++)
                {
                    byte[] line = jpeg.GetRow(row).ToBytes();
                    for (int col = 0; col < jpeg.Width; col++)
                    {
                        int i = col * components;
                        // Under 3 components the first byte is taken as is; otherwise the luma
                        // weights, which sum to 1, mix R, G and B, so (100, 200, 50) gives 29.9 +
                        // 117.4 + 5.7 = 153.
                        image.Pixels[row * jpeg.Width + col] = components < 3 ? line[i] : 0.299f * line[i] + 0.587f * line[i + 1] + 0.114f * line[i + 2];
                    }
                }
                return image;
            }
        }

        /// <summary>
        /// Writes one page a image, each in its own depth: 8 or 16 bit rounded and clamped, 32 as float.
        /// </summary>
        public static void WriteTiff(string path, params GrayImage[] pages)
        {
            using (Tiff tiff = Tiff.Open(path, "w"))
            {
                for (int page = 0; page < pages.Length; page++)
                {
                    GrayImage image = pages[page];
                    int bytes = image.Bits / 8;
                    tiff.SetField(TiffTag.IMAGEWIDTH, image.Width);
                    tiff.SetField(TiffTag.IMAGELENGTH, image.Height);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, image.Bits);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.SAMPLEFORMAT, image.Bits == 32 ? SampleFormat.IEEEFP : SampleFormat.UINT);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, image.Height);
                    // Page tags are written only when there are several pages; PAGENUMBER gets the
                    // zero-based index and the page count, so the second of three pages is (1, 3).
                    if (pages.Length > 1)
                    {
                        tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                        tiff.SetField(TiffTag.PAGENUMBER, page, pages.Length);
                    }
                    byte[] line = new byte[image.Width * bytes];
                    for (int row = 0; row < image.Height; row++)
                    {
                        for (int col = 0; col < image.Width; col++)
                        {
                            float value = image.Pixels[row * image.Width + col];
                            if (image.Bits == 32)
                            {
                                Buffer.BlockCopy(BitConverter.GetBytes(value), 0, line, 4 * col, 4);
                                continue;
                            }
                            // Rounds and clamps to 0..2^Bits-1: with 8 bits, 300.4 becomes 255 and
                            // -3 becomes 0; with 16 bits, 1234.6 becomes 1235.
                            int sample = (int)Math.Max(0, Math.Min((1 << image.Bits) - 1, Math.Round(value)));
                            // Low byte first, then for 16 bits the high byte, so 1235 is written
                            // as 0xD3, 0x04.
                            line[bytes * col] = (byte)sample;
                            if (bytes == 2)
                            {
                                line[2 * col + 1] = (byte)(sample >> 8);
                            }
                        }
                        tiff.WriteScanline(line, row);
                    }
                    // WriteDirectory closes this page so that the next iteration's tags start a
                    // new one.
                    tiff.WriteDirectory();
                }
            }
        }
    }
}
