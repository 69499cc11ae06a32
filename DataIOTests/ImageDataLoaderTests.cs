/*
 * Loads a small known TIFF through ImageData and checks its size and every pixel value against a
 * formula.
 */
using DataIO;
using Datamodels;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests
{
    [TestClass]
    public class ImageDataLoaderTests
    {
        /// <summary>
        /// The path is relative to the test's working directory, so the TestData files must be
        /// present there when the tests run.
        /// </summary>
        private string TESTDATAFOLDER = @"TestData/";
        
        [TestMethod]
        public void TestThatFileCanBeLoaded()
        {
            Assert.IsTrue(System.IO.File.Exists(TESTDATAFOLDER + "channel0.tif"));
            Assert.IsTrue(System.IO.File.Exists(TESTDATAFOLDER + "channel1.tif"));

            // channel0.tif: 8x6, 8-bit grey, pixel (x, y) = 40 * y + 3 * x
            var imageData = new ImageData(TESTDATAFOLDER + "channel0.tif");
            Assert.IsNotNull(imageData);
            Assert.AreEqual(8, imageData.Width);
            Assert.AreEqual(6, imageData.Height);
            Assert.AreEqual(48, imageData.Data.Length);
            // Data is row-major, so pixel (x, y) sits at index y * 8 + x. The largest value, 40*5
            // + 3*7 = 221, fits in 8 bits.
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 8; x++)
                    Assert.AreEqual(40 * y + 3 * x, imageData.Data[y * 8 + x], "pixel " + x + "," + y);
        }
    }
}
