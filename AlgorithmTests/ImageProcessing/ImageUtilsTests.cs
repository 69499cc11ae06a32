using System.Collections.Generic;
using System.Linq;
using CYNOVIK.Core;
using CYNOVIK.Lib.ImageProcessing;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AlgorithmTests.ImageProcessing
{
    [TestClass]
    public class ImageUtilsTests
    {
        private static readonly float[][] Img3x4 =
        {
            new float[] { 1, 2, 3, 4 },
            new float[] { 5, 6, 7, 8 },
            new float[] { 9, 10, 11, 12 }
        };

        private static void AssertRows(float[][] expected, float[][] actual)
        {
            Assert.AreEqual(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                CollectionAssert.AreEqual(expected[i], actual[i], "row " + i);
        }

        [TestMethod]
        public void TestThatLabelImageIsMadeFromObjects()
        {
            SegmentedObject a = new SegmentedObject(3), b = new SegmentedObject(5);
            a.Add(0, 0);
            a.Add(1, 0);
            b.Add(2, 2);
            List<SegmentedObject> objs = new List<SegmentedObject> { a, b };

            CollectionAssert.AreEqual(new float[] { 3, 3, 0, 0, 0, 0, 0, 0, 0, 0, 5, 0 }, ImageUtils.FromSegmentedObjects(objs, 4, 3).Data);
            CollectionAssert.AreEqual(new float[] { 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0 }, ImageUtils.FromSegmentedObjects(objs, 4, 3, true).Data);
        }

        [TestMethod]
        public void TestThatCropBlanksTheBorder()
        {
            float[] cropped = ImageUtils.Crop(Enumerable.Repeat(7f, 20).ToArray(), 5, 4, 1);

            CollectionAssert.AreEqual(new float[] { 0, 0, 0, 0, 0, 0, 7, 7, 7, 0, 0, 7, 7, 7, 0, 0, 0, 0, 0, 0 }, cropped);
        }

        [TestMethod]
        public void TestThatBorderKillRemovesOnlyObjectsTouchingTheBorder()
        {
            float[] bin = new float[64];
            foreach (int[] p in new[] { new[] { 0, 3 }, new[] { 1, 3 }, new[] { 1, 4 },     // touches the border
                                        new[] { 1, 1 }, new[] { 2, 1 }, new[] { 2, 2 },     // one pixel inside
                                        new[] { 4, 4 }, new[] { 5, 4 }, new[] { 4, 5 } })   // in the middle
                bin[p[1] * 8 + p[0]] = 1;

            float[] kept = ImageUtils.BorderKill(bin, 8);

            float[] expected = (float[])bin.Clone();
            expected[3 * 8 + 0] = expected[3 * 8 + 1] = expected[4 * 8 + 1] = 0;
            CollectionAssert.AreEqual(expected, kept);
        }

        [TestMethod]
        public void TestThatTranslateShiftsWithZeroFill()
        {
            AssertRows(new[] { new float[] { 0, 0, 0, 0 }, new float[] { 0, 1, 2, 3 }, new float[] { 0, 5, 6, 7 } },
                       ImageUtils.Translate(Img3x4, 1, 1));
            AssertRows(new[] { new float[] { 10, 11, 12, 0 }, new float[] { 0, 0, 0, 0 }, new float[] { 0, 0, 0, 0 } },
                       ImageUtils.Translate(Img3x4, -1, -2));
        }

        [TestMethod]
        public void TestThatQuarterTurnsRotateExactly()
        {
            float[][] quarter = { new float[] { 9, 5, 1 }, new float[] { 10, 6, 2 }, new float[] { 11, 7, 3 }, new float[] { 12, 8, 4 } };

            AssertRows(quarter, ImageUtils.Rotate(Img3x4, (float)System.Math.PI / 2, -1f));
            AssertRows(Img3x4.Reverse().Select(r => r.Reverse().ToArray()).ToArray(), ImageUtils.Rotate(Img3x4, (float)System.Math.PI, -1f));
        }

        [TestMethod]
        public void TestThatScaleRepeatsPixels()
        {
            CollectionAssert.AreEqual(new float[] { 1, 1, 2, 2, 1, 1, 2, 2, 3, 3, 4, 4, 3, 3, 4, 4 }, ImageUtils.Scale(new float[] { 1, 2, 3, 4 }, 2, 2f));
            AssertRows(new[] { new float[] { 1, 3 } }, ImageUtils.Scale(Img3x4, 0.5f));
        }

        [TestMethod]
        public void TestThatSobelMarksAVerticalEdge()
        {
            // 6x5: columns 0..2 are 0, columns 3..5 are 50
            float[] step = new float[30];
            for (int i = 0; i < 30; i++) step[i] = i % 6 < 3 ? 0 : 50;

            float[] edges = ImageUtils.Sobel8bit(step, 6, 5, 10);

            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 6; x++)
                    Assert.AreEqual(y > 0 && y < 4 && (x == 2 || x == 3) ? 150f : 0f, edges[y * 6 + x], "pixel " + x + "," + y);

            // a step of 100 sums to 300: clamped to 255, not wrapped
            for (int i = 0; i < 30; i++) step[i] *= 2;
            Assert.AreEqual(255f, ImageUtils.Sobel8bit(step, 6, 5, 10)[2 * 6 + 2]);
        }

        [TestMethod]
        public void TestThatChannelsRebuildTheSameColours()
        {
            var bmp = new System.Drawing.Bitmap(2, 1);
            bmp.SetPixel(0, 0, System.Drawing.Color.FromArgb(200, 100, 10));
            bmp.SetPixel(1, 0, System.Drawing.Color.FromArgb(0, 0, 255));

            List<float[][]> planes = ImageUtils.ToChannels(bmp);
            var rebuilt = (System.Drawing.Bitmap)ImageUtils.ToBitmapFromRgbTables(planes);

            CollectionAssert.AreEqual(new float[] { 200, 0 }, planes[0][0]);
            Assert.AreEqual(bmp.GetPixel(0, 0).ToArgb(), rebuilt.GetPixel(0, 0).ToArgb());
            Assert.AreEqual(bmp.GetPixel(1, 0).ToArgb(), rebuilt.GetPixel(1, 0).ToArgb());
        }
    }
}
