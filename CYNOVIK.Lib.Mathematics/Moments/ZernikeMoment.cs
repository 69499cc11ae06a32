/*
 * Computes magnitudes of 2D Zernike and pseudo-Zernike moments of order p and repetition q over a
 * set of sampled points. Each public method converts the points to polar form around a center and
 * scales the radii by the farthest surface point so the region fits the unit disk. It then
 * evaluates the matching private basis routine at every point and sums the values, optionally
 * weighted by intensity, into a complex moment whose magnitude is returned. The two public methods
 * differ only in which basis routine they call. The basis routines write into caller-allocated
 * arrays indexed in parallel with the radius and angle lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq.Expressions;

using CYNOVIK.Lib.Utils;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Transforms;

namespace CYNOVIK.Lib.Mathematics.Moments
{
    /// <summary>
    /// Zernike矩
    /// </summary>
    public class ZernikeMoment
    {
        /// <summary>
        /// p阶q重Zernike矩计算
        /// </summary>
        /// <param name="points">采集区域点坐标列表</param>
        /// <param name="intensitiesOfPoints">点对应灰度值数组</param>
        /// <param name="surfacePoints">所有表面点列表</param>
        /// <param name="isIntensity">是否采用灰度值作为密度函数</param>
        /// <param name="p">阶数</param>
        /// <param name="q">重数</param>
        /// <returns></returns>
        public static double ZernikeMoment2D(List<System.Drawing.Point> points, float[] intensitiesOfPoints, List<int[]> surfacePoints, bool isIntensity, int p, int q)
        {
            var ps = surfacePoints;
            var radiusList = new List<double>();
            var thetaList = new List<double>();

            // The point count comes from the intensity array, not from points, so
            // intensitiesOfPoints, radiusList and thetaList are indexed together from 0 to
            // pointsNumber-1 and must each hold at least that many entries.
            int pointsNumber = intensitiesOfPoints.Length;
            int surfacePointsNumber = ps.Count;

            double[] realPoly = new double[pointsNumber];      //实部Zernike基函数
            double[] imgPoly = new double[pointsNumber];       //虚部Zernike基函数

            double[] centerPoint = new double[2] { 0, 0 };
            // Starting at double.MinValue lets the first distance, which is never negative,
            // replace it; at least one surface point is needed for the scale to be a real
            // distance.
            double maxLength = double.MinValue;
            double realSum = 0;                                //实部和
            double imgSum = 0;                                 //虚部和

            //图像中心化
            Polar.ToPolar2D(points, ref centerPoint, radiusList, thetaList);

            //check every piont to find max
            for (int i = 0; i < surfacePointsNumber; i++)
            {
                // Distance from the center set by ToPolar2D to a surface point given as [x, y];
                // the largest of these distances becomes the disk radius.
                var tlength = Math.Sqrt((centerPoint[0] - ps[i][0]) * (centerPoint[0] - ps[i][0])
                              + (centerPoint[1] - ps[i][1]) * (centerPoint[1] - ps[i][1]));
                if (maxLength < tlength)
                {
                    maxLength = tlength;
                }
            }

            //by the way,归一化图像坐标到单位圆
            for (int i = 0; i < pointsNumber; i++)
            {
                // A point at distance 5 from the center with maxLength 10 gets radius 0.5; points
                // no farther out than the farthest surface point land in [0,1].
                radiusList[i] /= maxLength;
            }

            //ZernikePolyValueCal
            ZernikePoly2D(p, q, radiusList, thetaList, ref realPoly, ref imgPoly);

            // With intensity weighting each basis value is multiplied by the point's gray value;
            // otherwise every point counts as 1, treating the region as a uniform shape.
            if (isIntensity)
            {
                for (int i = 0; i < pointsNumber; i++)
                {
                    realSum += realPoly[i] * intensitiesOfPoints[i];
                    imgSum += imgPoly[i] * intensitiesOfPoints[i];
                }
            }
            else
            {
                for (int i = 0; i < pointsNumber; i++)
                {
                    realSum += realPoly[i];
                    imgSum += imgPoly[i];
                }
            }

            // Dividing by pointsNumber averages the sum over the samples, and (p+1)/π applies the
            // Zernike normalization factor for order p.
            realSum = realSum * (p + 1) / (System.Math.PI * pointsNumber);
            imgSum = imgSum * (p + 1) / (System.Math.PI * pointsNumber);

            // Only the magnitude of the complex moment is returned, e.g. scaled parts 3 and -4
            // give 5. A rotation of the points about the center only shifts theta, which changes
            // the phase but not this magnitude.
            return Math.Sqrt(realSum * realSum + imgSum * imgSum);
        }

        /// <summary>
        /// p阶q重伪Zernike矩计算
        /// </summary>
        /// <param name="points">采集区域点坐标列表</param>
        /// <param name="intensitiesOfPoints">点对应灰度值数组</param>
        /// <param name="surfacePoints">所有表面点列表</param>
        /// <param name="isIntensity">是否采用灰度值作为密度函数</param>
        /// <param name="p">阶数</param>
        /// <param name="q">重数</param>
        /// <returns></returns>
        public static double PseudoZernikeMoment2D(List<System.Drawing.Point> points, float[] intensitiesOfPoints, List<int[]> surfacePoints, bool isIntensity, int p, int q)
        {
            // Same steps as ZernikeMoment2D; only the basis routine differs, and the same (p+1)/π
            // scaling is applied to the result.
            var ps = surfacePoints;
            var radiusList = new List<double>();
            var thetaList = new List<double>();

            int pointsNumber = intensitiesOfPoints.Length;
            int surfacePointsNumber = ps.Count;

            double[] realPoly = new double[pointsNumber];      //实部Zernike基函数
            double[] imgPoly = new double[pointsNumber];       //虚部Zernike基函数

            double[] centerPoint = new double[2] { 0, 0 };
            double maxLength = double.MinValue;
            double realSum = 0;                                //实部和
            double imgSum = 0;                                 //虚部和

            //图像中心化
            Polar.ToPolar2D(points, ref centerPoint, radiusList, thetaList);

            //check every piont to find max
            for (int i = 0; i < surfacePointsNumber; i++)
            {
                var tlength = Math.Sqrt((centerPoint[0] - ps[i][0]) * (centerPoint[0] - ps[i][0])
                              + (centerPoint[1] - ps[i][1]) * (centerPoint[1] - ps[i][1]));
                if (maxLength < tlength)
                {
                    maxLength = tlength;
                }
            }

            //by the way,归一化图像坐标到单位圆
            for (int i = 0; i < pointsNumber; i++)
            {
                radiusList[i] /= maxLength;
            }

            //ZernikePolyValueCal
            PseudoZernikePoly2D(p, q, radiusList, thetaList, ref realPoly, ref imgPoly);

            if (isIntensity)
            {
                for (int i = 0; i < pointsNumber; i++)
                {
                    realSum += realPoly[i] * intensitiesOfPoints[i];
                    imgSum += imgPoly[i] * intensitiesOfPoints[i];
                }
            }
            else
            {
                for (int i = 0; i < pointsNumber; i++)
                {
                    realSum += realPoly[i];
                    imgSum += imgPoly[i];
                }
            }
            realSum = realSum * (p + 1) / (System.Math.PI * pointsNumber);
            imgSum = imgSum * (p + 1) / (System.Math.PI * pointsNumber);

            return Math.Sqrt(realSum * realSum + imgSum * imgSum);
        }

        /// <summary>  
        ///   求取定义于圆域区间[0,1]x[0,2*pi]的角向径种径向基函数值
        ///   根据J.L. Mueller &amp; F. Siddiqui.（1987）的工作核查
        ///   得出资料：Zernike Polynomials for Boundary-Centered Aperture.
        /// </summary>
        /// <param name="n">半径方向次数n</param>
        /// <param name="m">角度方向的次数 m</param>  
        /// <param name="radiusList">控制点坐标半径方向信息，控制点坐标数目请和角度方向数组长度保持一致</param>
        /// <param name="thetaList">控制点坐标角度方向信息</param>
        /// <param name="realMoments">Zernike矩实部，数组长度为控制点坐标数，请预先分配长度</param>
        /// <param name="imgMoments">Zernike矩虚部，数组长度为控制点坐标数，请预先分配长度</param> 
        private static void ZernikePoly2D(int n, int m, List<double> radiusList, List<double> thetaList, ref double[] realMoments, ref double[] imgMoments)
        {
            // Only |m| enters the radial polynomial; the signed m is kept for the angular factor,
            // so m and -m give the same real part and opposite imaginary parts.
            int m1 = Math.Abs(m);
            int Q = (n - m1) / 2;

            // n-|m| must be even, e.g. n=3, m=2 throws. If |m| > n with an even difference, Q is
            // negative and the loop below never runs, leaving every value zero.
            if ((n - m1) % 2 != 0)
            {
                throw (new Exception("The difference of two orders must be multiple of 2"));
            }

            //set to zero
            for (int i = 0; i < radiusList.Count; i++)
            {
                // Zeroed because the loop below accumulates with +=; both arrays must be at least
                // radiusList.Count long.
                realMoments[i] = 0;
                imgMoments[i] = 0;
            }

            for (int s = 0; s < Q + 1; s++)
            {
                double coef = 1;
                // The product runs from (n+|m|)/2-s+1 to n-s, i.e. (n-s)!/((n+|m|)/2-s)!, and with
                // the two divisions gives (n-s)!/(s!((n+|m|)/2-s)!((n-|m|)/2-s)!). For n=4, m=2:
                // s=0 gives 4 and s=1 gives 3, so the radial part is 4r^4-3r^2.
                for (int i = (n + m1) / 2 - s + 1; i < n - s + 1; i++)
                {
                    coef *= i;
                }
                coef /= MathUtility.IntegerFactorial(s);
                coef /= MathUtility.IntegerFactorial(Q - s);

                for (int i = 0; i < radiusList.Count; i++)
                {
                    double tValue = coef * (Math.Pow(radiusList[i], n - 2 * s));
                    // Negating odd s terms gives the (-1)^s alternation of the radial sum.
                    if (s % 2 == 1)
                    {
                        tValue = -tValue;
                    }
                    // Using -theta yields cos(mθ) and -sin(mθ), the conjugate of e^{imθ}, so the
                    // summed moment projects onto the conjugate basis.
                    realMoments[i] += tValue * (Math.Cos(m * (-thetaList[i])));
                    imgMoments[i] += tValue * (Math.Sin(m * (-thetaList[i])));
                }
            }
        }

        /// <summary>  
        /// 求取定义于圆域区间[0,1]x[0,2*pi]的角向径种径向基函数值
        /// 根据SPIE Newsroom, 10.1117/2.1200907.1765（2007）的工作核查
        /// 得出资料：Radial orthogonal moments for image processing.
        /// </summary>
        /// <param name="n">半径方向次数n</param>
        /// <param name="m">角度方向的次数 m</param>
        /// <param name="radiusList">控制点坐标半径方向信息，控制点坐标数目请和角度方向数组长度保持一致</param>
        /// <param name="thetaList">控制点坐标角度方向信息</param>
        /// <param name="realMoments">Zernike矩实部，数组长度为控制点坐标数，请预先分配长度</param>
        /// <param name="imgMoments">Zernike矩虚部，数组长度为控制点坐标数，请预先分配长度</param>
        private static void PseudoZernikePoly2D(int n, int m, List<double> radiusList, List<double> thetaList, ref double[] realMoments, ref double[] imgMoments)
        {
            //set to zero
            for (int i = 0; i < radiusList.Count; i++)
            {
                realMoments[i] = 0;
                imgMoments[i] = 0;
            }

            // s runs from |m| to n, so no parity condition applies and |m| > n leaves all values
            // zero.
            int m1 = Math.Abs(m);
            for (int s = m1; s < n + 1; s++)
            {
                double coef = 1;

                // The product covers |m|+s+2 through n+s+1, i.e. (n+s+1)!/(|m|+s+1)!, which is
                // then divided by (n-s)! and (s-|m|)!. For n=1, m=0: s=0 gives an empty product of
                // 1 with sign -1, s=1 gives 3, so the radial part is 3r-1.
                for (int i = m1 + s + 2; i < n + s + 2; i++)
                {
                    coef *= i;
                }
                coef /= MathUtility.IntegerFactorial(n - s);
                coef /= MathUtility.IntegerFactorial(s - m1);

                for (int i = 0; i < radiusList.Count; i++)
                {
                    double tValue = coef * (Math.Pow(radiusList[i], s));
                    // The sign is (-1)^(n-s); n-s is never negative in this loop, so % 2 yields
                    // only 0 or 1.
                    if ((n - s) % 2 == 1)
                    {
                        tValue = -tValue;
                    }
                    // As in ZernikePoly2D, the negated angle with the signed m produces the
                    // conjugate angular factor.
                    realMoments[i] += tValue * (Math.Cos(m * (-thetaList[i])));
                    imgMoments[i] += tValue * (Math.Sin(m * (-thetaList[i])));
                }
            }
        }
    }
}
