using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alea;

namespace LOC.RABBIT
{
    /// <summary>
    /// The extended projective transform: 8 projective and 5 lens distortion coefficients
    /// (A1 A2 A3 B1 B2 B3 C1 C2 K1 K2 K3 P1 P2) that map a master point to its slave point,
    /// both in normalized coordinates x = (col - W/2)/s, y = (row - H/2)/s, s = max(W, H)/2.
    /// </summary>
    internal static class EPT
    {
        /// <summary>
        /// The limit is in slave pixels. Fit divides it by the scale, so 3 px at scale 640 gives
        /// about 0.0047.
        /// </summary>
        private const double Threshold = 3;     // inlier limit in slave pixels
        private const int Draws = 500;

        public static double Scale(int width, int height)
        {
            // e.g. 1280 x 960 gives 640, so x spans -1..1 and y spans -0.75..0.75.
            return Math.Max(width, height) / 2.0;
        }

        public static void Map(double[] c, double x, double y, out double xs, out double ys)
        {
            // c[0..5] are A and B, c[6..7] are C, c[8..10] radial, c[11..12] tangential. With c[0]
            // = c[4] = 1 and the rest 0, the map is the identity.
            double d = c[6] * x + c[7] * y + 1, r2 = x * x + y * y;
            double k = c[8] * r2 + c[9] * r2 * r2 + c[10] * r2 * r2 * r2;
            xs = (c[0] * x + c[1] * y + c[2]) / d + x * k + c[11] * (r2 + 2 * x * x) + 2 * c[12] * x * y;
            ys = (c[3] * x + c[4] * y + c[5]) / d + y * k + c[12] * (r2 + 2 * y * y) + 2 * c[11] * x * y;
        }

        /// <summary>
        /// The robust fit of matches (master x, y; slave x, y; normalized): RANSAC of the projective
        /// part, all 13 by Gauss-Newton on its inliers, then once more on the matches the EPT keeps.
        /// scale converts slave coordinates to pixels.
        /// </summary>
        public static ReportInfo Fit(IList<double[]> matches, double scale, string band)
        {
            // A fixed seed makes the same matches give the same fit on every run.
            var random = new Random(1);
            double limit = Threshold / scale;
            double[] best = null;
            int bestCount = -1;
            // Fewer than 4 matches means no draw is made, best stays null, and the throw below
            // follows.
            for (int draw = 0; draw < Draws && matches.Count >= 4; draw++)
            {
                var sample = new List<double[]>();
                // Four distinct entries are the fewest that fix the 8 projective coefficients.
                while (sample.Count < 4)
                {
                    double[] match = matches[random.Next(matches.Count)];
                    if (!sample.Contains(match))
                    {
                        sample.Add(match);
                    }
                }
                double[] coefs = Solve(sample, new double[13], 8);
                // A singular sample scores no inliers.
                int count = coefs == null ? 0 : matches.Count(m => Residual(coefs, m) < limit);
                if (count > bestCount)
                {
                    best = coefs;
                    bestCount = count;
                }
            }
            if (best == null)
            {
                throw new InvalidOperationException("Too few matches to register band " + band);
            }
            // Refit on the RANSAC inliers, then choose the inliers again under the refined EPT and
            // refit once more.
            double[] ept = GaussNewton(Inliers(best, matches, limit, band), best);
            List<double[]> kept = Inliers(ept, matches, limit, band);
            ept = GaussNewton(kept, ept);
            // RMSE is given in slave pixels: the normalized residual times scale.
            return new ReportInfo()
            {
                Coefs = ept,
                Matches = kept.Count,
                RMSE = Math.Sqrt(kept.Average(m => Residual(ept, m) * Residual(ept, m))) * scale,
                FileName = band,
            };
        }

        /// <summary>
        /// The slave image on the master grid (width x height) through the EPT: bilinear,
        /// 0 outside the slave; rows on the GPU loop when isGPU, else in parallel on the CPU.
        /// </summary>
        public static GrayImage Resample(GrayImage slave, double[] coefs, int width, int height, bool isGPU)
        {
            // The result keeps the slave's bit depth.
            var result = new GrayImage(width, height, slave.Bits);
            double masterScale = Scale(width, height), slaveScale = Scale(slave.Width, slave.Height);
            Action<int> row = r =>
            {
                for (int col = 0; col < width; col++)
                {
                    // Master pixel to normalized master, mapped to normalized slave, then back to
                    // slave pixels.
                    Map(coefs, (col - width / 2.0) / masterScale, (r - height / 2.0) / masterScale, out double xs, out double ys);
                    result.Pixels[r * width + col] = Bilinear(slave, xs * slaveScale + slave.Width / 2.0, ys * slaveScale + slave.Height / 2.0);
                }
            };
            Rows(height, isGPU, row);
            return result;
        }

        /// <summary>
        /// Runs row for every row: on the GPU loop when isGPU, else in parallel on the CPU.
        /// </summary>
        public static void Rows(int height, bool isGPU, Action<int> row)
        {
            if (isGPU)
            {
                Alea.Parallel.GpuExtension.For(Gpu.Default, 0, height, row);
            }
            else
            {
                Parallel.For(0, height, row);
            }
        }

        /// <summary>
        /// The image at a pixel position, bilinear; 0 outside it.
        /// </summary>
        public static float Bilinear(GrayImage image, double col, double row)
        {
            // Written as a negation so that NaN positions also return 0.
            if (!(col >= 0 && row >= 0 && col <= image.Width - 1 && row <= image.Height - 1))
            {
                return 0;
            }
            // Clamping keeps i+1 and the next row in range on the last column and row. With width
            // 100 and col 99, c is 98 and u is 1. Needs width and height of at least 2.
            int c = Math.Min((int)col, image.Width - 2), r = Math.Min((int)row, image.Height - 2);
            double u = col - c, v = row - r;
            int i = r * image.Width + c;
            return (float)((1 - v) * ((1 - u) * image.Pixels[i] + u * image.Pixels[i + 1]) + v * ((1 - u) * image.Pixels[i + image.Width] + u * image.Pixels[i + image.Width + 1]));
        }

