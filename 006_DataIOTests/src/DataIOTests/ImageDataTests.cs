using System;
using System.IO;
using Datamodels;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests
{
    [TestClass]
    public class ImageDataTests
    {
        [TestMethod]
        public void TestThatTiffIsLoadedRowMajorWithItsValues()
        {
            // channel0.tif: 8x6, 8-bit grey, pixel (x, y) = 40 * y + 3 * x
            var image = new ImageData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "channel0.tif"));

            Assert.AreEqual(8, image.Width);
            Assert.AreEqual(6, image.Height);
            Assert.AreEqual(48, image.Data.Length);
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 8; x++)
                    Assert.AreEqual(40 * y + 3 * x, image.Data[y * 8 + x], "pixel " + x + "," + y);
        }
    }
}
