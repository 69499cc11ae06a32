using System;
using System.Collections.Generic;
using System.Drawing;

using CYNOVIK.Lib.Mathematics.Transforms;
using mylib;

namespace CYNOVIK.Lib.Mathematics.Statistics
{
    // NB: Do not implement data manipulation algorithms in this class, use extension methods instead
    // NB: Do not implement data manipulation algorithms in this class (split it if needed).
    /// <summary>
    /// Basic statistical methods (mean, variance, stddev, covariance, median, min/max, chi2, histogram...)
    /// </summary>
    public class Basic
    {
        private static readonly Random gaussianRng = new Random();

        #region Variance and Covariance
        /// <summary>
        /// Computes variance of the input vector, computing and subtracting mean value first.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Variance</returns>
        public static float Variance(int[] v)
        {
            if(v.Length <= 1)
            {
                return 0.0f;
            }

            float   s   = 0;
            int     sz  = v.Length;
            float   m   = Mean(v);

            for(int i = 0 ; i < sz ; i++)
            {
                float tmp = v[i] - m;
                s += tmp * tmp;
            }

            return s / (sz - 1);
        }

        /// <summary>
        /// Computes variance of the input vector, subtracting mean value before.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <param name="mean">Mean value</param>
        /// <returns>Variance</returns>
        public static float Variance(int[] v, float mean)
        {
            if(v.Length == 1)
            {
                return 0.0f;
            }

            float   s           = 0;
            int     sz          = v.Length;

            for(int i = 0 ; i < sz ; i++)
            {
                float tmp = v[i] - mean;
                s += tmp * tmp;
            }

            return s / (sz - 1);
        }

        /// <summary>
        /// Computes variance of the input vector, subtracting mean value before.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <param name="mean">Mean value</param>
        /// <returns>Variance</returns>
        public static float Variance(float[] v, float mean)
        {
            if(v.Length == 1)
            {
                return 0.0f;
            }

            float   s           = 0;
            int     sz          = v.Length;
            float   diff        = 0;

            for(int i = 0 ; i < sz ; i++)
            {
                diff = v[i] - mean;
                s += diff * diff;
            }

            return s / (sz - 1);
        }

        /// <summary>
        /// Computes variance of the input vector, subtracting mean value before.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <param name="mean">Mean value</param>
        /// <returns>Variance</returns>
        public static double Variance(double[] v, double mean)
        {
            if(v.Length == 1)
            {
                return 0.0;
            }

            double  s           = 0;
            int     sz          = v.Length;
            double  diff        = 0;

            for(int i = 0 ; i < sz ; i++)
            {
                diff = v[i] - mean;
                s += diff * diff;
            }

            return s / (sz - 1);
        }

        /// <summary>
        /// Computes variance of the input vector, computing and subtracting mean value first.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Variance</returns>
        public static double Variance(double[] v)
        {
            if(v.Length == 1)
            {
                return 0.0;
            }

            double  s   = 0;
            int     sz  = v.Length;
            double  m   = Mean(v);

            for(int i = 0 ; i < sz ; i++)
            {
                double tmp = v[i] - m;
                s += tmp * tmp;
            }

            return s / (sz - 1);
        }

        /// <summary>
        /// Computes variance of the input vector, computing and subtracting mean value first.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Variance</returns>
        public static float Variance(float[] v)
        {
            if(v.Length == 1)
            {
                return 0.0f;
            }

            float   m   = Mean(v);
            float   s   = 0;
            int     sz  = v.Length;

            for(int i = 0 ; i < sz ; i++)
            {
                float tmp = v[i] - m;
                s += tmp * tmp;
            }

            return s / (sz - 1);
        }

        /// <summary>
        /// Computes standard deviation of the input vector, subtracting mean value before.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <param name="mean">Mean value</param>
        /// <returns>Standard deviation</returns>
        public static float StdDev(int[] v, float mean)
        {
            float variance = Variance(v, mean);
            return (float)Math.Sqrt(variance);
        }

        /// <summary>
        /// Computes standard deviation of the input vector, subtracting mean value before.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <param name="mean">Mean value</param>
        /// <returns>Standard deviation</returns>
        public static float StdDev(float[] v, float mean)
        {
            float variance = Variance(v, mean);
            return (float)Math.Sqrt(variance);
        }

        /// <summary>
        /// Computes standard deviation of the input vector (data columnwise), subtracting mean value before.
        /// </summary>
        /// <param name="m">Input data(matrix, data columnwise)</param>
        /// <param name="means">Vector of mean value, columnwise</param>
        /// <returns>Standard deviations, columnwise</returns>
        public static float[] StdDevColumns(List<float[]> m, float[] means)
        {
            int szi = m.Count;
            int szj = m[0].Length;

            float[] v = new float[szi];
            float[] s = new float[szj];

            for(int j = 0 ; j < szj ; j++)
            {
                for(int i = 0 ; i < szi ; i++)
                {
                    v[i] = m[i][j];
                }

                s[j] = Basic.StdDev(v, means[j]);
            }

            return s;
        }

        /// <summary>
        /// Computes standard deviation of the input vector (data columnwise), subtracting mean value before.
        /// </summary>
        /// <param name="m">Input data(matrix, data columnwise)</param>
        /// <param name="means">Vector of mean value, columnwise</param>
        /// <returns>Standard deviations, columnwise</returns>
        public static double[] StdDevColumns(List<double[]> m, double[] means)
        {
            int szi = m.Count;
            int szj = m[0].Length;

            double[] v = new double[szi];
            double[] s = new double[szj];

            for(int j = 0 ; j < szj ; j++)
            {
                for(int i = 0 ; i < szi ; i++)
                {
                    v[i] = m[i][j];
                }

                s[j] = Basic.StdDev(v, means[j]);
            }

            return s;
        }

        /// <summary>
        /// Computes standard deviation of the input vector, subtracting mean value before.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <param name="mean">Mean value</param>
        /// <returns>Standard deviation</returns>
        public static double StdDev(double[] v, double mean)
        {
            double var = Variance(v, mean);
            return (float)Math.Sqrt(var);
        }

