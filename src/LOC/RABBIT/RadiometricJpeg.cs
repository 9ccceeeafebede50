/*
 * Pulls the FLIR payload out of a JPEG's APP1 segments, joins the parts in index order into one
 * FFF buffer, and walks that buffer's record directory to fill the thermal pixels, the embedded
 * visible bytes and the calibration constants. Read scans the JPEG and calls ReadFFF once on the
 * joined buffer. Field cuts every multi-byte value and flips it when big-endian. Temperature works
 * from the constants ReadFFF stored, so it needs a type 0x20 record to have been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LOC.RABBIT
{
    /// <summary>
    /// The FLIR data of a radiometric JPEG: the FFF file split over the APP1 "FLIR" segments,
    /// with the raw thermal image, the Planck constants and the embedded visible JPEG.
    /// </summary>
    internal class RadiometricJpeg
    {
        public GrayImage Thermal;
        public byte[] Visible;
        public double Emissivity, ReflectedTemperature, PlanckR1, PlanckR2, PlanckB, PlanckF, PlanckO;

        /// <summary>
        /// Reads a radiometric JPEG; null when the JPEG holds no FLIR segment.
        /// </summary>
        public static RadiometricJpeg Read(string path)
        {
            byte[] jpeg = File.ReadAllBytes(path);
            var segments = new SortedDictionary<int, byte[]>();
            // Starts past the two SOI bytes; each pass reads a marker and its two-byte big-endian
            // length, which counts the length bytes but not the marker.
            int at = 2;
            // Stops at the start-of-scan marker 0xDA, at a byte that is not 0xFF, or when under
            // four bytes remain, so only header segments are read.
            while (at + 4 <= jpeg.Length && jpeg[at] == 0xFF && jpeg[at + 1] != 0xDA)
            {
                int length = jpeg[at + 2] << 8 | jpeg[at + 3];
                if (jpeg[at + 1] == 0xE1 && length >= 10 && jpeg[at + 4] == 'F' && jpeg[at + 5] == 'L' && jpeg[at + 6] == 'I' && jpeg[at + 7] == 'R' && jpeg[at + 8] == 0)
                {
                    // Byte 10 is the part index; SortedDictionary keeps parts in index order, and
                    // a repeated index overwrites the earlier part. The payload is length - 10
                    // bytes from offset 12, so a length of 100 yields 90 bytes.
                    segments[jpeg[at + 10]] = jpeg.Skip(at + 12).Take(length - 10).ToArray();
                }
                at += 2 + length;
            }
            if (segments.Count == 0)
            {
                return null;
            }
            var flir = new RadiometricJpeg();
            flir.ReadFFF(segments.Values.SelectMany(s => s).ToArray());
            return flir;
        }

        private void ReadFFF(byte[] fff)
        {
            // These bytes, reversed, equal 100,0,0,0 only when stored as 0,0,0,100, which marks
            // the directory fields as big-endian.
            bool big = Field(fff, 0x14, 4, true).SequenceEqual(new byte[] { 100, 0, 0, 0 });
            int directory = BitConverter.ToInt32(Field(fff, 0x18, 4, big), 0);
            int entries = BitConverter.ToInt32(Field(fff, 0x1C, 4, big), 0);
            for (int e = 0; e < entries; e++)
            {
                // Entries are 0x20 bytes apart, with the type at 0, the record offset at 0x0C and
                // its length at 0x10.
                int entry = directory + e * 0x20;
                int type = BitConverter.ToInt16(Field(fff, entry, 2, big), 0);
                int offset = BitConverter.ToInt32(Field(fff, entry + 0x0C, 4, big), 0);
                int length = BitConverter.ToInt32(Field(fff, entry + 0x10, 4, big), 0);
                if (type == 0)
                {
                    continue;
                }
                byte[] record = new byte[length];
                Array.Copy(fff, offset, record, 0, length);
                // Each record has its own byte order: leading bytes 0x00,0x02 read little-endian
                // as 0x0200 and mark it big-endian.
                bool recordBig = BitConverter.ToUInt16(record, 0) == 0x0200;
                if (type == 0x01)
                {
                    int width = BitConverter.ToInt16(Field(record, 0x02, 2, recordBig), 0);
                    int height = BitConverter.ToInt16(Field(record, 0x04, 2, recordBig), 0);
                    Thermal = new GrayImage(width, height, 16);
                    for (int i = 0; i < width * height; i++)
                    {
                        Thermal.Pixels[i] = BitConverter.ToUInt16(Field(record, 0x20 + 2 * i, 2, recordBig), 0);
                    }
                }
                else if (type == 0x0E)
                {
                    Visible = record.Skip(0x20).ToArray();
                }
                else if (type == 0x20)
                {
                    Emissivity = BitConverter.ToSingle(Field(record, 0x20, 4, recordBig), 0);
                    ReflectedTemperature = BitConverter.ToSingle(Field(record, 0x28, 4, recordBig), 0);
                    PlanckR1 = BitConverter.ToSingle(Field(record, 0x58, 4, recordBig), 0);
                    PlanckB = BitConverter.ToSingle(Field(record, 0x5C, 4, recordBig), 0);
                    PlanckF = BitConverter.ToSingle(Field(record, 0x60, 4, recordBig), 0);
                    // Unlike the other constants, which are 32-bit floats, PlanckO is stored as a
                    // 32-bit integer.
                    PlanckO = BitConverter.ToInt32(Field(record, 0x308, 4, recordBig), 0);
                    PlanckR2 = BitConverter.ToSingle(Field(record, 0x30C, 4, recordBig), 0);
                }
            }
        }

        /// <summary>
        /// Temperature in deg C of a raw thermal value, by the camera's Planck constants.
        /// </summary>
        public double Temperature(double raw)
        {
            // The raw signal a surface at ReflectedTemperature would give; that value must be on
            // the kelvin scale the last line converts from.
            double reflected = PlanckR1 / (PlanckR2 * (Math.Exp(PlanckB / ReflectedTemperature) - PlanckF)) - PlanckO;
            // Removes the reflected share, (1 - emissivity) of it, then scales by the emissivity;
            // with emissivity 1 the raw value passes unchanged.
            double obj = (raw - (1 - Emissivity) * reflected) / Emissivity;
            return PlanckB / Math.Log(PlanckR1 / (PlanckR2 * (obj + PlanckO)) + PlanckF) - 273.15;
        }

        /// <summary>
        /// The bytes of a field in little-endian order, for BitConverter.
        /// </summary>
        private static byte[] Field(byte[] data, int at, int size, bool big)
        {
            byte[] field = new byte[size];
            Array.Copy(data, at, field, 0, size);
            if (big)
            {
                Array.Reverse(field);
            }
            return field;
        }
    }
}
