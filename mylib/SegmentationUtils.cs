/*
 * Labels grayscale images stored as row-major float[][] matrices (img[y][x]), and splits touching
 * objects in labelled images. Intensity labelling gets thresholds from k-means, a 1D Gaussian
 * mixture fitted by expectation maximization, or the AGMC thresholder, and applies them with
 * ApplyThresholds. Splitting traces a component's outline (SortedPointsList, FindContours) and
 * scores each contour point by the share of object pixels in a window around it. Strong local
 * maxima become ProminentPoints with direction vectors, and points facing each other are paired.
 * The component is cut along each pair's line and relabelled with 4-connectivity. Split runs this
 * per component on a bordered copy and merges results by elementwise maximum.
 */
using quavilin.collimg;
using mylib.image;
using mylib.im3;
using mylib.image.io;
using mylib.utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using static mylib.image.ImageUtils;
namespace mylib
{
    /// <summary>
    /// Static helpers only; the sole shared state is the two public AGMC default fields.
    /// </summary>
    public class SegmentationUtils
    {
        /// <summary>
        /// Defaults for the sigma and w arguments of AdaptiveGlobalMaximumClustering; they are
        /// static and not readonly, so any reassignment is seen by every reader.
        /// </summary>
        public static float AGMC_DEFAULT_SIGMA = 0.001f;
        public static float AGMC_DEFAULT_W = 1.0f;
        /// <summary>
        /// Contour point picked as a concavity candidate by the FindConcavePointsDir overloads and
        /// consumed by FindPairsByOrientation, FilterPairsByMidPoint and SplitSegment.
        /// </summary>
        public class ProminentPoint
        {
            /// <summary>
            /// Contour point as {x, y} in label-image coordinates; the same array instance as in
            /// the contour list.
            /// </summary>
            public int[] x;
            /// <summary>
            /// Vector from the midpoint of the two contour points Scale steps before and after x to
            /// x itself; its length is used as a distance scale when pairing.
            /// </summary>
            public PointF DirectionVector;
            /// <summary>
            /// Window radius at which the point was accepted.
            /// </summary>
            public int Scale;
            /// <summary>
            /// Local-maximum responses, one per tried radius from the smallest up, or a single
            /// value in the single-scale search.
            /// </summary>
            public float[] ScaleResponses;
        }
        /// <summary>
        /// Ordered run of 8-connected surface pixels that FindContours builds from points not on
        /// the first traced contour.
        /// </summary>
        public class ConnectedChain
        {
            public List<int[]> Points = new List<int[]>();
            /// <summary>
            /// Head and Tail use First/Last, so they throw on an empty chain; FindContours skips
            /// empty chains before reading them.
            /// </summary>
            public int[] Head
            {
                get
                {
                    return Points.First();
                }
            }
            public int[] Tail
            {
                get
                {
                    return Points.Last();
                }
            }
            /// <summary>
            /// True for an empty chain or when pt is an 8-neighbour of the last point, e.g. (4,5)
            /// after (5,6); an identical point gives a maximum difference of 0 and is rejected.
            /// </summary>
            public bool CanBeAttached(int[] pt)
            {
                if (Points.Count == 0)
                    return true;

                int[] d = NumericUtils.Sub(Points.Last(), pt);
                d = NumericUtils.Abs(d);

                //Both coordinates are <=1;
                return Statistics.Max(d) == 1;
            }
        }

        /// <summary>
        /// Returns the components of ccs in iteration order as a new list; no component is split or
        /// changed.
        /// </summary>
        public static List<ConnectedComponent> SplitPointPair(ConnectedComponentSet ccs)
        {
            
            List<ConnectedComponent> list = new List<ConnectedComponent>();
            foreach (ConnectedComponent cc in ccs)
            {
                list.Add(cc);
            }

            return list;
        }

        /// <summary>
        /// Thresholds come from the 2D image itself, and ApplyThresholds maps each pixel to its
        /// class by those thresholds.
        /// </summary>
        public static float[][] AdaptiveGlobalMaximumClustering(float[][] img, float sigma, float w)
        {
            float[] thrs = Thresholder.GetAGMCThresholds(img,  sigma, w);
            return ApplyThresholds(img, thrs);
        }

        /// <summary>
        /// The image is flattened to one vector so k-means clusters intensities only, ignoring
        /// pixel positions.
        /// </summary>
        public static float[][] KMeans(float[][] img, int classCount)
        {
            float[] v = Conversion.ToVector<float>(img);
            float[] thrs = Thresholder.GetKmeansThresholds(v, classCount);
            return ApplyThresholds(img, thrs);
        }

        /// <summary>
        /// Fits classCount Gaussians to the flattened intensities, initialised at local maxima with
        /// convergence tolerance 1e-5, then turns the mixture into thresholds scanned over the data
        /// range.
        /// </summary>
        public static float[][] ExpectationMaximization(float[][] img, int classCount)
        {
            float[] v = Conversion.ToVector<float>(img);

            MixtureOfGaussians1D model = ExpectationMaximization1D.Run(v, classCount, 
                ExpectationMaximization1D.InitializationType.LocalMaxima, 0.00001);

            float min = Statistics.Min(v);
            float max = Statistics.Max(v);
            // Threshold search resolution is one thousandth of the intensity range, e.g. values
            // 0..255 give a step of 0.255.
            float step = (max - min) * 0.001f;

            float[] thrs = ExpectationMaximization1D.ComputeThresholds(model, min, max, step);

            float[][] imgLabeled = ApplyThresholds(img, thrs);
            return imgLabeled;
        }

        /// <summary>
        /// Same pipeline as the overload above, but ExpectationMaximization1D.Run chooses the
        /// number of Gaussians itself.
        /// </summary>
        public static float[][] ExpectationMaximization(float[][] img)
        {
            float[] v = Conversion.ToVector<float>(img);

            MixtureOfGaussians1D model = ExpectationMaximization1D.Run(v, 0.00001);

            float min = Statistics.Min(v);
            float max = Statistics.Max(v);
            float step = (max - min) * 0.001f;
            
            float[] thrs = ExpectationMaximization1D.ComputeThresholds(model, min, max, step);

            float[][] imgLabeled = ApplyThresholds(img, thrs);
            return imgLabeled;
        }

        /// <summary>
        /// Calculates the curvature of all points in contour of the object.
        /// </summary>
        public static float[] CircleFittingCurvature(List<int[]> input, int range, int sigma)
        {
            // The result holds input.Count − 2·range values, the first one belonging to
            // input[range]; smoothing keeps that length.
            float[] resp = CircleFittingCurvature(input, range);
            resp = SmoothCurve(resp, sigma);
            return resp;
        }

