/*
 * Samples probability densities and orthogonal polynomial families onto evenly spaced grids, and
 * builds cumulative counts. Most instance methods fill a caller-supplied array of N values,
 * starting at min and adding (max - min)/(N - 1) each step so the last sample lands at max, then
 * return that same array. The polynomial families use three-term recurrences, recursing for the
 * two lower degrees on the same grid, and return null for a negative degree. The static Gaussian
 * overload instead builds its own array from a step size.
 */
using System;
using System.Linq;

namespace CYNOVIK.Lib.Mathematics.Statistics
{
    public class Distributions
    {
        /// <summary>
        /// n! as a double. 0 gives 1, and n above 170 overflows to infinity.
        /// </summary>
        private double Factorial(int n)
        {
            double factorial = 1.0;
            if (n == 0)
            {
                return 1.0;
            }

            for (int i = 1; i <= n; i++)
            {
                factorial = factorial * i;
            }

            return factorial;
        }
        /// <summary>
        /// Fills output[i] = e^-mu · mu^i / i!, with total tracking i as a double. With mu = 2 the
        /// first values are about 0.135, 0.271, 0.271 and 0.180.
        /// </summary>
        public float[] Poisson(float[] output, double mu)
        {
            double e = Math.Exp(-mu);
            double total = 0.0;
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = (float)(e * Math.Pow(mu, total) * (1.0 / Factorial(i)));
                total++;
            }

            return output;
        }
        /// <summary>
        /// Normal density sampled from min in steps of step, giving floor((max - min)/step) + 1
        /// values. min -1, max 1 and step 0.5 give 5 samples at -1, -0.5, 0, 0.5 and 1.
        /// </summary>
        public static float[] Gaussian(float mean, float standardDeviation,
            float min, float max, float step)
        {
            float size = ((max - min) / step);
            float[] d = new float[(int)size + 1];
            double factor = 0.0;
            // Holds 2σ², the denominator of the exponent.
            double variance = (2 * standardDeviation * standardDeviation);

            factor = (1 / (Math.Sqrt(2 * Math.PI * standardDeviation * standardDeviation)));
            double u = min;
            for (int i = 0; i < d.Length; i++)
            {
                double gauss = u - mean;
                gauss *= gauss;
                gauss /= variance;
                d[i] = (float)(factor * (Math.Exp(-gauss)));
                u += step;
            }

            return d;
        }
        /// <summary>
        /// Gaussian function.
        /// </summary>
        public static float Gaussian(float x, float mean, float sigma)
        {
            // With sigma 0 the result is 1 exactly at the mean and 0 elsewhere, which is not a
            // density value.
            if (sigma != 0)
            {
                float tmp = (x - mean) / sigma;
                var factor = 1 / (Math.Sqrt(2 * Math.PI) * sigma) * Math.Exp(-tmp * tmp / 2);
                return (float)(factor);
            }
            else
                return (x == mean) ? 1 : 0;
        }

        /// <summary>
        /// Jacobi weighting density.
        /// </summary>
        public float[] JacobiDensity(float[] output, float a, float b, float min, float max)
        {
            // Math.Pow returns NaN for a negative base with a fractional exponent, so t above 1 or
            // below -1 gives NaN unless a or b is whole.
            double q = (double)(max - min) / (output.Length - 1);
            double t = min;
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = (float)(Math.Pow((1 - t), a) * Math.Pow(1 + t, b));
                t += q;
            }

