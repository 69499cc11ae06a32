using DataIO;
using Datamodels;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests
{
    [TestClass]
    public class ImageDataLoaderTests
    {
        private string TESTDATAFOLDER = @"TestData/";
        
        [TestMethod]
        public void TestThatFileCanBeLoaded()
        {
            Assert.IsTrue(System.IO.File.Exists(TESTDATAFOLDER + "channel0.tif"));
            Assert.IsTrue(System.IO.File.Exists(TESTDATAFOLDER + "channel1.tif"));

            var imageData = new ImageData(TESTDATAFOLDER + "channel0.tif");
            Assert.IsNotNull(imageData);
        }
    }
}
