namespace AlgorithmTests
{
    using System;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using Algorithms.ColorScaling;

    [TestClass]
    public class ColorScaleBoundsTest
    {
        /// <summary>
        /// The five bounds must rise strictly. The first call repeats a value and the second falls,
        /// so both must throw ArgumentException.
        /// </summary>
        [TestMethod]
        public void TestThatBoundsOutOfOrderAreRefused()
        {
            // the front end's bounds for red 0 ps and blue 2 ps: no room for the red-green band
            Assert.ThrowsException<ArgumentException>(() => ColorScaler.MakeRGBColorScale(0, 0, 0, 0, 2));
            // red above red-green
            Assert.ThrowsException<ArgumentException>(() => ColorScaler.MakeRGBColorScale(3000, 2500, 3000, 3500, 4000));
        }
    }
}
