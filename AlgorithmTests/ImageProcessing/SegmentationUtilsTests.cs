using System.Collections.Generic;
using System.Linq;
using CYNOVIK.Core;
using CYNOVIK.Lib.ImageProcessing.Segmentation;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AlgorithmTests.ImageProcessing
{
    [TestClass]
    public class SegmentationUtilsTests
    {
        private static SegmentedObject Disks(int r, params int[] centresX)
        {
            SegmentedObject obj = new SegmentedObject(1);
            for (int y = 0; y < 40; y++)
                for (int x = 0; x < 60; x++)
                    if (centresX.Any(cx => (x - cx) * (x - cx) + (y - 20) * (y - 20) <= r * r))
                        obj.Add(x, y);
            return obj;
        }

        [TestMethod]
        public void TestThatContourOfARectangleIsTracedOnce()
        {
            // 4x3 rectangle at x 2..5, y 3..5
            SegmentedObject rect = new SegmentedObject(1);
            for (int y = 3; y < 6; y++)
                for (int x = 2; x < 6; x++)
                    rect.Add(x, y);

            List<List<int[]>> contours = SegmentationUtils.FindContours(rect, 10, 10);

            Assert.AreEqual(1, contours.Count);
            int[][] expected = { new[] { 2, 3 }, new[] { 3, 3 }, new[] { 4, 3 }, new[] { 5, 3 }, new[] { 5, 4 }, new[] { 5, 5 },
                                 new[] { 4, 5 }, new[] { 3, 5 }, new[] { 2, 5 }, new[] { 2, 4 }, new[] { 2, 3 } };
            CollectionAssert.AreEqual(expected.Select(p => p[0] + "," + p[1]).ToList(),
                                      contours[0].Select(p => p[0] + "," + p[1]).ToList());
        }

        [TestMethod]
        public void TestThatTwoTouchingDisksAreSplitAndARoundOneIsKept()
        {
            // two overlapping disks of radius 10 centred at x 20 and 37, and a lone disk at x 20
            SegmentedObject peanut = Disks(10, 20, 37);
            SegmentedObject disk = Disks(10, 20);

            List<SegmentedObject> result = SegmentationUtils.SplitSegmentsNonRound(new List<SegmentedObject> { peanut, disk }, 60, 40);

            Assert.AreEqual(3, result.Count);
            Assert.AreSame(disk, result[2]);
            Assert.AreEqual(20, result[0].Points.Average(p => p.X), 1);
            Assert.AreEqual(37, result[1].Points.Average(p => p.X), 1);
            Assert.IsTrue(result[0].Points.Count > 250 && result[1].Points.Count > 250);
            Assert.IsTrue(result[0].Points.Count + result[1].Points.Count < peanut.Points.Count);
        }
    }
}