        /// <summary>
        /// Gaussian smoothing of a 1D curve with a kernel of 2·sigma+1 taps; interior samples are
        /// convolved and the sigma samples at each end copy the nearest fully convolved value, so
        /// the output has the input's length.
        /// </summary>
        public static float[] SmoothCurve(float[] curve, int sigma)
        {
            // Shrinks sigma so the kernel fits the curve, e.g. length 9 with sigma 5 gives 10 ≥ 9,
            // so sigma becomes 4 and the kernel has 9 taps.
            if (2 * sigma >= curve.Length)
                sigma = (curve.Length - 1) / 2;
            float[] kernel = new float[2 * sigma + 1];
            float[] smoothed = new float[curve.Length];

            // len is kernel.Length / 2 computed in integers, so it equals sigma; tap i gets the
            // Gaussian weight at distance sigma − i, with d = 1/(2σ²).
            float val = 1 / (float)sigma;
            float d = 0.5f * val * val;
            float len = kernel.Length / 2;
            for (int i = 0; i < len; i++)
            {
                float k = (float)(Statistics.SQRT_2PI_1 * val * Math.Exp(-((len - i) * (len - i)) * d));
                kernel[i] = k;
                kernel[kernel.Length - i - 1] = k;
            }
            kernel[(int)len] = (float)(Statistics.SQRT_2PI_1 * val);


            // L1 normalisation makes the taps sum to 1, so the constant factor is irrelevant; for
            // sigma 2 the weights are about 0.153, 0.222, 0.251, 0.222, 0.153.
            NumericUtils.NormalizeL1(ref kernel);

            // Only indices with a full window, sigma..Length−sigma−1, are convolved; no
            // wrap-around or padding is used.
            for (int i = sigma; i < curve.Length - sigma; i++)
            {
                smoothed[i] = 0;
                for (int j = 0; j < sigma * 2 + 1; j++)
                    smoothed[i] += curve[i - sigma + j] * kernel[j];
            }

            // Edge samples are filled after the loop so they copy already computed interior
            // values.
            for (int i = 0; i < sigma; i++)
            {
                smoothed[i] = smoothed[sigma];
                smoothed[smoothed.Length - i - 1] = smoothed[smoothed.Length - sigma - 1];
            }

            return smoothed;
        }

        /// <summary>
        /// Signed curvature per contour point: a circle is least-squares fitted to the 2·range+1
        /// points centred on each point, and 1/radius is signed by the side of the chord on which
        /// the centre lies. range must be at least 1 so that input[i−1] and input[i+1] exist.
        /// </summary>
        public static float[] CircleFittingCurvature(List<int[]> input, int range)
        {
            List<float> resp = new List<float>();

            // Points within range of either end get no value, since the contour is not treated as
            // cyclic here.
            for (int i = range; i < input.Count - range; i++)
            {
                List<float[]> points = new List<float[]>();
                for (int j = i - range; j < i + range + 1; j++)
                {
                    points.Add(new float[] { (float)input[j][0], (float)input[j][1] });
                }

                float centerX = 0.0f;
                float centerY = 0.0f;
                float radius = 0.0f;
                float error = 0.0f;

                // The four locals are only read when the fit reports convergence.
                if (CircleFit2D(points, out centerX, out centerY, out radius, out error))
                {
                    // IsLeft tests the centre against the chord from input[i−1] to input[i+1], so
                    // bends in opposite turning directions along the traversal get opposite signs.
                    resp.Add(1/radius * IsLeft(input[i - 1][0], input[i - 1][1], input[i + 1][0], input[i + 1][1], centerX, centerY));
                }
                else
                {
                    // A failed fit, for instance on nearly collinear points whose radius is
                    // unbounded, contributes zero curvature.
                    resp.Add(0);
                }
            }


            return resp.ToArray();
        }

