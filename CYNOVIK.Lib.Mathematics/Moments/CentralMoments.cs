using System;
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Lib.Mathematics.Moments
{
    /// <summary>
    /// Class for calculating central moments, which are using to measure variability of data around the mean (center of gravity).
    /// </summary>
    public class CentralMoment
    {
        /// <summary>
        /// Computes a central moment, in 2D, on a set of two coordinate axis.
        /// </summary>
        /// <param name="points">Coordinate axis</param>
        /// <param name="intensitiesOfPoints">If it has values, it computes weighted moment</param>
        /// <param name="isIntensity">checks that intensities are used or not</param>
        /// <param name="p">First order</param>
        /// <param name="q">Second order</param>
        /// <returns>Normalized central moment</returns>
        public static double CentralMoment2D(List<Point> points,float[] intensitiesOfPoints, bool isIntensity, int p, int q)
        {
            // When weighting, n comes from the intensity array, so points must hold at least that
            // many entries. Any extra points are ignored.
            int n = isIntensity ? intensitiesOfPoints.Length : points.Count;

            double muPQ = 0.0;
            double avgX = 0;
            double avgY = 0;
            double sumW = 0;

            for (var i = 0; i < n; i++)
            {
                double w = isIntensity ? intensitiesOfPoints[i] : 1.0;
                avgX = avgX + points[i].X * w;
                avgY = avgY + points[i].Y * w;
                sumW += w;
            }

            // This is the weighted centroid. With no points or a zero total weight this division
            // gives NaN, and so does the result.
            avgX /= sumW;
            avgY /= sumW;

            if (isIntensity)
            {
                for (var i = 0; i < n; i++)
                {
                    muPQ += Math.Pow(points[i].X - avgX, p) * Math.Pow(points[i].Y - avgY, q) * intensitiesOfPoints[i];
                }
            }
            else
            {
                for (var i = 0; i < n; i++)
                {
                    muPQ += Math.Pow(points[i].X - avgX, p) * Math.Pow(points[i].Y - avgY, q);
                }
            }

            // The divisor is n, not the weight sum, raised to (p+q+2)/2. For example, p=q=1 with
            // n=4 divides by 16, and p=1, q=0 divides by 8. Unweighted p=q=0 always gives 1.
            return muPQ / Math.Pow(n, (p + q + 2) / 2.0);
        }
    }
}
