/*
 * Checks geometry routines on inputs with known answers: a circle fit to exact points, 2D central,
 * geometric and Zernike moments, a signed distance map of a square, and the edge set of a Delaunay
 * triangulation.
 */
namespace AlgorithmTests.Cynovik
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using CYNOVIK.Lib.Mathematics;
    using CYNOVIK.Lib.Mathematics.Moments;
    using CYNOVIK.Lib.Mathematics.Regression;

    [TestClass]
    public class GeometryTests
    {
        [TestMethod]
        public void CircleFitOnExactPoints()
        {
            // Eight points 45 degrees apart on the circle of centre (10, 20) and radius 5.
            var pts = Enumerable.Range(0, 8).Select(i => new[] { 10 + 5 * (float)Math.Cos(i * Math.PI / 4), 20 + 5 * (float)Math.Sin(i * Math.PI / 4) }).ToList();

            float cx, cy, r, err;
            bool ok = CircleFitting.CircleFit2D(pts, out cx, out cy, out r, out err);

            Assert.IsTrue(ok);
            Assert.AreEqual(10f, cx, 1e-4f);
            Assert.AreEqual(20f, cy, 1e-4f);
            Assert.AreEqual(5f, r, 1e-4f);
        }

        [TestMethod]
        public void CentralAndGeometricMomentsOfASquare()
        {
            var pts = new List<Point> { new Point(0, 0), new Point(2, 0), new Point(0, 2), new Point(2, 2) };
            var ones = new float[] { 1, 1, 1, 1 };

            // The four corners lie 1 from their mean in x, so the squared deviations sum to 4, and
            // 0.25 equals that sum over 4 squared; the mixed (1, 1) moment cancels by symmetry.
            Assert.AreEqual(0.25, CentralMoment.CentralMoment2D(pts, ones, false, 2, 0), 1e-12);
            Assert.AreEqual(0.0, CentralMoment.CentralMoment2D(pts, ones, false, 1, 1), 1e-12);
            Assert.AreEqual(0.5, GeometricMoment.GeometricMoment2D(pts, ones, false, 1, 0), 1e-12);
            // With weight 4 on the two points at y = 2, the weighted mean y is 16 / 8 = 2.
            Assert.AreEqual(2.0, GeometricMoment.GeometricMoment2D(pts, new float[] { 0, 0, 4, 4 }, true, 0, 1), 1e-12);
        }

        [TestMethod]
        public void ZernikeMomentOfACross()
        {
            var pts = new List<Point> { new Point(5, 4), new Point(3, 4), new Point(4, 5), new Point(4, 3), new Point(4, 4) };
            var surface = new List<int[]> { new[] { 5, 4 }, new[] { 3, 4 }, new[] { 4, 5 }, new[] { 4, 3 } };

            // Z(2,0): radial polynomial 2r^2 - 1 is 1 on the arms and -1 at the centre, times 3 / (pi * 5)
            Assert.AreEqual(9 / (5 * Math.PI), ZernikeMoment.ZernikeMoment2D(pts, new float[5], surface, false, 2, 0), 1e-9);
            // Opposite arms cancel, so the order-1 moment is zero.
            Assert.AreEqual(0.0, ZernikeMoment.ZernikeMoment2D(pts, new float[5], surface, false, 1, 1), 1e-9);
        }

        [TestMethod]
        public void SignedDistanceMapOfASquare()
        {
            float[] img = new float[25];
            for (int y = 1; y <= 3; y++)
                for (int x = 1; x <= 3; x++)
                    img[y * 5 + x] = 1;
            float[] map = new float[25];

            DistanceMap.SignedDistanceMap2D(img, 5, 5, map, 0.5f);

            // Inside pixels hold the distance to the nearest background pixel (centre 2, square
            // corner 1); outside pixels hold 1 minus the distance to the nearest object pixel: 0
            // beside an edge, 1 - sqrt(2) at the image corner.
            Assert.AreEqual(2f, map[12]);
            Assert.AreEqual(1f, map[6]);
            Assert.AreEqual(0f, map[10]);
            Assert.AreEqual(1 - 1.4142135f, map[0], 1e-6f);
        }

        [TestMethod]
        public void DelaunayTriangulationEdges()
        {
            var pts = new[] { new Point(10, 10), new Point(50, 12), new Point(30, 40), new Point(20, 25), new Point(45, 30), new Point(5, 35), new Point(35, 20) };
            var delaunay = new Delaunay2D();
            foreach (var p in pts)
                delaunay.Insert(new DelaunayVertex(p.X, p.Y));

            // Each undirected edge appears once, keyed by its endpoints in ordinal order and then
            // sorted, so the list compares regardless of traversal order.
            var edges = delaunay.getEdges().Select(e => Key(e.getDest(), e.getTwin().getDest())).OrderBy(k => k).ToList();

            var expected = new[] { "10,10-20,25", "10,10-35,20", "10,10-5,35", "10,10-50,12", "20,25-30,40", "20,25-35,20", "20,25-5,35",
                "30,40-35,20", "30,40-45,30", "30,40-5,35", "35,20-45,30", "35,20-50,12", "45,30-50,12" };
            CollectionAssert.AreEqual(expected, edges);
        }

        private static string Key(DelaunayVertex a, DelaunayVertex b)
        {
            // getY is negated so the keys match the coordinates of the input Points.
            string sa = a.getX() + "," + -a.getY(), sb = b.getX() + "," + -b.getY();
            return string.CompareOrdinal(sa, sb) < 0 ? sa + "-" + sb : sb + "-" + sa;
        }
    }
}
