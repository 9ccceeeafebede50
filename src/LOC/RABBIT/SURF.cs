/*
 * Finds blob-like points and matches them between two images. Detect normalizes the image into an
 * integral image, builds a box-filter Hessian determinant map per filter size, keeps points that
 * beat all 26 neighbours in the middle layers, refines their position with a parabola, keeps the
 * strongest and describes only those. Box serves both the Hessian and the Haar sums, so each costs
 * four lookups at any size. Match pairs every slave point with its nearest master descriptor and
 * keeps the pair only if it passes the distance-ratio test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LOC.RABBIT
{
    /// <summary>
    /// A feature point: its pixel position, scale and its upright SURF descriptor (64 values, unit length).
    /// </summary>
    internal class FeaturePoint
    {
        public double X;
        public double Y;
        public double Scale;
        public float[] Descriptor;
    }

    /// <summary>
    /// N-SURF: Fast-Hessian feature points on the min..max scaled gray image and upright SURF
    /// descriptors, and the matching of a slave band's points to the master's by the distance ratio.
    /// </summary>
    internal static class SURF
    {
        /// <summary>
        /// Lobes of 3, 5, 7 and 9 pixels; the outer layers only serve as neighbours for the
        /// extremum test.
        /// </summary>
        private static readonly int[] FilterSizes = { 9, 15, 21, 27 };

        /// <summary>
        /// The strongest feature points of an image, at most count of them.
        /// </summary>
        public static List<FeaturePoint> Detect(GrayImage image, int count)
        {
            int width = image.Width, height = image.Height;
            double[] integral = Integral(image);
            var det = new double[FilterSizes.Length][];
            for (int layer = 0; layer < FilterSizes.Length; layer++)
            {
                det[layer] = new double[width * height];
                // For size 9: lobe 3 and border 4, so dxx uses a 9x5 box and a 3x5 centre.
                int size = FilterSizes[layer], lobe = size / 3, border = size / 2;
                double[] response = det[layer];
                // Rows and columns within border + 1 of the edge stay zero, so their responses
                // never win the extremum test.
                Parallel.For(border + 1, height - border - 1, row =>
                {
                    for (int col = border + 1; col < width - border - 1; col++)
                    {
                        // The whole box minus three times its centre third gives weights +1, -2,
                        // +1 across the three lobes.
                        double dxx = Box(integral, width, height, col - border, row - lobe + 1, size, 2 * lobe - 1)
                            - 3 * Box(integral, width, height, col - lobe / 2, row - lobe + 1, lobe, 2 * lobe - 1);
                        double dyy = Box(integral, width, height, col - lobe + 1, row - border, 2 * lobe - 1, size)
                            - 3 * Box(integral, width, height, col - lobe + 1, row - lobe / 2, 2 * lobe - 1, lobe);
                        // Four lobe x lobe quadrants around a one-pixel cross at the centre:
                        // top-right and bottom-left add, top-left and bottom-right subtract.
                        double dxy = Box(integral, width, height, col + 1, row - lobe, lobe, lobe) + Box(integral, width, height, col - lobe, row + 1, lobe, lobe)
                            - Box(integral, width, height, col - lobe, row - lobe, lobe, lobe) - Box(integral, width, height, col + 1, row + 1, lobe, lobe);
                        double area = size * size;
                        // Dividing by the box area keeps responses comparable across sizes; 0.81
                        // is the 0.9 weight on dxy, squared.
                        response[row * width + col] = dxx / area * (dyy / area) - 0.81 * (dxy / area) * (dxy / area);
                    }
                });
            }

            var found = new List<(double Strength, FeaturePoint Point)>();
            // 27/2 + 2 = 15, so every 3x3 neighbour read by IsMaximum lies where even the largest
            // filter wrote a value.
            int margin = FilterSizes[FilterSizes.Length - 1] / 2 + 2;
            for (int layer = 1; layer < FilterSizes.Length - 1; layer++)
            {
                double[] d = det[layer];
                // Size 15 gives scale 2.0 and size 21 gives 2.8, the sample spacing Describe uses.
                double scale = 1.2 * FilterSizes[layer] / 9;
                for (int row = margin; row < height - margin; row++)
                {
                    for (int col = margin; col < width - margin; col++)
                    {
                        double value = d[row * width + col];
                        // Only a positive determinant, where dxx and dyy share a sign, is taken as
                        // a blob.
                        if (value > 0 && IsMaximum(det, layer, width, col, row, value))
                        {
                            double left = d[row * width + col - 1], right = d[row * width + col + 1];
                            double up = d[(row - 1) * width + col], down = d[(row + 1) * width + col];
                            // Each axis is refined on its own from the left/right and up/down
                            // neighbours, shifting at most half a pixel.
                            found.Add((value, new FeaturePoint()
                            {
                                X = col + Peak(left, value, right),
                                Y = row + Peak(up, value, down),
                                Scale = scale,
                            }));
                        }
                    }
                }
            }

            // Ties keep scan order, as OrderByDescending is stable; a count above the number found
            // keeps them all.
            List<FeaturePoint> points = found.OrderByDescending(f => f.Strength).Take(count).Select(f => f.Point).ToList();
            // Each task writes only its own point, so the descriptors can be filled in parallel.
            Parallel.ForEach(points, point => point.Descriptor = Describe(integral, width, height, point.X, point.Y, point.Scale));
            return points;
        }

        /// <summary>
        /// Each slave point matched to its nearest master point when the nearest distance is below
        /// ratio times the second nearest: pairs of (master, slave).
        /// </summary>
        public static List<(FeaturePoint Master, FeaturePoint Slave)> Match(List<FeaturePoint> master, List<FeaturePoint> slave, float ratio)
        {
            // One slot per slave point, so each parallel iteration writes only its own index.
            var nearest = new int[slave.Count];
            Parallel.For(0, slave.Count, s =>
            {
                double first = double.MaxValue, second = double.MaxValue;
                nearest[s] = -1;
                for (int m = 0; m < master.Count; m++)
                {
                    double distance = 0;
                    // Squared distance; summing stops once it reaches second, as such a master can
                    // become neither nearest nor second nearest.
                    for (int i = 0; i < 64 && distance < second; i++)
                    {
                        double d = slave[s].Descriptor[i] - master[m].Descriptor[i];
                        distance += d * d;
                    }
                    if (distance < first)
                    {
                        second = first;
                        first = distance;
                        nearest[s] = m;
                    }
                    else if (distance < second)
                    {
                        second = distance;
                    }
                }
                // Compared on square roots: ratio 0.8 with first 0.09 and second 0.25 gives 0.3 <
                // 0.4, so the match is kept.
                if (!(Math.Sqrt(first) < ratio * Math.Sqrt(second)))
                {
                    nearest[s] = -1;
                }
            });
            var matches = new List<(FeaturePoint Master, FeaturePoint Slave)>();
            // Collected in slave order; several slaves may share one master point.
            for (int s = 0; s < slave.Count; s++)
            {
                if (nearest[s] >= 0)
                {
                    matches.Add((master[nearest[s]], slave[s]));
                }
            }
            return matches;
        }

        private static bool IsMaximum(double[][] det, int layer, int width, int col, int row, double value)
        {
            for (int l = layer - 1; l <= layer + 1; l++)
            {
                for (int r = row - 1; r <= row + 1; r++)
                {
                    for (int c = col - 1; c <= col + 1; c++)
                    {
                        // Any equal neighbour also rejects, so a flat plateau yields no point.
                        if ((l != layer || r != row || c != col) && det[l][r * width + c] >= value)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The offset of a parabola's top through three neighbouring responses.
        /// </summary>
        private static double Peak(double before, double value, double after)
        {
            // Through (-1, before), (0, value), (1, after) the vertex lies at (before - after) /
            // (2 * curvature); with 1, 3, 2 that is -1 / -6 = 0.17 toward the larger neighbour.
            double curvature = before - 2 * value + after;
            // Non-negative curvature is no peak, so the offset stays 0.
            return curvature < 0 ? Math.Max(-0.5, Math.Min(0.5, (before - after) / (2 * curvature))) : 0;
        }

        /// <summary>
        /// Upright SURF: Haar responses on a 20s window, sums of dx, dy, |dx|, |dy| in 4x4 sub-regions.
        /// </summary>
        private static float[] Describe(double[] integral, int width, int height, double x, double y, double scale)
        {
            var descriptor = new float[64];
            // Haar half-width in pixels: scale 2.8 rounds to 3, a 6-pixel wavelet.
            int haar = Math.Max(1, (int)Math.Round(scale));
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    // A 20x20 grid spaced by scale and centred on the point; at scale 2 the
                    // samples run from -19 to +19 pixels.
                    double u = (i - 9.5) * scale, v = (j - 9.5) * scale;
                    // Gaussian weight with sigma 3.3 * scale, favouring samples near the centre.
                    double weight = Math.Exp(-(u * u + v * v) / (2 * 3.3 * scale * 3.3 * scale));
                    int col = (int)Math.Round(x + u), row = (int)Math.Round(y + v);
                    // dx is the right half minus the left half of a 2*haar square; dy below is the
                    // bottom minus the top.
                    double dx = weight * (Box(integral, width, height, col, row - haar, haar, 2 * haar) - Box(integral, width, height, col - haar, row - haar, haar, 2 * haar));
                    double dy = weight * (Box(integral, width, height, col - haar, row, 2 * haar, haar) - Box(integral, width, height, col - haar, row - haar, 2 * haar, haar));
                    // Each 5x5 block of samples feeds one of 16 sub-regions; i picks the column
                    // block, j the row block, four values per region.
                    int region = 4 * ((j / 5) * 4 + i / 5);
                    descriptor[region] += (float)dx;
                    descriptor[region + 1] += (float)dy;
                    descriptor[region + 2] += (float)Math.Abs(dx);
                    descriptor[region + 3] += (float)Math.Abs(dy);
                }
            }
            float length = (float)Math.Sqrt(descriptor.Sum(d => d * d));
            for (int i = 0; i < 64; i++)
            {
                // The 1e-12 floor keeps a flat patch's zero descriptor from dividing by zero.
                descriptor[i] /= Math.Max(length, 1e-12f);
            }
            return descriptor;
        }

        /// <summary>
        /// The integral image, (width+1) x (height+1), of the gray image scaled min..max to 0..1.
        /// </summary>
        private static double[] Integral(GrayImage image)
        {
            float min = image.Pixels.Min(), max = image.Pixels.Max();
            // A constant image gets range 1, so every scaled pixel and the whole integral are
            // zero.
            double range = max > min ? max - min : 1;
            var integral = new double[(image.Width + 1) * (image.Height + 1)];
            for (int row = 0; row < image.Height; row++)
            {
                double sum = 0;
                for (int col = 0; col < image.Width; col++)
                {
                    sum += (image.Pixels[row * image.Width + col] - min) / range;
                    // Row 0 and column 0 stay zero; each cell adds this row's running sum to the
                    // cell above.
                    integral[(row + 1) * (image.Width + 1) + col + 1] = integral[row * (image.Width + 1) + col + 1] + sum;
                }
            }
            return integral;
        }

        /// <summary>
        /// The sum of the box of cols x rows pixels from (col, row), clipped to the image.
        /// </summary>
        private static double Box(double[] integral, int width, int height, int col, int row, int cols, int rows)
        {
            // Clipping to 0..width and 0..height makes a box wholly off the image sum to 0 and a
            // partial box count only its inside pixels.
            int c0 = Math.Max(0, Math.Min(width, col)), c1 = Math.Max(0, Math.Min(width, col + cols));
            int r0 = Math.Max(0, Math.Min(height, row)), r1 = Math.Max(0, Math.Min(height, row + rows));
            int stride = width + 1;
            return integral[r1 * stride + c1] - integral[r0 * stride + c1] - integral[r1 * stride + c0] + integral[r0 * stride + c0];
        }
    }
}