        /// <summary>
        /// Computes standard deviation of the input vector, computing and subtracting mean value first.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Standard deviation</returns>
        public static float StdDev(float[] v)
        {
            float mean = Mean(v);
            float var = Variance(v, mean);
            return (float)Math.Sqrt(var);
        }

        /// <summary>
        /// Computes standard deviation of the input vector, computing and subtracting mean value first.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Standard deviation</returns>
        public static double StdDev(double[] v)
        {
            double mean = Mean(v);
            double var = Variance(v, mean);
            return Math.Sqrt(var);
        }

        /// <summary>
        /// Computes covariance between two sets of data.
        /// </summary>
        /// <param name="v1">First set of data</param>
        /// <param name="mean1">Mean value (first set)</param>
        /// <param name="v2">Second set of data</param>
        /// <param name="mean2">Mean value (second set)</param>
        /// <returns>Covariance</returns>
        public static float Covariance(float[] v1, float mean1, float[] v2, float mean2)
        {
            int  sz  = v1.Length;
            float s   = 0;

            for(int i = 0 ; i < sz ; i++)
            {
                s += (v1[i] - mean1) * (v2[i] - mean2);
            }
            s /= (sz - 1);

            return s;
        }

        /// <summary>
        /// Computes covariance matrix of the given feature vectors.
        /// </summary>
        /// <param name="vs">Feature vectors</param>
        /// <returns>Covariance matrix</returns>
        public static float[][] CovarianceMatrix(List<float[]> vs)
        {
            // data columnwise
            List<float[]> vsT = Matrix.Transpose(vs);

            // number of variables
            int n = vsT.Count;

            // mean values
            float[] means = MeanColumnwise(vs);

            // result
            float[][] ret = new float[n][];
            for(int i = 0 ; i < n ; i++)
            {
                ret[i] = new float[n];
            }

            // compute covariances
            for(int i = 0 ; i < n ; i++)
            {
                ret[i][i] = Variance(vsT[i], means[i]);

                for(int j = i + 1 ; j < n ; j++)
                {
                    ret[i][j] = ret[j][i] = Covariance(vsT[i], means[i], vsT[j], means[j]);
                }
            }

            return ret;
        }
        #endregion

        #region NCorr
        /// <summary>
        /// Computes auto-correlation (circular)
        /// </summary>
        /// <param name="m">Input data</param>
        /// <returns>Auto-correlation</returns>
        public static float[][] AutoCorrelation(float[][] m)
        {
            // 2D fft
            alglib.complex[][] fft = Fourier.FFT(m);

            // conjugate
            alglib.complex[][] fftConj = Matrix.Conjugate(fft);

            // element-wise multiplication
            alglib.complex[][] mul = Matrix.MultiplyElementwise(fft, fftConj);

            // 2D IFFT
            float[][] ifft = Fourier.IFFT(mul);

            return ifft;
        }
        #endregion

        #region Mean
        /// <summary>
        /// Computes mean value of the input vector.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Mean value</returns>
        public static float Mean(int[] v)
        {
            int sz = v.Length;
            if (sz == 0)
            {
                return 0.0f;
            }

            int sum = v[0];
            for (int i = 1; i < sz; i++)
            {
                sum += v[i];
            }

            return (float)sum / sz;
        }

        /// <summary>
        /// Computes mean value of the input vector.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Mean value</returns>
        public static float Mean(float[] v)
        {
            int sz = v.Length;
            if (sz == 0)
            {
                return 0.0f;
            }

            float sum = v[0];
            for (int i = 1; i < sz; i++)
            {
                sum += v[i];
            }

            return sum / sz;
        }

        /// <summary>
        /// Computes mean value of the input matrix
        /// </summary>
        /// <param name="v">Input matrix</param>
        /// <returns>Mean value</returns>
        public static float Mean(float[][] v)
        {
            float[] accuEven = new float[v[0].Length];
            int i = 0;

            for(; i < v.Length; ++i)
            {
                Vector.AccumulateInplace(accuEven, v[i]);
            }

            float sum = Vector.Sum(accuEven);
            float m = sum / (accuEven.Length * v.Length);

            return m;
        }

        /// <summary>
        /// Computes mean value of the input matrix
        /// It adds every cell above the main diagonal of the square matrix.
        /// </summary>
        /// <param name="v">Input matrix</param>
        /// <returns>Mean value</returns>
        public static float MeanTriU(float[][] v)
        {
            int size = v.Length;
            float s = 0.0f;

            // sum
            for (int i = 0; i < size; i++)
            {
                for (int j = i + 1; j < size; j++)
                {
                    s += v[i][j];
                }
            }

            // avg
            float m = s / (size * (size - 1) / 2);
            return m;
        }

        /// <summary>
        /// Computes mean value of a subset of the input matrix. A subset is defined by a collection of coordinates.
        /// </summary>
        /// <param name="v">input matrix</param>
        /// <param name="pts">coordinates</param>
        /// <returns>mean value</returns>
        public static float Mean(float[][] v, List<Point> pts)
        {
            float s = 0;

            for (int i = 0; i < pts.Count; i++)
            {
                int y, x;
                Point p = pts[i];
                y = p.Y; x = pts[i].X;
                s += v[y][x];
            }

            return s / pts.Count;
        }

        /// <summary>
        /// Computes mean value of the input vector.
        /// </summary>
        /// <param name="v">Input vector</param>
        /// <returns>Mean value</returns>
        public static double Mean(double[] v)
        {
            int sz = v.Length;
            if(sz == 0)
            {
                return 0.0;
            }

            double sum = v[0];
            for(int i = 1 ; i < sz ; i++)
            {
                sum += v[i];
            }

            return sum / sz;
        }

