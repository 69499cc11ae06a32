/*
 * Converts image coordinates to polar form, with two independent methods. ToPolar2D turns a list
 * of pixel positions into radius and angle around their centroid. ToLogPolar2D resamples a grid
 * along rays from a given centre at geometrically growing radii.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Lib.Mathematics.Transforms
{
	public class Polar
	{

	    /// <summary>
	    /// Writes the mean X and Y into centerPt[0] and centerPt[1]. It then appends one radius and
	    /// one angle per point, in input order, to the given lists without clearing them. With no
	    /// points, the means are 0/0 and become NaN, and nothing is appended.
	    /// </summary>
	    public static void ToPolar2D(List<Point> binaryImage, ref double[] centerPt, List<double> polarRadius, List<double> polarAngle)
	    {
	        int NumberOfPixels = binaryImage.Count;

	        centerPt[0] = 0;
	        centerPt[1] = 0;

	        for (int j = 0; j < NumberOfPixels; j++)
	        {
	            centerPt[0] = centerPt[0] + binaryImage[j].X;

	            centerPt[1] = centerPt[1] + binaryImage[j].Y;
	        }

	        centerPt[0] = centerPt[0]/NumberOfPixels;
	        centerPt[1] = centerPt[1]/NumberOfPixels;

	        for (int j = 0; j < NumberOfPixels; j++)
	        {
	            double radius = Math.Sqrt((centerPt[0] - binaryImage[j].X)*(centerPt[0] - binaryImage[j].X) +
	                                      (centerPt[1] - binaryImage[j].Y)*(centerPt[1] - binaryImage[j].Y));

	            double angle = 0;

	            if (radius != 0)
	            {
	                // The four quadrant tests are exclusive and cover every point, giving an angle
	                // in [0, 2π) with X and Y both at or above the centre as the first quadrant.
	                // For points (0,0),(2,0),(2,2),(0,2), the centre is (1,1). The point (2,2)
	                // gets π/4, (0,2) gets 3π/4, (0,0) gets 5π/4 and (2,0) gets 7π/4.
	                if (binaryImage[j].X >= centerPt[0] && binaryImage[j].Y >= centerPt[1])
	                {
	                    angle = Math.Asin(Math.Abs(centerPt[1] - binaryImage[j].Y) / radius);
	                }
	                if (binaryImage[j].X < centerPt[0] && binaryImage[j].Y >= centerPt[1])
	                {
	                    angle = Math.PI - Math.Asin(Math.Abs(centerPt[1] - binaryImage[j].Y) / radius);
	                }
	                if (binaryImage[j].X < centerPt[0] && binaryImage[j].Y < centerPt[1])
	                {
	                    angle = Math.PI + Math.Asin(Math.Abs(centerPt[1] - binaryImage[j].Y) / radius);
	                }
	                if (binaryImage[j].X >= centerPt[0] && binaryImage[j].Y < centerPt[1])
	                {
	                    angle = 2*Math.PI - Math.Asin(Math.Abs(centerPt[1] - binaryImage[j].Y)/radius);
	                }

	                polarRadius.Add(radius);
	                polarAngle.Add(angle);
	            }
	            else //the point coincides with the center
	            {
	                // Keeps the two lists in step by reusing the previous angle, or 0 for the
	                // first entry.
	                if (polarAngle.Count != 0)
	                {
	                    polarRadius.Add(0);
	                    polarAngle.Add(polarAngle[polarAngle.Count - 1]);
	                }
	                else
	                {
	                    polarRadius.Add(0);
	                    polarAngle.Add(0);
	                }
	            }
	        }
	    }

        /// <summary>
        /// Returns nAngles rows, one per ray at angle k*2π/nAngles, each holding q samples at radii
        /// F^0, F^1 and so on from (centerX, centerY); m is indexed [y][x]. F exceeds 1 only when
        /// nAngles is at least 4. Example: nAngles 64 gives F ≈ 1.103, and a 100x100 grid centred
        /// at (50,50) gives rMax ≈ 70.7 and q = 43, raised to 44.
        /// </summary>
        public static T[][] ToLogPolar2D<T>(T[][] m, int centerX, int centerY, int nAngles)
        {
            double F = (nAngles + Math.PI) / (nAngles - Math.PI);
            int p = 1; // Start radius
            int n = nAngles;
            int mx = Math.Max(centerX, m[0].Length - centerX);
            int my = Math.Max(centerY, m.Length - centerY);
            double rMax = Math.Sqrt((double)(mx * mx + my * my));
            int q = (int)(Math.Log(rMax / p) / Math.Log(F));
            if (q % 2 != 0) q++; // q must be even
            double dt = 2.0 * Math.PI / nAngles; // Angle increment
            // Calculate the log polar transform
            T[][] ss = new T[n][];
            for (int k = 0; k < n; k++)
            {
                ss[k] = new T[q];
                double dAngle;
                dAngle = k * dt;
                double cosAngle = Math.Cos(dAngle);
                double sinAngle = Math.Sin(dAngle);
                double rd = 1;
                for (int d = 0; d < q; d++)
                {
                    double r = p * rd;
                    double u = r * cosAngle;
                    double v = r * sinAngle;
                    u = u + centerX;
                    // Points past the grid are clamped to its edge, so long rays repeat border
                    // values; the int casts then pick a pixel by truncation.
                    if (u < 0) u = 0;
                    if (u >= m[0].Length) u = m[0].Length - 1;
                    v = v + centerY;
                    if (v < 0) v = 0;
                    if (v >= m.Length) v = m.Length - 1;
                    ss[k][d] = m[(int)v][(int)u];
                    rd *= F;
                }
            }
            return ss;
        }

    }
}
