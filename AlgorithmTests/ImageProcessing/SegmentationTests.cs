using System;
using System.Collections.Generic;
using System.Linq;
using CYNOVIK.Core;
using CYNOVIK.Lib.ImageProcessing.Segmentation;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Image = CYNOVIK.Core.Image;

namespace AlgorithmTests.ImageProcessing
{
    [TestClass]
    public class SegmentationTests
    {
        // rects: { x0, y0, x1 (exclusive), y1 (exclusive), value }
        private static Image Rectangles(int w, int h, params int[][] rects)
        {
            Image img = new Image(w, h);
            foreach (int[] r in rects)
                for (int y = r[1]; y < r[3]; y++)
                    for (int x = r[0]; x < r[2]; x++)
                        img[y, x] = r[4];
            return img;
        }

        // two ridges 50 - 8*min(|x-2|,|x-6|) - 4|y-2| on 9x5
        private static Image Ridges()
        {
            Image img = new Image(9, 5);
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 9; x++)
                    img[y, x] = 50 - 8 * Math.Min(Math.Abs(x - 2), Math.Abs(x - 6)) - 4 * Math.Abs(y - 2);
            return img;
        }

        private static void AssertRidgesSplitAtColumn4(Image labels)
        {
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 9; x++)
                    Assert.AreEqual(x <= 4 ? 1f : 2f, labels[y, x], "pixel " + x + "," + y);
        }

        [TestMethod]
        public void TestThatOtsuSegmentationFindsTwoSquares()
        {
            Image img = Rectangles(20, 20, new[] { 0, 0, 20, 20, 10 }, new[] { 2, 2, 6, 6, 200 }, new[] { 12, 10, 17, 15, 200 });
            OtsuSegmentation otsu = new OtsuSegmentation(img, 1, 1000);

            List<SegmentedObjectSet> result = otsu.Segment();

            CollectionAssert.AreEquivalent(new[] { 16, 25 }, result[0].Components.Select(c => c.Points.Count).ToArray());
            Assert.AreEqual(0f, otsu.ResultImg[0, 0]);
            Assert.AreEqual(0f, otsu.ResultImg[8, 8]);
            Assert.AreNotEqual(0f, otsu.ResultImg[3, 3]);
            Assert.AreNotEqual(0f, otsu.ResultImg[12, 14]);
            Assert.AreNotEqual(otsu.ResultImg[3, 3], otsu.ResultImg[12, 14]);
        }

        [TestMethod]
        public void TestThatKMeansSegmentationSeparatesCellsFromBackground()
        {
            // a dim (100) and a bright (200) rectangle side by side on 0: only the first threshold is applied
            Image img = Rectangles(20, 12, new[] { 2, 3, 10, 9, 100 }, new[] { 10, 3, 17, 9, 200 });
            KMeansSegmentation kmeans = new KMeansSegmentation(img, 3);

            List<SegmentedObjectSet> result = kmeans.Segment();

            CollectionAssert.AreEquivalent(new[] { 90 }, result[0].Components.Select(c => c.Points.Count).ToArray());
            Assert.AreEqual(0f, kmeans.ResultImg[1, 1]);
            Assert.AreNotEqual(0f, kmeans.ResultImg[5, 9]);
            Assert.AreEqual(kmeans.ResultImg[5, 9], kmeans.ResultImg[5, 10]);
        }

        [TestMethod]
        public void TestThatGradientVectorFlowSegmentationSeparatesTwoBlobs()
        {
            Image img = new Image(64, 32);
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 64; x++)
                    img[y, x] = (float)(200 * Math.Exp(-((x - 16) * (x - 16) + (y - 16) * (y - 16)) / 50.0)
                                      + 200 * Math.Exp(-((x - 48) * (x - 48) + (y - 16) * (y - 16)) / 50.0));
            GradientVectorFlowSegmentation gvf = new GradientVectorFlowSegmentation(img);

            List<SegmentedObjectSet> result = gvf.Segment();

            float left = gvf.ResultImg[16, 16], right = gvf.ResultImg[16, 48];
            Assert.AreNotEqual(0f, left);
            Assert.AreNotEqual(0f, right);
            Assert.AreNotEqual(left, right);
            Assert.AreEqual(0f, gvf.ResultImg[0, 0]);
            int[] big = result[0].Components.Select(c => c.Points.Count).Where(n => n > 500).ToArray();
            Assert.AreEqual(2, big.Length);
            Assert.IsTrue(big.All(n => n < 1024));
        }

        [TestMethod]
        public void TestThatWatershedSplitsTwoRidges()
        {
            WatershedSegmentation2D ws = new WatershedSegmentation2D(Ridges(), 10, 2);

            List<SegmentedObjectSet> result = ws.Segment();

            Assert.AreEqual(2, result[0].Components.Count);
            AssertRidgesSplitAtColumn4(ws.ResultImg);
        }

        [TestMethod]
        public void TestThatSeededWatershedGrowsTheSeeds()
        {
            Image seeds = new Image(9, 5);
            seeds[2, 2] = 1;
            seeds[2, 6] = 2;
            WatershedSegmentation2D ws = new WatershedSegmentation2D(Ridges(), 10, seeds);

            List<SegmentedObjectSet> result = ws.Segment();

            Assert.AreEqual(2, result[0].Components.Count);
            AssertRidgesSplitAtColumn4(ws.ResultImg);
        }

        [TestMethod]
        public void TestThatSlicSuperpixelsFollowTheEdge()
        {
            // 16x16: left half 0, right half 100; 4 superpixels = the 4 quadrants (row 8 is a tie)
            Image img = new Image(16, 16);
            for (int i = 0; i < 256; i++) img.Data[i] = i % 16 < 8 ? 0 : 100;

            Image labels = SuperpixelSegmentation.SlicAlgorithm(img, 4);

            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                    if (y != 8)
                        Assert.AreEqual(1 + (x < 8 ? 0 : 1) + (y < 8 ? 0 : 2), labels[y, x], "pixel " + x + "," + y);
        }
    }
}