        /// <summary>
        /// The circle fit algorithm is a 2D implementation of a 3D algorithm found in W. Wang et al. [2006]. 
        /// It fits a circle in the least squares sense using a 3D paraboloid by forcing the paraboloid to 
        /// have form h = x*x + y*y -2*a*x -2*b*y + a*a + b*b – r*r.
        /// 
        /// Note: Algorithm results are numerically sensitive.
        /// 
        /// Algorithm Reference:W. Wang, J. Wang, M.-S. Kim,
        ///   "An algebraic condition for the separation of two ellipsoids",
        ///   Computer Aided Geometric Design, 18, 6, 531-539, 2001, 
        ///   http://dx.doi.org/10.1016/S0167-8396(01)00049-2.
        /// 
        /// Parameters:Input:  points = list of Nx2 floating-point vertices.
        ///   N = number of vertices: 3 <= N <= UINT_MAX.
        /// Output: (centerX,centerY) = center of the circle.
        /// Output: radius = final estimate.
        /// Output: error = least-squares error of the fit.
        /// Returns:true if fit succeeded, 
        /// false if fit failed.
        /// </summary>
        public static bool CircleFit2D(List<float[]> points,
                                        out float centerX, out float centerY,
                                        out float radius, out float error)
        {
            // Outputs stay zero when the fit does not converge.
            centerX = 0;
            centerY = 0;
            radius = 0;
            error = 0;
            bool converged = true;

            // At most 20 Newton steps with a relative step tolerance of 1e-12 on m.
            int maxIterations = 20;
            double toler = 1e-12;


            int pointSetSize = 0;
            double sxx = 0;
            double sxy = 0;
            double syy = 0;
            double sxr2 = 0;
            double syr2 = 0;
            double p1 = 0;
            double p3 = 0;
            double p5 = 0;


            double lastM = 0;
            double m = 0;
            // n begins huge so the first "wrong direction" test, which compares |n| with the
            // previous value, cannot fire.
            double n = 1e+20;
            double d = 0;
            double d1 = 0; double d2 = 0; double d3 = 0;



            int i = 0;
            double temp = 0;
            double xAve = 0;
            double yAve = 0;
            double a = 0; double b = 0;

            // compute Cartesian averages
            for (i = 0; i < points.Count; i++)
            {
                xAve += (double)points[i][0];
                yAve += (double)points[i][1];
            }
            pointSetSize = points.Count;
            xAve /= pointSetSize; // average x-coordinates
            yAve /= pointSetSize; // average y-coordinates

            // compute the translations
            double xTranslation = xAve;
            double yTranslation = yAve;
            double x = 0;
            double y = 0;
            // Points are shifted to their centroid before the moments are accumulated, which keeps
            // the sums small and better conditioned; the centroid is added back to the centre at
            // the end.
            for (i = 0; i < pointSetSize; i++)
            {
                x = (double)points[i][0] - xTranslation;
                y = (double)points[i][1] - yTranslation;
                temp = x * x + y * y;
                sxx += x * x;
                syy += y * y;
                sxy += x * y;
                sxr2 += x * temp;
                syr2 += y * temp;
                p1 += temp * temp;
            }
            // All moments become means over the point count, so p3 = sxx + syy is the mean squared
            // distance from the centroid.
            sxx /= pointSetSize;
            syy /= pointSetSize;
            sxy /= pointSetSize;
            sxr2 /= pointSetSize;
            syr2 /= pointSetSize;
            p1 /= pointSetSize;

            //=====================================================================
            // Reference:  Computer Aided Geometric Design 18 (2001) 531-539,
            //             Springer-Verlag.
            //=====================================================================

            // compute the parameters of the characteristic polynomial
            p3 = sxx + syy;     // an upper bound for the parameter n
            // d2 is the determinant of the centred covariance matrix; it is zero when all points
            // lie on a line.
            d2 = syy * sxx - sxy * sxy;
            p5 = sxr2 * sxr2 * syy + syr2 * syr2 * sxx - p1 * d2 - 2 * sxr2 * syr2 * sxy + p3 * p3 * d2;
            d3 = p1 * p3 + 4 * d2 * p3 - sxr2 * sxr2 - syr2 * syr2 - p3 * p3 * p3;
            d1 = 4 * d2 - 3 * p3 * p3 - p1;
            d = 2 * d1;

            // use Newton-Raphson iterations to compute the solution
            for (int counter = 0; counter < maxIterations; counter++)
            {
                // Newton iteration from m = 0 on n(m) = 4m⁴ + d1·m² + d3·m + p5, whose derivative
                // 16m³ + 2·d1·m + d3 is written with d = 2·d1.
                lastM = n; // save for convergence test
                n = p5 + m * (d3 + m * (d1 + 4 * m * m));    // equation [10]
                // Stops as non-converged if the residual grows instead of shrinking.
                if (Math.Abs(n) > Math.Abs(lastM))     // wrong direction
                {
                    converged = false;
                    break;
                }
                temp = d3 + m * (d + 16 * m * m);         // derivative of [10]
                a = m;
                m = a - n / temp;             // the iteration


                // Relative change test; success breaks before the sign and iteration-count checks
                // below.
                if (Math.Abs((m - a) / m) < toler)    // convergence?
                {
                    converged = true;
                    break;
                }

                // A negative m also fails the fit.
                if (m < 0)        // we have not approached from the left
                {
                    converged = false;
                    break;
                }
                if (counter == maxIterations - 1)    // maximum # of iterations executed?
                {
                    converged = false;   // not accurate enough
                    break;
                }
            }

            // compute the final circle parameters
            if (converged)
            {
                // some intermediate computations
                temp = (m * m - m * p3 + d2);
                // Solves the centred linear system for the centre offset (a, b) at the found m;
                // temp is the determinant of the covariance matrix shifted by m.
                a = (sxr2 * (syy - m) - syr2 * sxy) / temp / 2;
                b = (syr2 * (sxx - m) - sxr2 * sxy) / temp / 2;
                centerX = (float)(a + xAve);
                centerY = (float)(b + yAve);
                // r² = a² + b² + p3 + 2m, all measured in centred coordinates.
                radius = (float)(Math.Sqrt((a * a) + (b * b) + p3 + 2 * m));
                float r2 = radius * radius;
                for (i = 0; i < points.Count; i++)
                {
                    error += (points[i][0] - centerX) * (points[i][0] - centerX);
                    error += (points[i][1] - centerY) * (points[i][1] - centerY);
                }
                // error becomes the mean squared distance of the points to the fitted centre minus
                // r², computed in float.
                error -= points.Count * r2;  // least-squares error
                error /= points.Count;   // normalized error - useful for comparison
            }
            return converged;
        }

        /*===============================================================
        *  Function : IsLeft()                                           
        *  Algorithm published by Dan Sunday
        *  Return : < 0 if the P2 is to left, = 0 if on line, > 0 if right
        ================================================================*/
        public static int IsLeft( float P0X, float P0Y, float P1X, float P1Y,  float P2X, float P2Y)
        {
            // Sign of a 2D cross product; e.g. P0 = (0,0), P1 = (1,0), P2 = (0,1) gives 0·0 − 1·1
            // = −1, so the result is −1.
            float direction = ( P1Y - P0Y )*( P2X- P0X )-(P2Y - P0Y)*(P1X - P0X);
            if (direction > 0)
                return 1;
            if (direction < 0)
                return -1;
            return 0;
        }

        /// <summary>
        /// Builds a binary image of the component's pixels, traces its outline with
        /// SortedPointsList and scores every outline point.
        /// </summary>
        public static float[] AreasRatioCurvature(ConnectedComponent cc, int winRadius)
        {
            float[][] binImage = ImageUtils.FromIndices(cc.Indices, cc.LabelImage.Width, cc.LabelImage.Height, 1f);
            List<int[]> surface = SortedPointsList(cc);
            float[] resp = AreasRatioCurvature(surface, binImage, winRadius);
            return resp;
        }

        /// <summary>
        /// For each surface point, the fraction of zero (background) pixels in a square window of
        /// side 2·winRadius+1 centred on it, clipped to the image.
        /// </summary>
        public static float[] AreasRatioCurvature(List<int[]> surface, float[][] binImage, int winRadius)
        {
            int width = binImage[0].Length;
            int height = binImage.Length;
            float[] resp = new float[surface.Count];
            for (int k = 0; k < resp.Length; k++)
            {
                int X = surface[k][0];
                int Y = surface[k][1];

                // Clipping keeps the window inside the image, so points near the border are scored
                // over a smaller area.
                int minY = Math.Max(Y - winRadius, 0);
                int maxY = Math.Min(Y + winRadius, height - 1);

                int minX = Math.Max(X - winRadius, 0);
                int maxX = Math.Min(X + winRadius, width - 1);

                // Uses the clipped window area, e.g. winRadius 2 away from the border gives 25
                // pixels; 10 zeros among them yield 0.4.
                float invTotal = 1f / ((maxY - minY + 1) * (maxX - minX + 1));
                int sum = 0;
                
                for (int i = minY; i <= maxY; i++)
                    for (int j = minX; j <= maxX; j++)
                    {
                        if (binImage[i][j] == 0)
                        {
                            sum++;
                        }
                    }
                resp[k] = sum * invTotal;
            }
            return resp;
        }

