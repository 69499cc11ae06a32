/*
 * Static helpers for float, int and double vectors held as plain arrays, jagged matrices and lists
 * of arrays: element-wise arithmetic, sums, norms, distances, normalisation, random draws, sigmoid
 * and Gaussian curves, and small linear-algebra routines. Most operations return a new array sized
 * from the first argument. Overloads taking a ref parameter modify the caller's array in place.
 * Composite routines build on the primitive ones: distances and projections use Sub, DotProduct
 * and Mul, orthonormal bases use Gram-Schmidt plus NormalizeL2, and list overloads apply the
 * single-array version to each element. The random helpers all draw from ContextRandom.NextDouble.
 */
using System;
using System.Collections.Generic;

namespace mylib
{
    public static class NumericUtils
    {
        /// <summary>
        /// Samples Sigmoid4 on the grid start, start+step, … up to end. The slot count is the
        /// truncated (end-start)/step + 1; for example start 0, end 1 and step 0.25 give 5 slots
        /// for x = 0, 0.25, 0.5, 0.75 and 1.
        /// </summary>
        public static float[] ComputeSigmoid(float floor, float top, float shift, float slope, float start, float end, float step)
        {
            int n = (int)((end - start) / step + 1);
            float[] res = new float[n];
            int idx = 0;
            float x0 = start;
            // x0 advances by repeated float addition, so rounding can push it past end before all
            // n slots are filled. The idx bound keeps writes inside the array.
            while (x0 <= end && idx < n)
            {
                res[idx] = Sigmoid4(floor, top, shift, slope, x0);
                x0 += step;
                idx++;
            }
            // A slot the loop did not reach stays 0, so the last value is copied from its
            // neighbour. Only the final slot is filled this way, and a genuine zero from the curve
            // at the last point is replaced too.
            if (n > 1 && res[n - 1] == 0.0f)
                res[n - 1] = res[n - 2];
            return res;
        }
        /// <summary>
        ///     Template for area under the curve
        ///     y(x) = floor + top/(1+exp(-(x-shift)/slope))
        /// </summary>
        /// <param name="floor">Minimal value</param>
        /// <param name="top">The difference between maximal and minimal value</param>
        /// <param name="shift">The value of x for the point y = floor + top/2 </param>
        /// <param name="slope">steepness of transition</param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static float Sigmoid4(float floor, float top, float shift, float slope, float x)
        {
            // Logistic curve that rises from floor towards floor+top as x grows when slope is
            // positive; a negative slope reverses the direction. At x = shift + slope·ln 3 the
            // exponential is 1/3, so the value is floor + 0.75·top.
            return (float) (floor + top / (1 + Math.Exp(-(x - shift) / slope)));
        }

        /// <summary>
        /// Approximates the error function. t = 1/(1 + |x|/2) feeds a fixed polynomial in t inside
        /// the exponent, and y = t·exp(power) approximates the complement of erf at |x|.
        /// </summary>
        public static double Erf(double x)
        {
            double t = 1.0 / (1.0 + 0.5 * Math.Abs(x));
            // Powers of t are built by repeated squaring, so the polynomial needs only a few
            // multiplications.
            double t2 = t * t;
            double t4 = t2 * t2;
            double t8 = t4 * t4;

            double power = -x * x - 1.26551223 + 1.00002368 * t + 0.37409196 * t2 + 0.09678418 * t * t2
                - 0.18628806 * t4 + 0.27886807 * t * t4 - 1.13520398 * t2 * t4 + 1.48851587 * t * t2 * t4
                - 0.82215223 * t8 + 0.17087277 * t * t8;
            double y = t * Math.Exp(power);

            // erf is odd, so the sign of x only decides whether the complement is subtracted from
            // 1 or the result is mirrored to y - 1.
            if (x >= 0)
                return 1.0 - y;
            return y - 1.0;
        }
        /// <summary>
        /// Standard normal cumulative distribution, Phi(x) = (1 + erf(x/√2))/2. Phi(0) is therefore
        /// about 0.5, and large positive x approaches 1.
        /// </summary>
        public static double Phi(double x)
        {
            // constants
            double a = 1.0 / Math.Sqrt(2);

            double erf = Erf(x * a);

            return (1.0 + erf) / 2;
        }

        /// <summary>
        ///     Gaussian random number generator
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="stddev"></param>
        /// <returns></returns>
        public static float GaussianRNG(float mean, float stddev)
        {
            // Sums 12 draws. If NextDouble is uniform on [0,1), each draw contributes mean 0.5 and
            // variance 1/12, so the total has mean 6 and variance 1. Subtracting 6 gives an
            // approximately standard normal value confined to [-6, 6], which is then scaled by
            // stddev and shifted by mean.
            int N = 12;
            float x = 0.0f;
            for (int i = 0; i < N; i++)
                x += (float)ContextRandom.NextDouble();
            x -= 6;
            x *= stddev;
            return x + mean;
        }

