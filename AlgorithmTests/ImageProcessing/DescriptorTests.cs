using System;
using System.Collections.Generic;
using CYNOVIK.Lib.ImageProcessing.Descriptors;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Image = CYNOVIK.Core.Image;

namespace AlgorithmTests.ImageProcessing
{
    [TestClass]
    public class DescriptorTests
    {
        [TestMethod]
        public void TestThatHaralickFeaturesOfStripesAreExact()
        {
            // vertical stripes 0,1,2,0,1,2: along x and the diagonals grey levels differ by 1 (80 %) or 2 (20 %), along y by 0
            Image img = new Image(6, 6);
            for (int i = 0; i < 36; i++) img.Data[i] = i % 3;

            Dictionary<string, float> feats = HaralickFeature.Calc(img, 3);

            Assert.AreEqual(26, feats.Count);
            Assert.AreEqual((3 * 0.18 + 1 / 3.0) / 4, feats["Haralick_avg_1"], 1e-6);
            Assert.AreEqual(3 * (0.8 + 4 * 0.2) / 4, feats["Haralick_avg_2"], 1e-6);
            Assert.AreEqual(1.6, feats["Haralick_range_2"], 1e-6);
            Assert.AreEqual(3 * (0.04 * 0.8 + 0.64 * 0.2) / 4, feats["Haralick_avg_10"], 1e-6);
            Assert.AreEqual(-3 * (0.8 * Math.Log10(0.8) + 0.2 * Math.Log10(0.2)) / 4, feats["Haralick_avg_11"], 1e-6);
        }

        [TestMethod]
        public void TestThatGeometryFeaturesOfASquareAreExact()
        {
            // 5x5 square at x 2..6, y 3..7 in a 10x10 mask
            Image mask = new Image(10, 10);
            for (int y = 3; y <= 7; y++)
                for (int x = 2; x <= 6; x++)
                    mask[y, x] = 1;
            // disc of radius 10: its contour distances lie in (9, 10], so the circular variance is below 0.25 / 81
            Image disc = new Image(30, 30);
            for (int i = 0; i < 900; i++)
                if ((i % 30 - 15) * (i % 30 - 15) + (i / 30 - 15) * (i / 30 - 15) <= 100) disc.Data[i] = 1;

            Dictionary<string, float> feats = new GeometryFeature().CalcFeatureValues(mask);
            float discVariance = new GeometryFeature().CalcFeatureValues(disc)["CircularVariance"];

            Assert.AreEqual(25f, feats["Volume"]);
            Assert.AreEqual(16f, feats["ConvexHullLength"], 1e-5);
            Assert.AreEqual(1f, feats["PrincipalAxes"], 1e-5);
            Assert.AreEqual(0, discVariance, 0.25 / 81);
            Assert.IsTrue(discVariance < feats["CircularVariance"]);
        }
    }
}
