namespace AlgorithmTests
{
    using System;
    using System.Linq;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using mylib;

    [TestClass]
    public class NumericsTests
    {
        private static float[][] texture(int h, int w, int seed)
        {
            Random rnd = new Random(seed);
            return Enumerable.Range(0, h).Select(y => Enumerable.Range(0, w).Select(x => (float)rnd.Next(256)).ToArray()).ToArray();
        }

        [TestMethod]
        public void FftAndInverseGiveBackTheImage()
        {
            float[][] img = texture(8, 16, 1);

            alglib.complex[][] f = Transforms.FFT(img);
            float[][] back = Transforms.IFFT(f);

            Assert.AreEqual(img.Sum(r => r.Sum()), f[0][0].x, 1e-2);
            Assert.AreEqual(0, f[0][0].y, 1e-2);
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 16; x++)
                    Assert.AreEqual(img[y][x], back[y][x], 1e-3);
        }

        [TestMethod]
        public void PhaseCorrelationFindsTheShift()
        {
            float[][] img = texture(32, 32, 2);
            // sense[y][x] = img[y - 3][x - 5] (cyclic)
            float[][] sense = Enumerable.Range(0, 32).Select(y => Enumerable.Range(0, 32)
                .Select(x => img[(y + 32 - 3) % 32][(x + 32 - 5) % 32]).ToArray()).ToArray();
            float dx, dy;

            ImageRegistration.PhaseCorrelation(sense, img, 20, 5, out dx, out dy, true, false);

            Assert.AreEqual(5, dx, 0.01);
            Assert.AreEqual(3, dy, 0.01);
        }

        [TestMethod]
        public void MedianAndPercentiles()
        {
            float[] v = Enumerable.Range(0, 11).Select(i => 10f * i).Reverse().ToArray();

            Assert.AreEqual(50, Statistics.Median(v));
            Assert.AreEqual(25, Statistics.Median(new float[] { 40, 10, 30, 20 }));
            float[] p = v.Percentiles(new float[] { 0.05f, 0.25f, 0.95f });
            Assert.AreEqual(5, p[0], 1e-4);
            Assert.AreEqual(25, p[1], 1e-4);
            Assert.AreEqual(95, p[2], 1e-4);
        }

        [TestMethod]
        public void DeterminantKeepsTheSignOfRowSwaps()
        {
            Assert.AreEqual(-1f, Matrix.Determinant(new[] { new float[] { 0, 1 }, new float[] { 1, 0 } }), 1e-6);
            Assert.AreEqual(0f, Matrix.Determinant(new[] { new float[] { 1, 2 }, new float[] { 2, 4 } }));
        }

        [TestMethod]
        public void FftShiftOfOddSizeMovesEveryCell()
        {
            int[][] m = { new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 } };

            int[][] s = Transforms.FftShift(m);

            CollectionAssert.AreEqual(new[] { 8, 6, 7 }, s[0]);
            CollectionAssert.AreEqual(new[] { 2, 0, 1 }, s[1]);
            CollectionAssert.AreEqual(new[] { 5, 3, 4 }, s[2]);
        }

        [TestMethod]
        public void SlicesPutValuesAboveTheLastBorderInTheLastSlice()
        {
            float[][] m = { new float[] { 0.5f, 1.5f, 2.5f } };
            float[] borders = { 0, 1, 2 };

            foreach (var slices in new[] { Matrix.GetSlices(m, borders), Algorithms.Utils.GetSlices(m, borders) })
            {
                CollectionAssert.AreEqual(new[] { 0.5f, 0, 0 }, slices[0][0]);
                CollectionAssert.AreEqual(new[] { 0, 1.5f, 2.5f }, slices[1][0]);
            }
        }

        [TestMethod]
        public void AscMatrixReadsDotDecimalsUnderACommaLocale()
        {
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(file, new[] { "1.5 2", "1234.25 0.5" });
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                float[][] m = Algorithms.Utils.LoadMatrix(file);
                CollectionAssert.AreEqual(new[] { 1.5f, 2 }, m[0]);
                CollectionAssert.AreEqual(new[] { 1234.25f, 0.5f }, m[1]);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                System.IO.File.Delete(file);
            }
        }
    }
}
