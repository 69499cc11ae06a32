namespace AlgorithmTests
{
    using System;
    using System.Linq;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using im3light;

    [TestClass]
    public class SegmentationTests
    {
        [TestMethod]
        public void GvfSegmentsTwoTouchingBlobs()
        {
            int w = 64, h = 48;
            Random rnd = new Random(4);
            Image3DStub img = new Image3DStub(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    img.Data[y * w + x] = 20 + rnd.Next(10) + (float)(200 * Math.Exp(-((x - 18) * (x - 18) + (y - 24) * (y - 24)) / 72.0)
                        + 200 * Math.Exp(-((x - 46) * (x - 46) + (y - 24) * (y - 24)) / 72.0));

            ConnectedComponentSet ccs = new GVFSegmentation(img).Segment();

            Assert.AreEqual(2, ccs.Count);
            ConnectedComponent left = ccs[0], right = ccs[1];
            Assert.AreEqual(18, left.MinX + left.Width / 2f, 1.5);
            Assert.AreEqual(46, right.MinX + right.Width / 2f, 1.5);
            Assert.AreEqual(24, left.MinY + left.Height / 2f, 1.5);
            Assert.AreEqual(500, left.Volume, 50);
            Assert.AreEqual(500, right.Volume, 50);
            // the two label regions touch: they are split by label, not by background
            Assert.AreEqual(right.MinX, left.MinX + left.Width);
            Assert.AreEqual(left.Volume, ccs.LabeledImage.Data.Count(v => v == 1));
            Assert.AreEqual(right.Volume, ccs.LabeledImage.Data.Count(v => v == 2));
        }

        [TestMethod]
        public void ComponentsFollowLabelsConnectivityVolumeAndEdits()
        {
            float[][] m = new float[][]
            {
                new float[] { 1, 1, 2, 2, 0, 0 },
                new float[] { 1, 1, 2, 2, 0, 3 },
                new float[] { 0, 0, 0, 0, 3, 0 },
                new float[] { 5, 0, 0, 0, 0, 0 },
            };
            Image3DStub img = new Image3DStub(m);

            ConnectedComponentSet eight = new ConnectedComponentSet(img, Connectivity.TwoD_8, 2, 4);
            ConnectedComponentSet four = new ConnectedComponentSet(img, Connectivity.TwoD_4, 1, float.MaxValue);

            // labels 1 and 2 touch but stay two; the diagonal 3s join only with 8-connectivity; the single 5 is too small
            Assert.AreEqual(3, eight.Count);
            CollectionAssert.AreEqual(new int[] { 2, 3, 8, 9 }, eight[1].Indices);
            Assert.AreEqual(4, eight[2].MinX);
            Assert.AreEqual(2, eight[2].Height);
            Assert.AreEqual(5, four.Count);
            CollectionAssert.AreEqual(new float[] { 1, 1, 2, 2, 0, 0, 1, 1, 2, 2, 0, 3, 0, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0 },
                eight.LabeledImage.Data);

            // a copy is edited, the original keeps its components; LabeledImage follows the edits
            ConnectedComponentSet copy = new ConnectedComponentSet(eight);
            copy[0].Clear();
            copy[1].AddIndices(new int[] { 3, 4, 5 }, 6, 4);
            Assert.AreEqual(0, copy[0].Width);
            Assert.AreEqual(6, copy[1].Volume);
            Assert.AreEqual(4, copy[1].Width);
            Assert.AreEqual(4, eight[1].Volume);
            CollectionAssert.AreEqual(new float[] { 0, 0, 2, 2, 2, 2, 0, 0, 2, 2, 0, 3 }, copy.LabeledImage.Data.Take(12).ToArray());
            Assert.AreEqual(1, eight.LabeledImage.Data[0]);
            ConnectedComponent block = new ConnectedComponentSet(new Image3DStub(Enumerable.Repeat(7f, 9).ToArray(), 3, 3),
                Connectivity.TwoD_4, 1, 9)[0];
            Assert.AreEqual(8, block.SurfacePoints.Count);
            Assert.IsFalse(block.SurfacePoints.Any(p => p[0] == 1 && p[1] == 1));
        }
    }
}
