/*
 * Static helpers for dense matrices stored as jagged arrays, where m[i] is row i and most methods
 * take m[0].Length as the width of every row. Most methods allocate a new result, while the
 * overloads taking ref change the rows of the given matrix in place. Inverse, Determinant and
 * Solve all start from LUPDecomposition, which returns L, U and a permutation matrix P with P·A =
 * L·U, or three nulls when no nonzero pivot is found. LUPSolve and PermutationSign then use those
 * factors. ComputeAffineTransform chains AugmentRow, Transpose, Mul, FromColumns and Inverse into
 * a least-squares fit.
 */
using System.Collections.Generic;

namespace mylib
{
    using complex = alglib.complex;
    public class Matrix
    {
        #region GENERATION
        /// <summary>
        /// Returns an n×n identity matrix. The other entries are already 0 from array allocation,
        /// so only the diagonal is written.
        /// </summary>
        public static float[][] Eye(int n)
        {
            float[][] result = new float[n][];
            for (int i = 0, len = n; i < n; i++)
            {
                result[i] = new float[n];
                result[i][i] = 1.0f;
            }
            return result;
        }

        /// <summary>
        /// Arguments are width then height, but the result is indexed [row][column]: Zeros(3, 2)
        /// gives 2 rows of 3 zeros.
        /// </summary>
        public static float[][] Zeros(int width, int height)
        {
            float[][] result = new float[height][];
            for (int i = 0, len = height; i < len; i++)
            {
                result[i] = new float[width];
            }
            return result;
        }

        /// <summary>
        /// Builds n rows of m values, each taken from ContextRandom.NextDouble and cast to float.
        /// </summary>
        public static float[][] Random(int n, int m)
        {
            float[][] result = new float[n][];
            for (int i = 0; i < n; i++)
            {
                result[i] = new float[m];
                for (int j = 0; j < m; j++)
                {
                    result[i][j] = (float)ContextRandom.NextDouble();
                }
            }

            return result;
        }
        #endregion

        #region CLONING
        /// <summary>
        /// Copies each row array, so rows are not shared with the source. For reference types the
        /// elements themselves are still shared.
        /// </summary>
        public static T[][] Clone<T>(T[][] m)
        {
            // Reading m[0] makes an empty outer array throw before anything is copied, which is
            // why Sqrt does not call this for zero rows.
            T[] tmp = m[0];

            int n = m.Length;
            T[][] result = new T[n][];
            for (int i = 0; i < n; i++)
            {
                result[i] = (T[])m[i].Clone();
            }

            return result;
        }
        #endregion

        #region SPECIAL
        /// <summary>
        /// Treats each list entry as one column. For cols [1,2] and [3,4] the result rows are [1,3]
        /// and [2,4]. All columns are assumed to have the length of the first.
        /// </summary>
        public static T[][] FromColumns<T>(List<T[]> cols)
        {
            // After transposing, entry i holds element i of every column, which is exactly row i
            // of the result, so the arrays are reused without copying.
            List<T[]> transposed = Transpose(cols);
            int height = transposed.Count, width = cols.Count;
            T[][] m = new T[height][];
            for (int i = 0; i < height; i++)
            {
                m[i] = transposed[i];
            }

            return m;
        }