        /// <summary>
        /// Like AreasRatioCurvature, but only pixels inside a disk mask of radius winRadius count,
        /// and the ratio is taken over the mask weights left after clipping.
        /// </summary>
        public static float[] AreasRatioCurvatureCircle(List<int[]> surface, float[][] binImage, int winRadius)
        {
            int width = binImage[0].Length;
            int height = binImage.Length;

            float[][] wkernel = Matrix.CreateDiskMask(winRadius);

            // Each call writes the disk mask as text to mask.log in the working directory.
            string[] lines = StringUtils.ToStrings(wkernel, false);
            File.WriteAllLines("mask.log", lines);

            float[] resp = new float[surface.Count];
            for (int k = 0; k < resp.Length; k++)
            {
                int X = surface[k][0];
                int Y = surface[k][1];

                int minY = Math.Max(Y - winRadius, 0);
                // Maps the clipped image window onto mask indices, e.g. Y = 1 with winRadius 3
                // gives minY 0 and winMinY 2, so mask rows 2..6 are used.
                int winMinY = winRadius + (minY - Y);
                int maxY = Math.Min(Y + winRadius, height - 1);
                int winMaxY = winRadius + (maxY - Y);
                int minX = Math.Max(X - winRadius, 0);
                int winMinX = winRadius + (minX - X);
                int maxX = Math.Min(X + winRadius, width - 1);
                int winMaxX = winRadius + (maxX - X);

                // wtotal sums only the mask part that overlaps the image, so clipped points are
                // normalised by their real disk area.
                float wtotal = 0;
                for (int i = winMinY; i <= winMaxY; i++)
                    for (int j = winMinX; j <= winMaxX; j++)
                        wtotal += wkernel[i][j];
                wtotal = 1f / wtotal;

                int sum = 0;
                for (int i = minY; i <= maxY; i++)
                    for (int j = minX; j <= maxX; j++)
                    {
                        // Mask entries are compared with exactly 1, so a pixel is counted only
                        // where the mask holds 1 and the image holds 0.
                        if (wkernel[winRadius + i - Y][winRadius + j - X] == 1 && binImage[i][j] == 0)
                        {
                            sum++;
                        }
                    }
                resp[k] = sum * wtotal;
            }
            return resp;
        }

        /// <summary>
        /// Scores each outline point for every radius from minRad to maxRad, takes the median
        /// across radii and smooths the result; minRad must not exceed maxRad or responses[0] is
        /// out of range.
        /// </summary>
        public static float[] AreasRatioCurvature(ConnectedComponent cc, int minRad, int maxRad)
        {
            float[][] binImage = ImageUtils.FromIndices(cc.Indices, cc.LabelImage.Width, cc.LabelImage.Height, 1f);
            List<int[]> surface = SortedPointsList(cc);

            var responses = new List<float[]>();

            for (int winRadius = minRad; winRadius <= maxRad; winRadius++)
            {
                float[] resp = AreasRatioCurvature(surface, binImage, winRadius);
                responses.Add(resp);
            }


            int sz = responses[0].Length;
            float[] results = new float[sz];

            for (int i = 0; i < sz; i++)
            {
                float[] tmp = new float[responses.Count];
                int cnt = 0;
                for (int j = 0; j < responses.Count; j++)
                {
                    tmp[j] = responses[j][i];
                    if (tmp[j] > 0)
                        cnt++;
                    
                }
                // The median keeps a single outlying radius from deciding a point's score.
                results[i] = Statistics.Median(tmp);
            }

            // Gaussian smoothing with sigma 2; the ends of the open curve copy their nearest
            // interior value.
            results = SmoothCurve(results, 2);

            return results;
        }

        /// <summary>
        /// Returns outline points whose local share of object pixels is a strong local maximum,
        /// which marks inward notches; contours receives every traced contour.
        /// </summary>
        public static List<int[]> FindConcavePoints(ConnectedComponent cc, out List<List<int[]>> contours)
        {
            float tolerance1 = 0.01f;
            float tolerance2 = 0.1f;
            float tolerance3 = 0.50f;
            float[][] img = Conversion.ToMatrix<float>(cc.LabelImage.Data, cc.LabelImage.Height);
            // Lower bound for the window radius is 1% of the smaller image side, e.g. a 400×300
            // label image gives 3.
            float minWinRadius = img[0].Length > img.Length ?  img.Length * tolerance1 : img[0].Length * tolerance1;
            contours = FindContours(cc);
            List<int[]> pts = new List<int[]>();

            foreach (List<int[]> conno in contours)
            {
                // Radius grows with contour length, e.g. 800 contour points give max(3, 8) = 8,
                // truncated to an integer.
                int winRadius = (int)Math.Max(minWinRadius, conno.Count * tolerance1);

                float[] responses = AreasRatioCurvature(conno, img, winRadius);
                // Adding −1 and negating maps each background ratio r to 1 − r, so points
                // surrounded by more object pixels score higher.
                responses = NumericUtils.Add(responses, -1);
                NumericUtils.Negate(ref responses);
                // Cyclic maxima search, since contours are closed; its window is half the radius,
                // e.g. 4 for radius 8.
                float[] maxima = Morphology1D.LocalMaximaCyclic(responses, tolerance2, (int)(winRadius * tolerance3));
                for (int i = 0; i < responses.Length; i++)
                {
                    // Only points whose value in the maxima array exceeds 0.6 are kept.
                    if (maxima[i] > 0.6f)
                    {
                        pts.Add(conno[i]);
                    }
                }
            }

            return pts;

        }

        /// <summary>
        /// Same detection as FindConcavePoints, but also records, for each accepted point, a
        /// direction vector from its chord midpoint and the window radius used.
        /// </summary>
        public static List<ProminentPoint> FindConcavePointsDir(ConnectedComponent cc, out List<List<int[]>> contours, bool diskWindow = true)
        {
            float tolerance1 = 0.01f;
            float tolerance2 = 0.1f;
            float tolerance3 = 0.50f;
            float[][] img = Conversion.ToMatrix<float>(cc.LabelImage.Data, cc.LabelImage.Height);
            float minWinRadius = img[0].Length > img.Length ? img.Length * tolerance1 : img[0].Length * tolerance1;
            contours = FindContours(cc);
            List<ProminentPoint> pts = new List<ProminentPoint>();

            foreach (List<int[]> conno in contours)
            {
                int winRadius = (int)Math.Max(minWinRadius, conno.Count * tolerance1);

                // diskWindow chooses the disk-masked score, otherwise the square window.
                float[] responses = diskWindow ? AreasRatioCurvatureCircle(conno, img, winRadius) : AreasRatioCurvature(conno, img, winRadius);
                responses = NumericUtils.Add(responses, -1);
                NumericUtils.Negate(ref responses);
                float[] maxima = Morphology1D.LocalMaximaCyclic(responses, tolerance2, (int)(winRadius * tolerance3));
                // The pseudo-cyclic copy is indexed with offset winRadius, so conno_cyc[i] and
                // conno_cyc[i + 2·winRadius] are the contour points winRadius steps before and
                // after conno[i], wrapping around the closed contour.
                int[][] conno_cyc = NumericUtils.ToPseudoCyclicVector(conno.ToArray(), winRadius);
                for (int i = 0; i < responses.Length; i++)
                {
                    if (maxima[i] > 0.6f)
                    {
                        ProminentPoint pt = new ProminentPoint();
                        pt.x = conno[i];
                        int[] p1 = conno_cyc[i];
                        int[] p2 = conno_cyc[i + winRadius * 2];
                        int[] sum = NumericUtils.Add(p1, p2);
                        float[] mean = NumericUtils.Mul(sum, 0.5f);
                        // On a notch, the chord between the two neighbours passes outside the
                        // object, so this vector from the chord midpoint tends to point into the
                        // object.
                        PointF dir = new PointF(conno[i][0] - mean[0], conno[i][1] - mean[1]);
                        pt.DirectionVector = dir;
                        pt.Scale = winRadius;
                        pt.ScaleResponses = new float[] { maxima[i] };

                        pts.Add(pt);
                    }
                }
            }

            return pts;

        }

