using System;
using System.Collections.Generic;
using System.Linq;
using LOC.RABBIT;
using Xunit;

namespace Tests
{
    public class EPTTests
    {
        private static readonly double[] Known = { 1.01, 0.02, 0.015, -0.01, 0.99, -0.02, 0.01, -0.005, 0.01, 0, 0, 0.002, 0 };

        private static List<double[]> Matches(int count, double outliers)
        {
            var random = new Random(7);
            var matches = new List<double[]>();
            for (int i = 0; i < count; i++)
            {
                double x = random.NextDouble() * 2 - 1, y = random.NextDouble() * 1.5 - 0.75;
                EPT.Map(Known, x, y, out double xs, out double ys);
                if (i < count * outliers)
                {
                    xs += 0.2 + random.NextDouble() * 0.3;
                    ys -= 0.2 + random.NextDouble() * 0.3;
                }
                matches.Add(new[] { x, y, xs, ys });
            }
            return matches;
        }

        [Fact]
        public void FitGivesTheCoefficientsBackAndDropsTheOutliers()
        {
            ReportInfo report = EPT.Fit(Matches(200, 0.2), 640, "Mica1.tif");

            for (int i = 0; i < 13; i++)
            {
                Assert.Equal(Known[i], report.Coefs[i], 6);
            }
            Assert.Equal(160, report.Matches);
            Assert.True(report.RMSE < 1e-6);
        }

        [Fact]
        public void TooFewMatchesThrow()
        {
            var error = Assert.Throws<InvalidOperationException>(() => EPT.Fit(Matches(12, 0), 640, "Mica2.tif"));
            Assert.Contains("Mica2.tif", error.Message);
        }
    }
}
