/*
 * Computes a raw geometric moment, the sum of x^p·y^q over the points, optionally weighted by a
 * per-point intensity. The sum is then normalised by the point count raised to (p+q+2)/2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Lib.Mathematics.Moments
{
    /// <summary>
    /// <see cref="http://en.wikipedia.org/wiki/Image_moment"/>
    /// </summary>
    public class GeometricMoment
    {
        public static double GeometricMoment2D(
            List<Point> points, float[] intensitiesOfPoints, bool isIntensity, int p, int q)
        {
            int n = isIntensity ? intensitiesOfPoints.Length : points.Count;
            double m = 0.0;
            if (isIntensity)
            {
                for (int i = 0; i < n; i++)
                {
                    m += Math.Pow(points[i].X, p)
                        * Math.Pow(points[i].Y, q)
                        * intensitiesOfPoints[i];
                }
            }
            else
            {
                for (int i = 0; i < n; i++)
                {
                    m += Math.Pow(points[i].X, p)
                        * Math.Pow(points[i].Y, q);
                }
            }

            // With p = q = 0 and no intensities, the sum is n and is divided by n¹, giving 1. With
            // intensities, n is the intensity count, which must not exceed the point count.
            return m / Math.Pow(n, (p + q + 2.0) / 2.0);
        }
    }
}