        /// <summary>
        /// Multi-scale version: every radius from minR to maxR gets its own maxima array, and a
        /// point is accepted on its best radius, with the direction vector derived from that
        /// radius.
        /// </summary>
        public static List<ProminentPoint> FindConcavePointsDir(ConnectedComponent cc, out List<List<int[]>> contours, int minR, int maxR, bool diskWindow = true)
        {
            float tolerance2 = 0.1f;
            float tolerance3 = 0.50f;
            float[][] img = Conversion.ToMatrix<float>(cc.LabelImage.Data, cc.LabelImage.Height);
            contours = FindContours(cc);
            List<ProminentPoint> pts = new List<ProminentPoint>();

            foreach (List<int[]> conno in contours)
            {
                List<float[]> responses = new List<float[]>();
                // Each scale uses its own radius both for the window and for the maxima search
                // window.
                for (int winR = minR; winR <= maxR; winR++)
                {
                    int winRadius = winR;
                    float[] resp = diskWindow ? AreasRatioCurvatureCircle(conno, img, winRadius) : AreasRatioCurvature(conno, img, winRadius);
                    resp = NumericUtils.Add(resp, -1);
                    NumericUtils.Negate(ref resp);
                    float[] maxima = Morphology1D.LocalMaximaCyclic(resp, tolerance2, (int)(winRadius * tolerance3));
                    responses.Add(maxima);
                }
                // Padding by maxR lets every tried radius look back and forward without leaving
                // the array.
                int[][] conno_cyc = NumericUtils.ToPseudoCyclicVector(conno.ToArray(), maxR);
                for (int i = 0; i < conno.Count; i++)
                {
                    // Starts from the smallest radius; the <= comparison below moves ties to the
                    // larger radius, so maxR_fnd is the largest radius reaching the peak.
                    float maxScale = responses[0][i];
                    int maxR_fnd = minR;
                    float[] maxResps = new float[responses.Count];
                    maxResps[0] = responses[0][i];
                    // cnt counts radii with zero response.
                    int cnt = maxResps[0] == 0 ? 1 : 0; 
                    for (int winR = 1; winR < responses.Count; winR++)
                    {
                        maxResps[winR] = responses[winR][i];
                        if (maxScale <= responses[winR][i])
                        {
                            maxScale = responses[winR][i];
                            maxR_fnd = minR + winR;
                        }
                        if (maxResps[winR] == 0)
                            ++cnt;
                    }
                    //not completely flat
                    if (maxScale > 0.6f && cnt < maxResps.Length / 2)
                    {
                        // Accepted points need a peak above 0.6 and fewer than half zero radii,
                        // e.g. minR 5 to maxR 20 gives 16 radii, so at most 7 zeros.
                        ProminentPoint pt = new ProminentPoint();
                        pt.x = conno[i];
                        //start direction vector 
                        int[] p1 = conno_cyc[i + maxR - maxR_fnd];
                        // With offset maxR, these indices are conno[i − maxR_fnd] and conno[i +
                        // maxR_fnd].
                        int[] p2 = conno_cyc[i + maxR + maxR_fnd];
                        int[] sum = NumericUtils.Add(p1, p2);
                        float[] mean = NumericUtils.Mul(sum, 0.5f);
                        PointF dir = new PointF(conno[i][0] - mean[0], conno[i][1] - mean[1]);

                        // IndexOf returns the first peak, the smallest radius reaching maxScale;
                        // if it differs from maxR_fnd, both directions are averaged, e.g. equal
                        // peaks at radii 7 and 9.
                        int maxWinR = minR + Array.IndexOf(maxResps, maxScale);
                        if (maxWinR != maxR_fnd)
                        {
                            p1 = conno_cyc[i + maxR - maxWinR];
                            p2 = conno_cyc[i + maxR + maxWinR];
                            sum = NumericUtils.Add(p1, p2);
                            float[] mean2 = NumericUtils.Mul(sum, 0.5f);
                            PointF dir2 = new PointF(conno[i][0] - mean2[0], conno[i][1] - mean2[1]);

                            dir.X = (dir.X + dir2.X) * 0.5f;
                            dir.Y = (dir.Y + dir2.Y) * 0.5f;
                        }
                        //end direction vector 

                        pt.DirectionVector = dir;
                        // Scale records the largest radius reaching the peak.
                        pt.Scale = maxR_fnd;
                        pt.ScaleResponses = maxResps;

                        pts.Add(pt);
                    }
                }

            }

            return pts;

        }