            return output;
        }
        /// <summary>
        /// Cauchy distribution.
        /// </summary>
        public float[] Cauchy(float[] output, float x0, float gamma, float min, float max)
        {
            // Cauchy density γ / (π((x - x0)² + γ²)), with g2 holding γ/π.
            double stepSize = (double)(max - min) / (output.Length - 1);
            double g2 = gamma / Math.PI;
            double x = min;
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = (float)(g2 * (1 / ((x - x0) * (x - x0) + (gamma * gamma))));
                x += stepSize;
            }

            return output;
        }
        /// <summary>
        /// 1/(b - a) at grid points in [a, b], both ends included, and 0 elsewhere.
        /// </summary>
        public float[] Uniform(float[] output, float a, float b, float min, float max)
        {
            double q = (double)(max - min) / (output.Length - 1);
            float pij = 1.0f / (b - a);
            double x = min;
            for (int i = 0; i < output.Length; i++)
            {
                if (x >= a && x <= b)
                    output[i] = pij;
                else
                    output[i] = 0.0f;
                x += q;
            }

            return output;
        }
        /// <summary>
        /// factor · x^degree. A negative x with a fractional degree gives NaN.
        /// </summary>
        public float[] Polynomial(float[] output, float degree, float factor, float min, float max)
        {
            double q = (double)(max - min) / (output.Length - 1);
            double x = min;
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = (float)(factor * Math.Pow(x, degree));
                x += q;
            }

            return output;
        }
        /// <summary>
        /// p(x) = Ke^(a*x)
        /// </summary>
        public float[] Exponential(float[] output, float a, float factor, float min, float max)
        {
            double q = (double)(max - min) / (output.Length - 1);
            double x = min;
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = (float)(factor * Math.Exp(x * a));
                x += q;
            }

            return output;
        }
        /// <summary>
        /// (x^λ - (1 - x)^λ)/λ at each grid point. λ = 0 gives an infinite factor.
        /// </summary>
        public float[] TukeyLambda(float[] output, float lambda, float min, float max)
        {
            double q = (double)(max - min) / (output.Length - 1);
            var factor = (double)(1.0f / lambda);
            double x = min;
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = (float)(factor * (Math.Pow(x, lambda) - Math.Pow((1 - x), lambda)));
                x += q;
            }

            return output;
        }
        /// <summary>
        /// First kind of Chebyshev polynomial
        /// T_0(x) = 1
        /// T_1(x) = x
        /// T_k(x) = 2.x.T_{k-1}(x) - T_{k-2}(x)
        /// </summary>
        public float[] Tchebychev(float[] output, int k, float min, float max)
        {
            // Each degree above 1 recomputes both lower degrees by recursion, so the number of
            // calls grows like the Fibonacci numbers in k. For k = 2 at x = 0.5: 2·0.5·0.5 - 1 =
            // -0.5.
            double q = (double)(max - min) / (output.Length - 1);
            double x = min;

            if (k == 0)// first case
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 1;
                    x += q;
                }
                return output;
            }
            else if (k == 1)
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = (float)x;
                    x += q;
                }
                return output;
            }
            else if (k > 1)
            {
                float[] tkm1 = new float[output.Length];
                float[] tkm2 = new float[output.Length];
                Tchebychev(tkm1, k - 1, min, max);
                Tchebychev(tkm2, k - 2, min, max);
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = (float)(2 * x * tkm1[i] - tkm2[i]);
                    x += q;
                }

                return output;
            }
            else
                return null;
        }
        /// <summary>
        /// Jacobi recurrence 2n(n+a+b)(2n+a+b-2)P_n = (c1 + c2·x)P_{n-1} - c3·P_{n-2}, starting
        /// from P_0 = 1 and P_1 = (a - b + (a + b + 2)x)/2. Here the grid is stepped in float.
        /// </summary>
        public float[] Jacobi(float[] output, int n, float a, float b, float min, float max)
        {
            float q = (max - min) / (output.Length - 1);
            float x = min;
            if (n == 0)// first case
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 1f;
                    x += q;
                }
                return output;
            }
            else if (n == 1)
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = (0.5f * (a - b + (a + b + 2) * x));
                    x += q;
                }
                return output;
            }
            else if (n > 1)
            {
                float[] pnm1 = new float[output.Length];
                float[] pnm2 = new float[output.Length];
                Jacobi(pnm1, n - 1, a, b, min, max);
                Jacobi(pnm2, n - 2, a, b, min, max);
                float factor = 1.0f / (2 * n * (n + a + b) * (2 * n + a + b - 2));
                float c1 = (2 * n + a + b - 1) * (a * a - b * b);
                float c2 = (2 * n + a + b - 2) * (2 * n + a + b - 1) * (2 * n + a + b);
                float c3 = 2 * (n - 1 + a) * (n - 1 + b) * (2 * n + a + b);
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = factor * ((c1 + c2 * x) * pnm1[i] - c3 * pnm2[i]);
                    x += q;
                }

                return output;
            }
            else
                return null;
        }
        /// <summary>
        /// Gegenbauer recurrence C_n = (2(n + c - 1)x·C_{n-1} - (n + 2c - 2)C_{n-2})/n, starting
        /// from 1 and 2cx. For n = 2, c = 1 at x = 1: factor 2 and c1 1 give 2·1·2 - 1·1 = 3.
        /// </summary>
        public float[] Gegenbauer(float[] output, int n, float c, float min, float max)
        {
            double q = (double)(max - min) / (output.Length - 1);
            double x = min;
            if (n == 0)// first case
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 1;
                    x += q;
                }
                return output;
            }
            else if (n == 1)
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = (float)(2 * c * x);
                    x += q;
                }
                return output;
            }
            else if (n > 1)
            {
                float[] gnm1 = new float[output.Length];
                float[] gnm2 = new float[output.Length];
                Gegenbauer(gnm1, n - 1, c, min, max);
                Gegenbauer(gnm2, n - 2, c, min, max);
                float factor = 2 * (n + c - 1) / n;
                float c1 = (n + 2 * c - 2) / n;
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = (float)(factor * x * gnm1[i] - c1 * gnm2[i]);
                    x += q;
                }

                return output;
            }
            else
                return null;
        }
        /// <summary>
        /// P_0(x) = 1
        /// P_1(x) = x
        /// P_k(x) = ((2k -1).x.P_{k-1}(x) - (k -1) * P_{k-2}(x)) / k;
        /// </summary>
        public float[] Legendre(float[] output, int k, float min, float max)
        {
            // For k = 2 at x = 1, factor 1.5 and c2 0.5 give 1.5·1·1 - 0.5·1 = 1.
            double q = (double)(max - min) / (output.Length - 1);
            double x = min;

            if (k == 0)// first case
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 1;
                    x += q;
                }
                return output;
            }
            else if (k == 1)
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = (float)x;
                    x += q;
                }
                return output;
            }
            else if (k > 1)
            {
                float[] pkm1 = new float[output.Length];
                float[] pkm2 = new float[output.Length];
                var factor = (2 * k - 1.0f) / k;
                var c2 = (k - 1.0f) / k;
                Legendre(pkm1, k - 1, min, max);
                Legendre(pkm2, k - 2, min, max);
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = factor * (float)x * pkm1[i] - c2 * pkm2[i];
                    x += q;
                }
                return output;
            }
            else
                return null;
        }
        /// <summary>
        /// Hermite recurrence H_0 = 1, H_1 = 2x, H_k = 2x·H_{k-1} - 2(k-1)H_{k-2}. So H_2 = 4x² -
        /// 2, which is -2 at x = 0.
        /// </summary>
        public float[] Hermite(float[] output, int k, float min, float max)
        {
            double q = (double)(max - min) / (output.Length - 1);
            double x = min;

            if (k == 0)// first case
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 1;
                    x += q;
                }
                return output;
            }
            else if (k == 1)
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = (float)(2 * x);
                    x += q;
                }
                return output;
            }
            else if (k > 1)
            {
                float[] pkm1 = new float[output.Length];
                float[] pkm2 = new float[output.Length];
                var c1 = 2f;
                var c2 = 2f * (k - 1);
                Hermite(pkm1, k - 1, min, max);
                Hermite(pkm2, k - 2, min, max);
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = c1 * (float)x * pkm1[i] - c2 * pkm2[i];
                    x += q;
                }
                return output;
            }
            else
                return null;
        }
        /// <summary>
        /// Laguerre recurrence L_k = ((2k - 1 - x)L_{k-1} - (k - 1)L_{k-2})/k, starting from L_0 =
        /// 1 and L_1 = 1 - x. So L_2 = (x² - 4x + 2)/2, which is 1 at x = 0.
        /// </summary>
        public float[] Laguerre(float[] output, int k, float min, float max)
        {
            double q = (double)(max - min) / (output.Length - 1);
            double x = min;

            if (k == 0)// first case
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 1;
                    x += q;
                }
                return output;
            }
            else if (k == 1)
            {
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = 1 - (float)x;
                    x += q;
                }
                return output;
            }
            else if (k > 1)
            {
                float[] pkm1 = new float[output.Length];
                float[] pkm2 = new float[output.Length];
                var alpha = 1f / k;
                var c1 = (k - 1) * alpha;
                Laguerre(pkm1, k - 1, min, max);
                Laguerre(pkm2, k - 2, min, max);
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = ((2 * k - 1 - (float)x) * alpha) * pkm1[i] - c1 * pkm2[i];
                    x += q;
                }
                return output;
            }
            else
                return null;
        }

        /// <summary>
        /// Cumulative counts over integer bins 0..floor(max). Values are truncated to int and used
        /// as indices, so they must be non-negative, and Max throws on an empty v. For v = [0, 2,
        /// 2, 1] the counts are [1, 1, 2] and the result is [1, 2, 4]. The last entry equals
        /// v.Length.
        /// </summary>
        public static int[] GetCDF(float[] v)
        {
            float max = v.Max();
            int[] count = new int[(int)max + 1];
            int d;
            for (int i = 0; i < v.Length; i++)
            {
                d = (int)v[i];
                count[d]++;
            }
            // Convert it to cdf
            int i2 = 0;
            int c = 0;
            for (; i2 < count.Length; i2++)
            {
                c += count[i2];
                count[i2] = c;
            }

            return count;
        }
        /// <summary>
        /// Count are relavant information from poisson distribution
        /// </summary>
        /// <param name="counts"></param>
        /// <returns></returns>
        public static double EstimatePoissonLambda(int[] counts)
        {
            // The sample mean is the maximum-likelihood estimate of the Poisson rate. An empty
            // array makes Average throw.
            return counts.Average();
        }
    }
}
