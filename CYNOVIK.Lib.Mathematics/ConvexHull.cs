/*
 * Computes the perimeter of the convex hull of integer contour points with the monotone chain
 * method.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CYNOVIK.Lib.Mathematics
{
    public class ConvexHull
    {
        /// <summary>
        /// Perimeter of the convex hull of the contour points (monotone chain).
        /// </summary>
        public static double ConvexHullLength2D(List<int[]> contour)
        {
            // Duplicate points are removed and the rest are sorted by x, then y, as the chain
            // construction requires.
            var pts = contour.Select(p => new Point(p[0], p[1])).Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            var hull = new List<Point>();

            // Pass 0 builds the lower hull left to right, and pass 1 builds the upper hull over
            // the reversed points; start stops pass 1 from popping lower-hull points.
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in pts)
                {
                    // A cross product of 0 or less means a clockwise or straight turn, so
                    // collinear points are dropped from the hull.
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                // The last point of each chain is the first of the other, so it is removed to
                // avoid a duplicate.
                hull.RemoveAt(hull.Count - 1);
                pts.Reverse();
            }

            double length = 0;
            // The modulo closes the polygon, e.g. the square (0,0), (2,0), (2,2), (0,2) gives 2 +
            // 2 + 2 + 2 = 8.
            for (int i = 0; i < hull.Count; i++)
            {
                Point a = hull[i], b = hull[(i + 1) % hull.Count];
                length += Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
            }

            return length;
        }

        private static long Cross(Point o, Point a, Point b)
        {
            // The products are taken in long so that large coordinates cannot overflow int.
            return (long)(a.X - o.X) * (b.Y - o.Y) - (long)(a.Y - o.Y) * (b.X - o.X);
        }
    }
}
