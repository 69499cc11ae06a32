/*
 * Unit tests for the thresholding routines of mylib.im3 and im3light. The tests run on synthetic
 * grey values made from seeded Gaussian noise, so every run sees the same data. They check the
 * k-means centres and the midpoint thresholds between them, Otsu masking of a 10 x 10 band, and
 * the two means found by expectation-maximization.
 */
namespace AlgorithmTests
{
    using System;
    using System.Linq;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    [TestClass]
    public class ThresholderTests
    {
        // 70 pixels around 50, 30 pixels around 200 (Gaussian noise, sd 15)
        private static float[] bimodal(int seed)
        {
            Random rnd = new Random(seed);
            // This is the Box-Muller transform. 1 - NextDouble() lies in (0, 1], so the logarithm
            // never sees zero, and the standard normal draw is scaled by 15 and rounded to whole
            // grey levels.
            return Enumerable.Range(0, 100).Select(i => (i < 70 ? 50 : 200) + (float)Math.Round(15 *
                Math.Sqrt(-2 * Math.Log(1 - rnd.NextDouble())) * Math.Cos(2 * Math.PI * rnd.NextDouble()))).ToArray();
        }

        [TestMethod]
        public void KmeansThresholdsSeparateTheLevels()
        {
            float[] centers;
            float[] thr = mylib.im3.Thresholder.GetKmeansThresholds(bimodal(1), 2, out centers);
            Assert.AreEqual(50, centers[0], 4);
            Assert.AreEqual(200, centers[1], 4);
            // The expected threshold is the midpoint of the two centres, (50 + 200) / 2 = 125.
            Assert.AreEqual(125, thr[0], 4);
        }

        [TestMethod]
        public void KmeansKeepsAnEmptyClusterAtItsStartCentre()
        {
            // centres start at 10, 55, 100; no value lies nearest to 55
            float[] data = Enumerable.Range(0, 100).Select(i => i < 50 ? 10f : 100f).ToArray();
            float[] centers;

            // Each threshold is the midpoint of neighbouring centres: (10 + 55) / 2 = 32.5 and (55
            // + 100) / 2 = 77.5.
            CollectionAssert.AreEqual(new float[] { 32.5f, 77.5f }, im3light.Thresholder.GetKmeansThresholds(data, 3, out centers));
            CollectionAssert.AreEqual(new float[] { 10, 55, 100 }, centers);
            CollectionAssert.AreEqual(new float[] { 32.5f, 77.5f }, mylib.im3.Thresholder.GetKmeansThresholds(data, 3));
        }

        [TestMethod]
        public void OtsuKeepsTheBrightClass()
        {
            float[] band = bimodal(2);

            float[] fg = im3light.Thresholder.ApplyOtsuThreshold(band, 10, 10);

            // Only the 30 values drawn around 200 stay non-zero, and the check below shows each
            // kept pixel keeps its input value.
            Assert.AreEqual(30, fg.Count(v => v != 0));
            Assert.IsTrue(Enumerable.Range(70, 30).All(i => fg[i] == band[i]));
        }

        [TestMethod]
        public void ExpectationMaximizationFindsTheTwoMeans()
        {
            Random rnd = new Random(3);
            // Even indices are drawn around 50 and odd ones around 150, so classes[0] and
            // classes[1] are expected to be 0 and 1.
            float[] data = Enumerable.Range(0, 400).Select(i => (i % 2 == 0 ? 50 : 150) +
                10 * (float)(Math.Sqrt(-2 * Math.Log(1 - rnd.NextDouble())) * Math.Cos(2 * Math.PI * rnd.NextDouble()))).ToArray();
            float[] classes = new float[data.Length];
            double[] mue, sig;

            mylib.im3.Thresholder.ExpectationMaximization.EM(data, classes, out mue, out sig, 2, 10);

            Assert.AreEqual(50, mue[0], 3);
            Assert.AreEqual(150, mue[1], 3);
            Assert.AreEqual(10, sig[0], 3);
            Assert.AreEqual(0, classes[0]);
            Assert.AreEqual(1, classes[1]);
        }
    }
}