        /// <summary>
        /// Computes mean value of the given subset.
        /// </summary>
        /// <param name="band">Input data</param>
        /// <param name="idx">Indices of the subset</param>
        /// <returns>Mean value</returns>
        public static float Mean(float[] band, int[] idx)
        {
            if(idx.Length == 0)
            {
                return float.NaN;
            }

            float   sum = 0;
            foreach(int i in idx)
            {
                sum += band[i];
            }

            return sum / idx.Length;
        }

        /// <summary>
        /// Computes mean values of the given input columnwise.
        /// </summary>
        /// <param name="input">Input data</param>
        /// <returns>Vector of mean values</returns>
        public static double[] MeanColumnwise(List<double[]> input)
        {
            // input data dimension
            int nRows = input.Count;        // number of rows
            int nCols = input[0].Length;    // number of columns

            // array of column sums
            double[] colSums = new double[nCols];

            for (int j = 0; j < nCols; j++)
            {
                // for each column
                double cs = input[0][j];    // sum of column's elements

                for (int i = 1; i < nRows; i++)
                {
                    // for the rest of the rows
                    cs += input[i][j];
                }

                colSums[j] = cs = cs / nRows;
            }

            return colSums;
        }

        /// <summary>
        /// Computes mean values of the given input columnwise.
        /// It only computes the mean value of non empty row at each point in the colum. (the others are ignored)
        /// </summary>
        /// <param name="input">Input data</param>
        /// <returns>Vector of mean values</returns>
        public static double[] MeanColumnwiseJagged(List<double[]> input)
        {
            // input data dimension
            int nRows = input.Count;        // number of rows

            // array of column sums
            List<double> colSums = new List<double>();
            for (int j = 0; j < Int32.MaxValue; ++j)
            {
                double cs = 0.0;    // sum of column's elements
                int count = 0;
                for (int i = 0; i < nRows; i++)
                {
                    // for the rest of the rows
                    if (input[i].Length > j)
                    {
                        cs += input[i][j];
                        ++count;
                    }
                }

                if (count == 0)
                    break;
                colSums.Add(cs = cs / count);
            }

            return colSums.ToArray();
        }

        /// <summary>
        /// Computes mean values of the given input columnwise.
        /// </summary>
        /// <param name="input">Input data</param>
        /// <returns>Vector of mean values</returns>
        public static float[] MeanColumnwise(List<float[]> input)
        {
            // input data dimension
            int nRows = input.Count;        // number of rows
            int nCols = input[0].Length;    // number of columns

            // array of column sums
            float[] colSums = new float[nCols];

            for (int j = 0; j < nCols; j++)
            {
                // for each column
                float cs = input[0][j];    // sum of column's elements

                for (int i = 1; i < nRows; i++)
                {
                    // for the rest of the rows
                    cs += input[i][j];
                }

                colSums[j] = cs = cs / nRows;
            }

            return colSums;
        }

        /// <summary>
        /// Computes mean values of the given input columnwise.
        /// </summary>
        /// <param name="input">Input data</param>
        /// <returns>Vector of mean values</returns>
        public static float[] MeanColumnwise(float[][] input)
        {
            float[] acc = new float[input[0].Length];
            for(int i = 0; i < input.Length; ++i)
            {
                Vector.AccumulateInplace(acc, input[i]);
            }

            Vector.MulInplace(acc, 1.0f/input.Length);

            return acc;
        }

        /// <summary>
        /// Computes mean values of the given input columnwise.
        /// </summary>
        /// <param name="input">Input data</param>
        /// <returns>Vector of mean values</returns>
        public static double[] MeanColumnwise(double[][] input)
        {
            double[] acc = new double[input[0].Length];
            for(int i = 0; i < input.Length; ++i)
            {
                Vector.AccumulateInplace(acc, input[i]);
            }

            Vector.MulInplace(acc, 1.0/input.Length);

            return acc;
        }

        /// <summary>
        /// Computes mean values of the given input rowise.
        /// </summary>
        /// <param name="input">Input data</param>
        /// <returns>Vector of mean values</returns>
        public static float[] MeanRowwise(float[][] input)
        {
            float[] ret = new float[input.Length];
            for(int i = 0; i < input.Length; ++i)
            {
                ret[i] = Mean(input[i]);
            }

            return ret;
        }
        #endregion

        #region Median
        /// <summary>
        /// Computes median value of the input vector
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <returns>Median value</returns>
        public static float Median(int[] input)
        {
            if(input.Length == 1)
            {
                return input[0];
            }

            float[] vals = new float[input.Length];
            Array.Copy(input, vals, input.Length);
            Array.Sort(vals);

            if(input.Length % 2 == 0)
            {
                int  xl = vals.Length/2;
                return 0.5f * (vals[xl-1] + vals[xl]);
            }

            return vals[vals.Length / 2];
        }

        /// <summary>
        /// Computes median value of the input vector
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <returns>Median value</returns>
        public static float Median(float[] input)
        {
            if (input.Length == 1)
            {
                return input[0];
            }

            float[] vals = new float[input.Length];
            Array.Copy(input, vals, input.Length);
            Array.Sort(vals);

            if (input.Length % 2 == 0)
            {
                int xl = vals.Length / 2;
                return 0.5f * (vals[xl - 1] + vals[xl]);
            }

            return vals[vals.Length / 2];
        }

        /// <summary>
        /// Computes median value of the input vector
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <returns>Median value</returns>
        public static double Median(double[] input)
        {
            if (input.Length == 1)
            {
                return input[0];
            }

            double[] vals = new double[input.Length];
            Array.Copy(input, vals, input.Length);
            Array.Sort(vals);

            if (input.Length % 2 == 0)
            {
                int xl = vals.Length / 2;
                return 0.5 * (vals[xl - 1] + vals[xl]);
            }

            return vals[vals.Length / 2];
        }