        private static double Residual(double[] coefs, double[] match)
        {
            Map(coefs, match[0], match[1], out double xs, out double ys);
            // Euclidean distance in normalized slave units.
            return Math.Sqrt((xs - match[2]) * (xs - match[2]) + (ys - match[3]) * (ys - match[3]));
        }

        private static List<double[]> Inliers(double[] coefs, IList<double[]> matches, double limit, string band)
        {
            List<double[]> inliers = matches.Where(m => Residual(coefs, m) < limit).ToList();
            // Fewer than 13 points cannot fix all 13 coefficients.
            if (inliers.Count < 13)
            {
                throw new InvalidOperationException("Too few matches (" + inliers.Count + ") to register band " + band);
            }
            return inliers;
        }

        private static double[] GaussNewton(List<double[]> matches, double[] start)
        {
            // Works on a copy, so start is left unchanged.
            double[] coefs = (double[])start.Clone();
            // At most 10 steps. It stops on a singular system or once every step entry is below
            // 1e-12.
            for (int iteration = 0; iteration < 10; iteration++)
            {
                double[] step = Solve(matches, coefs, 13);
                if (step == null)
                {
                    break;
                }
                for (int i = 0; i < 13; i++)
                {
                    coefs[i] += step[i];
                }
                if (step.Max(Math.Abs) < 1e-12)
                {
                    break;
                }
            }
            return coefs;
        }

        /// <summary>
        /// One least squares step from coefs on the first n coefficients: with n = 8 the projective
        /// part alone (C1, C2 linearised, the others 0), with n = 13 the Gauss-Newton step of all.
        /// Returns the new projective coefficients (n = 8) or the step (n = 13); null when singular.
        /// </summary>
        private static double[] Solve(List<double[]> matches, double[] coefs, int n)
        {
            // Augmented normal matrix n x (n+1), with the right side in column n.
            var normal = new double[n, n + 1];
            foreach (double[] m in matches)
            {
                double x = m[0], y = m[1], r2 = x * x + y * y;
                Map(coefs, x, y, out double xs, out double ys);
                double d = coefs[6] * x + coefs[7] * y + 1;
                double u = (coefs[0] * x + coefs[1] * y + coefs[2]) / d, v = (coefs[3] * x + coefs[4] * y + coefs[5]) / d;
                double[] rowX, rowY;
                if (n == 8)
                {
                    // The projective equation multiplied out: xs(C1x + C2y + 1) = A1x + A2y + A3.
                    // This makes it linear in all 8, with xs on the right side.
                    rowX = new[] { x, y, 1, 0, 0, 0, -x * m[2], -y * m[2], m[2] };
                    rowY = new[] { 0, 0, 0, x, y, 1, -x * m[3], -y * m[3], m[3] };
                }
                else
                {
                    // The partial derivatives of Map in each coefficient, then the residual as the
                    // right side.
                    rowX = new[] { x / d, y / d, 1 / d, 0, 0, 0, -u * x / d, -u * y / d, x * r2, x * r2 * r2, x * r2 * r2 * r2, r2 + 2 * x * x, 2 * x * y, m[2] - xs };
                    rowY = new[] { 0, 0, 0, x / d, y / d, 1 / d, -v * x / d, -v * y / d, y * r2, y * r2 * r2, y * r2 * r2 * r2, 2 * x * y, r2 + 2 * y * y, m[3] - ys };
                }
                foreach (double[] row in new[] { rowX, rowY })
                {
                    for (int i = 0; i < n; i++)
                    {
                        for (int j = 0; j <= n; j++)
                        {
                            // With j up to n, one pass builds both A^T A and A^T b.
                            normal[i, j] += row[i] * row[j];
                        }
                    }
                }
            }
            double[] solution = Gauss(normal, n);
            if (solution == null || n == 13)
            {
                return solution;
            }
            var result = new double[13];
            // Padding with zeros gives no lens distortion to the RANSAC candidate.
            Array.Copy(solution, result, 8);
            return result;
        }

        /// <summary>
        /// Solves the n x n system in normal (right side in column n) by elimination with partial pivoting.
        /// </summary>
        private static double[] Gauss(double[,] a, int n)
        {
            for (int k = 0; k < n; k++)
            {
                int pivot = k;
                for (int i = k + 1; i < n; i++)
                {
                    if (Math.Abs(a[i, k]) > Math.Abs(a[pivot, k]))
                    {
                        pivot = i;
                    }
                }
                // A pivot below 1e-15 is treated as singular.
                if (Math.Abs(a[pivot, k]) < 1e-15)
                {
                    return null;
                }
                for (int j = 0; j <= n; j++)
                {
                    double t = a[k, j];
                    a[k, j] = a[pivot, j];
                    a[pivot, j] = t;
                }
                for (int i = k + 1; i < n; i++)
                {
                    double f = a[i, k] / a[k, k];
                    for (int j = k; j <= n; j++)
                    {
                        a[i, j] -= f * a[k, j];
                    }
                }
            }
            var x = new double[n];
            for (int i = n - 1; i >= 0; i--)
            {
                double sum = a[i, n];
                for (int j = i + 1; j < n; j++)
                {
                    sum -= a[i, j] * x[j];
                }
                x[i] = sum / a[i, i];
            }
            return x;
        }
    }
}