        //https://math.stackexchange.com/questions/45245/dot-products-of-lines-and-planes?rq=1
        public static List<ProminentPoint[]> FindPairsByOrientation(List<ProminentPoint> pts, float maxDist)
        {
            // −√2/2 is cos 135°, so paired direction vectors must differ by at least 135°.
            float minAngle = -0.70710677f;
            // Direction lengths serve both to normalise the cosines and as a distance scale for
            // the pair.
            float[] norms = new float[pts.Count];
            float[] Invnorms = new float[pts.Count];
            for (int i = 0; i < pts.Count; i++)
            {
                norms[i] = (float)Math.Sqrt( pts[i].DirectionVector.X * pts[i].DirectionVector.X +
                                pts[i].DirectionVector.Y * pts[i].DirectionVector.Y);
                Invnorms[i] = 1.0f / norms[i];
            }
            
            List<ProminentPoint[]> pairs = new List<ProminentPoint[]>();

            for (int i = 0; i < pts.Count; i++)
            {
                ProminentPoint pt1 = pts[i];
                for (int j = i + 1; j < pts.Count; j++)
                {
                    ProminentPoint pt2 = pts[j];


                    float cosAng = 
                        pt1.DirectionVector.X * pt2.DirectionVector.X + 
                        pt1.DirectionVector.Y * pt2.DirectionVector.Y;


                    // Positive dot products are rejected before normalisation because the angle is
                    // then below 90°.
                    if (cosAng > 0)
                        continue;

                    cosAng *= Invnorms[i] * Invnorms[j];

                    if (cosAng > minAngle)
                        continue;

                    float dist = NumericUtils.EuclidianDistance(pt1.x, pt2.x);
                    
                    // Pairs farther apart than three times the sum of their direction lengths are
                    // dropped.
                    if (dist > 3 * (norms[i] + norms[j]))
                        continue;

                    // Distant pairs must also face each other: each direction must lie within 45°
                    // of the line toward the other point. E.g. (0,0) with direction (3,0) and
                    // (10,0) with direction (−4,0): cosine −1, distance 10 ≤ 21 but > 7, both
                    // checks give 1, so they pair.
                    if (dist > norms[i] + norms[j])
                    {
                        int[] newDir = NumericUtils.Sub(pt2.x, pt1.x);
                        float[] newDirf = Conversion.ToFloats(newDir);
                        float invNorm = 1.0f / NumericUtils.L2norm(newDirf);
                        float cosAng1 = (newDirf[0] * pt1.DirectionVector.X + newDirf[1] * pt1.DirectionVector.Y) * Invnorms[i] * invNorm;
                        
                        if (cosAng1 < -minAngle)
                            continue;

                        float cosAng2 = (-newDirf[0] * pt2.DirectionVector.X - newDirf[1] * pt2.DirectionVector.Y) * Invnorms[j] * invNorm;

                        if (cosAng2 < -minAngle)
                            continue;
                    }

                    // Each unordered pair is produced at most once, because j starts after i.
                    ProminentPoint[] pair = new ProminentPoint[2];
                    pair[0] = pt1;
                    pair[1] = pt2;
                    pairs.Add(pair);
                }
            }
            return pairs;
        }

        /// <summary>
        /// Keeps a pair only if cc.Contains accepts the integer-truncated midpoint of its two
        /// points, so a cut between them passes the component there.
        /// </summary>
        public static List<ProminentPoint[]> FilterPairsByMidPoint(List<ProminentPoint[]> pairs, ConnectedComponent cc)
        {
            List<ProminentPoint[]> filtered = new List<ProminentPoint[]>();
            
            foreach (ProminentPoint[] pair in pairs)
            {
                int[] sum = NumericUtils.Add(pair[0].x, pair[1].x);
                float[] mean = NumericUtils.Mul(sum, 0.5f);

                if (cc.Contains((int)mean[0], (int)mean[1], 0))
                {
                    filtered.Add(pair);
                }
            }

            return filtered;
        }

        /// <summary>
        /// Traces the outline of cc by following its surface pixels in 8-connected steps from the
        /// topmost-leftmost one. The returned list is closed, with the first point repeated at the
        /// end; fewer than two surface points give an empty list.
        /// </summary>
        public static List<int[]> SortedPointsList(ConnectedComponent cc)
        {
            if (cc.SurfacePoints.Count == 0 || cc.SurfacePoints.Count == 1)
                return new List<int[]>();

            int totalTraversedPts = 0;
            int currDir = 0;
            int width = cc.Width;
            int height = cc.Height;
            int minX = cc.MinX;
            int minY = cc.MinY;
            int total = width * height;
            int[] start = new int[2];
            int[] pt = new int[2];
            int[] pt1 = new int[2];
            int[] pt2 = new int[2];
            List<int> codes = new List<int>();
            List<int[]> conno = new List<int[]>();
            // Surface points are rasterised into a bounding-box image with coordinates relative to
            // (MinX, MinY), and shifted back when added to the output.
            float[] imgData = new float[width * height];
            for (int k = 0; k < total; k++)
            {
                imgData[k] = 0;
            }
            for (int j = 0; j < cc.SurfacePoints.Count; j++)
            {
                imgData[(cc.SurfacePoints[j][0] - minX) + (cc.SurfacePoints[j][1] - minY) * width] = 255;
            }
            start[0] = -1;
            start[1] = -1;
            // Row-major scan, so the start is the first surface pixel of the top row.
            for (int i = 0; i < imgData.Length; i++)
            {
                if (imgData[i] != 0)
                {
                    start[0] = (i % width);
                    start[1] = (i / width);
                    break;
                }
            }
            if (start[0] == -1 && start[1] == -1) return conno;
            pt2[0] = start[0] + minX;
            pt2[1] = start[1] + minY;
            conno.Add(pt2);
            pt[0] = start[0];
            pt[1] = start[1];
            pt1[0] = 0;
            pt1[1] = 0;
            while (true)
            {
                totalTraversedPts++;
                // Direction codes 0..7 step east, south-east, south, south-west, west, north-west,
                // north, north-east, with y growing downward.
                switch (currDir)
                {
                    case 0:
                        pt1[0] = 1;
                        pt1[1] = 0;
                        break;
                    case 1:
                        pt1[0] = 1;
                        pt1[1] = 1;
                        break;
                    case 2:
                        pt1[0] = 0;
                        pt1[1] = 1;
                        break;
                    case 3:
                        pt1[0] = -1;
                        pt1[1] = 1;
                        break;
                    case 4:
                        pt1[0] = -1;
                        pt1[1] = 0;
                        break;
                    case 5:
                        pt1[0] = -1;
                        pt1[1] = -1;
                        break;
                    case 6:
                        pt1[0] = 0;
                        pt1[1] = -1;
                        break;
                    case 7:
                        pt1[0] = 1;
                        pt1[1] = -1;
                        break;
                    default:
                        break;
                }
                int[] pt0 = new int[2];
                pt0[0] = pt[0] + pt1[0];
                pt0[1] = pt[1] + pt1[1];
                // Tracing ends when the next candidate is the start pixel, or after eight failed
                // neighbour checks in a row, which means no unvisited neighbour was found.
                if ((pt0[0] == start[0] && pt0[1] == start[1])
                    ||
                    totalTraversedPts > 8)
                {
                    // The first code and point are appended again to close the chain.
                    codes.Add(codes.First());
                    conno.Add(conno.First());
                    return conno;
                }

                // A neighbour is accepted only if it lies inside the bounding box and is a surface
                // pixel.
                if ((pt0[0] >= 0 && pt0[0] < width) && (pt0[1] >= 0 && pt0[1] < height) && (imgData[pt0[0] + pt0[1] * width] != 0))
                {
                    int[] pt3 = new int[2];
                    pt3[0] = pt0[0] + minX;
                    pt3[1] = pt0[1] + minY;
                    codes.Add(currDir);
                    conno.Add(pt3);
                    pt[0] = pt0[0];
                    pt[1] = pt0[1];
                    // After a move the search restarts two directions back, since +5 here and +1
                    // below add 6 mod 8; e.g. after stepping east (0) the next check is north (6).
                    currDir = (currDir + 5) % 8;
                    totalTraversedPts = 0;
                }
                currDir = (currDir + 1) % 8;
            }
        }