        /// <summary>
        /// Computes median value of the input vector using bootstraping technique.
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <param name="trials">Number of trials</param>
        /// <returns>Median value</returns>
        public static float MedianBootstrap(float[] input, int trials = 10)
        {
            if(input.Length == 1)
            {
                return input[0];
            }

            float[] vals = new float[trials];
            Random rng = new Random();

            for(int k=0; k < trials; k++)
            {
                float[] sample = Vector.ResampleRandom(input, rng);
                vals[k] = Median(sample);
            }

            return Median(vals);
        }
        #endregion

        /// <summary>
        /// Computes error function.
        /// </summary>
        /// <param name="x">Function argument</param>
        /// <returns>Erf</returns>
        public static double Erf(double x)
        {
            double t = 1.0/(1.0 + 0.5 * Math.Abs(x));
            double t2 = t*t;
            double t4 = t2*t2;
            double t8 = t4*t4;

            double tau =
                -x*x - 1.26551223 +
                1.00002368*t +
                0.37409196*t2 +
                0.09678418*t*t2 -
                0.18628806*t2*t2 +
                0.27886807*t*t4 -
                1.13520398*t2*t4 +
                1.48851587*t*t2*t4 -
                0.82215223*t8 +
                0.17087277*t*t8;

            double tmp = t * Math.Exp(tau);

            if(x >= 0.0)
            {
                return 1.0 - tmp;
            }

            return tmp - 1;
        }

        /// <summary>
        /// Computes cumulative distribution function of the normal distribution
        /// </summary>
        /// <param name="x">Function argument</param>
        /// <returns>CDF</returns>
        public static double Phi(double x)
        {
            double invSqrt2 = 1.0/Math.Sqrt(2.0);

            // error function
            double erf = Erf(x * invSqrt2);

            // cumulative distribution
            return (1.0 + erf) / 2.0;
        }

        /// <summary>
        /// Computes minimum and maximum values of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal and maximal values</returns>
        public static double[] MinMax(IList<double> v)
        {
            double  rMin    = v[0];
            double  rMax    = v[0];

            double  val;
            for(int i = 1 ; i < v.Count ; i++)
            {
                val = v[i];
                if(rMin > val)
                {
                    rMin = val;
                }
                if(rMax < val)
                {
                    rMax = val;
                }
            }

            double[] ret = { rMin, rMax };
            return ret;
        }

        /// <summary>
        /// Computes minimum and maximum values of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal and maximal values</returns>
        public static float[] MinMax(float[] v)
        {
            float rMin = v[0];
            float rMax = v[0];

            float val;
            for(int i = 1 ; i < v.Length ; i++)
            {
                val = v[i];
                if(rMin > val)
                {
                    rMin = val;
                }
                if(rMax < val)
                {
                    rMax = val;
                }
            }

            float[] ret = { rMin, rMax };
            return ret;
        }

        /// <summary>
        /// Computes minimum and maximum values of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal and maximal values</returns>
        public static float[] MinMax(float[][] v)
        {
            int sx = v[0].Length;
            int sy = v.Length;

            float rMin = v[0][0];
            float rMax = v[0][0];

            float val;
            for(int i = 0 ; i < sy ; i++)
            {
                for(int j = 0 ; j < sx ; j++)
                {
                    val = v[i][j];
                    if(rMin > val)
                    {
                        rMin = val;
                    }
                    if(rMax < val)
                    {
                        rMax = val;
                    }
                }
            }

            float[] ret = { rMin, rMax };
            return ret;
        }

        /// <summary>
        /// Computes minimum value of the given data bigger than zero.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal value</returns>
        public static float MinAboveZero(float[] v)
        {
            float rMin = float.PositiveInfinity;

            for(int i = 0 ; i < v.Length ; i++)
            {
                float val = v[i];
                if(val > 0 && rMin > val)
                {
                    rMin = val;
                }
            }

            return rMin;
        }

        /// <summary>
        /// Computes maximum value of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Maximal value</returns>
        public static double Max(double[] v)
        {
            double  rMax    = v[0];

            for(int i = 1 ; i < v.Length ; i++)
            {
                double val = v[i];
                if(rMax < val)
                {
                    rMax = val;
                }
            }

            return rMax;
        }

        /// <summary>
        /// Computes maximum value of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Maximal value</returns>
        public static float Max(float[] v)
        {
            float   rMax    = v[0];

            for(int i = 1 ; i < v.Length ; i++)
            {
                float val = v[i];
                if(rMax < val)
                {
                    rMax = val;
                }
            }

            return rMax;
        }

        /// <summary>
        /// Computes maximum value of the given data.
        /// </summary>
        /// <param name="m">Input data</param>
        /// <returns>Maximal value</returns>
        public static float Max(float[][] m)
        {
            float   mx  = m[0][0];
            float   tmp;

            // find maximum
            foreach(float[] v in m)
            {
                tmp = Max(v);
                if(mx < tmp)
                {
                    mx = tmp;
                }
            }
            return mx;
        }

        /// <summary>
        /// Computes maximum value of the given data.
        /// </summary>
        /// <param name="input">Input data</param>
        /// <returns>Maximal value</returns>
        public static int Max(int[] input)
        {
            int  rMax;

            // find maximum
            rMax = input[0];
            for(int i = 1 ; i < input.Length ; i++)
            {
                if(rMax < input[i])
                {
                    rMax = input[i];
                }
            }

            return rMax;
        }

        /// <summary>
        /// Computes minimum value of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal value</returns>
        public static float Min(float[] v)
        {
            float   rMin    = v[0];

            for(int i = 1 ; i < v.Length ; i++)
            {
                float val = v[i];
                if(rMin > val)
                {
                    rMin = val;
                }
            }

            return rMin;
        }

        /// <summary>
        /// Computes minimum value of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal value</returns>
        public static double Min(double[] v)
        {
            double   rMin    = v[0];

            for(int i = 1 ; i < v.Length ; i++)
            {
                var val = v[i];
                if(rMin > val)
                {
                    rMin = val;
                }
            }

            return rMin;
        }

