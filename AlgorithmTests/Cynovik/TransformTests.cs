/*
 * Checks 2D transforms on small integer grids: FFT and its inverse, circular autocorrelation,
 * sampling along rays of a log-polar grid, and FftShift on odd sizes.
 */
namespace AlgorithmTests.Cynovik
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using CYNOVIK.Lib.Mathematics.Statistics;
    using CYNOVIK.Lib.Mathematics.Transforms;

    [TestClass]
    public class TransformTests
    {
        [TestMethod]
        public void FftGivesTheSpectrumAndIfftRestoresTheImage()
        {
            float[][] m = { new float[] { 1, 2, 3, 4 }, new float[] { 0, 1, 0, 1 }, new float[] { 5, 0, 0, 2 } };

            alglib.complex[][] fft = Fourier.FFT(m);
            float[][] back = Fourier.IFFT(fft);

            // The zero-frequency term is the sum of all twelve entries, 19; fft is indexed [row
            // frequency][column frequency].
            Assert.AreEqual(19.0, fft[0][0].x, 1e-9);
            // kx = 1: rows give (-2 + 2i) + 0 + (5 + 2i)
            Assert.AreEqual(3.0, fft[0][1].x, 1e-9);
            Assert.AreEqual(4.0, fft[0][1].y, 1e-9);
            for (int y = 0; y < 3; y++)
                CollectionAssert.AreEqual(m[y], back[y], new FloatComparer(1e-5f));
        }

        [TestMethod]
        public void AutoCorrelationIsCircularAndPeaksAtZeroShift()
        {
            float[][] m = { new float[] { 1, 2, 0, 0 }, new float[] { 0, 0, 0, 0 } };

            float[][] ac = Basic.AutoCorrelation(m);

            // Lag 0 gives 1 + 4 = 5; lags 1 and 3 (that is -1, wrapping) give 1 * 2; lag 2 gives
            // 0, and the all-zero second row keeps vertical lag 1 at 0.
            CollectionAssert.AreEqual(new float[] { 5, 2, 0, 2 }, ac[0], new FloatComparer(1e-5f));
            CollectionAssert.AreEqual(new float[] { 0, 0, 0, 0 }, ac[1], new FloatComparer(1e-5f));
        }

        [TestMethod]
        public void LogPolarSamplesRaysAtGeometricRadii()
        {
            int[][] m = new int[21][];
            for (int y = 0; y < 21; y++)
            {
                m[y] = new int[21];
                for (int x = 0; x < 21; x++)
                    m[y][x] = 100 * y + x;
            }

            // Entries encode 100 y + x; rays start at the centre (10, 10) in eight directions 45
            // degrees apart and are sampled at radii 1, 2, 5 and 10 (ray 0 toward +x, ray 2 toward
            // +y, ray 4 toward -x).
            int[][] lp = Polar.ToLogPolar2D(m, 10, 10, 8);

            Assert.AreEqual(8, lp.Length);
            CollectionAssert.AreEqual(new[] { 1011, 1012, 1015, 1020 }, lp[0]);
            CollectionAssert.AreEqual(new[] { 1009, 1007, 1004, 1000 }, lp[4]);
            CollectionAssert.AreEqual(new[] { 1110, 1210, 1510, 2010 }, lp[2]);
        }

        [TestMethod]
        public void FftShiftCentresOddSizes()
        {
            int[][] m = { new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 } };

            int[][] shifted = Fourier.FftShift(m);

            // Element 0 moves to the centre (1, 1): rows and columns shift forward by 1, so the
            // last row and column come first.
            CollectionAssert.AreEqual(new[] { 8, 6, 7 }, shifted[0]);
            CollectionAssert.AreEqual(new[] { 2, 0, 1 }, shifted[1]);
            CollectionAssert.AreEqual(new[] { 5, 3, 4 }, shifted[2]);
        }
    }
}