        /// <summary>
        ///     Преобразование Бокса-Мюллера: пара нормально распределённых случайных величин
        /// </summary>
        /// <param name="z1"></param>
        /// <param name="z2"></param>
        public static void BoxMuller(out float z1, out float z2)
        {
            // u1 sets the angle and u2 the radius. rho = sqrt(-2 ln u2) and theta = 2π·u1 turn two
            // uniform draws into two independent standard normal values through the cosine and the
            // sine.
            float u1 = (float)ContextRandom.NextDouble();
            float u2 = (float)ContextRandom.NextDouble();
            float rho = (float)Math.Sqrt(-2 * Math.Log(u2));
            float theta = 2.0f * (float)Math.PI * u1;
            z1 = (float)(rho * Math.Cos(theta));
            z2 = (float)(rho * Math.Sin(theta));
        }

        /// <summary>
        ///     Гауссова (нормальная) статистическая функция распределения случайной величины
        /// </summary>
        /// <param name="x"></param>
        /// <param name="mean"></param>
        /// <param name="sigma"></param>
        /// <returns></returns>
        public static float Gaussian(float x, float mean, float sigma)
        {
            // Normal probability density at x. With sigma 0 the density degenerates, so it returns
            // 1 exactly at the mean and 0 elsewhere. Example: x = mean gives 1/(sqrt(2π)·sigma),
            // about 0.399 for sigma 1.
            if (sigma != 0.0f)
            {
                float expInPower = (x - mean) / sigma;
                double probability = (1 / (Math.Sqrt(2 * Math.PI) * sigma)) * Math.Exp(-expInPower * expInPower / 2);
                return (float)probability;
            }
            else
                return x == mean ? 1 : 0;
        }
        
        /// <summary>
        /// Vector form of the density: the normalising factor and 1/(2σ²) are computed once,
        /// outside the loop. There is no sigma-zero branch here, so sigma must be nonzero.
        /// </summary>
        public static float[] Gaussian(float[] x, float mean, float sigma)
        {
            float g1 = 1 / (2 * sigma * sigma);
            double probability = (1 / (Math.Sqrt(2 * Math.PI) * sigma));
            int n = x.Length;
            float[] res = new float[n];
            for (int i = 0; i < n; i++)
            {
                float delta = x[i] - mean;
                res[i] = (float)(probability * Math.Exp(-(delta * delta) * g1));
            }
            return res;
        }

        /// <summary>
        /// Probability of k failures before the first success, given success probability p1:
        /// p1·(1-p1)^k. For example p1 0.5 and k 2 give 0.125.
        /// </summary>
        public static float GeomProbability(float p1, int k)
        {
            return (float)(p1 * Math.Pow(1 - p1, k));
        }

        public static float[] RandomVector(int n)
        {
            // n independent draws from ContextRandom.NextDouble, each narrowed to float.
            float[] v = new float[n];
            for (int i = 0; i < n; i++)
                v[i] = (float)ContextRandom.NextDouble();
            return v;
        }

        /// <summary>
        ///     Создает вектор размеров size, заполненный единичками
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static float[] Units(int size)
        {
            float[] vec = new float[size];
            for (int i = 0; i < size; i++)
                vec[i] = 1.0f;
            return vec;
        }

        /// <summary>
        ///     Создает вектор размеров size, заполненный нулями
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static float[] Zeros(int size)
        {
            // Relies on new float arrays being zero-initialised.
            return new float[size];
        }

        /// <summary>
        /// Создает арифметическую последовательность
        /// </summary>
        /// <param name="start"> начало отрезка</param>
        /// <param name="end"> конец отрезка</param>
        /// <param name="step"> шаг</param>
        /// <returns></returns>
        public static float[] Sequence(float start, float end, float step)
            {
            // Adding 0.5 before truncating rounds the interval count, so float error in
            // (end-start)/step does not drop the last point. For example start 0, end 1 and step
            // 0.25 give 4 + 1 = 5 points. Each point is computed as start + i·step rather than as
            // a running sum, so error does not accumulate.
            int n = (int)((end - start) / step + 0.5f) + 1;
            float[] seq = new float[n];
            for (int i = 0; i < n; i++)
            {
                seq[i] = start + i * step;
            }
            return seq;
        }

        /// <summary>
        /// Linearly interpolates a sampled density at pt, taking density[i] to lie at start +
        /// i·step. Points before start, or at index density.Length or beyond, return 0.
        /// </summary>
        public static float GetDensityValue(float[] density, float start, float end, float step, float pt)
        {
            float pos = (pt - start) / step;
            if ((pos < 0) || (pos >= density.Length))
                return 0.0f;
            // k1 and k2 are the weights of the lower and upper neighbours. They already sum to 1,
            // and dividing by s keeps that true after float rounding. Example: pos 2.25 gives k1
            // 0.75 and k2 0.25, so the result is 0.75·density[2] + 0.25·density[3].
            float k2 = pos - (int)pos;
            float k1 = ((int)pos + 1) - pos;
            float s = k1 + k2;
            k1 /= s;
            k2 /= s;
            // Within the last cell the upper neighbour is clamped to the last sample, so the
            // result falls back to that sample's value.
            int next = Math.Min((int)pos + 1, density.Length - 1);
            return density[(int)pos] * k1 + density[next] * k2;
        }

