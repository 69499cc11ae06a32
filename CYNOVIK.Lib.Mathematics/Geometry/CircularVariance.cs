using System;
using System.Collections.Generic;
using System.Linq;

namespace CYNOVIK.Lib.Mathematics.Geometry
{
    public class CircularVariance
    {
        /// <summary>
        /// Variance of the contour points' distances to their centroid, divided by the squared mean distance (0 for a circle).
        /// </summary>
        public static double CircularVariance2D(List<int[]> contour)
        {
            // Scale-invariant. An empty contour throws from Average, and a single point gives 0/0,
            // so NaN.
            double cx = contour.Average(p => p[0]);
            double cy = contour.Average(p => p[1]);

            double[] radii = contour.Select(p => Math.Sqrt((p[0] - cx) * (p[0] - cx) + (p[1] - cy) * (p[1] - cy))).ToArray();
            double meanRadius = radii.Average();

            return radii.Sum(r => (r - meanRadius) * (r - meanRadius)) / (radii.Length * meanRadius * meanRadius);
        }
    }
}