        /// <summary>
        /// Cuts a flat row-major array into rows of the given width.
        /// </summary>
        public static T[][] FromRows<T>(T[] data, int width)
        {
            // Integer division drops leftovers: 7 values with width 3 give 2 rows and the last
            // value is ignored. A width of 0 throws DivideByZeroException.
            int count = data.Length / width;
            T[][] result = new T[count][];
            int index = 0;
            for (int i = 0; i < count; i++)
            {
                result[i] = new T[width];
                for (int j = 0; j < width; j++)
                {
                    result[i][j] = data[index];
                    index++;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike FromRows, this copies from a list of row arrays and returns null instead of an
        /// empty matrix when there is nothing to copy.
        /// </summary>
        public static T[][] FromRowsList<T>(List<T[]> data)
        {
            if (data == null || data.Count == 0 || data[0].Length == 0)
                return null;

            int count = data.Count;
            // The first row fixes the width: longer rows are truncated and shorter rows throw
            // IndexOutOfRangeException.
            int width = data[0].Length;

            T[][] result = new T[count][];
            for (int i = 0; i < count; i++)
            {
                result[i] = new T[width];
                for (int j = 0; j < width; j++)
                {
                    result[i][j] = data[i][j];
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a square matrix with the given values on the diagonal and default(T) everywhere
        /// else.
        /// </summary>
        public static T[][] Diag<T>(T[] diag)
        {
            int n = diag.Length;
            T[][] m = new T[n][];
            for (int i = 0; i < n; i++)
            {
                m[i] = new T[n];
                m[i][i] = diag[i];
            }

            return m;
        }

        /// <summary>
        /// Element-wise product. Dimensions come from data, so mask must be at least as large.
        /// </summary>
        public static float[][] MaskMul(float[][] data, float[][] mask)
        {
            int n = data.Length;
            int m = data[0].Length;
            float[][] result = new float[n][];
            for (int i = 0; i < n; i++)
            {
                result[i] = new float[m];
                for (int j = 0; j < m; j++)
                {
                    result[i][j] = data[i][j] * mask[i][j];
                }
            }

            return result;
        }
        #endregion
        #region COMPLEX
        /// <summary>
        /// Takes the real part, stored in alglib's complex field x, narrowing from double to float.
        /// </summary>
        public static float[][] Re(complex[][] m)
        {
            int height = m.Length, width = m[0].Length;
            float[][] result = new float[height][];
            for (int i = 0; i < height; i++)
            {
                result[i] = new float[width];
                for (int j = 0; j < width; j++)
                {
                    result[i][j] = (float)m[i][j].x;
                }
            }
            return result;
        }

        public static float[][] Im(complex[][] m)
        {
            int height = m.Length, width = m[0].Length;
            float[][] result = new float[height][];
            for (int i = 0; i < height; i++)
            {
                result[i] = new float[width];
                for (int j = 0; j < width; j++)
                {
                    result[i][j] = (float)m[i][j].y;
                }
            }
            return result;
        }

        /// <summary>
        /// Magnitude of each complex entry, computed in double before narrowing: 3+4i gives 5.
        /// </summary>
        public static float[][] Abs(complex[][] m)
        {
            int height = m.Length, width = m[0].Length;
            float[][] result = new float[height][];
            for (int i = 0; i < height; i++)
            {
                result[i] = new float[width];
                for (int j = 0; j < width; j++)
                {
                    double im = m[i][j].y;
                    double re = m[i][j].x;

                    result[i][j] = (float)System.Math.Sqrt(re * re + im * im);
                }
            }
            return result;
        }
        #endregion

        #region ELEMENT WISE
#pragma warning disable RCS1021 // Inline local variable.
        /// <summary>
        /// Element-wise absolute value into a new matrix.
        /// </summary>
        public static float[][] Abs(float[][] m)
        {
            int height = m.Length, width = m[0].Length;
            float[][] res = new float[height][];
            for (int i = 0; i < height; i++)
            {

                res[i] = new float[width];
                for (int j = 0; j < width; j++)
                {
                    res[i][j] = System.Math.Abs(m[i][j]);
                }
            }
            return res;
        }

        /// <summary>
        /// Scales every entry in place, so callers holding the same row arrays see the change.
        /// </summary>
        public static void Mul(ref float[][] m, float v)
        {
            int n = m.Length;
            int nl = m[0].Length;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < nl; j++)
                {
                    m[i][j] *= v;
                }
            }
        }

        /// <summary>
        /// Same scaling as the in-place overload, written into freshly allocated rows.
        /// </summary>
        public static float[][] Mul(float[][] m, float v)
        {
            int n = m.Length;
            int nl = m[0].Length;
            float[][] result = new float[n][];
            for (int i = 0; i < n; i++)
            {
                result[i] = new float[nl];
                for (int j = 0; j < nl; j++)
                {
                    result[i][j] = m[i][j] * v;
                }
            }

            return result;
        }
#pragma warning restore RCS1021 // Inline local variable.
        /// <summary>
        /// Matrix-vector product: entry i is the dot product of row i with v, so v needs at least
        /// as many entries as each row.
        /// </summary>
        public static float[] Mul(float[][] m, float[] v)
        {
            int len = m.Length;
            float[] res = new float[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = NumericUtils.DotProduct(m[i], v);
            }
            return res;
        }

        /// <summary>
        /// Result has m1's row count and m2's column count, and m1's width must match m2's height.
        /// </summary>
        public static float[][] Mul(float[][] m1, float[][] m2)
        {
            int n1 = m1.Length;
            int nl2 = m2[0].Length;

            // Transposing makes each column of m2 a contiguous array that the matrix-vector
            // overload can take directly.
            float[][] m2t = Transpose(m2);
            float[][] result = new float[n1][];
            for (int i = 0; i < n1; i++)
            {
                result[i] = new float[nl2];
            }

            // Each pass computes m1 · (column i of m2), which is column i of the product, and
            // scatters it down column i of the result.
            for (int i = 0; i < nl2; i++)
            {
                float[] v = Mul(m1, m2t[i]);
                for (int j = 0; j < n1; j++)
                {
                    result[j][i] = v[j];
                }
            }

            return result;
        }

        /// <summary>
        /// Element-wise m1 − m2. Dimensions come from m1.
        /// </summary>
        public static float[][] Sub(float[][] m1, float[][] m2)
        {
            int n = m1.Length;
            int wn = m1[0].Length;
            float[][] result = new float[n][];
            for (int i = 0; i < n; i++)
            {
                result[i] = new float[wn];
                for (int j = 0; j < wn; j++)
                {
                    result[i][j] = m1[i][j] - m2[i][j];
                }
            }
            return result;
        }

        /// <summary>
        /// In-place m1 −= m2. m1's rows are modified directly.
        /// </summary>
        public static void Sub(ref float[][] m1, float[][] m2)
        {
            int n = m1.Length;
            int wn = m1[0].Length;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < wn; j++)
                {
                    m1[i][j] -= m2[i][j];
                }
            }
        }

        public static float[][] Add(float[][] m1, float[][] m2)
        {
            int n = m1.Length;
            int wn = m1[0].Length;
            float[][] result = new float[n][];
            for (int i = 0; i < n; i++)
            {
                result[i] = new float[wn];
                for (int j = 0; j < wn; j++)
                {
                    result[i][j] = m1[i][j] + m2[i][j];
                }
            }
            return result;
        }

        public static void Add(ref float[][] m1, float[][] m2)
        {
            int n = m1.Length;
            int wn = m1[0].Length;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < wn; j++)
                {
                    m1[i][j] += m2[i][j];
                }
            }
        }

