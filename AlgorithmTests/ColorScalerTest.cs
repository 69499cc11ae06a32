/*
 * Uses MSTest to check the table built from five ascending thresholds, 0 through 400, indexed
 * first by channel and then by value, where each channel rises to 255 and drops back to 0 at set
 * points.
 */
namespace AlgorithmTests
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using Algorithms.ColorScaling;

    [TestClass]
    public class ColorScalerTest
    {
        [TestMethod]
        public void TestThatColorScaleIsCorrect()
        {
            byte[][] colorScale = ColorScaler.MakeRGBColorScale(0, 100, 200, 300, 400);

            Assert.AreEqual(0,colorScale[0][0]);
            Assert.AreEqual(255, colorScale[0][1]);
            Assert.AreEqual(255, colorScale[0][100]);
            Assert.AreEqual(0, colorScale[0][200]);
            // Just below the drop at 200, the first channel must be near zero but not exactly 0,
            // because isBetween excludes both bounds.
            Assert.IsTrue(isBetween(colorScale[0][199],0,5));

            Assert.AreEqual(0, colorScale[1][0]);
            Assert.AreEqual(255, colorScale[1][100]);
            Assert.AreEqual(255, colorScale[1][200]);
            Assert.AreEqual(255, colorScale[1][300]);
            Assert.IsTrue(isBetween(colorScale[1][301],250,254));
            Assert.IsTrue(isBetween(colorScale[1][399], 0, 5));
            Assert.AreEqual(0, colorScale[1][400]);

            Assert.AreEqual(0, colorScale[2][200]);
            Assert.AreEqual(255, colorScale[2][300]);
            Assert.AreEqual(255, colorScale[2][400]);
        }



        /// <summary>
        /// Both bounds are strict, so a value equal to min or max fails.
        /// </summary>
        private bool isBetween(float value, float min, float max)
        {
            return max>value && value>min;
        }
    }
}
