/*
 * Runs the FLIM jobs end to end on synthetic data built once per class in a temporary directory: a
 * 256x256x256 .sdt of Poisson decays with four cells over a background, and two 1024x1024 TIFFs of
 * the same cells. The tests check the lifetime map and its histogram, a curve fit at one pixel,
 * the chi-square range, segmentation with and without seeds, and the FRET table with its linear
 * fit. Static fields carry the loaded data between tests, and the lifetime map is computed on
 * first use and then reused. The working directory points at the temp directory for the whole
 * class.
 */
namespace AlgorithmTests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using Algorithms;
    using Algorithms.Controls;
    using DataIO;
    using Datamodels;
    using im3light;
    using mylib;

    /// <summary>
    /// The FLIM jobs as the settings controls call them, on a synthetic .sdt (ex-Gaussian decays, mu 3 ns,
    /// sigma 0.15 ns, lifetime per cell) and CFP/YFP TIFFs of 1024x1024 that show the same cells.
    /// </summary>
    [TestClass]
    public class FlimJobsTest
    {
        /// <summary>
        /// Width of one time bin in ns; ExGaussian evaluates bin t at t * DeltaT, so 256 bins span
        /// about 25 ns.
        /// </summary>
        private const float DeltaT = 0.0976563f;

        /// <summary>Cell: centre and radius in SDT pixels, lifetime (ns), counts per pixel, CFP and YFP grey levels.</summary>
        private class Cell
        {
            public int X, Y, R;
            public double Tau, Counts;
            public float Cfp, Yfp;
        }

        /// <summary>
        /// Two lifetimes, 2.0 and 2.8 ns, paired with YFP/CFP ratios of 2 and 0.5, which fixes the
        /// line checked in the FRET test.
        /// </summary>
        private static readonly Cell[] Cells =
        {
            new Cell { X = 60, Y = 60, R = 7, Tau = 2.0, Counts = 30000, Cfp = 80, Yfp = 160 },
            new Cell { X = 190, Y = 70, R = 7, Tau = 2.8, Counts = 26000, Cfp = 160, Yfp = 80 },
            new Cell { X = 80, Y = 180, R = 7, Tau = 2.8, Counts = 34000, Cfp = 150, Yfp = 75 },
            new Cell { X = 200, Y = 190, R = 7, Tau = 2.0, Counts = 28000, Cfp = 90, Yfp = 180 },
        };

        /// <summary>
        /// Shared by all tests and set in MakeData, except lifetimeData, which LifetimeMap fills on
        /// its first call.
        /// </summary>
        private static string dir;
        private static string oldDir;
        private static SDTData sdt;
        private static FretDataSet fretData;
        private static LifetimeData lifetimeData;

        [ClassInitialize]
        public static void MakeData(TestContext context)
        {
            // A GUID-named folder keeps each run's files apart.
            dir = Path.Combine(Path.GetTempPath(), "flimjobs_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // ComputeLifetimeLUT writes hist.log into the working directory
            oldDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;

            string sdtFile = Path.Combine(dir, "cells_100s.sdt");
            // Seed 1 for the decays; the TIFFs use seeds 2 and 3 so their noise differs.
            WriteSdt(sdtFile, Cells, 1);
            sdt = SDTDataLoader.GetSDTData(sdtFile);
            string cfpFile = Path.Combine(dir, "cells_ch00.tif");
            string yfpFile = Path.Combine(dir, "cells_ch01.tif");
            WriteTiff(cfpFile, Cells, c => c.Cfp, 2);
            WriteTiff(yfpFile, Cells, c => c.Yfp, 3);
            fretData = new FretDataSet(sdt, new ImageData(cfpFile), new ImageData(yfpFile));
        }

        [ClassCleanup]
        public static void RemoveData()
        {
            // Leaves the temp directory before deleting it, since it is the working directory up
            // to this line.
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        /// <summary>What LifetimeSettingsControl.ProcessOneSet calls, computed once.</summary>
        private static LifetimeData LifetimeMap()
        {
            if (lifetimeData == null)
            {
                // Cached so the 65536-pixel fit runs once for all tests that need the map.
                lifetimeData = FlimAlgorithms.ComputeLifetimeLUT(sdt, new LifetimeSettings(), Utils.Lut.CreateExpLut(-250.0f, 0.1f, 0.1f));
            }
            return lifetimeData;
        }

        /// <summary>What SegmSettingsControl.ProcessOneSet(SDTData, seeds) calls.</summary>
        private static ConnectedComponentSet Segment(SDTData data, List<Point> seeds)
        {
            // Summing each pixel's time bins gives the intensity image that segmentation runs on.
            float[][] zSum = Utils.ComputeZSumFloat(data.Data.Block);
            SegmSettings settings = new SegmSettings();
            settings.Seeds = seeds;
            settings.SegmentationThr *= data.Data.PhotonsPerCount;
            return FlimAlgorithms.Segment(zSum, settings, false);
        }

        private static Cell CellAt(ConnectedComponent cc)
        {
            // The one cell whose centre falls inside the component's bounding box; Single throws
            // if none or more than one does.
            return Cells.Single(c => cc.MinX <= c.X && c.X < cc.MinX + cc.Width && cc.MinY <= c.Y && c.Y < cc.MinY + cc.Height);
        }

        [TestMethod]
        public void LifetimeMapGivesTheLifetimesOfTheCells()
        {
            LifetimeData result = LifetimeMap();

            Assert.AreEqual(256, result.Lifetime.Length);
            Assert.AreEqual(256, result.Lifetime[0].Length);
            foreach (Cell c in Cells)
            {
                List<float> inner = new List<float>();
                // Only a disk of radius R - 2 (5 for R = 7) is sampled, away from the rim where
                // cell counts fall off into the background.
                for (int y = c.Y - c.R + 2; y <= c.Y + c.R - 2; y++)
                    for (int x = c.X - c.R + 2; x <= c.X + c.R - 2; x++)
                        if ((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y) <= (c.R - 2) * (c.R - 2))
                            inner.Add(result.Lifetime[y][x]);
                // Map values are in ps, hence Tau * 1000; the median keeps a few outlying pixels
                // from moving the result.
                Assert.AreEqual(c.Tau * 1000, Statistics.Median(inner.ToArray()), 60, "cell at " + c.X + "," + c.Y);
            }
            // Points between cells, indexed [y][x]: background pixels are expected to stay 0.
            Assert.AreEqual(0, result.Lifetime[128][128]);
            Assert.AreEqual(0, result.Lifetime[5][250]);

            // histogram: two peaks, near 2000 and 2800 ps
            Assert.AreEqual(100, result.LifetimeHistogram.Count);
            // The histogram total must match, within 10, the non-zero map pixels counted in boxes
            // around the cells, so almost no background pixel gets a lifetime.
            Assert.AreEqual(Cells.Sum(c => CountNonZero(result.Lifetime, c)), result.LifetimeHistogram.Values.Sum(), 10);
            float[] middles = result.LifetimeHistogram.Keys.ToArray();
            // 2400 ps splits the two lifetimes; the fullest bin on each side must lie within 60 ps
            // of its cell's value.
            Assert.AreEqual(2000, middles.Where(m => m < 2400).OrderByDescending(m => result.LifetimeHistogram[m]).First(), 60);
            Assert.AreEqual(2800, middles.Where(m => m >= 2400).OrderByDescending(m => result.LifetimeHistogram[m]).First(), 60);
        }

        private static int CountNonZero(float[][] map, Cell c)
        {
            int n = 0;
            // A box of half-width R + 3 around the centre: 21x21 pixels for R = 7, inside the
            // 256-pixel image for every cell.
            for (int y = c.Y - c.R - 3; y <= c.Y + c.R + 3; y++)
                for (int x = c.X - c.R - 3; x <= c.X + c.R + 3; x++)
                    if (map[y][x] != 0)
                        n++;
            return n;
        }

        [TestMethod]
        public void LifetimeCurveAtAPixelFitsItsDecay()
        {
            Cell c = Cells[1];
            LifetimeCurve curve = FlimAlgorithms.ComputeLifetimeCurveLUT(sdt, new LifetimeSettings(), c.X, c.Y,
                Utils.Lut.CreateExpLut(-250.0f, 0.1f, 0.1f));

            Assert.AreEqual(c.Tau * 1000, curve.Lifetime, 100);
            Assert.AreEqual(256, curve.DecayTrace.Length);
            Assert.AreEqual(256, curve.Curve.Length);
            int peak = Array.IndexOf(curve.DecayTrace, curve.DecayTrace.Max());
            // 3.2 / DeltaT is about 32.8, so the peak bin must fall within 3 of it.
            Assert.AreEqual(3.2 / DeltaT, peak, 3);
            // The fitted curve's maximum must be within 5% of the trace's maximum.
            Assert.AreEqual(curve.DecayTrace.Max(), curve.Curve.Max(), 0.05 * curve.DecayTrace.Max());
            // 3x3 box of counts, over PhotonsPerCount
            double counts = 0;
            for (int y = c.Y - 1; y <= c.Y + 1; y++)
                for (int x = c.X - 1; x <= c.X + 1; x++)
                    counts += sdt.Data.Block[y][x].Sum();
            // The trace is the 3x3 box sum scaled down by 100; the totals must agree within 1.
            Assert.AreEqual(counts / 100, curve.DecayTrace.Sum(), 1);
            // Poisson counts / 100: (obs - fit)^2 / obs is about 1/100 a bin
            Assert.AreEqual(0.01, curve.ChiSquareValue, 0.005);
            Assert.AreEqual(256, curve.ChiSquareResiduals.Length);
        }

        [TestMethod]
        public void ChiSquareSumsOnlyTheFittedRange()
        {
            // fitted range: bins 0..2; bin 3 lies outside it
            float chi2 = Utils.ComputeChiSquare(new float[] { 4, 4, 4, 4 }, new float[] { 2, 4, 6, 100 }, 0, 2, out float[] residuals);
            // Each bin adds (a - b)^2 / a with a taken from the first array: 1 + 0 + 1 = 2 over
            // three bins gives 2/3, while bin 3 would add 96^2 / 4 = 2304.
            Assert.AreEqual(2 / 3f, chi2, 1e-6);
        }

        [TestMethod]
        public void SegmentationFindsTheCells()
        {
            // cells on a fifth of the image: the stacked k-means segmentation
            Cell[] large =
            {
                new Cell { X = 50, Y = 50, R = 28, Tau = 2.0, Counts = 30000 },
                new Cell { X = 130, Y = 60, R = 28, Tau = 2.8, Counts = 22000 },
                new Cell { X = 210, Y = 50, R = 28, Tau = 2.0, Counts = 40000 },
                new Cell { X = 70, Y = 170, R = 28, Tau = 2.8, Counts = 26000 },
                new Cell { X = 190, Y = 180, R = 28, Tau = 2.0, Counts = 34000 },
            };
            string file = Path.Combine(dir, "large_100s.sdt");
            // Seed 4, in the same temp folder, so ClassCleanup removes this file too.
            WriteSdt(file, large, 4);

            ConnectedComponentSet ccs = Segment(SDTDataLoader.GetSDTData(file), null);

            // Exactly one component per cell, and none for the background.
            Assert.AreEqual(large.Length, ccs.Count);
            foreach (Cell c in large)
            {
                ConnectedComponent cc = ccs.Single(s => s.MinX <= c.X && c.X < s.MinX + s.Width && s.MinY <= c.Y && c.Y < s.MinY + s.Height);
                // Area is checked against pi R^2, about 2463 pixels for R = 28, within 15%.
                Assert.AreEqual(Math.PI * c.R * c.R, cc.Volume, 0.15 * Math.PI * c.R * c.R);
            }
        }

        [TestMethod]
        public void SegmentationWithManualSeedsGrowsOneSegmentPerSeed()
        {
            List<Point> seeds = Cells.Select(c => new Point(c.X, c.Y)).ToList();

            ConnectedComponentSet ccs = Segment(sdt, seeds);

            Assert.AreEqual(Cells.Length, ccs.Count);
            // Indices hold flat pixel positions y * 256 + x; each seed must lie in exactly one
            // component, and no two seeds may share one.
            List<ConnectedComponent> bySeed = seeds.Select(p => ccs.Single(s => s.Indices.Contains(p.Y * 256 + p.X))).ToList();
            Assert.AreEqual(Cells.Length, bySeed.Distinct().Count());
            for (int i = 0; i < Cells.Length; i++)
            {
                double area = Math.PI * Cells[i].R * Cells[i].R;
                Assert.AreEqual(area, bySeed[i].Volume, 0.25 * area);
            }
        }

        [TestMethod]
        public void FretAnalysisGivesOneRowPerCellAndTheLinearFit()
        {
            // A fresh set keeps the segmentation and lifetime assigned below off the shared
            // fretData.
            FretDataSet data = new FretDataSet(sdt, fretData.CFPImage, fretData.YFPImage);
            data.SegmentationData = new SegmentationData { Ccs = Segment(sdt, null) };
            data.LifetimeData = LifetimeMap();

            FretAnalysisResult result = FlimAlgorithms.FretAnalysisFast(data, null, false);

            Assert.AreEqual(Cells.Length, result.FretResults.Count);
            foreach (SegmentFretData row in result.FretResults)
            {
                Cell c = CellAt(row.Segment);
                // Image noise has a standard deviation of 3, hence 8 grey levels of slack; Y/C
                // should come out near 2 or 0.5.
                Assert.AreEqual(c.Cfp, row.CFPIntensity, 8);
                Assert.AreEqual(c.Yfp, row.YFPIntensity, 8);
                Assert.AreEqual(c.Yfp / c.Cfp, row.YCValue, 0.15);
                Assert.AreEqual(c.Tau * 1000, row.Lifetime, 100);
            }
            // lifetime = A * Y/C + B through (2.0, 2000) and (0.5, 2800)
            Assert.AreEqual(-533, result.LinearFitA, 60);
            // Slope 800 / (0.5 - 2.0) = -533.3, so B = 2000 + 2 * 533.3 = 3066.7.
            Assert.AreEqual(3067, result.LinearFitB, 80);
            Assert.AreEqual(Cells.Length, result.AlignedCcs.Count);
        }

        /// <summary>
        /// .sdt as SDTDataFile reads it: 42-byte file header, measurement description at 42, block header,
        /// then 256x256x256 int16 counts, t fastest.
        /// </summary>
        private static void WriteSdt(string path, Cell[] cells, int seed)
        {
            // The measurement description starts at 42, the block header 370 bytes later at 412,
            // and the counts 22 bytes after that at 434, at 2 bytes per sample over 256^3 samples.
            const int n = 256, measOffset = 42, blockOffset = measOffset + 370, dataOffset = blockOffset + 22;
            byte[] bytes = new byte[dataOffset + 2 * n * n * n];
            // Only four header fields are filled: the block header offset at byte 14, the data
            // size at 20, the measurement offset at 24 and the data offset 2 bytes into the block
            // header; all other header bytes stay zero.
            BitConverter.GetBytes(blockOffset).CopyTo(bytes, 14);
            BitConverter.GetBytes(2 * n * n * n).CopyTo(bytes, 20);
            BitConverter.GetBytes(measOffset).CopyTo(bytes, 24);
            BitConverter.GetBytes(dataOffset).CopyTo(bytes, blockOffset + 2);

            Random rng = new Random(seed);
            Dictionary<double, double[]> decays = new Dictionary<double, double[]>();
            // One normalized decay per distinct lifetime, plus 2.4 ns for the background; cells
            // with the same lifetime share a dictionary entry.
            foreach (double tau in cells.Select(c => c.Tau).Concat(new[] { 2.4 }))
                decays[tau] = ExGaussian(tau, n);
            double[] lambda = new double[n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // A background of about 300 counts per pixel, with a 30% standard deviation.
                    double bg = 300 * (1 + 0.3 * Gauss(rng));
                    for (int t = 0; t < n; t++)
                        lambda[t] = bg * decays[2.4][t];
                    foreach (Cell c in cells)
                    {
                        double d = Math.Sqrt((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y));
                        // Expected cell counts: Counts times a profile from 1.0 at the centre to
                        // 0.8 at the rim, times 10% noise, times a logistic edge that is 0.5 at d
                        // = R; at d = R + 5 the edge is about 4.5e-5, so a 30000-count cell adds
                        // about 1.1.
                        double counts = c.Counts * (0.8 + 0.2 * Math.Max(0, 1 - d * d / (c.R * c.R)))
                            * (1 + 0.1 * Gauss(rng)) / (1 + Math.Exp(2 * (d - c.R)));
                        // Cells too far away to add more than 0.01 counts are skipped.
                        for (int t = 0; t < n && counts > 0.01; t++)
                            lambda[t] += counts * decays[c.Tau][t];
                    }
                    // Time is the fastest index: pixel (x, y) owns n consecutive int16 values.
                    int offset = dataOffset + 2 * (y * n + x) * n;
                    for (int t = 0; t < n; t++)
                    {
                        // Clamped to the int16 maximum and written low byte first.
                        int v = Math.Min(short.MaxValue, Poisson(lambda[t], rng));
                        bytes[offset + 2 * t] = (byte)v;
                        bytes[offset + 2 * t + 1] = (byte)(v >> 8);
                    }
                }
            }
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>Ex-Gaussian decay (mu 3 ns, sigma 0.15 ns) over the time bins, sum 1.</summary>
        private static double[] ExGaussian(double tau, int n)
        {
            double[] p = new double[n];
            for (int t = 0; t < n; t++)
            {
                double f = 0;
                // Time is in ns; mu 3, sigma 0.15 and amplitude 1 stay fixed, and only tau varies.
                Utils.SingleExGaussianNoIrfLC4(new[] { 3.0, 0.15, tau, 1.0 }, new[] { t * (double)DeltaT }, ref f, null);
                p[t] = f;
            }
            double sum = p.Sum();
            // Normalizing to sum 1 makes Counts and bg the expected total counts per pixel.
            return p.Select(v => v / sum).ToArray();
        }

        /// <summary>
        /// Grey TIFF of 1024x1024: a cell at SDT (x, y) shows at (4 (1.12157 x - 21.76), 4 y), the registration FretAnalysisFast assumes.
        /// </summary>
        private static void WriteTiff(string path, Cell[] cells, Func<Cell, float> level, int seed)
        {
            Random rng = new Random(seed);
            float[][] img = Matrix.Zeros(1024, 1024);
            for (int y = 0; y < 1024; y++)
            {
                for (int x = 0; x < 1024; x++)
                {
                    // Inverts x' = 4 (1.12157 x - 21.76): TIFF pixel 182 maps back to SDT x of
                    // about 60.
                    double sx = (x / 4.0 + 21.76) / 1.12157, sy = y / 4.0;
                    // Cells are painted with radius R + 2 in SDT pixels; where discs overlap, the
                    // first cell found wins.
                    Cell cell = cells.FirstOrDefault(c => (sx - c.X) * (sx - c.X) + (sy - c.Y) * (sy - c.Y) < (c.R + 2) * (c.R + 2));
                    // Background level 10 elsewhere, plus Gaussian noise with a standard deviation
                    // of 3.
                    img[y][x] = (float)((cell == null ? 10 : level(cell)) + 3 * Gauss(rng));
                }
            }
            using (Bitmap bmp = ImageUtils.ConvertToBitmap(img))
            {
                bmp.Save(path, ImageFormat.Tiff);
            }
        }

        private static double Gauss(Random rng)
        {
            // Box-Muller: 1 - NextDouble lies in (0, 1], so the log stays finite.
            return Math.Sqrt(-2 * Math.Log(1 - rng.NextDouble())) * Math.Cos(2 * Math.PI * rng.NextDouble());
        }

        private static int Poisson(double lambda, Random rng)
        {
            // Above 30 a rounded normal approximation is used, clamped at 0; below that, uniforms
            // are multiplied until the product drops to e^-lambda, and k counts the
            // multiplications needed.
            if (lambda > 30)
                return (int)Math.Max(0, Math.Round(lambda + Math.Sqrt(lambda) * Gauss(rng)));
            double l = Math.Exp(-lambda), p = rng.NextDouble();
            int k = 0;
            while (p > l)
            {
                p *= rng.NextDouble();
                k++;
            }
            return k;
        }
    }
}
