/*
 * Standalone numeric and geometric helpers: a grid-edge test, the orientation sign of three
 * points, Gaussian smoothing of a sampled curve, polynomial roots from the eigenvalues of a
 * companion matrix, angle wrapping, and a walk through the integer cells along a segment. No
 * method here reads or writes a shared field. SmoothCurve and FindPolynomialRoots rely on the
 * Vector, Matrix and alglib helpers, and FindPolynomialRoots calls itself to peel off a zero
 * constant coefficient.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CYNOVIK.Lib.Mathematics.Statistics;

namespace CYNOVIK.Lib.Mathematics
{
    public class MathUtility
    {
        /// <summary>
        /// 1/sqrt(2π), about 0.3989.
        /// </summary>
        public static double SQRT_2PI_1 = 1 / Math.Sqrt(2 * Math.PI);

        public static bool IsBoundary(int x, int y, int w, int h)
        {
            // Coordinates on or outside the outermost row or column count as boundary; for w = 10,
            // both x = 0 and x = 9 return true.
            return x <= 0 || y <= 0 || x >= w - 1 || y >= h - 1;
        }

        public static int IsLeft(float p0X, float p0Y, float p1X, float p1Y, float p2X, float p2Y)
        {
            // The sign of the 2D cross product, taken in reverse order: for p0 = (0,0), p1 =
            // (1,0), p2 = (0,1), val = 0·0 − 1·1 = −1, so −1 is returned; collinear points give 0.
            var val = (p1Y - p0Y)*(p2X - p0X) - (p2Y - p0Y)*(p1X - p0X);

            if (val > 0)
                return 1;
            else if (val < 0)
                return -1;
            else
                return 0;
        }

        public static int GetFirstNonEmptyDatasetIndex(List<List<double>> data)
        {
            var ind = -1;

            // Returns −1 both for an empty outer list and when every inner list is empty.
            if (data.Count == 0)
                return ind;

            for (var i = 0; i < data.Count; i++)
                if (data[i].Count != 0)
                {
                    ind = i;
                    break;
                }

            return ind;
        }

        public static long IntegerFactorial(int inputValue)
        {
            long result = 1;

            // Inputs of 0 or below skip the loop and give 1; results above 20! do not fit in a
            // long.
            for (var i = 1; i < inputValue + 1; i++)
                result *= i;

            return result;
        }

        public static float[] SmoothCurve(float[] curve, int sigma)
        {
            // Shrinks sigma so the 2σ+1 mask fits inside the curve, e.g. length 10 with sigma 5
            // becomes sigma 4 and a 9-tap mask.
            if (2 * sigma >= curve.Length)
                sigma = (curve.Length - 1) / 2;

            var sq2pi1 = 1 / Math.Sqrt(2 * Math.PI);

            var gaussMask = new float[sigma * 2 + 1];
            var smoothedCurve = new float[curve.Length];

            var invsigma = 1f / sigma;
            var coef = 0.5f * invsigma * invsigma;

            var hmwidth = gaussMask.Length / 2;

            for (var x = 0; x < hmwidth; x++)
            {
                // Fills both ends of the mask at once with the Gaussian at distance hmwidth − x;
                // the centre, where the exponent is 0, is set separately below.
                var value = (float)(sq2pi1 * invsigma * Math.Exp(-((((hmwidth - x) * (hmwidth - x))) * coef)));
                gaussMask[x] = value;
                gaussMask[gaussMask.Length - x - 1] = value;
            }

            gaussMask[hmwidth] = (float)(sq2pi1 * invsigma);

            Vector.NormalizeL1Inplace(gaussMask);

            // Convolves only where the whole window lies inside the curve, i.e. indices sigma
            // through length − sigma − 1.
            for (var i = sigma; i < curve.Length - sigma; i++)
            {
                smoothedCurve[i] = 0;
                for (var j = 0; j < sigma * 2 + 1; j++)
                    smoothedCurve[i] += curve[i - sigma + j] * gaussMask[j];
            }

            // Edge samples copy the nearest fully convolved value; for length 10 and sigma 2,
            // indices 0 and 1 take index 2, and 8 and 9 take index 7.
            for (var i = 0; i < sigma; i++)
            {
                smoothedCurve[i] = smoothedCurve[sigma];
                smoothedCurve[smoothedCurve.Length - i - 1] =
                    smoothedCurve[smoothedCurve.Length - sigma - 1];
            }

            return smoothedCurve;
        }
        public static double Parabola3D(double[] pars, double[] coords)
        {
            var x = coords[0];
            var y = coords[1];

            // z = a·x² + b·y² + c·x·y + d·x + e·y + f, with pars supplying a to f in that order.
            var z = pars[0] * x * x + pars[1] * y * y + pars[2] * x * y + pars[3] * x + pars[4] * y + pars[5];

            return z;
        }

        public static alglib.complex[] FindPolynomialRoots(float[] pars)
        {
            var order = pars.Length - 1;
            var roots = new alglib.complex[order];
            // pars are read as p0 + p1·x + … + pn·xⁿ. The companion matrix has eigenvalues λ with
            // x = 1/λ. Example: pars = [−2, 1] gives c = [[0.5]], so λ = 0.5 and the root is 2.
            if (pars[0] != 0)
            {
                var c = Matrix.Zeros(order, order);

                for (var i = 0; i < order; i++)
                    c[0][i] = -pars[i + 1] / pars[0];
                for (var i = 1; i < order; i++)
                    c[i][i - 1] = 1;

                var m2D = ConversionUtility.To2DArrayDouble(c);
                double[] xs, ys;
                double[,] vl, vs;

                // With the vectors-needed flag set to 0, only eigenvalues are computed; xs holds
                // their real parts and ys their imaginary parts.
                alglib.evd.rmatrixevd(m2D, order, 0, out xs, out ys, out vl, out vs);

                for (var i = 0; i < order; i++)
                    roots[i] = 1 / new alglib.complex(xs[i], ys[i]);

            }
            else
            {
                // A zero constant term makes 0 a root; the remaining roots come from the
                // polynomial with that term removed.
                roots[0] = 0;

                if (order > 1)
                {
                    var par1 = Vector.Subvector(pars, 1, order);
                    var r1 = FindPolynomialRoots(par1);

                    for (var i = 1; i < order; i++)
                        roots[i] = r1[i - 1];
                }
            }

            return roots;
        }

        public static float FixAngle(float angle)
        {
            // Removes whole turns, truncating toward zero, then folds the rest into [−π, π]. For
            // example, 7 becomes 0.717, and −4 becomes 2π − 4 ≈ 2.283.
            var mult = (int)(angle / (2 * Math.PI));
            var ang = angle - mult * Math.PI * 2;

            if (ang > Math.PI)
                return (float)(ang - 2 * Math.PI);

            if (ang < -Math.PI)
                return (float)(2 * Math.PI + ang);

            return (float)ang;
        }

        public static List<int[]> GetLinePointCoordinates(Point start, Point end)
        {
            var coords = new List<int[]>();

            var x1 = start.X;
            var y1 = start.Y;
            var x2 = end.X;
            var y2 = end.Y;

            var dx = x2 - x1;
            var dy = y2 - y1;

            var linelen = Math.Sqrt(dx * dx + dy * dy);

            var xinc = dx / (float)linelen;
            var yinc = dy / (float)linelen;

            float x = x1;
            float y = y1;

            // Steps one unit of length at a time and records each new truncated cell, stopping
            // once within one cell of the end in both axes. For (0,0)→(3,0) this records x = 0, 1,
            // 2, and then the end point (3,0) is appended.
            while (true)
            {
                var xx = (int)x;
                var yy = (int)y;

                coords.Add(new[]
                {
                    xx,
                    yy
                });

                if (Math.Abs(xx - x2) <= 1 && Math.Abs(yy - y2) <= 1)
                    break;

                // Keeps stepping until the truncated cell changes, so the same cell is not
                // recorded twice in a row.
                do
                {
                    x += xinc;
                    y += yinc;
                } while ((int)x == xx && (int)y == yy);
            }

            coords.Add(new[]
            {
                x2,
                y2
            });

            return coords;
        }

        public static bool IsCircle(List<Point> obj, float sensitivity)
        {
            var principalAxes = Geometry.PrincipalAxes.PrincipalAxes2D(obj);

            return principalAxes > sensitivity;
        }
    }
}