        /// <summary>
        /// Inverts the segmentation, keeps the inverted pixels that emptyLbl also marks as markers,
        /// reconstructs from them and inverts back. Background regions reached from the markers
        /// stay background; enclosed ones become foreground.
        /// </summary>
        public static float[][] FillHoles(float[][] segmLbl, float[][] emptyLbl)
        {
            float[][] invBin = Matrix.BinaryInvert(segmLbl);
            float[][] masksCC = Matrix.MaskMul(invBin, emptyLbl);
            float[][] conjunctionCC = Reconstruction(invBin, masksCC);
            float[][] withoutHoles = Matrix.BinaryInvert(conjunctionCC);
            return withoutHoles;
        }

        /// <summary>
        /// Returns the traced outer contour first, followed by chains built from the surface points
        /// it missed, such as inner outlines.
        /// </summary>
        public static List<List<int[]>> FindContours(ConnectedComponent cc)
        {
            List<List<int[]>> contours = new List<List<int[]>>();
            List<int[]> first = SortedPointsList(cc);
            contours.Add(first);
            // Extra chains are built only when the traced contour has fewer points than the
            // surface.
            if (first.Count < cc.SurfacePoints.Count)
            {
                List<ConnectedChain> chains = new List<ConnectedChain>();
                // With integer coordinates, an L1 distance below this tolerance means the two
                // points are equal.
                float tolerance = 0.000001f;
                chains.Add(new ConnectedChain());
                // Each leftover point goes to the first chain whose last point is an 8-neighbour
                // of it, otherwise it starts a new chain; the initial empty chain accepts the
                // first point.
                foreach (int[] v in cc.SurfacePoints)
                {
                    bool isOnCountour = false;
                    foreach (int[] av in first)
                    {
                        if (NumericUtils.DistanceL1(v, av) < tolerance)
                        {
                            isOnCountour = true;
                            break;
                        }
                    }
                    if (!isOnCountour)
                    {
                        bool chainFound = false;
                        foreach (ConnectedChain ch in chains)
                        {
                            if (ch.CanBeAttached(v))
                            {
                                ch.Points.Add(v);
                                chainFound = true; break;
                            }
                        }
                        if (!chainFound)
                        {
                            ConnectedChain newChain = new ConnectedChain();
                            newChain.Points.Add(v);
                            chains.Add(newChain);
                        }
                    }
                }//end of foreach int[] v in cc.SurfacePoints
                bool changed;
                // Joins chains repeatedly until a full pass changes nothing; a joined chain is
                // emptied rather than removed so indices stay valid.
                do
                {
                    changed = false;
                    for (int i = 0; i < chains.Count; i++)
                    {
                        for (int j = i + 1; j < chains.Count; j++)
                        {
                            if (chains[j].Points.Count == 0)
                                continue;

                            // Appends chain j unchanged if its head touches the end of chain i.
                            if (chains[i].CanBeAttached(chains[j].Head))
                            {
                                chains[i].Points.AddRange(chains[j].Points);
                                chains[j].Points.Clear();
                                changed = true;
                            }
                            else if (chains[i].CanBeAttached(chains[j].Tail))
                            {
                                // Otherwise, if its tail touches, chain j is reversed so the
                                // joined chain stays ordered.
                                chains[j].Points.Reverse();
                                chains[i].Points.AddRange(chains[j].Points);
                                chains[j].Points.Clear();
                                changed = true;
                            }
                        }
                    }
                } while (changed);
                // Chains emptied by joining are left out.
                foreach (ConnectedChain ch in chains)
                {
                    if (ch.Points.Count > 0)
                        contours.Add(ch.Points);
                }
            }     
            return contours;
        }

        /// <summary>
        /// Cuts the label image along a straight line between the two points of each pair by
        /// zeroing the line pixels, then relabels the result.
        /// </summary>
        public static ConnectedComponentSet SplitSegment(ConnectedComponent cc, List<ProminentPoint[]> pairs)
        {

            Image3DStub im = cc.LabelImage;
            float[][] img = Conversion.ToMatrix(im.Data, im.Height);
            foreach (ProminentPoint[] pair in pairs)
            {
                // The last constructor argument is 1 here, while SplitSegment uses 2 for the lines
                // it draws only for display.
                Line ln = new Line(pair[0].x[0], pair[0].x[1], pair[1].x[0], pair[1].x[1], 1);
                List<int[]> ptsLn = Geometry.GetLinePointCoordinates(ln);

                foreach (int[] pt in ptsLn)
                {
                    int x = pt[0];
                    int y = pt[1];
                    // Line points are written without bounds checks and rely on both ends being
                    // contour points inside the image.
                    img[y][x] = 0;
                }
            }

            // 4-connectivity keeps regions that touch only diagonally across the cut apart.
            var ccs = new ConnectedComponentSet(new Image3DStub(img), Connectivity.TwoD_4, 0, float.MaxValue);
            return ccs;

        }

