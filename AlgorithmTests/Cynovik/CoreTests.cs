/*
 * Exercises four parts of CYNOVIK.Core: a PluginParameter subclass written to XML and read back,
 * password encryption and decryption, a MicroarrayGrid built from spot centres, and Image indexing
 * together with the static Image2D.Loader.
 */
namespace AlgorithmTests.Cynovik
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using CYNOVIK.Core;

    [TestClass]
    public class CoreTests
    {
        /// <summary>
        /// Float, string and list properties, each compared after the XML round trip.
        /// </summary>
        public class ThresholdParameter : PluginParameter
        {
            public float Threshold { get; set; }
            public string Channel { get; set; }
            public List<int> Radii { get; set; }
        }

        [TestMethod]
        public void PluginParametersRoundTripThroughXml()
        {
            var written = new ThresholdParameter { Threshold = 0.25f, Channel = "DAPI", Radii = new List<int> { 3, 5 } };

            XElement xml = PluginParameter.ConvertParameterToXml(written);
            var read = new ThresholdParameter();
            PluginParameter.ConvertXmlToParameter(xml, read);

            Assert.AreEqual("0.25", xml.Element("Threshold").Value);
            Assert.AreEqual(0.25f, read.Threshold);
            Assert.AreEqual("DAPI", read.Channel);
            CollectionAssert.AreEqual(new[] { 3, 5 }, read.Radii);
        }

        [TestMethod]
        public void PasswordEncryptionRoundTrip()
        {
            string encrypted = User.EncryptPassword("s3cret pässword");

            Assert.AreNotEqual("s3cret pässword", encrypted);
            Assert.AreEqual(24, System.Convert.FromBase64String(encrypted).Length);
            Assert.AreEqual("s3cret pässword", User.DecryptPassword(encrypted));
            // A null input yields an empty string rather than an exception.
            Assert.AreEqual("", User.DecryptPassword(null));
        }

        [TestMethod]
        public void MicroarrayGridScalesAndNamesSpots()
        {
            var points = new[] { new[] { new Point(10, 10), new Point(30, 10), new Point(50, 10) }, new[] { new Point(10, 30), new Point(30, 30), new Point(50, 30) } };
            // Two rows of three centres, 20 apart; the 4 shows up below as the spot radius.
            var grid = new MicroarrayGrid(points, 4);
            var names = new object[3, 2];
            // names is indexed [column, row] and the fifth string of each entry becomes the spot
            // name, so grid[1, 2] (row 1, column 2) reads spot12.
            for (int col = 0; col < 3; col++)
                for (int row = 0; row < 2; row++)
                    names[col, row] = new[] { "", "", "", "", "spot" + row + col };

            grid.SetNodeNames(new Dictionary<string, object> { { "nodeProperties", names } });
            MicroarrayGrid half = grid.Scale(0.5f);

            Assert.AreEqual(2, grid.Rows);
            Assert.AreEqual(3, grid.Columns);
            Assert.AreEqual("spot12", grid[1, 2].Name);
            // The spot at centre (50, 30) with radius 4 bounds to x 46..53 and y 26..33.
            Assert.AreEqual(new Rectangle(46, 26, 8, 8), grid[1, 2].Bound);
            // Scale(0.5) halves both centre and radius: (25, 15) and 2.
            Assert.AreEqual(25, half[1, 2].CenterX);
            Assert.AreEqual(15, half[1, 2].CenterY);
            Assert.AreEqual(2, half[1, 2].Radius);
        }

        [TestMethod]
        public void ImagesIndexRowMajorAndLoadLazily()
        {
            var img = new CYNOVIK.Core.Image(3, 2, new float[] { 1, 2, 3, 4, 5, 6 });
            // The indexer is [row, column]: img[1, 0] is Data[1 * 3 + 0] = Data[3].
            img[1, 0] = 9;
            var previousLoader = Image2D.Loader;
            // Loader is static, so it is saved and restored; this one puts the path length and
            // page into the first two pixels, giving Data 3, 5, 7, 8.
            Image2D.Loader = (path, page) => new CYNOVIK.Core.Image(2, 2, new float[] { path.Length, page ?? 0, 7, 8 });
            CYNOVIK.Core.Image loaded = new Image2D("abc", 5);

            Assert.AreEqual(9f, img.Data[3]);
            // GetValuesAt takes Points as (x, y): (1, 0) is Data[1] = 2 and (0, 1) is Data[3] = 9.
            CollectionAssert.AreEqual(new float[] { 2, 9 }, img.GetValuesAt(new List<Point> { new Point(1, 0), new Point(0, 1) }));
            Assert.AreEqual(2, loaded.Width);
            Assert.AreEqual(7f, loaded[1, 0]);
            CollectionAssert.AreEqual(new float[] { 3, 5 }, loaded.GetValuesAt(new List<Point> { new Point(0, 0), new Point(1, 0) }));
            Assert.AreEqual(4, loaded.CloneLayout().Data.Length);
            Image2D.Loader = previousLoader;
        }
    }
}