        /// <summary>
        /// Computes minimum value of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal value</returns>
        public static float MinNoNaNs(float[] v)
        {
            float rMin = float.MaxValue;

            for(int i = 0 ; i < v.Length ; i++)
            {
                float val = v[i];
                if(!float.IsNaN(val) && rMin > val)
                {
                    rMin = val;
                }
            }

            return rMin;
        }

        /// <summary>
        /// Computes minimum value of the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Minimal value</returns>
        public static double MinNoNaNs(double[] v)
        {
            double rMin = double.MaxValue;

            for(int i = 0 ; i < v.Length ; i++)
            {
                double val = v[i];
                if(!double.IsNaN(val) && rMin > val)
                {
                    rMin = val;
                }
            }

            return rMin;
        }



        /// <summary>
        /// Computes minimum value of the given arrays.
        /// </summary>
        /// <param name="v1">Input data (first)</param>
        /// <param name="v2">Input data (second)</param>
        /// <returns>Minimal value elementwise</returns>
        public static float[] Min(float[] v1, float[] v2)
        {
            float[] min = new float[v1.Length];
            for(int i = 0; i < min.Length; ++i)
            {
                min[i] = v1[i] > v2[i] ? v2[i] : v1[i];
            }

            return min;
        }

        /// <summary>
        /// Computes minimum value of the given arrays.
        /// </summary>
        /// <param name="v1">Input data (first and output)</param>
        /// <param name="v2">Input data (second)</param>
        /// <returns>Minimal value elementwise (inplace)</returns>
        public static void MinInplace(float[] v1, float[] v2)
        {
            for(int i = 0; i < v1.Length; ++i)
            {
                if(v1[i] > v2[i])
                {
                    v1[i] = v2[i];
                }
            }
        }

        /// <summary>
        /// Finds index of minimum value of the given data.
        /// </summary>
        /// <param name="m">Input data</param>
        /// <returns>Index</returns>
        public static int IndexOfMin(float[] m)
        {
            int   ix  = 0;
            float   mn  = m[0];

            for(int i = 1, iC = m.Length ; i < iC ; i++)
            {
                if(mn > m[i])
                {
                    mn = m[i];
                    ix = i;
                }
            }

            return ix;
        }

        /// <summary>
        /// Finds index of maximum value of the given data.
        /// </summary>
        /// <param name="m">Input data</param>
        /// <returns>Index</returns>
        public static int IndexOfMax(float[] m)
        {
            int   ix    = 0;
            float   mx  = m[0];

            for(int i = 1, iC = m.Length ; i < iC ; i++)
            {
                if(mx < m[i])
                {
                    mx = m[i];
                    ix = i;
                }
            }

            return ix;
        }

        /// <summary>
        /// Finds index of maximum value of the given data.
        /// </summary>
        /// <param name="m">Input data</param>
        /// <returns>Index</returns>
        public static int IndexOfMax(int[] m)
        {
            int   ix    = 0;
            int   mx    = m[0];

            for(int i = 1, iC = m.Length ; i < iC ; i++)
            {
                if(mx < m[i])
                {
                    mx = m[i];
                    ix = i;
                }
            }

            return ix;
        }

        /// <summary>
        /// Finds index of maximum value of the given data.
        /// </summary>
        /// <param name="m">Input data</param>
        /// <returns>Index</returns>
        public static int IndexOfMax(double[] m)
        {
            int   ix    = 0;
            double   mx    = m[0];

            for(int i = 1, iC = m.Length ; i < iC ; i++)
            {
                if(mx < m[i])
                {
                    mx = m[i];
                    ix = i;
                }
            }

            return ix;
        }

        /// <summary>
        /// Finds index of maximum value of the given data between two indices.
        /// </summary>
        /// <param name="m">Input data</param>
        /// <param name="start">index start</param>
        /// <param name="end">index end</param>
        /// <returns>Index</returns>
        public static int IndexOfMax(float[] m, int start, int end)
        {
            int   ix    = start;
            float   mx  = m[start];

            for(int i = start+1; i <= end ; i++)
            {
                if(mx < m[i])
                {
                    mx = m[i];
                    ix = i;
                }
            }

            return ix;
        }

        /// <summary>
        /// Finds index of maximum value of the given data between two indices.
        /// </summary>
        /// <param name="m">Input data</param>
        /// <param name="start">index start</param>
        /// <param name="end">index end</param>
        /// <returns>Index</returns>
        public static int IndexOfMax(int[] m, int start, int end)
        {
            int   ix    = start;
            int   mx    = m[start];

            for(int i = start+1; i <= end; i++)
            {
                if(mx < m[i])
                {
                    mx = m[i];
                    ix = i;
                }
            }

            return ix;
        }

        /// <summary>
        /// Finds index of maximum value of the given matrix.
        /// </summary>
        /// <param name="m">Input matrix</param>
        /// <param name="iMax">I-index of maximum value</param>
        /// <param name="jMax">J-index of maximum value</param>
        public static void IndexOfMax(float[][] m, out int iMax, out int jMax)
        {
            int sz0 = m.Length;
            int sz1 = m[0].Length;
            float mx = m[0][0];

            iMax = jMax = 0;

            for(int i=0; i < sz0; i++)
            {
                for(int j=0; j < sz1; j++)
                {
                    if(m[i][j] > mx)
                    {
                        iMax = i;
                        jMax = j;
                        mx = m[i][j];
                    }
                }
            }
        }

        /// <summary>
        /// Finds index of maximum value of the given matrix.
        /// </summary>
        /// <param name="m">Input matrix</param>
        /// <param name="iMax">I-index of maximum value</param>
        /// <param name="jMax">J-index of maximum value</param>
        public static void IndexOfMax(float[][] m, int startX, int startY, int endX, int endY, out int iMax, out int jMax)
        {
            float mx = m[startY][startX];
            iMax = startY;
            jMax = startX;

            for(int i=startY; i <= endY; i++)
            {
                for(int j=startX; j <= endX; j++)
                {
                    if(m[i][j] > mx)
                    {
                        iMax = i;
                        jMax = j;
                        mx = m[i][j];
                    }
                }
            }
        }