        /// <summary>
        /// Splits the segment that has shape of 8 or other alike shape into two
        /// </summary>
        /// <param name="cc">Connected component to be split</param>
        /// <param name="minValue">Minimum segment value</param>
        /// <param name="maxValue">Maximum segment value (if more, it will be removed or filled with surrounding)</param>
        /// <returns>Resulting segmentation, null if not split</returns>
        public static ConnectedComponentSet SplitSegment(ConnectedComponent cc, float minValue = 0, float maxValue = float.MaxValue, bool verbose = false)
        {
            // The bitmap is only drawn into and saved when verbose is set.
            Bitmap bitmap = new Bitmap(cc.LabelImage.Width, cc.LabelImage.Height);
            List<List<int[]>> contours;
            // Concave points are searched at window radii 5 to 20.
            List<ProminentPoint> pts = FindConcavePointsDir(cc, out contours, 5, 20);

            // Verbose mode draws circle markers at the concave points and writes each point's
            // scale responses to resps.log.
            if (verbose)
            {
                List<CircleMarker> pts1 = new List<CircleMarker>();
                int rad = 2;
                for (int i = 0; i < pts.Count; i++)
                {
                    pts1.Add(new CircleMarker(pts[i].x[0], pts[i].x[1], rad));
                }
                float[][] img11 = Conversion.ToMatrix(cc.LabelImage.Data, cc.LabelImage.Height);
                Matrix.Mul(ref img11, 255);
                bitmap = (Bitmap)ImageUtils.ConvertToBitmap(img11);
                bitmap = ImageUtils.SetMarkers(bitmap, pts1, rad + 1);

                List<string> resps = new List<string>();
                foreach (ProminentPoint pt in pts)
                {
                    resps.Add(StringUtils.ToString(pt.ScaleResponses));
                }
                File.WriteAllLines("resps.log", resps.ToArray());
            }
            
            // maxDist is 15% of the larger component side, e.g. 60 for a 400×300 component.
            int maxSize = Math.Max(cc.Height, cc.Width);
            List <ProminentPoint[]> pairs = FindPairsByOrientation(pts, maxSize * 0.15f);
            // The midpoint filter drops pairs whose straight cut would not run through the
            // component.
            pairs = FilterPairsByMidPoint(pairs, cc);
            
            List<Line> eqns = new List<Line>();
            
            foreach (var pt in pairs)
            {
                eqns.Add(new Line(pt[0].x[0], pt[0].x[1], pt[1].x[0], pt[1].x[1], 2));
            }
            if (verbose)
            {
                var bmp1 = ImageUtils.SetLineMarkers(bitmap, eqns, 2.0f);
                bmp1.Save("markedsegmdirs.png");

                List<PointF> eqns1 = new List<PointF>();
                List<int[]> pts1 = new List<int[]>();
                foreach (var pt in pts)
                {
                    eqns1.Add(pt.DirectionVector);
                    pts1.Add(pt.x);
                }
                var bmp2 = ImageUtils.SetArrowMarkers(bitmap, pts1, eqns1, 2.0f);
                bmp2.Save("markedsegmars.png");
            }

            // Without any accepted pair the component is returned as null rather than relabelled.
            if (pairs.Count > 0)
            {

                ConnectedComponentSet ccs = SplitSegment(cc, pairs);

                float[][] ret = Conversion.ToMatrix(ccs.LabeledImage.Data, ccs.LabeledImage.Height);

                // Opening size is 0.5% of the image width above 200 pixels, e.g. 3 for width 600,
                // otherwise 1.
                int wndSize = cc.LabelImage.Width > 200? (int)(cc.LabelImage.Width * 0.005f) : 1;
                ret = ImageUtils.Opening(ret, wndSize);
                
                // The final labelling applies the caller's value range, passed to
                // ConnectedComponentSet as minValue and maxValue.
                ccs = new ConnectedComponentSet(new Image3DStub(ret), Connectivity.TwoD_4, minValue, maxValue);
                
                return ccs;

            }


            return null;
        }

        /// <summary>
        /// Splits touching objects in a whole image: each component at least minVolume in size is
        /// split when possible, the results are merged, and everything is relabelled with the
        /// minVolume..maxVolume range.
        /// </summary>
        public static ConnectedComponentSet Split(float[][] img, float[][] emptySpace, int morphRadius, float minVolume, float maxVolume, 
            bool verbose = false)
        {
            // A 10-pixel border is added here and removed at the end, so the merged image matches
            // the padded size until then.
            int border = 10;
            img = Matrix.AddBorders(img, border);

            var ccs = new ConnectedComponentSet(new Image3DStub(img), Connectivity.TwoD_4, minVolume, float.MaxValue);
            // Always writes the initial labelling to split_ccs0.png, whatever verbose says.
            ImageUtils.SaveToPngNormalize(ccs.LabeledImage.Data, ccs.LabeledImage.Height, "split_ccs0.png");
            float[] lndAll = new float[img[0].Length * img.Length];
            foreach (ConnectedComponent cc in ccs)
            {
                if (cc.Volume < minVolume)
                    continue;
                ConnectedComponentSet lnd = SplitSegment(cc, minVolume, maxVolume, false);
                if (lnd != null)
                {
                    // The per-component images are merged by elementwise maximum; components that
                    // could not be split contribute their own label image.
                    lndAll = NumericUtils.Max(lndAll, lnd.LabeledImage.Data);
                }
                else
                {
                    lndAll = NumericUtils.Max(lndAll, cc.LabelImage.Data);
                }
            }

            float[][] ret = Conversion.ToMatrix(lndAll, ccs.LabeledImage.Height);
            // After the border is removed, the image has the input's size again, and the final
            // labelling applies both volume limits.
            ret = ImageUtils.RemoveBorders(ret, border);

            ccs = new ConnectedComponentSet(new Image3DStub(ret), Connectivity.TwoD_4, minVolume, maxVolume);
            return ccs;
        }

        /// <summary>
        /// Fits a Gaussian mixture to the image intensities, letting EM choose the number of
        /// components, and returns one slice of the image per component.
        /// </summary>
        public static List<float[][]> MakeSlicesEM(float[][] img, float thr0, bool verbose = false)
        {
            float[] v = Conversion.ToVector<float>(img);
            //Removing artifacts
            v = NumericUtils.FilterBelow(v, thr0);
            // thr0 filtering happens before the fit, so it changes the mixture but not the image
            // that is sliced.
            MixtureOfGaussians1D model = ExpectationMaximization1D.Run(v, 0.00001);

            float min = Statistics.Min(v);
            float max = Statistics.Max(v);
            float step = (max - min) * 0.001f;
            // These thresholds are only used for the verbose output image.
            float[] thrs = ExpectationMaximization1D.ComputeThresholds(model, min, max, step);
            if (verbose)
            {
                float[][] resb = ImageUtils.ApplyThresholds(img, thrs);
                ImageUtils.SaveToPngNormalize(resb, "segm_em_autok.png");
            }
           
            // cnt is the value passed to GetSlice and only advances in verbose mode, so without
            // verbose every slice is made with 1.
            int cnt = 1;

            List<float[][]> resList = new List<float[][]>();
            foreach (GaussianDistribution1D distr in model.Distrs)
            {
                // Slice bounds are mean ± 3 standard deviations, e.g. mean 100 and deviation 10
                // give 70 to 130.
                float bndMin = distr.Mean - 3 * distr.StdDev;
                float bndMax = distr.Mean + 3 * distr.StdDev;

                float[][] res1 = Matrix.GetSlice(img, bndMin, bndMax, cnt);
                resList.Add(res1);

                if (verbose)
                {
                    ImageUtils.SaveToPngNormalize(res1, "segm_em_autok_" + cnt + ".png");
                    ++cnt;
                }

            }


            return resList;
        }
    }
}