        #region Unary functions
        /// <summary>
        /// Меняет знак у всех элементов вектора v
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float[] Negate(float[] v)
        {
            // Returns a new array and leaves v unchanged.
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = -v[i];
            return res;
        }

        /// <summary>
        ///     Меняет знак у всех элементов вектора v - без создания нового вектора
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static void Negate(ref float[] v)
        {
            // Overwrites the elements of the array passed in, so every holder of that array sees
            // the change. The ref would allow rebinding the caller's variable, but this method
            // does not rebind it.
            int n = v.Length;
            for (int i = 0; i < n; i++)
                v[i] = -v[i];
        }

        public static float[] Abs(float[] v)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
            {
                float val = v[i];
                res[i] = val < 0 ? -val : val;
            }
            return res;
        }

        public static int[] Abs(int[] v)
        {
            int n = v.Length;
            var res = new int[n];
            for (int i = 0; i < n; i++)
            {
                int val = v[i];
                res[i] = val < 0 ? -val : val;
            }
            return res;
        }

        /// <summary>
        /// Applies the array overload to each vector and returns a new list of new arrays in the
        /// same order.
        /// </summary>
        public static List<float[]> Abs(List<float[]> v)
        {
            List<float[]> res = new List<float[]>();
            foreach (float[] vec in v)
            {
                res.Add(Abs(vec));
            }
            return res;
        }
        #endregion

        #region Summation
        /// <summary>
        /// Вычисляет сумму элементов вектора
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float Sum(int[] v)
        {
            // Accumulates int elements into a float total, which NormalizeL1(int[]) then inverts.
            float res = 0;
            foreach (int f in v)
                res += f;
            return res;
        }

        public static float Sum(float[] v)
        {
            float res = 0;
            foreach (float f in v)
                res += f;
            return res;
        }

        public static double Sum(double[] v)
        {
            double res = 0;
            foreach (double f in v)
                res += f;
            return res;
        }

        /// <summary>
        /// Sums the entries at the listed indices. Indices at or beyond v.Length are skipped, and a
        /// duplicated index is counted each time it appears.
        /// </summary>
        public static float Sum(float[] v, int[] idxs)
        {
            float res = 0;
            foreach (int idx in idxs)
                if (idx < v.Length)
                    res += v[idx];
            return res;
        }