        /// <summary>
        /// Creates random numbers from an approximate Gaussian Distribution (sum of twelve uniform variables)
        /// </summary>
        /// <param name="mean">Distribution's mean</param>
        /// <param name="stddev">Distribution's standard deviation</param>
        /// <returns>Random variable</returns>
        public static float GaussianRNG(float mean, float stddev)
        {
            Random rng = gaussianRng;

            int n = 12;
            float sum = 0.0f;
            for(int i = 0; i < n; ++i)
            {
                lock(rng) { sum += (float)rng.NextDouble(); }
            }

            sum -= 6.0f;
            sum *= stddev;
            return sum + mean;
        }

        /// <summary>
        /// Creates random numbers from a Gaussian Distribution using Box Muller (basic form)
        /// </summary>
        /// <param name="z1">First random variable</param>
        /// <param name="z2">Second random variable</param>
        public static void BoxMuller(out float z1, out float z2)
        {
            Random rng = gaussianRng;

            float u, v;
            lock(rng) { u = (float)rng.NextDouble(); v = (float)rng.NextDouble(); }

            float r = (float)Math.Sqrt(-2.0 * Math.Log(v));
            float theta = 2.0f * (float)Math.PI * u;
            z1 = (float)(r * Math.Cos(theta));
            z2 = (float)(r * Math.Sin(theta));
        }

        /// <summary>
        /// Computes R-square indicator which measures how successful the fit is in explaining the variation of the data.
        /// </summary>
        /// <param name="v1">Target vector</param>
        /// <param name="mean">Mean value of target vector</param>
        /// <param name="v2">Computed data</param>
        /// <returns>R-square value</returns>
        public static double ComputeRSquare(double[] v1, double mean, double[] v2)
        {
            double part1 = 0.0;
            double part2 = 0.0;

            for(int i = 0; i < v1.Length; ++i)
            {
                double tmp = v1[i] - mean;
                part1 += tmp * tmp;

                double diff = v1[i] - v2[i];
                part2 += diff * diff;
            }

            return 1.0 - (part2 / part1);
        }

        /// <summary>
        /// Computes R-square indicator which measures how successful the fit is in explaining the variation of the data.
        /// </summary>
        /// <param name="v1">Target vector</param>
        /// <param name="v2">Computed data</param>
        /// <returns>R-square value</returns>
        public static double ComputeRSquare(double[] v1, double[] v2)
        {
            double mean = Mean(v1);

            return ComputeRSquare(v1, mean, v2);
        }

        /// <summary>
        /// Computes Chi-square indicator which measures how successful the fit is in explaining the variation of the data,
        /// without applying normalization per sample.
        /// </summary>
        /// <param name="target">Target vector</param>
        /// <param name="vals">Computed data</param>
        /// <returns>Chi2-square value</returns>
        public static float ComputeChiSquare(float[] target, float[] vals, int start, int end, out float[] chi2vals)
        {
            chi2vals = Vector.Sub(target, vals);

            float[] sq = (float[])chi2vals.Clone();
            Vector.SqrInplace(sq);

            // normalize to number of bins (ignore empty bins, since the title gets converted back to the original title
            // using thresholded images during stitching, so the empty bins are deleted).
            for(int i = start; i <= end; ++i)
            {
                if(target[i] != 0)
                {
                    sq[i] /= target[i];
                    chi2vals[i] /= target[i];
                }
                else
                {
                    sq[i] = 0;
                    chi2vals[i] = 0;
                }
            }

            float chi2 = 0;
            for(int i = start; i <= end; ++i)
            {
                chi2 += sq[i];
            }

            return chi2 / (end - start + 1);
        }

        /// <summary>
        /// Computes Chi-square indicator which measures how successful the fit is in explaining the variation of the data,
        /// without applying normalization per sample.
        /// </summary>
        /// <param name="target">Target vector</param>
        /// <param name="vals">Computed data</param>
        /// <returns>Chi2-square value</returns>
        public static double ComputeChiSquare(double[] target, double[] vals, int start, int end, out double[] chi2vals)
        {
            chi2vals = Vector.Sub(target, vals);

            double[] sq = (double[])chi2vals.Clone();
            Vector.SqrInplace(sq);

            // normalize to number of bins (ignore empty bins, since the title gets converted back to the original title
            // using thresholded images during stitching, so the empty bins are deleted).
            for(int i = start; i <= end; ++i)
            {
                if(target[i] != 0.0)
                {
                    sq[i] /= target[i];
                    chi2vals[i] /= target[i];
                }
                else
                {
                    sq[i] = 0.0;
                    chi2vals[i] = 0.0;
                }
            }

            double chi2 = 0.0;
            for(int i = start; i <= end; ++i)
            {
                chi2 += sq[i];
            }

            return chi2 / (end - start + 1);
        }

        /// <summary>
        /// Computes Chi-square indicator which measures how successful the fit is in explaining the variation of the data,
        /// without applying normalization per sample.
        /// </summary>
        /// <param name="target">Target vector</param>
        /// <param name="vals">Computed data</param>
        /// <returns>Chi2-square value</returns>
        public static double ComputeChiSquare(double[] target, double[] vals)
        {
            double[] dummy;
            return ComputeChiSquare(target, vals, 0, target.Length - 1, out dummy);
        }

        /// <summary>
        /// Computes Chi-square indicator which measures how successful the fit is in explaining the variation of the data,
        /// without applying normalization per sample.
        /// </summary>
        /// <param name="target">Target vector</param>
        /// <param name="vals">Computed data</param>
        /// <returns>Chi2-square value</returns>
        public static double ComputeChiSquare(float[] target, float[] vals)
        {
            float[] dummy;
            return ComputeChiSquare(target, vals, 0, target.Length - 1, out dummy);
        }

