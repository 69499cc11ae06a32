namespace AlgorithmTests.Cynovik
{
    using System;
    using System.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using CYNOVIK.Lib.Mathematics;
    using CYNOVIK.Lib.Mathematics.Statistics;

    [TestClass]
    public class StatisticsTests
    {
        [TestMethod]
        public void GaussianPoissonAndCumulativeCounts()
        {
            float[] gauss = Distributions.Gaussian(1, 2, -9, 11, 0.01f);
            float[] poisson = new Distributions().Poisson(new float[4], 2);

            Assert.AreEqual(1f, gauss.Sum() * 0.01f, 1e-3f);
            Assert.AreEqual(1 / (2 * Math.Sqrt(2 * Math.PI)), gauss[1000], 1e-6);
            CollectionAssert.AreEqual(new[] { 0.135335f, 0.270671f, 0.270671f, 0.180447f }, poisson, new FloatComparer(1e-6f));
            CollectionAssert.AreEqual(new[] { 1, 1, 3, 4 }, Distributions.GetCDF(new float[] { 2, 0, 3, 2 }));
        }

        [TestMethod]
        public void HistogramLeavesOutValuesBelowTheMinimum()
        {
            float[] vals = { -5, -0.5f, 0.2f, 1.5f, 1.7f, 3 };

            CollectionAssert.AreEqual(new[] { 1, 2, 0, 1 }, Basic.MakeHistogram(vals, 0, 3, 1f));
            CollectionAssert.AreEqual(new[] { 1, 2, 0, 1 }, Basic.MakeHistogram(vals.Select(v => (double)v).ToList(), 0, 3, 1));
        }

        [TestMethod]
        public void NumericalDerivatives()
        {
            Differentiation.Function f = (c, x) => c[0] * (float)Math.Sin(x[0]) * (float)Math.Exp(x[1]);
            float[] c0 = { 3 };
            float[] at = { 0.5f, 0.3f };
            double s = Math.Sin(0.5), co = Math.Cos(0.5), e = Math.Exp(0.3);

            float[] grad = Differentiation.Gradient(f, c0, at);
            float[] g;
            float[][] hessian = Differentiation.Hessian(f, c0, at, out g);

            CollectionAssert.AreEqual(new[] { (float)(3 * co * e), (float)(3 * s * e) }, grad, new FloatComparer(1e-3f));
            CollectionAssert.AreEqual(new[] { (float)(-3 * s * e), (float)(3 * co * e) }, hessian[0], new FloatComparer(3e-3f));
            CollectionAssert.AreEqual(new[] { (float)(3 * co * e), (float)(3 * s * e) }, hessian[1], new FloatComparer(3e-3f));
        }
    }
}