        /// <summary>
        /// Sums v[start..end] with end inclusive, stopping early at the end of the array. For
        /// example start 1 and end 10 on a 4-element array sum v[1], v[2] and v[3]. An empty range
        /// (start &gt; end) returns 0.
        /// </summary>
        public static float Sum(float[] v, int start, int end)
        {
            float res = 0;
            for (int i = start; (i <= end) && (i < v.Length); i++)
                res += v[i];
            return res;
        }
        #endregion
        #region Substraction
        /// <summary>
        /// Вычитает из вектора v вектор v2
        /// </summary>
        /// <param name="v"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static float[] Sub(float[] v, float[] v2)
        {
            // The length comes from v, so v2 must have at least as many elements; any extra
            // elements of v2 are ignored.
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] - v2[i];
            return res;
        }

        public static int[] Sub(int[] v, int[] v2)
        {
            int n = v.Length;
            var res = new int[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] - v2[i];
            return res;
        }

        /// <summary>
        /// In-place form that subtracts v2 from the caller's array element by element.
        /// </summary>
        public static void Sub(ref float[] v, float[] v2)
        {
            int n = v.Length;
            for (int i = 0; i < n; i++)
                v[i] -= v2[i];
        }

        /// <summary>
        /// Subtracts the same v2 from every vector in vs and collects the new arrays.
        /// </summary>
        public static List<float[]> Sub(List<float[]> vs, float[] v2)
        {
            List<float[]> res = new List<float[]>();
            foreach (float[] v in vs)
            {
                res.Add(Sub(v, v2));
            }
            return res;
        }

        /// <summary>
        /// Вычитает из всех элементов вектора v скалярный элемент v2
        /// </summary>
        /// <param name="v"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static float[] Sub(float[] v, float v2)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] - v2;
            return res;
        }
        /// <summary>
        /// In-place scalar subtraction.
        /// </summary>
        public static void Sub(ref float[] v, float v2)
        {
            int n = v.Length;
            for (int i = 0; i < n; i++)
                v[i] -= v2;
        }
        #endregion
        #region Addition
        /// <summary>
        /// Добавляет к вектору v вектор v2
        /// </summary>
        /// <param name="v"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static float[] Add(float[] v, float[] v2)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] + v2[i];
            return res;
        }

        public static int[] Add(int[] v, int[] v2)
        {
            int n = v.Length;
            var res = new int[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] + v2[i];
            return res;
        }

        /// <summary>
        /// Добавляет к всем элементам вектора v скалярный элемент v2
        /// </summary>
        /// <param name="v"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static float[] Add(float[] v, float v2)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] + v2;
            return res;
        }
        #endregion
        #region Multiplication
        /// <summary>
        ///     In place: умножает каждый элемент массива v на скаляр val
        /// </summary>
        /// <param name="v"></param>
        /// <param name="val"></param>
        public static void Mul(ref float[] v, float val)
        {
            // Scales the array in place; the non-ref overloads below return a scaled copy instead.
            for (int i = 0; i < v.Length; i++)
                v[i] *= val;
        }

        public static void Mul(ref double[] v, double val)
        {
            for (int i = 0; i < v.Length; i++)
                v[i] *= val;
        }

        /// <summary>
        /// Умножает каждый элемент массива v на скаляр val
        /// </summary>
        /// <param name="v"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static float[] Mul(this float[] v, float val)
        {
            // Declared with this, so it can be called as v.Mul(val); it returns a new array.
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] * val;
            return res;
        }

        public static double[] Mul(this double[] v, double val)
        {
            int n = v.Length;
            var res = new double[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] * val;
            return res;
        }

        /// <summary>
        /// Promotes int elements to float while scaling; NormalizeL1(int[]) relies on it.
        /// </summary>
        public static float[] Mul(int[] v, float val)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] * val;
            return res;
        }

        /// <summary>
        /// Element-wise product; vals must be at least as long as v.
        /// </summary>
        public static float[] Mul(float[] v, float[] vals)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] * vals[i];
            return res;
        }

        public static double[] Mul(double[] v, float[] vals)
        {
            int n = v.Length;
            var res = new double[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] * vals[i];
            return res;
        }

        /// <summary>
        ///     Перемножает матрицу m на вектор v (слева)
        /// </summary>
        /// <param name="m"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float[] Mul(float[][] m, float[] v)
        {
            // Takes the dot product of each row with v, giving one entry per row. v must have at
            // least as many elements as each row, because DotProduct iterates over the row's
            // length.
            int n = m.Length;
            float[] res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = DotProduct(m[i], v);
            return res;
        }

        /// <summary>
        /// Multiplies every vector element-wise by the same vals.
        /// </summary>
        public static List<float[]> Mul(List<float[]> vs, float[] vals)
        {
            List<float[]> res = new List<float[]>();
            foreach (float[] vec in vs)
            {
                res.Add(Mul(vec, vals));
            }
            return res;
        }
        #endregion

        /// <summary>
        /// The loop length is taken from v, so v2 must be at least as long; an empty v gives 0.
        /// </summary>
        public static float DotProduct(float[] v, float[] v2)
        {
            float res = 0.0f;
            for (int i = 0; i < v.Length; i++)
                res += v[i] * v2[i];
            return res;
        }

        /// <summary>
        /// Integer form; the products accumulate in int.
        /// </summary>
        public static int DotProduct(int[] v, int[] v2)
        {
            int res = 0;
            for (int i = 0; i < v.Length; i++)
                res += v[i] * v2[i];
            return res;
        }

        /// <summary>
        /// Builds the n×m matrix res[i][j] = x[i]·y[j] as a jagged array, with one new row per
        /// element of x. For example x [1,2] and y [3,4,5] give rows [3,4,5] and [6,8,10].
        /// </summary>
        public static float[][] OuterProduct(float[] x, float[] y)
        {
            int n = x.Length;
            int m = y.Length;
            float[][] res = new float[n][];
            for (int i = 0; i < n; i++)
            {
                res[i] = new float[m];
                for (int j = 0; j < m; j++)
                {
                    res[i][j] = x[i] * y[j];
                }
            }
            return res;
        }

        #region Little Numeric helpers
        /// <summary>
        /// Возвращает сдвинутый и умноженный на константу массив v: w = v * scale + offset
        /// </summary>
        /// <param name="v"></param>
        /// <param name="offset"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static float[] TranslateScale(float[] v, float offset, float scale)
        {
            // Computes v·scale + offset for each element, scaling first; for example v 2, scale 3
            // and offset 1 give 7.
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] * scale + offset;
            return res;
        }

        public static float[] TranslateScale(int[] v, float offset, float scale)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] * scale + offset;
            return res;
        }

        /// <summary>
        /// Copies v and transforms only the indices start..end inclusive, leaving the rest as they
        /// are in v. Both bounds must lie inside the array.
        /// </summary>
        public static float[] TranslateScale(float[] v, int start, int end, float offset, float scale)
        {
            float[] res = (float[])v.Clone();
            for (int i = start; i <= end; i++)
                res[i] = v[i] * scale + offset;
            return res;
        }

        /// <summary>
        /// Exactly like in MatLab
        /// v1 += v2
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        public static void Accumulate(ref int[] v1, int[] v2)
        {
            // Adds v2 into v1 in place; the length is taken from v1.
            int n = v1.Length;
            for (int i = 0; i < n; i++)
                v1[i] += v2[i];
        }

        public static void Accumulate(ref float[] v1, float[] v2)
        {
            int n = v1.Length;
            for (int i = 0; i < n; i++)
                v1[i] += v2[i];
        }

        public static void Accumulate(ref double[] v1, double[] v2)
        {
            int n = v1.Length;
            for (int i = 0; i < n; i++)
                v1[i] += v2[i];
        }

        /// <summary>
        /// Adds each array of v2 into the matching array of v1 in place. A list indexer cannot be
        /// passed by ref, so each element is copied to a local, accumulated and written back; the
        /// write-back stores the same array reference.
        /// </summary>
        public static void Accumulate(ref List<float[]> v1, List<float[]> v2)
        {
            int n = v1.Count;
            for (int i = 0; i < n; i++)
            {
                float[] v = v1[i];
                Accumulate(ref v, v2[i]);
                v1[i] = v;
            }
        }
        

        /// <summary>
        /// Нормирует вектор v
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float[] NormalizeL1(int[] v)
        {
            // Divides each count by the total, giving floats that sum to 1; for example [1, 3]
            // gives [0.25, 0.75].
            float nf = 1 / Sum(v);
            return Mul(v, nf);
        }

        /// <summary>
        /// Нормирует в месте вектор v
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static void NormalizeL1(ref float[] v)
        {
            // Scales in place by the reciprocal of the element sum, so afterwards the elements sum
            // to 1 up to rounding.
            float nf = 1 / Sum(v);
            for (int i = 0; i < v.Length; i++)
                v[i] *= nf;
        }

        public static void NormalizeL1(ref double[] v)
        {
            double nf = 1 / Sum(v);
            for (int i = 0; i < v.Length; i++)
                v[i] *= nf;
        }

        /// <summary>
        /// Нормирует вектор v
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float[] NormalizeL2(float[] v)
        {
            // Returns a new unit-length copy of v. A zero vector yields a new all-zero array
            // rather than a division by zero.
            float[] normalizedV = new float[v.Length];
            float norm = L2norm(v);
            if (norm == 0)
                return normalizedV;
            float factor = 1 / norm;
            for (int i = 0; i < normalizedV.Length; i++)
                normalizedV[i] = v[i] * factor;
            return normalizedV;
        }

        /// <summary>
        /// Нормирует вектор v так, чтобы он изменялся на диапазоне [-limit, limit]
        /// </summary>
        /// <param name="v"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public static float[] Normalize(float[] v, float limit)
        {
            // Maps min to -limit and max to +limit linearly, using mylib.Statistics for the
            // extremes. The scale is 2·limit/(max-min), and the offset places min on -limit.
            // Example: v [0, 5, 10] with limit 1 gives scale 0.2, offset -1 and result [-1, 0, 1].
            float max = mylib.Statistics.Max(v);
            float min = mylib.Statistics.Min(v);
            return TranslateScale(v, -limit - 2 * limit * min / (max - min), 2 * limit / (max - min));
        }

        /// <summary>
        ///     Возвращается вектор, i-компонентой которого является сумма 0…i-ых элементов
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float[] CumulativeSums(float[] v)
        {
            // Running sum with res[i] = v[0] + … + v[i]; for example [1, 2, 3] gives [1, 3, 6].
            // res[0] is read directly, so v must have at least one element.
            int n = v.Length;
            var res = new float[n];
            res[0] = v[0];
            for (int i = 1; i < n; i++)
                res[i] = res[i - 1] + v[i];
            return res;
        }

        /// <summary>
        /// Applies the array version to each vector independently.
        /// </summary>
        public static List<float[]> CumulativeSums(List<float[]> m)
        {
            List<float[]> res = new List<float[]>();
            foreach (float[] v in m)
            {
                res.Add(CumulativeSums(v));
            }
            return res;
        }

        /// <summary>
        /// Squares each element in place.
        /// </summary>
        public static void Sqr(ref float[] v)
        {
            int n = v.Length;
            for (int i = 0; i < n; i++)
                v[i] = v[i] * v[i];
        }

        /// <summary>
        /// Extension method that returns element-wise square roots in a new array; negative inputs
        /// give NaN, as Math.Sqrt does.
        /// </summary>
        public static float[] Sqrt(this float[] v)
        {
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = (float)Math.Sqrt(v[i]);
            return res;
        }

        /// <summary>
        /// Element-wise maximum, with the length taken from v1.
        /// </summary>
        public static float[] Max(float[] v1, float[] v2)
        {
            var res = new float[v1.Length];
            for (int i = 0; i < v1.Length; i++)
                res[i] = Math.Max(v1[i], v2[i]);
            return res;
        }

        /// <summary>
        /// Бинаризует вектор
        /// </summary>
        /// <param name="v">вектор</param>
        /// <param name="thr">порог бинаризации</param>
        /// <returns></returns>
        public static float[] Binarize(float[] v, float thr)
        {
            // Values at or above thr become 1 and values below it become 0; NaN fails the
            // comparison and becomes 1.
            int n = v.Length;
            var res = new float[n];
            for (int i = 0; i < n; i++)
                res[i] = v[i] < thr ? 0 : 1;
            return res;
        }
        
        #endregion

        #region Distances and norms
        /// <summary>
        ///     Returns coordinates of middles between points
        /// </summary>
        /// <param name="seq"></param>
        /// <returns></returns>
        public static float[] Middles(float[] seq)
        {
            // Midpoints of consecutive points, one fewer than the input; for example [0, 2, 6]
            // gives [1, 4].
            int n = seq.Length - 1;
            float[] mids = new float[n];
            for (int i = 0; i < n; i++)
                mids[i] = 0.5f * (seq[i] + seq[i + 1]);
            return mids;
        }

        /// <summary>
        ///     Log-polar transform of matrix m around the point (centerX, centerY)
        /// </summary>
        public static T[][] LogPolarTransform<T>(T[][] m, int centerX, int centerY, int nAngles)
        {
            // r0 is the ratio between consecutive sample radii and depends only on nAngles. For
            // example 8 angles give (8+π)/(8-π), about 2.29, and r0 exceeds 1 for any nAngles of 4
            // or more.
            double r0 = (nAngles + Math.PI) / (nAngles - Math.PI); // to be more flexible and adaptive
            int minR = 1;
            int nR = nAngles;

            // к границам переносим содержимое
            int rx = Math.Max(centerX, m[0].Length - centerX);
            // rx, computed above, and ry are the largest horizontal and vertical distances from
            // the centre to an edge. maxR is the distance to the farthest corner, so the radial
            // samples reach the whole matrix.
            int ry = Math.Max(centerY, m.Length - centerY);
            double maxR = Math.Sqrt(rx * rx + ry * ry);
            // Radius count is the truncated log(maxR/minR)/log(r0), then raised to an even number.
            // Example: maxR 100 with r0 about 2.29 gives about 5.56, truncated to 5 and raised to
            // 6.
            int rows = (int)(Math.Log(maxR / minR) / Math.Log(r0));
            if (rows % 2 != 0)
                rows++;
            double da = 2 * Math.PI / nAngles;

            // The result is indexed [angle][radius]: nAngles rows, each holding rows samples at
            // radii minR·r0^0, minR·r0^1, and so on.
            T[][] resM = new T[nR][];
            for (int ai = 0; ai < nR; ai++)
            {
                resM[ai] = new T[rows];
                double a = ai * da;
                double cosa = Math.Cos(a);
                double sina = Math.Sin(a);
                double rm = 1.0; // compensation of sampling nonuniformity
                for (int r = 0; r < rows; r++)
                {
                    double rr = minR * rm;
                    double xi = rr * cosa;
                    double yi = rr * sina;
                    // shift
                    xi = xi + centerX;
                    // Coordinates outside the matrix are clamped to the nearest border, so the
                    // outer rings repeat edge values. The doubles are then truncated to indices. m
                    // is indexed [y][x], with m[0].Length taken as the width.
                    if (xi < 0)
                        xi = 0;
                    if (xi >= m[0].Length)
                        xi = (m[0].Length - 1);
                    yi = yi + centerY;
                    if (yi < 0)
                        yi = 0;
                    if (yi >= m.Length)
                        yi = (m.Length - 1);
                    resM[ai][r] = m[(int)yi][(int)xi];

                    // increment radius
                    rm *= r0;
                }
            }

            return resM;
        }

        /// <summary>
        /// Pads v with r wrapped elements on each side. The left pad holds the last r elements,
        /// cycling if r exceeds n, and the right pad holds the first r. Example: [a, b, c] with r 2
        /// gives [b, c, a, b, c, a, b]. Because of the modulo by n, v must be non-empty when r &gt;
        /// 0.
        /// </summary>
        public static T[] ToPseudoCyclicVector<T>(T[] v, int r)
        {
            int n = v.Length;
            T[] res = new T[n + 2 * r];
            for (int i = 0; i < r; i++)
            {
                res[i] = v[n - 1 - (r - 1 - i) % n];
                res[res.Length - (r - i)] = v[i % n];
            }
            for (int i = 0; i < n; i++)
            {
                res[i + r] = v[i];
            }
            return res;
        }

        /// <summary>
        /// Returns a reversed copy and leaves the input unmodified.
        /// </summary>
        public static T[] Reverse<T>(T[] v)
        {
            int n = v.Length;
            var res = new T[n];
            for (int i = 0; i < n; i++)
                res[i] = v[n - i - 1];
            return res;
        }

        /// <summary>
        /// Reads the list from its end into a new array.
        /// </summary>
        public static T[] Reverse<T>(List<T> v)
        {
            int n = v.Count;
            var res = new T[n];
            for (int i = 0; i < n; i++)
                res[i] = v[n - i - 1];
            return res;
        }

        /// <summary>
        /// Возвращает L2 норму вектора
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static float[] L2norm(List<float[]> m)
        {
            // One L2 norm per vector, in list order.
            int n = m.Count;

            float[] norm = new float[n];
            for (int i = 0; i < n; i++)
                norm[i] = L2norm(m[i]);

            return norm;
        }

        public static float L2norm(float[] v)
        {
            // Euclidean length as the square root of the self dot product; for example [3, 4]
            // gives 5.
            float normSqr = DotProduct(v, v);
            return (float)Math.Sqrt(normSqr);
        }

        public static float L1norm(float[] v)
        {
            // Starts from v[0], so v must have at least one element.
            float res = Math.Abs(v[0]);
            for (int i = 1; i < v.Length; i++)
                res += Math.Abs(v[i]);
            return res;
        }

        public static float InfNorm(float[] v)
        {
            // Keeps the largest absolute value, starting from v[0], so v must be non-empty.
            float res = Math.Abs(v[0]);
            for (int i = 1; i < v.Length; i++)
            {
                float d = Math.Abs(v[i]);
                if (res < d)
                    res = d;
            }
            return res;
        }

        /// <summary>
        /// General p-norm (Σ|v_i|^p)^(1/p), summed in double. For example [3, 4] gives 5 with p 2
        /// and 7 with p 1.
        /// </summary>
        public static float Norm(float[] v, float p)
        {
            double sum = 0.0f;
            int n = v.Length;
            for (int i = 0; i < n; i++)
                sum += Math.Pow(Math.Abs(v[i]), p);
            return (float)Math.Pow(sum, 1 / p);
        }

        /// <summary>
        ///     A norm’s dual is itself a norm, but measures the vectors of the coefficients that produce linear
        ///     functionals over the base normed vector space with norms ≤ 1 rather than linear functionals of
        ///     norm 1 --- see dual norm.
        /// https://en.wikipedia.org/wiki/Norm_%28mathematics%29#Dual_vectors
        /// </summary>
        /// <param name="v"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static float DualNorm(float[] v, float p)
        {
            // Uses the conjugate exponent q = p/(p-1), so that 1/p + 1/q = 1. The cases p = 1
            // (dual ∞), p = ∞ (dual 1) and p = 2 (self-dual) are handled directly. Otherwise, for
            // example, p 3 gives q 1.5.
            if (p == 1)
                return InfNorm(v);
            if (float.IsInfinity(p))
                return L1norm(v);
            if (p == 2)
            {
                float normSqr = DotProduct(v, v);
                return (float)Math.Sqrt(normSqr);
            }
            float pp = p / (p - 1);

            return Norm(v, pp);
        }

        public static float EuclidianDistance(float[] v1, float[] v2)
        {
            // Subtracts, then takes the length of the difference; v2 must be at least as long as
            // v1.
            float[] vDiff = Sub(v1, v2);
            float norm = DotProduct(vDiff, vDiff);
            return (float)Math.Sqrt(norm);
        }

        public static float EuclidianDistance(int[] v1, int[] v2)
        {
            // Squared differences are summed in int before the square root; for example (0,0) to
            // (3,4) gives 25, then 5.
            int[] vDiff = Sub(v1, v2);
            int norm = DotProduct(vDiff, vDiff);
            return (float)Math.Sqrt(norm);
        }

        /// <summary>
        ///     Расстояние Манхэтанн
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static float DistanceL1(float[] v1, float[] v2)
        {
            // Example: (1, 2) and (4, 0) give 3 + 2 = 5.
            float result = 0;
            // считаем сумму модуля разницы
            for (int i = 0; i < v1.Length; i++)
                result += Math.Abs(v1[i] - v2[i]);
            return result;
        }

        public static int DistanceL1(int[] v1, int[] v2)
        {
            int result = 0;
            // считаем сумму модуля разницы
            for (int i = 0; i < v1.Length; i++)
                result += Math.Abs(v1[i] - v2[i]);
            return result;
        }

        /// <summary>
        ///     Задача — приведение угла к диапазону [-pi, pi]
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static float FixAngle(float angle)
        {
            // Removes whole turns, truncating toward zero, which leaves a value in (-2π, 2π); at
            // most one more turn then brings it into [-π, π]. Example: 7 gives nRound 1 and about
            // 0.717. Example: 4 gives nRound 0, exceeds π and becomes about -2.283.
            int nRound = (int)(angle / (2 * Math.PI));
            double additionalAngle = (nRound * Math.PI * 2);
            double correctedAngle = angle - additionalAngle;
            if (correctedAngle > Math.PI)
                return (float)(correctedAngle - 2 * Math.PI);
            if (correctedAngle < -Math.PI)
                return (float)(2 * Math.PI + correctedAngle);
            return (float)correctedAngle;
        }

        /// <summary>
        ///     Возвращает вектора ортонормированного базиса, перпендикулярного v
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static List<float[]> GetOrthonormalBasisPerp(float[] v)
        {
            // Builds n-1 vectors e_i - (v[i]/v[i+1])·e_{i+1}. Each has dot product v[i] -
            // v[i+1]·v[i]/v[i+1] = 0 with v. Their leading 1s are staggered, so they are
            // independent, and orthonormalising them spans the complement of v. Every element
            // except v[0] must be nonzero.
            int n = v.Length;
            List<float[]> basis = new List<float[]>();
            for (int i = 0; i < n - 1; i++)
            {
                float[] bv = new float[n];
                bv[i] = 1;
                bv[i + 1] = -v[i] / v[i + 1];
                basis.Add(bv);
            }
            return GramSchmidtOrthonormalization(basis);
        }

        public static List<float[]> GramSchmidtOrthonormalization(List<float[]> v)
        {
            // Orthogonalises first, then replaces each entry with a new unit-length copy from
            // NormalizeL2.
            List<float[]> result = GramSchmidtOrthogonalization(v);
            for (int i = 0; i < v.Count; i++)
                result[i] = NormalizeL2(result[i]);
            return result;
        }

        /// <summary>
        ///     System v must be ordinate basis
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static List<float[]> GramSchmidtOrthogonalization(List<float[]> v)
        {
            // Classical Gram–Schmidt: each w_k is v[k] minus its projections onto the u_j already
            // orthogonalised, and each projection is taken of the original v[k]. Example: v0 [1,0]
            // and v1 [1,1] give u0 [1,0] and u1 [0,1]. The first entry is v[0] itself by
            // reference, while later entries are new arrays from Sub.
            List<float[]> uSystem = new List<float[]>();
            int n = v.Count;
            for (int k = 0; k < n; k++)
            {
                //wi = vi - Σ(j=1…i−1) [projuj (vi)]
                float[] wk = v[k];
                for (int j = 0; j < k; j++)
                {
                    float[] projuj = Projection(uSystem[j], v[k]);
                    wk = Sub(wk, projuj);
                }
                uSystem.Add(wk);
            }
            return uSystem;
        }

        /// <summary>
        /// Projects v2 onto the line of v1 as (v1·v2 / v1·v1)·v1, so v1 must be nonzero. Example:
        /// v1 [2,0] and v2 [3,4] give [3,0].
        /// </summary>
        public static float[] Projection(float[] v1, float[] v2)
        {
            float dp12 = DotProduct(v1, v1);
            float dv12 = DotProduct(v1, v2);
            float v12Prognes = dv12 / dp12;
            return Mul(v1, v12Prognes);
        }

        /// <summary>
        ///     Calculate symmetric distance matrix between points in n-D
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static float[][] PairwiseDistances(List<int[]> pts)
        {
            // Computes only the upper triangle and mirrors each distance into the lower one; the
            // diagonal is left as Matrix.Zeros provided it.
            int n = pts.Count;
            float[][] distances = Matrix.Zeros(n, n);
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    distances[i][j] = distances[j][i] = EuclidianDistance(pts[i], pts[j]);
                }
            return distances;
        }
        #endregion


        #region Test functions
        /// <summary>
        /// With eps 0 the vectors must match exactly. With a positive eps every absolute difference
        /// must be strictly below eps. Arrays of different lengths are never equal.
        /// </summary>
        public static bool Equal(float[] v1, float[] v2, float eps)
        {
            if (v1.Length != v2.Length)
                return false;
            for (int i = 0; i < v1.Length; i++)
                {
                float d = Math.Abs(v1[i] - v2[i]);
                if (((d > eps) && (eps == 0)) || ((d >= eps) && (eps > 0)))
                    return false;
                }
            return true;
        }

        /// <summary>
        ///     Eigenvalues of a 2x2 matrix
        /// </summary>
        /// <param name="m"></param>
        /// <param name="e1"></param>
        /// <param name="e2"></param>
        public static void Eigenvalues(float[][] m, out float e1, out float e2)
        {
            // Roots of λ² - (a+d)λ + (ad - bc), namely (a+d ± sqrt((a-d)² + 4bc))/2, so e1 ≥ e2.
            // Example: [[2,1],[1,2]] gives s 2 and r 4, so the eigenvalues are 3 and 1. A negative
            // discriminant makes Math.Sqrt return NaN.
            float a = m[0][0];
            float b = m[0][1];
            float c = m[1][0];
            float d = m[1][1];
            float s = (a - d) * (a - d) + 4 * b * c;
            s = (float)Math.Sqrt(s);
            float r = a + d;
            e1 = (float)((r + s) * 0.5);
            e2 = (float)((r - s) * 0.5);
        }

        /// <summary>
        /// Computes the eigenvalues the same way as the two-output overload.
        /// </summary>
        public static void Eigenvalues(float[][] m, out float e1, out float e2, out float[] q1, out float[] q2)
        {
            float a = m[0][0];
            float b = m[0][1];
            float c = m[1][0];
            float d = m[1][1];
            float s = (a - d) * (a - d) + 4 * b * c;
            s = (float)Math.Sqrt(s);
            float r = a + d;
            e1 = (float)((r + s) * 0.5);
            e2 = (float)((r - s) * 0.5);

            q1 = new float[2];
            q2 = new float[2];
        }

        public static float[] FilterBelow(float[] v, float thr)
        {
            // Keeps values strictly greater than thr, in their original order; values equal to thr
            // are dropped.
            List<float> res = new List<float>();
            foreach (float _v in v)
            {
                if (_v > thr)
                    res.Add(_v);
            }
            return res.ToArray();
        }
        #endregion
    }
    
}