        /// <summary>
        /// Computes mean value of histogram data.
        /// </summary>
        /// <param name="x">Horizontal axis of histogram</param>
        /// <param name="freq">Histogram data</param>
        /// <returns>Overall mean value</returns>
        public static float MeanHistogram(float[] x, float[] freq)
        {
            float mean = 0;

            for(int i = 0; i < x.Length; ++i)
            {
                mean += x[i] * freq[i];
            }

            return mean;
        }

        /// <summary>
        /// Computes standard deviation of histogram data.
        /// </summary>
        /// <param name="x">Horizontal axis of histogram</param>
        /// <param name="freq">Histogram data</param>
        /// <param name="mean">Overall mean value</param>
        /// <returns>Overall standard deviation</returns>
        public static float StdDevHistogram(float[] x, float[] freq, float mean)
        {
            float var = 0;

            for(int i = 0; i < x.Length; ++i)
            {
                float tmp = x[i] - mean;
                var += freq[i] * tmp * tmp;
            }

            return (float)Math.Sqrt(var);
        }

        /// <summary>
        /// Implementation of histogram computation.
        /// </summary>
        /// <param name="vals">Input frequencies</param>
        /// <param name="borders">Borders of bins</param>
        /// <returns>Counts per bin</returns>
        public static int[] MakeHistogram(float[] vals, float[] borders)
        {
            int binsCount = borders.Length - 1;
            int[] counts = new int[binsCount];

            int cnt = 0;
            for(int i = 0; i < vals.Length; ++i)
            {
                if(vals[i] < borders[1])
                {
                    ++counts[0];
                    ++cnt;
                }
            }

            for(int j = 1; j < binsCount - 1; ++j)
            {
                for(int i = 0; i < vals.Length; ++i)
                {
                    if(vals[i] < borders[j + 1] &&
                       vals[i] >= borders[j])
                    {
                        ++counts[j];
                        ++cnt;
                    }
                }
            }

            counts[binsCount - 1] = vals.Length - cnt;

            return counts;
        }

        /// <summary>
        /// Implementation of histogram computation.
        /// </summary>
        /// <param name="vals">Input frequencies</param>
        /// <param name="borders">Borders of bins</param>
        /// <returns>Counts per bin</returns>
        public static int[] MakeHistogram(double[] vals, double[] borders)
        {
            int binsCount = borders.Length - 1;
            int[] counts = new int[binsCount];

            int cnt = 0;
            for(int i = 0; i < vals.Length; ++i)
            {
                if(vals[i] < borders[1])
                {
                    ++counts[0];
                    ++cnt;
                }
            }

            for(int j = 1; j < binsCount - 1; ++j)
            {
                for(int i = 0; i < vals.Length; ++i)
                {
                    if(vals[i] < borders[j + 1] &&
                       vals[i] >= borders[j])
                    {
                        ++counts[j];
                        ++cnt;
                    }
                }
            }

            counts[binsCount - 1] = vals.Length - cnt;

            return counts;
        }

        /// <summary>
        /// Histogram computation.
        /// </summary>
        /// <param name="vals">Input frequencies</param>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="count">Count of buckets</param>
        /// <returns>Counts per bin</returns>
        public static int[] MakeHistogram(float[] vals, float min, float max, int count)
        {
            float step = (max - min)/(count - 1);
            return MakeHistogram(vals, min, max, step);
        }

        /// <summary>
        /// Histogram computation.
        /// </summary>
        /// <param name="vals">Input frequencies</param>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="step">Histogram step</param>
        /// <returns>Counts per bin</returns>
        public static int[] MakeHistogram(float[] vals, float min, float max, float step)
        {
            int cnt = (int)((max - min)/step + 0.5f) + 1; // last cell for r>max, no cells for r < min
            int[] histogram = new int[cnt];

            for(int i = 0; i < vals.Length; i++)
            {
                int id = (int)((vals[i] - min)/step);
                if(vals[i] >= min && id < histogram.Length) // avoid possible rounding error on i >= max-min generating new cell.
                {
                    ++histogram[id];
                }
            }

            return histogram;
        }

        /// <summary>
        /// Histogram computation.
        /// </summary>
        /// <param name="vals">Input frequencies</param>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="step">Histogram step</param>
        /// <returns>Counts per bin</returns>
        public static int[] MakeHistogram(IList<double> vals, double min, double max, double step)
        {
            int cnt = (int)((max - min)/step + 0.5) + 1; // last cell for r>max, no cells for r < min
            int[] histogram = new int[cnt];

            for(int i = 0; i < vals.Count; i++)
            {
                int id = (int)((vals[i] - min)/step);
                if(vals[i] >= min)
                {
                    ++histogram[id];
                }
            }

            return histogram;
        }

        /// <summary>
        /// Histogram computation.
        /// </summary>
        /// <param name="vals">Input frequencies</param>
        /// <param name="binCount">Total count of buckets (including out-of-bounds bins)</param>
        /// <param name="counts">Bucket-count pairs</param>
        /// <param name="middles">Bucket centers</param>
        public static void MakeHistogram(double[] vals, int binCount, double leftPercentile,
                                         double rightPercentile, out int[] counts, out double[] middles)
        {
            double[] intervals = Basic.MakeHistogramBorders(vals, binCount, leftPercentile, rightPercentile);
            counts = Basic.MakeHistogram(vals, intervals);
            middles = Vector.Middles(intervals);
        }

        /// <summary>
        /// Computes histogram data.
        /// </summary>
        /// <param name="data">Input data</param>
        /// <param name="binCount">Number of bins (including out-of-bounds bins)</param>
        /// <param name="leftPercentile">Limit of low-values percentile</param>
        /// <param name="rightPercentile">Limit of high-values percentile</param>
        /// <returns>Bins borders</returns>
        public static float[] MakeHistogramBorders(float[] data, int binCount, float leftPercentile = 0, float rightPercentile = 100)
        {
            return MakeHistogramBorders(data.ToDoubles(), binCount, leftPercentile, rightPercentile).ToFloats();
        }

