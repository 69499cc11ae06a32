using System;
using System.Collections.Generic;
using System.Linq;
using CYNOVIK.Lib.Mathematics;


namespace CYNOVIK.Lib.Mathematics.Regression
{
    /// <summary>
    /// This class containes different types of method for computing different things from circles
    /// </summary>
    public class CircleFitting
    {
        /// <summary>
        /// Gets a list of points and compute their best interpolation around a circle in 2D using an algebraic fit solved by Newton iterations
        /// </summary>
        /// <param name="points">Points of input (points[i][0] is X, points[i][1] is Y)</param>
        /// <param name="centerX">Center of circle on x axis</param>
        /// <param name="centerY">Center of circle on y axis</param>
        /// <param name="radius">Average radius</param>
        /// <param name="error">Average radius variance</param>
        /// <returns>True if the fit converged</returns>
        public static bool CircleFit2D(List<float[]> points, out float centerX, out float centerY,
            out float radius, out float error)
        {
            // Outputs are zeroed first, so they hold 0 whenever the fit reports failure.
            centerX = 0;
            centerY = 0;
            radius = 0;
            error = 0;
            var bWellPosed = true;
            var maxIter = 20;

            double epsilon = 0.000000000001;
            int i, iter;

            var n = 0;

            double sumXX = 0, sumYY = 0, sumR2 = 0, sumXY = 0, sumR2Y = 0, sumR2X = 0;
            double root = 0, value = 1e20, previousValue, previousRoot, derivative;
            double meanR2, sqrR2X, sqrR2Y, covXY, coef0, coef1, coef2, coef22;
            double det, shiftX, shiftY, x0 = 0, y0 = 0;

            // Points are centred on their centroid before the moments are formed, which keeps the
            // sums small. The centroid is added back to the centre at the end.
            for (var m = 0; m < points.Count; m++)
            {
                x0 += points[m][0];
                y0 += points[m][1];
            }

            // With an empty list n is 0 and the centroid is NaN. No test in the Newton loop then
            // succeeds, and the method returns false after maxIter steps.
            n = points.Count;

            x0 = x0 / n;
            y0 = y0 / n;

            double xn, yn, tempSqrLength;
            for (i = 0; i < n; i++)
            {
                xn = points[i][0] - x0;
                yn = points[i][1] - y0;
                tempSqrLength = (xn * xn) + (yn * yn);
                sumXX = sumXX + (xn * xn);
                sumYY = sumYY + (yn * yn);
                sumR2 = sumR2 + (tempSqrLength * tempSqrLength);
                sumXY = sumXY + (xn * yn);
                sumR2Y = sumR2Y + (tempSqrLength * yn);
                sumR2X = sumR2X + (tempSqrLength * xn);
            }

            // All moments are means over the points, so the coefficients do not grow with the
            // point count.
            sumXX = sumXX / n;
            sumYY = sumYY / n;
            sumR2 = sumR2 / n;
            sumXY = sumXY / n;
            sumR2Y = sumR2Y / n;
            sumR2X = sumR2X / n;

            meanR2 = sumXX + sumYY;
            sqrR2X = sumR2X * sumR2X;
            sqrR2Y = sumR2Y * sumR2Y;
            covXY = (sumXX * sumYY) - (sumXY * sumXY);
            // The polynomial is coef0 + coef1 t + coef2 t² + 4 t⁴, and its root nearest zero gives
            // the fit. coef22 and the factor 16 build its derivative coef1 + 2 coef2 t + 16 t³.
            coef0 = (sqrR2X * sumYY) + (sqrR2Y * sumXX) - (sumR2 * covXY) - (2 * sumR2X * sumR2Y * sumXY) +
                (meanR2 * meanR2 * covXY);
            coef1 = (sumR2 * meanR2) + (4 * covXY * meanR2) - sqrR2X - sqrR2Y - (meanR2 * meanR2 * meanR2);
            coef2 = (4 * covXY) - (3 * meanR2 * meanR2) - sumR2;
            coef22 = coef2 + coef2;

            // Newton starts from root 0 with value 1e20, so the first step is never rejected for
            // growth. The fit fails if |value| grows, the root turns negative, or 20 steps pass
            // before the relative step falls to 1e-12.
            for (iter = 0; iter < maxIter; iter++)
            {
                previousValue = value;
                value = coef0 + (root * (coef1 + (root * (coef2 + (4 * root * root)))));
                if (Math.Abs(value) > Math.Abs(previousValue))
                {
                    bWellPosed = false;
                    break;
                }
                derivative = coef1 + (root * (coef22 + (16 * root * root)));
                previousRoot = root;
                root = previousRoot - value / derivative;
                if (Math.Abs(root - previousRoot) <= epsilon * Math.Abs(root))
                {
                    bWellPosed = true;
                    break;
                }
                if (root < 0.0)
                {
                    bWellPosed = false;
                    break;
                }
                if (iter == maxIter - 1)
                {
                    bWellPosed = false;
                    break;
                }
            }

            if (bWellPosed)
            {
                // shiftX and shiftY are the offsets of the centre from the centroid.
                det = (root * root) - (root * meanR2) + covXY;
                shiftX = ((sumR2X * (sumYY - root)) - (sumR2Y * sumXY)) / det / 2;
                shiftY = ((sumR2Y * (sumXX - root)) - (sumR2X * sumXY)) / det / 2;
                centerX = (float)(shiftX + x0);
                centerY = (float)(shiftY + y0);
                // The radius combines the squared centre offset, the mean squared distance from
                // the centroid and twice the root.
                radius = (float)Math.Sqrt((shiftX * shiftX) + (shiftY * shiftY) + meanR2 + (2 * root));
                // error is the mean over all points of squared distance to the centre minus
                // radius². It is in squared units, can be negative, and is not a variance of the
                // radius.
                for(i = 0;i < points.Count;i++)
                {
                    error = error + ((points[i][0] - centerX)*(points[i][0] - centerX));
                    error = error + ((points[i][1] - centerY) * (points[i][1] - centerY));
                    error = error - (radius*radius);
                }
                error = error/points.Count;
            }

            return bWellPosed;
        }

