/*
 * Estimates derivatives of a function of a vector x and a parameter vector c by central finite
 * differences. First and second derivatives along one coordinate come from a five-point stencil.
 * Gradient repeats the partial derivative for each coordinate, and Hessian adds a four-point cross
 * difference for each off-diagonal pair. Steps are relative to the coordinate, with a fixed step
 * where it is zero. The caller's x is cloned before it is moved, so it is left unchanged.
 */
using System;

namespace CYNOVIK.Lib.Mathematics
{
    public class Differentiation
    {
        #region Internal Fields
        /// <summary>
        /// Square root of float.Epsilon, which is the smallest positive subnormal float, not the
        /// machine epsilon.
        /// </summary>
        public static float EPS_SQRT = (float)Math.Sqrt(float.Epsilon);
        /// <summary>
        /// Relative step: AutoStepSize multiplies it by the coordinate, so x = 50 gives h = 0.05.
        /// </summary>
        public static float DEFAULT_STEP_SIZE = 1.0E-3f;
        #endregion

        /// <summary>
        /// Function definition type.
        /// </summary>
        /// <param name="x">x-value.</param>
        /// <param name="c">The parameter_c.</param>
        public delegate float Function(float[] c, float[] x);
        public delegate float[] GradientFunction(float[] c, float[] x);
        public delegate float[][] SecondDerivative(float[] c, float[] x);
        /// <summary>
        /// Fourth-order central difference along coordinate idx. It moves a clone of x by +h, +h,
        /// -3h and -h to reach x+h, x+2h, x-h and x-2h, and combines them with weights 8, -1, -8
        /// and 1 over 12h. f at x itself is not evaluated.
        /// </summary>
        public static float PartialDerivative(Function f, float[] c, float[] x, int idx, float h)
        {
            float[] xh = (float[])x.Clone();
            xh[idx] += h;
            float q1 = f(c, xh);
            xh[idx] += h;
            float q0 = f(c, xh);
            xh[idx] -= 3 * h;
            float q_1 = f(c, xh);
            xh[idx] -= h;
            float q_2 = f(c, xh);
            float pd = (-q0 + 8 * (q1 - q_1) + q_2) / (12 * h);
            return pd;
        }
        /// <summary>
        /// Same estimate with a step taken from AutoStepSize for that coordinate.
        /// </summary>
        public static float PartialDerivative(Function f, float[] c, float[] x, int idx)
        {
            float h = AutoStepSize(x[idx]);
            return PartialDerivative(f, c, x, idx, h);
        }
        /// <summary>
        /// Each entry costs four calls to f with its own relative step, so n coordinates cost 4n
        /// calls.
        /// </summary>
        public static float[] Gradient(Function f, float[] c, float[] x)
        {
            var n = x.Length;
            var G = new float[n];
            for (var i = 0; i < n; i++)
            {
                G[i] = PartialDerivative(f, c, x, i);
            }
            return G;
        }
        /// <summary>
        /// Uses the four offsets of PartialDerivative plus f at x, so both derivatives come from
        /// five calls. The second derivative has weights -1, 16, -30, 16 and -1 over 12h².
        /// </summary>
        public static void FirstSecondDerivatives(Function f, float[] c, float[] x, int idx, float h, out float df, out float df2)
        {
            float q0 = f(c, x);
            float[] xh = (float[])x.Clone();
            xh[idx] += h;
            float q1 = f(c, xh);
            xh[idx] += h;
            float q2 = f(c, xh);
            xh[idx] -= 3 * h;
            float q_1 = f(c, xh);
            xh[idx] -= h;
            float q_2 = f(c, xh);
            df = (-q2 + 8 * (q1 - q_1) + q_2) / (12 * h);
            df2 = (-q2 + 16 * (q1 + q_1) - q_2 - 30 * q0) / (12 * h * h);
        }
        public static void FirstSecondDerivatives(Function f, float[] c, float[] x, int idx, out float df, out float df2)
        {
            float h = AutoStepSize(x[idx]);
            FirstSecondDerivatives(f, c, x, idx, h, out df, out df2);
        }
        /// <summary>
        /// The same five calls as FirstSecondDerivatives, returning only the second derivative.
        /// </summary>
        public static float ComputeSecondDerivative(Function f, float[] c, float[] x, int idx, float h)
        {
            float q0 = f(c, x);
            float[] xh = (float[])x.Clone();
            xh[idx] += h;
            float q1 = f(c, xh);
            xh[idx] += h;
            float q2 = f(c, xh);
            xh[idx] -= 3 * h;
            float q_1 = f(c, xh);
            xh[idx] -= h;
            float q_2 = f(c, xh);
            float df2 = (-q2 + 16 * (q1 + q_1) - q_2 - 30 * q0) / (12 * h * h);
            return df2;
        }
        /// <summary>
        /// Uses a fixed relative step of 0.1, or 0.1 where a coordinate is zero, which is larger
        /// than AutoStepSize. It also returns the gradient from the diagonal pass. Diagonals cost
        /// five calls each and off-diagonals four per pair, and the matrix is filled symmetrically.
        /// </summary>
        public static float[][] Hessian(Function f, float[] c, float[] x, out float[] grad)
        {
            int n = x.Length;

            float h = 1E-1f;

            grad = new float[n];
            float[][] d2f = new float[n][];
            for (int i = 0; i < n; i++)
            {
                d2f[i] = new float[n];
                float df, df2;
                FirstSecondDerivatives(f, c, x, i, x[i] != 0.0 ? h * x[i] : h, out df, out df2);
                grad[i] = df;
                d2f[i][i] = df2;
            }

            for (int i = 0; i < n - 1; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    // For x = [2, 0]: hi = 0.2 and hj = 0.1.
                    float hi = x[i] != 0.0 ? h * x[i] : h, hj = x[j] != 0.0 ? h * x[j] : h;
                    float[] xh = (float[])x.Clone();
                    xh[i] += hi; xh[j] += hj;
                    float qpp = f(c, xh);
                    xh[j] -= 2 * hj;
                    float qpm = f(c, xh);
                    xh[i] -= 2 * hi;
                    float qmm = f(c, xh);
                    xh[j] += 2 * hj;
                    // The moves visit (+,+), (+,-), (-,-) and, through the inline call, (-,+). The
                    // mixed partial is (f++ - f+- - f-+ + f--)/(4·hi·hj).
                    float df2 = (qpp - qpm - f(c, xh) + qmm) / (4 * hi * hj);
                    d2f[i][j] = d2f[j][i] = df2;
                }
            }

            return d2f;
        }
        /// <summary>
        /// A negative x gives a negative h, and the symmetric stencils give the same estimate as
        /// with its magnitude.
        /// </summary>
        public static float AutoStepSize(float x)
        {
            float h = x != 0.0 ? DEFAULT_STEP_SIZE * x : DEFAULT_STEP_SIZE;
            return h;
        }
        /// <summary>
        /// Differences of neighbours, one entry shorter than v: [1, 4, 9] gives [3, 5]. An empty v
        /// gives a length of -1, and the allocation throws.
        /// </summary>
        public static float[] FiniteDifferences(float[] v)
        {
            float[] df = new float[v.Length - 1];
            for (int i = 0; i < df.Length; i++)
                df[i] = v[i + 1] - v[i];

            return df;
        }
        public static double[] FiniteDifferences(double[] v)
        {
            double[] df = new double[v.Length - 1];
            for (int i = 0; i < df.Length; i++)
                df[i] = (v[i + 1] - v[i]);

            return df;
        }
    }
}