        /// <summary>
        /// Computes histogram data.
        /// </summary>
        /// <param name="data">Input data</param>
        /// <param name="binCount">Number of bins (including out-of-bounds bins)</param>
        /// <param name="leftPercentile">Limit of low-values percentile</param>
        /// <param name="rightPercentile">Limit of high-values percentile</param>
        /// <returns>Bins borders</returns>
        public static double[] MakeHistogramBorders(double[] data, int binCount, double leftPercentile = 0, double rightPercentile = 100)
        {
            double[] filteredData = data.RemoveNaNs();

            // find min and max for the given dataset
            double[] t = filteredData.FindPercentile(new float[] { (float)leftPercentile, (float)rightPercentile });
            double[] mnMx = Basic.MinMax(filteredData);

            // prepare borders for the given interval
            double shift = (t[1] - t[0]) / (binCount - 3);    // ignore 2 bins (smaller and larger than the given min/max)

            if(shift == 0.0) shift = 1.0;

            double mn = Math.Max(t[0] - (shift / 2.0), mnMx[0]);
            double mx = Math.Min(t[1] + (shift / 2.0), mnMx[1]);

            if(mn == mx)
            {
                shift = 1.0;

                mn = mnMx[0] - (shift / 2.0);
                mx = mnMx[1] + (shift / 2.0);
            }

            List<double> borders = new List<double>();
            borders.Add(mnMx[0] - (shift / 2.0));
            borders.AddRange(Vector.Sequence(mn, mx, shift));
            borders.Add(mnMx[1] + (shift / 2.0));

            return borders.ToArray();
        }

        /// <summary>
        /// Histogram computation.
        /// </summary>
        /// <param name="vals">input frequencies</param>
        /// <param name="binCount">Count of histogram entries (cells)</param>
        public static void MakeHistogram(IList<double> vals, int binCount, out int[] counts, out double[] middles)
        {
            // find min and max for the given dataset
            double[] mnMx = Basic.MinMax(vals);
            double shift = (mnMx[1] - mnMx[0]) / (binCount - 1);
            middles = Vector.Sequence(mnMx[0] - shift / 2, mnMx[1] + shift / 2, shift);
            middles = Vector.Middles(middles);

            // make histogram
            counts = MakeHistogram(vals, mnMx[0] - shift / 2, mnMx[1] + shift / 2, shift);
        }

        /// <summary>
        /// Implementation of histogram computation.
        /// </summary>
        /// <param name="vals">Input frequencies</param>
        /// <param name="borders">Borders of bins</param>
        /// <returns>Counts per bin</returns>
        public static int[] MakeHistogram(int[] vals, float[] borders)
        {
            return MakeHistogram(vals.ToFloats(), borders);
        }

        /// <summary>
        /// Counts occurance of value in the given data.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <param name="val">Value</param>
        /// <returns>Count of value occurances</returns>
        public static int Count(float[] v, float val)
        {
            int rCnt = 0;

            foreach(float current in v)
            {
                if(current == val)
                    rCnt++;
            }

            return rCnt;
        }

        /// <summary>
        /// Counts non-zero data items.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <returns>Count of non-zero items</returns>
        public static int CountNonZero(float[] v)
        {
            int cnt = Count(v, 0.0f);
            return v.Length - cnt;
        }


        /// <summary>
        /// Computes moving average.
        /// </summary>
        /// <param name="v">Input data</param>
        /// <param name="winSize">Size of the moving window</param>
        /// <returns>Moving average data</returns>
        public static float[] MovingAverage(float[] v, int winSize)
        {
            float[] rv = new float[v.Length - winSize + 1];

            float   sum = v[0];
            for (int i = 1; i < winSize; i++)
            {
                sum += v[i];
            }

            rv[0] = sum / winSize;

            for (int i = winSize; i < v.Length; i++)
            {
                sum -= v[i - winSize];
                sum += v[i];

                rv[i - winSize + 1] = sum / winSize;
            }

            return rv;
        }

        /// <summary>
        /// Computes positive/negative stats between two (bloat-shrink) datasets, where the ref data are
        /// considered as a "positive" and a "negative" in the data item is the opposite.
        /// In this terms we have 4 stats -
        /// True Positive (dataV pixel is correctly "positive"),
        /// True Negative (dataV pixel is correctly "negative"),
        /// False Positive (dataV pixel is "positive", but should be "negative"), and
        /// False Negative (dataV pixel is "negative", but should be "positive').
        /// </summary>
        /// <param name="refV">First vector (reference positive/negative values)</param>
        /// <param name="dataV">Second vector (data to test)</param>
        /// <returns>Tuple of (TRUE_POSITIVE, FALSE_POSITIVE, TRUE_NEGATIVE, FALSE_NEGATIVE)</returns>
        public static PositiveNegativeStats ComputePositiveNegativeStats(float[] refV, float[] dataV)
        {
            PositiveNegativeStats cnts = new PositiveNegativeStats();

            for (int i = 0; i < refV.Length; ++i)
            {
                if (refV[i] > 0)
                {
                    if (dataV[i] > 0)
                    {
                        ++cnts.TruePositiveCount;
                    }
                    else
                    {
                        ++cnts.FalseNegativeCount;
                    }
                }
                else
                {
                    if (dataV[i] > 0)
                    {
                        ++cnts.FalsePositiveCount;
                    }
                    else
                    {
                        ++cnts.TrueNegativeCount;
                    }
                }
            }

            return cnts;
        }

        // data structure for positive/negative stats
        public sealed class PositiveNegativeStats
        {
            public int TruePositiveCount;       // positive point in "ref" image is correctly detected in the "data" image
            public int FalsePositiveCount;      // positive point in "ref" image is incorrectly detected in the "data" image (= negative in "data" image)
            public int TrueNegativeCount;       // negative point in "ref" image is correctly detected in the "data" image
            public int FalseNegativeCount;      // negative point in "ref" image is incorrectly detected in the "data" image (= positive in "data" image)
        }
    }
}
