using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CYNOVIK.Lib.Mathematics.Geometry
{
    public class PrincipalAxes
    {
        /// <summary>
        /// Ratio of the minor to the major principal axis of the points (1 for a disk, towards 0 for a line).
        /// </summary>
        public static double PrincipalAxes2D(List<Point> pts)
        {
            double cx = pts.Average(p => p.X);
            double cy = pts.Average(p => p.Y);

            double sxx = pts.Average(p => (p.X - cx) * (p.X - cx));
            double syy = pts.Average(p => (p.Y - cy) * (p.Y - cy));
            double sxy = pts.Average(p => (p.X - cx) * (p.Y - cy));

            // mean ± spread are the covariance eigenvalues, so the result is the ratio of minor to
            // major standard deviation. Identical points give NaN.
            double mean = (sxx + syy) / 2;
            double spread = Math.Sqrt((sxx - syy) * (sxx - syy) / 4 + sxy * sxy);

            return Math.Sqrt((mean - spread) / (mean + spread));
        }
    }
}