        public static void Add(ref float[][] m1, float m2)
        {
            int n = m1.Length;
            int wn = m1[0].Length;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < wn; j++)
                {
                    m1[i][j] += m2;
                }
            }
        }

        /// <summary>
        /// Totals the whole matrix by adding NumericUtils.Sum of each row.
        /// </summary>
        public static float Sum(float[][] m)
        {
            int n = m.Length;
            float b = 0;
            for (int i = 0; i < n; i++)
            {
                b += NumericUtils.Sum(m[i]);
            }
            return b;
        }

        /// <summary>
        /// Adds only entries strictly greater than thr, so entries equal to thr are skipped.
        /// </summary>
        public static float SumLarger(float[][] m, float thr)
        {
            int n = m.Length;
            int nl = m[0].Length;
            float b = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < nl; j++)
                {
                    if (m[i][j] > thr)
                        b += m[i][j];
                }
            }
            return b;
        }

        /// <summary>
        /// Element-wise square root. Zeros are left untouched and negative entries become NaN.
        /// </summary>
        public static float[][] Sqrt(float[][] m)
        {
            int l = m.GetLength(0);
            int w = l > 0 ? m[0].Length : 0;
            // For zero rows Clone would throw on m[0], so the array's own Clone returns an empty
            // copy instead.
            var resultMatrix = l > 0 ? Clone(m) : (float[][])m.Clone();
            for (int i = 0; i < l; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    if (resultMatrix[i][j] != 0)
                        resultMatrix[i][j] = (float)System.Math.Sqrt(resultMatrix[i][j]);
                }
            }
            return resultMatrix;
        }

        /// <summary>
        /// Element-wise natural logarithm of a copy. Zeros stay 0 instead of becoming negative
        /// infinity, and negative entries become NaN.
        /// </summary>
        public static float[][] Ln(float[][] m)
        {
            int width = m.Length, height = m[0].Length;
            var resultMatrix = Clone(m);
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (resultMatrix[i][j] != 0)
                        resultMatrix[i][j] = (float)System.Math.Log(resultMatrix[i][j]);
                }
            }
            return resultMatrix;
        }

        /// <summary>
        /// Complex conjugate of each entry: the imaginary part is negated and the real part kept.
        /// </summary>
        public static complex[][] Conj(complex[][] m)
        {
            int height = m[0].Length, width = m.Length;

            complex[][] res = new complex[width][];
            for (int i = 0; i < width; i++)
            {
                res[i] = new complex[height];
                for (int j = 0; j < height; j++)
                {
                    res[i][j] = new complex(m[i][j].x, -m[i][j].y);
                }
            }
            return res;
        }

        /// <summary>
        /// Computes 1 − x for each entry, which swaps 0 and 1 in a binary mask. Other values are
        /// mapped the same way, for example 0.25 becomes 0.75.
        /// </summary>
        public static float[][] BinaryInvert(float[][] m)
        {

            int height = m[0].Length, width = m.Length;

            float[][] res = new float[width][];
            for (int i = 0; i < width; i++)
            {
                res[i] = new float[height];
                for (int j = 0; j < height; j++)
                {
                    res[i][j] = 1 - m[i][j];
                }
            }
            return res;
        }
        #endregion

        #region INVERSE / INVERT
        /// <summary>
        /// Returns null when LUPDecomposition finds no nonzero pivot. Otherwise column i of A⁻¹ is
        /// found by solving L·U·x = P·eᵢ.
        /// </summary>
        public static float[][] Inverse(float[][] m)
        {
            LUPDecomposition(m, out float[][] l, out float[][] u, out float[][] p);
            if (l == null)
                return null;

            List<float[]> inverse = new List<float[]>();
            // Row i of Pᵀ is column i of P, which is P·eᵢ: the permuted unit vector that forms the
            // right-hand side for column i.
            float[][] pt = Transpose(p);
            for (int i = 0, len = m.Length; i < len; i++)
            {
                // This overload does no permutation of its own, because the right-hand side was
                // already permuted through pt.
                LUPSolve(l, u, pt[i], out float[] b);
                inverse.Add(b);
            }

            // Each solution was stored as a row, so transposing turns them into the columns of the
            // inverse.
            return Transpose(inverse.ToArray());
        }

        /// <summary>
        /// Reads only the diagonal and inverts it entry by entry. A zero diagonal entry gives 0
        /// instead of infinity, and off-diagonal input is ignored.
        /// </summary>
        public static float[][] InverseDiagonal(float[][] m)
        {
            int h = m.Length;
            float[][] inv = new float[h][];
            for (int i = 0; i < h; i++)
            {
                inv[i] = new float[h];
                inv[i][i] = m[i][i] != 0 ? 1.0f / m[i][i] : 0;
            }
            return inv;
        }

        /// <summary>
        /// Same result as Inverse, and also reports the determinant. Both are 0/null when the
        /// decomposition fails.
        /// </summary>
        public static float[][] Inverse(float[][] m, out float det)
        {
            LUPDecomposition(m, out float[][] l, out float[][] u, out float[][] p);
            if (l == null)
            {
                det = 0;
                return null;
            }

            List<float[]> inverse = new List<float[]>();
            float[][] pt = Transpose(p);
            for (int i = 0, len = m.Length; i < len; i++)
            {
                LUPSolve(l, u, pt[i], out float[] b);
                inverse.Add(b);
            }

            float[][] res = inverse.ToArray();
            // det(A) = sign(P)·det(L)·det(U). L has a unit diagonal, so its factor is 1, and the
            // value comes from U's pivots.
            det = PermutationSign(p) * DeterminantDiagonal(l) * DeterminantDiagonal(u);

            return Transpose(res);
        }
        #endregion

        #region STRUCTURES
        /// <summary>
        /// Swaps rows and columns. The width is read from m[0], so an empty matrix throws.
        /// </summary>
        public static float[][] Transpose(float[][] m)
        {
            int height = m.Length, width = m[0].Length;
            float[][] transpose = new float[width][];
            for (int i = 0; i < width; i++)
            {
                transpose[i] = new float[height];
                for (int j = 0; j < height; j++)
                {
                    transpose[i][j] = m[j][i];
                }
            }
            return transpose;
        }

        /// <summary>
        /// List form of Transpose: each new entry gathers element i from every input row.
        /// </summary>
        public static List<T[]> Transpose<T>(List<T[]> m)
        {
            int height = m.Count, width = m[0].Length;
            List<T[]> transpose = new List<T[]>();
            for (int i = 0; i < width; i++)
            {
                T[] v = new T[height];
                for (int j = 0; j < height; j++)
                {
                    v[j] = m[j][i];
                }
                transpose.Add(v);
            }
            return transpose;
        }

        /// <summary>
        /// Turns a list of N points of dimension k into a (k+1)×N matrix whose columns are the
        /// points with a 1 appended. Points [2,3] and [4,5] give rows [2,4], [3,5] and [1,1].
        /// </summary>
        public static float[][] AugmentRow(List<float[]> d)
        {
            int len = d.Count;
            int width = d[0].Length + 1;
            int augmIndex = width - 1;
            float[][] m = new float[width][];
            for (int i = 0; i < width; i++)
            {
                m[i] = new float[len];
            }

            for (int i = 0; i < len; i++)
            {
                for (int j = 0; j < augmIndex; j++)
                {
                    m[j][i] = d[i][j];
                }
                // The appended last row of ones adds the constant term that lets an affine fit
                // include a translation.
                m[augmIndex][i] = 1;
            }

            return m;
        }

        /// <summary>
        /// Extracts the main diagonal, with a length of the smaller dimension, so a 2×3 input
        /// yields 2 values.
        /// </summary>
        public static T[] Diag<T>(T[][] data)
        {
            int height = data.Length;
            int width = data[0].Length;
            int nd = System.Math.Min(height, width);

            T[] result = new T[nd];
            for (int i = 0; i < nd; i++)
            {
                result[i] = data[i][i];
            }

            return result;
        }

        /// <summary>
        /// Applies NumericUtils.TranslateScale row by row with the same offset and scale.
        /// </summary>
        public static float[][] TranslateScale(float[][] m, float offset, float scale)
        {
            float[][] res = new float[m.Length][];
            for (int i = 0; i < m.Length; i++)
            {
                res[i] = NumericUtils.TranslateScale(m[i], offset, scale);
            }
            return res;
        }

        public static float[][] TranslateScale(int[][] m, float offset, float scale)
        {
            float[][] res = new float[m.Length][];
            for (int i = 0; i < m.Length; i++)
            {
                res[i] = NumericUtils.TranslateScale(m[i], offset, scale);
            }
            return res;
        }

        /// <summary>
        /// Computes offset −min/range and scale 1/range from the matrix's own extremes and passes
        /// them to TranslateScale.
        /// </summary>
        public static float[][] Normalize1(int[][] m)
        {
            int l = Statistics.Max(m);
            int s = Statistics.Min(m);
            // The range is a float, so −s / r is a floating division. If every entry is equal, r
            // is 0 and the arguments become infinite or NaN.
            float r = l - s;
            return Matrix.TranslateScale(m, -s / r, 1 / r);
        }

        /// <summary>
        /// Like Normalize1, but with caller-supplied bounds. max equal to min gives a zero range.
        /// </summary>
        public static float[][] Normalize(int[][] m, float min, float max)
        {
            float l = max - min;
            return Matrix.TranslateScale(m, -min / l, 1 / l);
        }

        /// <summary>
        /// Pads all four sides by the same amount.
        /// </summary>
        public static T[][] AddBorders<T>(T[][] m, int border)
        {
            return AddBorders<T>(m, border, border, border, border);
        }

        /// <summary>
        /// Copies m into the interior of a larger matrix filled with default(T). A 2×2 input with 1
        /// on every side becomes 4×4, with the original at rows 1–2 and columns 1–2.
        /// </summary>
        public static T[][] AddBorders<T>(T[][] m, int top, int right, int bottom, int left)
        {
            int height = m.Length, width = m[0].Length;
            int newh = height + top + bottom;
            int neww = width + left + right;
            T[][] res = new T[newh][];
            for (int i = 0; i < newh; i++)
            {
                res[i] = new T[neww];
                // Rows above top stay padding. The bottom test by itself admits some padding rows,
                // so the k < height check below decides which rows get data.
                if (i >= top && newh - i >= bottom)
                {
                    int k = i - top;
                    if (k < height)
                    {
                        for (int j = left; j < left + width; j++)
                        {
                            res[i][j] = m[k][j - left];
                        }
                    }
                }
            }

            return res;
        }

        public static float[][] Binarize(float[][] m, float thr)
        {
            float[][] res = new float[m.Length][];
            for (int i = 0; i < m.Length; i++)
            {
                res[i] = NumericUtils.Binarize(m[i], thr);
            }
            return res;
        }

        /// <summary>
        /// Adds m[i][i] for every row, so each row must have at least as many entries as there are
        /// rows.
        /// </summary>
        public static float Trace(float[][] m)
        {
            float res = 0;
            for (int i = 0, len = m.Length; i < len; i++)
            {
                res += m[i][i];
            }
            return res;
        }

        /// <summary>
        /// Returns 0 for a matrix whose decomposition fails, which is the singular case, without
        /// raising an error.
        /// </summary>
        public static float Determinant(float[][] m)
        {
            LUPDecomposition(m, out float[][] l, out float[][] u, out float[][] p);
            if (l == null)
                return 0;
            float det = PermutationSign(p) * DeterminantDiagonal(l) * DeterminantDiagonal(u);

            return det;
        }

        /// <summary>
        /// Sign of a permutation matrix: +1 for an even permutation and −1 for an odd one.
        /// </summary>
        public static float PermutationSign(float[][] p)
        {
            // pV[i] is the column of the nonzero entry in row i, turning the matrix into an index
            // map.
            int n = p.Length;
            int[] pV = new int[n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    if (p[i][j] != 0)
                    {
                        pV[i] = j;
                        break;
                    }
                }
            }

            // Each cycle of length c contributes c−1 transpositions, so only even-length cycles
            // flip the sign. For pV = [1,0,2], the cycle (0 1) flips it and the fixed point 2 does
            // not, giving −1.
            bool[] seen = new bool[n];
            float sign = 1;
            for (int i = 0; i < n; i++)
            {
                int cycleLen = 0;
                for (int j = i; !seen[j]; j = pV[j])
                {
                    seen[j] = true;
                    cycleLen++;
                }
                // Indices already visited in an earlier cycle give cycleLen 0 and are skipped.
                if (cycleLen > 0 && cycleLen % 2 == 0)
                    sign = -sign;
            }
            return sign;
        }

        /// <summary>
        /// Product of the diagonal, which equals the determinant only for triangular matrices such
        /// as the L and U factors.
        /// </summary>
        public static float DeterminantDiagonal(float[][] m)
        {
            int len = m.Length;
            float det = 1;
            for (int i = 0; i < len; i++)
            {
                det *= m[i][i];
            }
            return det;
        }

        /// <summary>
        /// x is the column and y the row. The result order is top, right, bottom, left, with
        /// default(T) for neighbors outside the matrix. x and y themselves must lie inside it.
        /// </summary>
        public static T[] Get4Neighborhood<T>(T[][] m, int x, int y)
        {
            int topInd = 0, rightInd = 1, bottomInd = 2, leftInd = 3;
            T[] n = new T[4];
            int h = m.Length;
            int w = m[0].Length;

            if (y > 0)
                n[topInd] = m[y - 1][x];
            else
                n[topInd] = default(T);

            if (x < w - 1)
                n[rightInd] = m[y][x + 1];
            else
                n[rightInd] = default(T);

            if (y < h - 1)
                n[bottomInd] = m[y + 1][x];
            else
                n[bottomInd] = default(T);

            if (x > 0)
                n[leftInd] = m[y][x - 1];
            else
                n[leftInd] = default(T);

            return n;
        }

        /// <summary>
        /// All four bounds are inclusive: rows 1 to 2 and columns 0 to 2 give a 2×3 copy.
        /// </summary>
        public static T[][] Submatrix<T>(T[][] m, int beginRow, int endRow, int beginCol, int endCol)
        {
            int numRows = endRow - beginRow + 1;
            int numCols = endCol - beginCol + 1;
            T[][] result = new T[numRows][];
            for (int i = 0; i < numRows; i++)
            {
                result[i] = new T[numCols];
            }

            for (int i = beginRow, ii = 0; i <= endRow; i++, ii++)
            {
                for (int j = beginCol, jj = 0; j <= endCol; j++, jj++)
                {
                    result[ii][jj] = m[i][j];
                }
            }
            return result;
        }

        /// <summary>
        /// Splits m into borders.Length−1 layers of the same size. Each value is copied into one
        /// layer, and the other layers hold 0 at that position.
        /// </summary>
        public static List<float[][]> GetSlices(float[][] m, float[] borders)
        {
            int height = m.Length, width = m[0].Length;
            List<float[][]> result = new List<float[][]>();
            for (int i = 0; i < borders.Length - 1; i++)
            {
                result.Add(Zeros(width, height));
            }

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int k = 0;
                    float v = m[i][j];
                    // Picks the first layer k with v ≤ borders[k+1]. For borders [0,1,2], v = 0.5
                    // lands in layer 0 and v = 1.5 in layer 1. Values below borders[0] fall into
                    // layer 0, and values above the last border fall into the last layer.
                    for (; k < borders.Length - 2; k++)
                    {
                        if (v <= borders[k + 1])
                            break;
                    }

                    result[k][i][j] = v;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps entries within [minValue, maxValue] inclusive and sets all others to 0. A label of
        /// 0 keeps the original values, and any other label replaces them.
        /// </summary>
        public static float[][] GetSlice(float[][] m, float minValue, float maxValue, float label = 0)
        {
            int height = m.Length, width = m[0].Length;
            float[][] result = Zeros(width, height);

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    if (m[i][j] >= minValue && m[i][j] <= maxValue)
                        result[i][j] = label == 0 ? m[i][j] : label;
                }
            }

            return result;
        }

        /// <summary>
        /// Flattens the entries strictly above the main diagonal, row by row. A 3×3 input gives
        /// m[0][1], m[0][2], m[1][2].
        /// </summary>
        public static T[] TriU<T>(T[][] m)
        {
            int height = m[0].Length;
            int width = m.Length;
            // For a square n×n matrix this is n(n−1)/2, the number of strictly upper entries.
            int n = height * (width - 1) / 2;
            T[] result = new T[n];

            for (int i = 0, j = 0; i < width; i++)
            {
                for (int k = i + 1; k < height; k++)
                {
                    result[j] = m[i][k];
                    j++;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a (2r+1)×(2r+1) mask with ones where the offset from the center is less than
        /// radius. Radius 0 gives a single zero.
        /// </summary>
        public static float[][] CreateDiskMask(int radius)
        {
            int n = 2 * radius + 1;
            float[][] mask = Matrix.Zeros(n, n);
            // Offsets run only from 0 to radius−1 and are mirrored into four quadrants, so the row
            // and column exactly radius away from the center stay 0. Radius 2 yields a 3×3 block
            // of ones centered in a 5×5 mask.
            for (int i = 0; i < radius; i++)
            {
                int i2 = i * i;

                for (int j = 0; j < radius; j++)
                {
                    double rad = System.Math.Sqrt(i2 + j * j);

                    if (rad < radius)
                    {
                        mask[radius - j][radius + i] = 1;
                        mask[radius - j][radius - i] = 1;
                        mask[radius + j][radius - i] = 1;
                        mask[radius + j][radius + i] = 1;
                    }
                }
            }

            return mask;
        }
        #endregion

        #region SOLVE
        /// <summary>
        /// Doolittle LU factorization with partial pivoting, producing P·A = L·U, where L has a
        /// unit diagonal. It works on a clone so m is untouched. If a column has no nonzero pivot
        /// candidate, all three outputs are null.
        /// </summary>
        public static void LUPDecomposition(float[][] m, out float[][] l, out float[][] u, out float[][] p)
        {
            float[][] a = Clone(m);
            int n = a.Length;

            int[] pV = new int[n];
            for (int i = 0; i < n; i++)
            {
                pV[i] = i;
            }

            for (int k = 0; k < n; k++)
            {
                // Chooses the row with the largest absolute value in column k at or below the
                // diagonal. On ties the first such row is kept.
                float max = 0;
                int kd = k;
                for (int i = k; i < n; i++)
                {
                    if (max < System.Math.Abs(a[i][k]))
                    {
                        max = System.Math.Abs(a[i][k]);
                        kd = i;
                    }
                }

                // A zero maximum means every candidate pivot is 0, so the matrix is treated as
                // singular.
                if (max == 0)
                {
                    l = null;
                    u = null;
                    p = null;
                    return;
                }

                // pV tracks which original row now sits at each position and later becomes P.
                float temp = pV[k];
                pV[k] = pV[kd];
                pV[kd] = (int)temp;

                // Whole rows are swapped, including the multipliers already stored left of column
                // k, so that L stays consistent with the final row order.
                for (int i = 0; i < n; i++)
                {
                    temp = a[k][i];
                    a[k][i] = a[kd][i];
                    a[kd][i] = temp;
                }

                // Multipliers are stored in place below the diagonal, becoming L, while the
                // remaining block is updated to form U.
                for (int i = k + 1; i < n; i++)
                {
                    a[i][k] /= a[k][k];
                    for (int j = k + 1; j < n; j++)
                    {
                        a[i][j] -= a[i][k] * a[k][j];
                    }
                }
            }

            // U is the upper triangle of the worked array, including the diagonal.
            u = new float[n][];
            for (int i = 0; i < n; i++)
            {
                u[i] = new float[n];
                for (int j = i; j < n; j++)
                {
                    u[i][j] = a[i][j];
                }
            }

            // L takes the stored multipliers below the diagonal and 1 on it.
            l = new float[n][];
            for (int i = 0; i < n; i++)
            {
                l[i] = new float[n];
                l[i][i] = 1;
                for (int j = 0; j < i; j++)
                {
                    l[i][j] = a[i][j];
                }
            }

            // Row i of P has its 1 in column pV[i], so (P·A)[i] is original row pV[i].
            p = new float[n][];
            for (int i = 0; i < n; i++)
            {
                p[i] = new float[n];
                p[i][pV[i]] = 1;
            }
        }

        /// <summary>
        /// Solves A·x = b given the factors of P·A = L·U: forward substitution on L with the
        /// permuted b, then back substitution on U.
        /// </summary>
        public static void LUPSolve(float[][] l, float[][] u, float[][] p, float[] b, out float[] x)
        {
            int pI = l.Length;
            // Recovers the row order from P in the same way as PermutationSign.
            int[] pV = new int[pI];
            for (int i = 0; i < pI; i++)
            {
                for (int j = 0; j < pI; j++)
                {
                    if (p[i][j] != 0)
                    {
                        pV[i] = j;
                        break;
                    }
                }
            }

            float[] y = new float[pI];
            for (int i = 0; i < pI; ++i)
            {
                float s = 0;
                for (int j = 0; j < i; j++)
                {
                    s += l[i][j] * y[j];
                }

                // b[pV[i]] applies the permutation to b. L's diagonal is 1, so no division is
                // needed here.
                y[i] = b[pV[i]] - s;
            }

            x = new float[pI];
            for (int i = pI - 1; i >= 0; i--)
            {
                float sum = 0;
                for (int j = i + 1; j < pI; j++)
                {
                    sum += u[i][j] * x[j];
                }

                // Divides by U's pivot, which is nonzero whenever LUPDecomposition returned
                // factors.
                x[i] = (y[i] - sum) / u[i][i];
            }
        }

        /// <summary>
        /// Same substitution as the other overload, but b must already be in permuted order, as
        /// Inverse supplies it.
        /// </summary>
        public static void LUPSolve(float[][] l, float[][] u, float[] b, out float[] x)
        {
            int pI = l.Length;
            float[] y = new float[pI];
            for (int i = 0; i < pI; ++i)
            {
                float s = 0;
                for (int j = 0; j < i; j++)
                {
                    s += l[i][j] * y[j];
                }

                y[i] = b[i] - s;
            }

            x = new float[pI];
            for (int i = pI - 1; i >= 0; i--)
            {
                float sum = 0;
                for (int j = i + 1; j < pI; j++)
                {
                    sum += u[i][j] * x[j];
                }

                x[i] = (y[i] - sum) / u[i][i];
            }
        }

        /// <summary>
        /// x is null when the decomposition finds the matrix singular.
        /// </summary>
        public static void Solve(float[][] a, float[] b, out float[] x)
        {
            LUPDecomposition(a, out float[][] l, out float[][] u, out float[][] p);

            if (l == null)
            {
                x = null;
                return;
            }

            LUPSolve(l, u, p, b, out x);
        }

        /// <summary>
        /// Solves like the overload above and also returns det(A), which is 0 when no solution is
        /// produced.
        /// </summary>
        public static void Solve(float[][] a, float[] b, out float[] x, out float detA)
        {
            LUPDecomposition(a, out float[][] l, out float[][] u, out float[][] p);

            if (l == null)
            {
                x = null;
                detA = 0;
                return;
            }

            LUPSolve(l, u, p, b, out x);

            detA = PermutationSign(p) * DeterminantDiagonal(l) * DeterminantDiagonal(u);
        }

        /// <summary>
        /// Least-squares affine map from src points to dst points. The result T minimizes ‖D − T·M‖
        /// through T = D·Mᵀ·(M·Mᵀ)⁻¹. For k-dimensional src and d-dimensional dst points it is
        /// d×(k+1), with the last column as the translation.
        /// </summary>
        public static float[][] ComputeAffineTransform(List<float[]> src, List<float[]> dst)
        {
            // M has one column per source point in homogeneous form, giving (k+1)×N.
            float[][] m = Matrix.AugmentRow(src);
            float[][] mt = Matrix.Transpose(m);
            // M·Mᵀ is the (k+1)×(k+1) normal-equation matrix.
            m = Matrix.Mul(m, mt);

            // D has one column per destination point, giving d×N, in the same order as src.
            float[][] n = Matrix.FromColumns(dst);
            n = Matrix.Mul(n, mt);

            // This is null when M·Mᵀ is singular, for example with fewer than k+1 points or all
            // points on one line. Mul then throws NullReferenceException on the null argument.
            float[][] m_inv = Matrix.Inverse(m);

            return Matrix.Mul(n, m_inv);
        }
        #endregion
    }
}