        /// <summary>
        /// For each point p(i) fits a circle through the points p(i-range) .. p(i+range) (p(i)={x,y})
        /// And computes the signed curvature = 1 / radius
        /// </summary>
        /// <param name="input">Contour points</param>
        /// <param name="range">Number of neighbours on each side used for the fit</param>
        /// <returns>Signed curvature per point (0 where the fit failed)</returns>
        public static List<float> CircleFittingCurvature(List<int[]> input, int range)
        {
            // There is one entry per point from index range to Count − range − 1, so the list is 2
            // * range shorter than input and entry k belongs to point k + range. range must be at
            // least 1, since the points before and after p(i) are read.
            var ret = new List<float>();
            for (int i = range; i < input.Count - range; i++)
            {
                var arg = new List<float[]>();
                for (var j = i-range; j < i+range+1; j++)
                {
                    arg.Add(new float[] { input[j][0], input[j][1] });
                }
                float centerx = 0;
                float centery = 0;
                float radius = 0;
                float error = 0;
                if (CircleFit2D(arg, out centerx, out centery, out radius, out error))
                {
                    // The magnitude is 1 / radius, multiplied by what MathUtility.IsLeft returns
                    // for the centre against the chord from p(i − 1) to p(i + 1).
                    ret.Add((1 / radius) * MathUtility.IsLeft(input[i - 1][0], input[i - 1][1], input[i + 1][0], input[i + 1][1], centerx, centery));
                }
                else
                {
                    // A failed fit still adds an entry, so the indices stay aligned with the
                    // points.
                    ret.Add(0);
                }
            }

            return ret;
        }
    }
}
