/*
 * Static helpers for dense matrices stored three ways: jagged arrays (T[][], mostly float, indexed
 * [row][column]), rectangular double[,] arrays, and flat row-major arrays with an explicit width.
 * Most operations allocate and return a new matrix, while the overloads taking ref, and the
 * SetValuesAt and SetSubmatrix methods, write into the caller's array. Determinant, Inverse and
 * Solve all run LUPDecomposition first, which returns null factors for a singular matrix, then use
 * LUPSolve for the triangular substitutions. Jagged sizes are mostly read from the first row, so
 * inputs are taken as rectangular and non-empty.
 */
using static alglib;
using CYNOVIK.Lib.Mathematics.Statistics;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Lib.Mathematics
{


    public static class Matrix
    {
        #region "creation"
        /// <summary>
        /// Builds an n-by-n identity; new float rows start at zero, so only the diagonal needs
        /// setting.
        /// </summary>
        public static float[][] Eye(int n)
        {
            float[][] ret = new float[n][];
            for (int i = 0; i < n; i++)
            {
                ret[i] = new float[n];
                ret[i][i] = 1;
            }
            return ret;
        }

        /// <summary>
        /// Returns a matrix of ones with height rows of width columns each; note the (width,
        /// height) argument order shared by the other creators.
        /// </summary>
        public static float[][] Units(int width, int height)
        {
            float[][] ret = new float[height][];
            for (int i = 0; i < height; i++)
            {
                ret[i] = new float[width];
                for (int j = 0; j < width; j++)
                    ret[i][j] = 1;
            }
            return ret;
        }

        /// <summary>
        /// Double counterpart of Units: height rows, each holding width ones.
        /// </summary>
        public static double[][] UnitsDouble(int width, int height)
        {
            double[][] ret = new double[height][];
            for (int i = 0; i < height; i++)
            {
                ret[i] = new double[width];
                for (int j = 0; j < width; j++)
                    ret[i][j] = 1;
            }
            return ret;
        }

        /// <summary>
        /// Relies on fresh float arrays being zero-filled; height rows of width entries.
        /// </summary>
        public static float[][] Zeros(int width, int height)
        {
            float[][] ret = new float[height][];
            for (int i = 0; i < height; i++)
                ret[i] = new float[width];
            return ret;
        }

        public static double[][] ZerosDouble(int width, int height)
        {
            double[][] ret = new double[height][];
            for (int i = 0; i < height; i++)
                ret[i] = new double[width];
            return ret;
        }

        /// <summary>
        /// Fills a height-by-width matrix with values in [0, 1) from a System.Random created for
        /// this call.
        /// </summary>
        public static float[][] Random(int width, int height)
        {
            float[][] ret = Zeros(width, height);
            var rd = new Random();
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                    ret[i][j] = (float)rd.NextDouble();
            }
            return ret;
        }

        /// <summary>
        /// Copies row by row so the result shares no row arrays with m; the elements themselves are
        /// copied only as far as Array.Clone goes (references for reference types). Reading m[0]
        /// makes an empty outer array throw.
        /// </summary>
        public static T[][] Clone<T>(T[][] m)
        {
            T[] col0 = m[0];
            int nRows = m.Length;
            T[][] ret = new T[nRows][];
            for (int i = 0; i < nRows; i++)
                ret[i] = (T[])m[i].Clone();
            return ret;
        }

        /// <summary>
        /// Same result as ZerosDouble: height rows of width zeros.
        /// </summary>
        public static double[][] CreateDouble(int width, int height)
        {
            double[][] temp = new double[height][];
            for (int i = 0; i < height; i++)
                temp[i] = new double[width];
            return temp;
        }

        /// <summary>
        /// Square matrix with diag on the main diagonal and default(T) everywhere else, e.g. {2,5}
        /// gives [[2,0],[0,5]].
        /// </summary>
        public static T[][] Diag<T>(T[] diag)
        {
            int n = diag.Length;
            T[][] ret = new T[n][];
            for (int i = 0; i < n; i++)
            {
                ret[i] = new T[n];
                ret[i][i] = diag[i];
            }
            return ret;
        }

        /// <summary>
        /// Rows are checked only against the output's row count and the output column index against
        /// its width, so a taller output keeps its extra rows untouched. Both checks throw a plain
        /// Exception; the output array is written in place.
        /// </summary>
        public static void CopyOneColumn(double[,] input, int inputColumnIdx, ref double[,] output, int outputColumnIdx)
        {
            //copy the inputColumnIdx-th column of the 'input' into the outputColumnIdx-th column of the 'output'
            int inputRows = input.GetUpperBound(0) + 1;
            int outputRows = output.GetUpperBound(0) + 1;

            int inputCols = input.GetUpperBound(1) + 1;
            int outputCols = output.GetUpperBound(1) + 1;

            if (inputRows > outputRows)
                throw new Exception("Number of rows of the ouput must be larger than of the input.");
            if (outputColumnIdx > outputCols - 1)
                throw new Exception("Column index of the output is out of range.");

            for (int j = 0; j < inputRows; j++)
            {
                output[j, outputColumnIdx] = input[j, inputColumnIdx];
            }

        }
        /// <summary>
        /// Copies the inclusive column range inputColumnIdxFrom..inputColumnIdxTo to consecutive
        /// output columns starting at outputColumnIdxFrom, e.g. from 2 to 4 into 0 fills output
        /// columns 0, 1, 2.
        /// </summary>
        public static void CopyColumns(double[,] input, int inputColumnIdxFrom, int inputColumnIdxTo, ref double[,] output, int outputColumnIdxFrom)
        {
            //copy the inputColumnIdx-th column of the 'input' into the outputColumnIdx-th column of the 'output'
            int inputColIdx = inputColumnIdxFrom;
            int outputColIdx = outputColumnIdxFrom;
            // If From is greater than To the loop never runs and output is left unchanged.
            while (inputColIdx <= inputColumnIdxTo)
            {
                CopyOneColumn(input, inputColIdx, ref output, outputColIdx);
                inputColIdx++; outputColIdx++;
            }
        }

        /// <summary>
        /// Mirror of CopyOneColumn along the other axis: only the input width and the output row
        /// index are checked before the row is written into output.
        /// </summary>
        public static void CopyOneRow(double[,] input, int inputRowIdx, ref double[,] output, int outputRowIdx)
        {
            //copy the inputRowIdx-th row of the 'input' into the outputRowIdx-th row of the 'output'

            int inputRows = input.GetUpperBound(0) + 1;
            int outputRows = output.GetUpperBound(0) + 1;

            int inputCols = input.GetUpperBound(1) + 1;
            int outputCols = output.GetUpperBound(1) + 1;

            if (inputCols > outputCols)
                throw new Exception("Number of columns of the ouput must be larger than of the input.");
            if (outputRowIdx > outputRows - 1)
                throw new Exception("Row index of the output is out of range.");

            for (int j = 0; j < inputCols; j++)
            {
                output[outputRowIdx, j] = input[inputRowIdx, j];
            }

        }
        /// <summary>
        /// Copies the inclusive row range inputRowIdxFrom..inputRowIdxTo into consecutive output
        /// rows beginning at outputRowIdxFrom, one CopyOneRow call per row.
        /// </summary>
        public static void CopyRows(double[,] input, int inputRowIdxFrom, int inputRowIdxTo, ref double[,] output, int outputRowIdxFrom)
        {
            //copy the inputRowIdx-th row of the 'input' into the outputRowIdx-th row of the 'output'
            int inputRowIdx = inputRowIdxFrom;
            int outputRowIdx = outputRowIdxFrom;
            while (inputRowIdx <= inputRowIdxTo)
            {
                CopyOneRow(input, inputRowIdx, ref output, outputRowIdx);
                inputRowIdx++; outputRowIdx++;
            }
        }
        #endregion

        /// <summary>
        /// Creates a height-by-width matrix of default(T) and sets defaultValue only at the listed
        /// points, each read as X = column and Y = row.
        /// </summary>
        public static T[][] FromValuesAtPoints<T>(int width, int height, List<Point> pts, T defaultValue)
        {
            T[][] m = new T[height][];
            for (int i = 0; i < height; i++)
                m[i] = new T[width];
            SetValuesAt<T>(m, pts, defaultValue);
            return m;
        }

        #region "stats"
        /// <summary>
        /// Sums m[i][i] for every row index i, so the row count decides how many diagonal entries
        /// are read.
        /// </summary>
        public static float Trace(float[][] m)
        {
            float trace = 0;

            for (int i = 0, i_max = m.Length; i < i_max; i++)
                trace += m[i][i];

            return trace;
        }

        /// <summary>
        /// Uses det(A) = sign(P) * det(L) * det(U), where the factors come from PA = LU; det(L) is
        /// 1 because L has a unit diagonal, but it is still multiplied in.
        /// </summary>
        public static float Determinant(float[][] m)
        {
            // LUP factorization
            float[][] l, u, p;
            LUPDecomposition(m, out l, out u, out p);
            // LUPDecomposition signals an exactly zero pivot column with null factors, which is
            // reported here as determinant 0.
            if (l == null)
                return 0;

            // determinant product of diagonal
            float det = mylib.Matrix.PermutationSign(p) * DeterminantDiagonal(l) * DeterminantDiagonal(u);
            return det;
        }

        /// <summary>
        /// Product of the diagonal entries, which equals the determinant only for triangular
        /// matrices such as the L and U factors.
        /// </summary>
        public static float DeterminantDiagonal(float[][] m)
        {
            int n = m.Length;
            float ret = 1;
            for (int i = 0; i < n; i++)
                ret *= m[i][i];
            return ret;
        }

        /// <summary>
        /// Counts the elements above the diagonal that are equal to the given value
        /// </summary>
        public static int CountValuesTriUIgnoreDiag(float[][] m, float val)
        {
            // Only entries with j > i are compared, so for a 3x3 matrix the three positions (0,1),
            // (0,2) and (1,2) are checked; the comparison is exact float equality.
            float nRows = m.Length;
            float nCols = m[0].Length;
            int res = 0;
            for (int i = 0; i < nRows; i++)
                for (int j = i + 1; j < nCols; j++)
                    if (m[i][j] == val)
                        res++;
            return res;
        }

        #endregion

        /// <summary>
        /// Result has nCols rows of nRows entries; all row lengths are taken from m[0].
        /// </summary>
        public static T[][] Transpose<T>(T[][] m)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            T[][] ret = new T[nCols][];
            for (int i = 0; i < nCols; i++)
            {
                ret[i] = new T[nRows];
                for (int j = 0; j < nRows; j++)
                    ret[i][j] = m[j][i];
            }
            return ret;
        }

        /// <summary>
        /// Rectangular-array transpose: an r-by-c input gives a c-by-r output with output[j, i] =
        /// input[i, j].
        /// </summary>
        public static double[,] Transpose(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[,] output = new double[inputCols, inputRows];
            for (int i = 0; i < inputRows; i++)
            {
                for (int j = 0; j < inputCols; j++)
                {
                    output[j, i] = input[i, j];
                }
            }
            return output;
        }

        /// <summary>
        /// List version used by Inverse-style callers that collect rows in a list; returns a new
        /// list of nCols new arrays.
        /// </summary>
        public static List<T[]> Transpose<T>(this List<T[]> m)
        {
            int nRows = m.Count;
            int nCols = m[0].Length;
            List<T[]> ret = new List<T[]>();
            for (int i = 0; i < nCols; i++)
            {
                ret.Add(new T[nRows]);
                for (int j = 0; j < nRows; j++)
                    ret[i][j] = m[j][i];
            }
            return ret;
        }

        /// <summary>
        /// Complex conjugate of every entry: keeps the real part x and negates the imaginary part
        /// y.
        /// </summary>
        public static complex[][] Conjugate(complex[][] m)
        {
            int nCols = m[0].Length;
            int nRows = m.Length;
            complex[][] ret = new complex[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new complex[nCols];
                for (int j = 0; j < nCols; j++)
                    ret[i][j] = new complex(m[i][j].x, -m[i][j].y);
            }
            return ret;
        }

        /// <summary>
        /// Column i of the inverse solves A x = e_i; since PA = LU this becomes LU x = P e_i, and P
        /// e_i is row i of the transposed P.
        /// </summary>
        public static float[][] Inverse(float[][] m)
        {
            float[][] l, u, p;
            LUPDecomposition(m, out l, out u, out p);
            // A singular matrix gives null rather than throwing.
            if (l == null)
                return null;

            List<float[]> ret = new List<float[]>();
            float[][] t = Transpose(p);
            float[] x;
            for (int i = 0, n = m.Length; i < n; i++)
            {
                LUPSolve(l, u, t[i], out x);
                // Each solution is a column of the inverse, so they are gathered as rows and
                // transposed at the end.
                ret.Add(x);
            }
            return Transpose<float>(ret.ToArray());
        }

        /// <summary>
        /// Same padding width on all four sides.
        /// </summary>
        public static T[][] AddBorders<T>(T[][] m, int border)
        {
            return AddBorders(m, border, border, border, border);
        }

        /// <summary>
        /// Returns a larger matrix padded with default(T): rows 0..top-1 and the last bottom rows
        /// stay default, and each copied row places m's values in columns left..left+width-1. For a
        /// 2x2 input with border 1 the result is 4x4 with the original at rows 1-2, columns 1-2.
        /// </summary>
        public static T[][] AddBorders<T>(T[][] m, int top, int right, int bottom, int left)
        {
            int nRows_ = m.Length;
            int nCols_ = m[0].Length;

            int nRows = nRows_ + top + bottom;
            int nCols = nCols_ + left + right;

            T[][] ret = new T[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new T[nCols];

                // The i_ < nRows_ test below is what keeps the bottom padding rows empty, since
                // this condition alone still admits the first bottom row.
                if (i >= top && nRows - i >= bottom)
                {
                    int i_ = i - top;
                    if(i_ < nRows_)
                    {
                        for (int j = left; j < left + nCols_; j++)
                        {                            
                            ret[i][j] = m[i_][j - left];
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a copy with one row fewer; couRows advances only for kept rows, so rows after
        /// the removed one shift up by one. Every kept row is a new array.
        /// </summary>
        public static T[][] RemoveRow<T>(T[][] m, int row)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            T[][] ret = new T[nRows - 1][];
            int couRows = 0;
            for (int i = 0; i < nRows; i++)
            {
                if (i != row)
                {
                    ret[couRows] = new T[nCols];
                    for (int j = 0; j < nCols; j++)
                        ret[couRows][j] = m[i][j];
                    couRows++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a copy with one column fewer; couCols is the destination column and advances
        /// only for kept columns, so later columns shift left.
        /// </summary>
        public static T[][] RemoveColumn<T>(T[][] m, int col)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            T[][] ret = new T[nRows][];
            for (int j = 0; j < nRows; j++)
                ret[j] = new T[nCols - 1];
            int couCols = 0;
            for (int i = 0; i < nCols; i++)
            {
                if (i != col)
                {
                    for (int j = 0; j < nRows; j++)
                        ret[j][couCols] = m[j][i];
                    couCols++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Thresholding is done per row by Vector.Binarize; the result is a new outer array of the
        /// rows that call returns.
        /// </summary>
        public static float[][] Binarize(this float[][] m, float thr)
        {
            var ret = new float[m.Length][];
            for (int i = 0; i < m.Length; i++)
            {
                ret[i] = Vector.Binarize(m[i], thr);
            }
            return ret;
        }

        /// <summary>
        /// Each row is passed through Vector.ClampAbove with the same threshold.
        /// </summary>
        public static float[][] ClampAbove(float[][] m, float thr)
        {
            var ret = new float[m.Length][];
            for (int i = 0; i < m.Length; i++)
            {
                ret[i] = Vector.ClampAbove(m[i], thr);
            }
            return ret;
        }

        /// <summary>
        /// Linearly maps the matrix's value range onto [min, max]: scale and offset satisfy
        /// lo*scale + offset = min and hi*scale + offset = max, with lo and hi taken from mm[0] and
        /// mm[1]. For values 2..6 mapped to 0..1, scale = 0.25 and offset = -0.5.
        /// </summary>
        public static float[][] ToRange(this float[][] m, float min, float max)
        {
            // stats
            float[] mm = Basic.MinMax(m);
            float scale = (max - min) / (mm[1] - mm[0]);
            float offset = -mm[0] * (max - min) / (mm[1] - mm[0]) + min;

            return TranslateScale(m, offset, scale);
        }

        /// <summary>
        /// Clips each value into [min, max] in a new matrix; Zeros takes (width, height), hence
        /// nCols first.
        /// </summary>
        public static float[][] Clamp(float[][] m, float min, float max)
        {
            // matrix size
            int nRows = m.Length;
            int nCols = m[0].Length;

            // result matrix
            float[][] ret = Zeros(nCols, nRows);

            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                {
                    // get value
                    float tmp = m[i][j];

                    // should be in range?
                    if (tmp < min) tmp = min;
                    else if (tmp > max) tmp = max;

                    // update
                    ret[i][j] = tmp;
                }
            }
            return ret;
        }

        /// <summary>
        /// Row i of the result is a copy of row indices[i] of m, so indices {2,0,1} puts the old
        /// row 2 first; repeated indices duplicate rows.
        /// </summary>
        public static T[][] PermuteRows<T>(T[][] m, int[] indices)
        {
            int nCols = m[0].Length;
            int nRows = m.Length;
            T[][] ret = new T[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                T[] r = new T[nCols];
                int index = indices[i];
                for (int j = 0; j < nCols; j++)
                {
                    r[j] = m[index][j];
                }
                ret[i] = r;
            }
            return ret;
        }

        /// <summary>
        /// Adds m2 into m1 in place; the loop bounds come from m1 only.
        /// </summary>
        public static void Add(ref float[][] m1, float[][] m2)
        {
            int nRows = m1.Length;
            int nCols = m1[0].Length;
            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                    m1[i][j] += m2[i][j];
            }
        }

        /// <summary>
        /// Adds the scalar m2 to every entry of m1 in place.
        /// </summary>
        public static void Add(ref float[][] m1, float m2)
        {
            int nRows = m1.Length;
            int nCols = m1[0].Length;
            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                    m1[i][j] += m2;
            }
        }

        /// <summary>
        /// Scalar addition returning a new matrix; m1 is untouched.
        /// </summary>
        public static float[][] Add(float[][] m1, float m2)
        {
            int nRows = m1.Length;
            int nCols = m1[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new float[nCols];
                for (int j = 0; j < nCols; j++)
                    ret[i][j] = m1[i][j] + m2;
            }
            return ret;
        }

        /// <summary>
        /// Element-wise sum, one Vector.Add call per row; the row count comes from m1.
        /// </summary>
        public static float[][] Add(float[][] m1, float[][] m2)
        {
            int nCols = m1[0].Length;
            int nRows = m1.Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = Vector.Add(m1[i], m2[i]);
            }
            return ret;
        }

        /// <summary>
        /// List form of the element-wise sum: each row is Vector.Add(m1[i], m2[i]).
        /// </summary>
        public static List<float[]> Add(List<float[]> m1, List<float[]> m2)
        {
            int nCols = m1[0].Length;
            int nRows = m1.Count;
            List<float[]> ret = new List<float[]>();
            for (int i = 0; i < nRows; i++)
            {
                ret.Add(Vector.Add(m1[i], m2[i]));
            }
            return ret;
        }

        /// <summary>
        /// Subtracts the scalar m2 from every entry into a new matrix.
        /// </summary>
        public static float[][] Sub(this float[][] m1, float m2)
        {
            int nRows = m1.Length;
            int nCols = m1[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new float[nCols];
                for (int j = 0; j < nCols; j++)
                    ret[i][j] = m1[i][j] - m2;
            }
            return ret;
        }

        /// <summary>
        /// Element-wise difference built row by row from Vector.Sub.
        /// </summary>
        public static float[][] Sub(float[][] m1, float[][] m2)
        {
            int nCols = m1[0].Length;
            int nRows = m1.Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = Vector.Sub(m1[i], m2[i]);
            }
            return ret;
        }

        /// <summary>
        /// Frobenius norm: square root of the sum of all squared entries, e.g. [[3,4]] gives 5.
        /// </summary>
        public static double Norm(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double output = 0;
            for (int i = 0; i < inputRows; i++)
            {
                for (int j = 0; j < inputCols; j++)
                {
                    output += input[i, j] * input[i, j];
                }
            }
            return Math.Sqrt(output);
        }

        /// <summary>
        /// Z-score per column: each entry minus its column mean, divided by its column standard
        /// deviation, typically from MeanColumnWise and StdDevColumnWise.
        /// </summary>
        public static double[,] Normalize(double[,] input, double[] meanOfColumnWise, double[] stdDevOfColumnWise)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[,] output = new double[inputRows, inputCols];

            for (int i = 0; i < inputRows; i++)
            {
                for (int j = 0; j < inputCols; j++)
                {
                    output[i, j] = (input[i, j] - meanOfColumnWise[j]) / (stdDevOfColumnWise[j]);
                }
            }
            return output;
        }

        /// <summary>
        /// Sums all the elements inside the matrix
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static float Sum(float[][] input)
        {
            float ret = 0;
            for (int i = 0; i < input.Length; i++)
                ret += Vector.Sum(input[i]);
            return ret;
        }

        /// <summary>
        /// Collapses the innermost dimension: blockSum[i][j] is the sum of block[i][j][q] over q.
        /// All sizes are read from block[0] and block[0][0].
        /// </summary>
        public static int[][] ComputeZSum(int[][][] block)
        {
            int nBlocks = block.Length;
            int nStats = block[0].Length;
            int nData = block[0][0].Length;

            int[][] blockSum = new int[nBlocks][];
            for (int i = 0; i < nBlocks; i++)
            {
                blockSum[i] = new int[nStats];
                for (int j = 0; j < nStats; j++)
                {
                    int intTotal = 0;
                    for (int q = 0; q < nData; q++)
                    {
                        intTotal += block[i][j][q];
                    }
                    blockSum[i][j] = intTotal;
                }

            }
            return blockSum;
        }

        /// <summary>
        /// Total of all entries of a rectangular array, walked column by column.
        /// </summary>
        public static double Sum(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double output = 0.0;
            for (int j = 0; j < inputCols; j++)
            {
                for (int i = 0; i < inputRows; i++)
                {
                    output += input[i, j];
                }
            }
            return output;
        }

        /// <summary>
        /// Column totals as a 1-by-columns array rather than a plain vector.
        /// </summary>
        public static double[,] SumColumnWise(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;

            double[,] output = new double[1, inputCols];
            for (int j = 0; j < inputCols; j++)
            {
                for (int i = 0; i < inputRows; i++)
                {
                    output[0, j] += input[i, j];
                }
            }
            return output;

        }

        /// <summary>
        /// Despite the name, each output entry is the total of one row (Vector.Sum of m[i]), so the
        /// result has one value per row.
        /// </summary>
        public static float[] SumColumns(float[][] m)
        {
            int nCols = m[0].Length;
            int nRows = m.Length;
            float[] ret = new float[nRows];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = Vector.Sum(m[i]);
            }
            return ret;
        }

        /// <summary>
        /// Flat row-major form: m is split into Length / width rows and each row's total is
        /// returned; trailing elements beyond a whole row are not read. For width 3 and
        /// {1,2,3,4,5,6} the result is {6,15}.
        /// </summary>
        public static float[] SumColumns(float[] m, int width)
        {
            int height = m.Length / width;
            float[] ret = new float[height];
            for (int i = 0, j = 0; i < height; i++, j += width)
            {
                float sum = 0;
                for (int k = 0; k < width; k++)
                    sum += m[j + k];
                ret[i] = sum;
            }
            return ret;
        }

        /// <summary>
        /// Per-column totals: starts from a copy of the first row and accumulates the remaining
        /// rows into it, so the result length is the width of m[0].
        /// </summary>
        public static float[] SumRows(this float[][] m)
        {
            int height = m.Length;
            float[] ret = (float[])m[0].Clone();
            for (int j = 1; j < height; j++)
                Vector.AccumulateInplace(ret, m[j]);
            return ret;
        }

        /// <summary>
        /// Flat row-major per-column totals: ret[k] gathers element k of every whole row, e.g.
        /// width 3 and {1,2,3,4,5,6} gives {5,7,9}.
        /// </summary>
        public static float[] SumRows(float[] m, int width)
        {
            int height = m.Length / width;
            float[] ret = new float[width];
            for (int i = 0, j = 0; i < height; i++, j += width)
            {
                for (int k = 0; k < width; k++)
                    ret[k] += m[j + k];
            }
            return ret;
        }

        /// <summary>
        /// Column means returned as a 1-by-columns rectangular array.
        /// </summary>
        public static double[,] MeanColumnWise2Doutput(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[,] output = new double[1, inputCols];
            for (int j = 0; j < inputCols; j++)
            {
                double sum = 0;
                for (int i = 0; i < inputRows; i++)
                {
                    sum += input[i, j];
                }
                output[0, j] = sum / inputRows;
            }
            return output;
        }

        /// <summary>
        /// Column means as a plain vector; an input with zero rows divides by zero.
        /// </summary>
        public static double[] MeanColumnWise(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[] output = new double[inputCols];
            for (int j = 0; j < inputCols; j++)
            {
                double sum = 0;
                for (int i = 0; i < inputRows; i++)
                {
                    sum += input[i, j];
                }
                output[j] = sum / inputRows;
            }
            return output;
        }

        /// <summary>
        /// Row means returned as a rows-by-1 rectangular array.
        /// </summary>
        public static double[,] MeanRowWise(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[,] output = new double[inputRows, 1];
            for (int i = 0; i < inputRows; i++)
            {
                double sum = 0;
                for (int j = 0; j < inputCols; j++)
                {
                    sum += input[i, j];
                }
                output[i, 0] = sum / inputCols;
            }
            return output;
        }


        /// <summary>
        /// Population standard deviation per column, dividing by the row count rather than count
        /// minus one, around the given means.
        /// </summary>
        public static double[] StdDevColumnWise(double[,] input, double[] meanOfColumnWise)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[] output = new double[inputCols];
            for (int j = 0; j < inputCols; j++)
            {
                double sum = 0;
                for (int i = 0; i < inputRows; i++)
                {
                    double tmp = (input[i, j] - meanOfColumnWise[j]);
                    sum += tmp * tmp;
                }
                // For column values {1,3} with mean 2 this gives sqrt((1+1)/2) = 1.
                output[j] = Math.Sqrt(sum / inputRows);
            }
            return output;
        }

        /// <summary>
        /// Squares each entry into a new matrix; zero entries are skipped, which leaves them at
        /// their initial 0.
        /// </summary>
        public static float[][] Square(this float[][] m)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new float[nCols];
                for (int j = 0; j < nCols; j++)
                    if (m[i][j] != 0) ret[i][j] = m[i][j] * m[i][j];
            }
            return ret;
        }

        /// <summary>
        /// Squares every entry of a rectangular array into a new one.
        /// </summary>
        public static double[,] Square(double[,] input)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[,] output = new double[inputRows, inputCols];
            for (int i = 0; i < inputRows; i++)
            {
                for (int j = 0; j < inputCols; j++)
                {
                    output[i, j] = input[i, j] * input[i, j];
                }
            }
            return output;
        }

        /// <summary>
        /// Square root of each entry; zeros are skipped and stay 0, negative entries go through
        /// Math.Sqrt unchanged.
        /// </summary>
        public static float[][] Sqrt(float[][] m)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new float[nCols];
                for (int j = 0; j < nCols; j++)
                    if (m[i][j] != 0) ret[i][j] = (float)Math.Sqrt(m[i][j]);
            }
            return ret;
        }

        /// <summary>
        /// Each row is cloned from m1 and then multiplied in place by the matching m2 entries.
        /// </summary>
        public static complex[][] MultiplyElementwise(complex[][] m1, complex[][] m2)
        {
            int nRows = m1.Length;
            int nCols = m1[0].Length;
            complex[][] ret = new complex[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = (complex[])m1[i].Clone();
                for (int j = 0; j < nCols; j++)
                    ret[i][j] *= m2[i][j];
            }
            return ret;
        }

        /// <summary>
        /// Float element-wise product, built by cloning m1's rows and multiplying in place.
        /// </summary>
        public static float[][] MultiplyElementwise(float[][] m1, float[][] m2)
        {
            int nRows = m1.Length;
            int nCols = m1[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = (float[])m1[i].Clone();
                for (int j = 0; j < nCols; j++)
                    ret[i][j] *= m2[i][j];
            }
            return ret;
        }

        /// <summary>
        /// Matrix product computed one result column at a time: column j equals m1 times column j
        /// of m2, which is row j of m2's transpose.
        /// </summary>
        public static alglib.complex[][] Multiply(alglib.complex[][] m1, alglib.complex[][] m2)
        {
            int nRows = m1.Length;
            int nCols = m2[0].Length;
            complex[][] m2t = Transpose(m2);
            complex[][] ret = new complex[nRows][];
            for (int i = 0; i < nRows; i++)
                ret[i] = new complex[nCols];

            for (int j = 0; j < nCols; j++)
            {
                complex[] col = Multiply(m1, m2t[j]);
                for (int i = 0; i < nRows; i++)
                    ret[i][j] = col[i];
            }
            return ret;
        }

        /// <summary>
        /// Float matrix product by the same column-at-a-time scheme: nRows comes from m1, nCols
        /// from m2's width.
        /// </summary>
        public static float[][] Multiply(float[][] m1, float[][] m2)
        {
            int nRows = m1.Length;
            int nCols = m2[0].Length;
            float[][] m2t = Transpose(m2);
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
                ret[i] = new float[nCols];

            for (int j = 0; j < nCols; j++) 
            {
                float[] col = Multiply(m1, m2t[j]);
                for (int i = 0; i < nRows; i++)
                    ret[i][j] = col[i];
            }
            return ret;
        }

        /// <summary>
        /// Matrix-vector product; the inner loop length is v.Length, so each row of m is read only
        /// up to that length.
        /// </summary>
        public static complex[] Multiply(complex[][] m, complex[] v)
        {
            int nRows = m.Length;
            int nCols = v.Length;
            complex[] ret = new complex[nRows];
            for (int i = 0; i < nRows; i++)
            {
                complex tmp = new complex(0.0, 0.0);
                for (int j = 0; j < v.Length; j++)
                    tmp += m[i][j] * v[j];
                ret[i] = tmp;
            }
            return ret;
        }

        /// <summary>
        /// Float matrix-vector product: ret[i] is the dot product of row i with v.
        /// </summary>
        public static float[] Multiply(float[][] m, float[] v)
        {
            int nRows = m.Length;
            int nCols = v.Length;
            float[] ret = new float[nRows];
            for (int i = 0; i < nRows; i++)
            {
                float tmp = 0;
                for (int j = 0; j < v.Length; j++)
                    tmp += m[i][j] * v[j];
                ret[i] = tmp;
            }
            return ret;
        }

        /// <summary>
        /// Scales m in place by v.
        /// </summary>
        public static void Multiply(ref float[][] m, float v)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                {
                    m[i][j] *= v;
                }
            }
        }

        /// <summary>
        /// Scales into a new matrix, leaving m unchanged.
        /// </summary>
        public static float[][] Multiply(float[][] m, float v)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new float[nCols];
                for (int j = 0; j < nCols; j++)
                {
                    ret[i][j] = m[i][j] * v;
                }
            }
            return ret;
        }

        /// <summary>
        /// Scales each list row through Vector.Mul into a new list.
        /// </summary>
        public static List<float[]> Multiply(List<float[]> m, float v)
        {
            int nRows = m.Count;
            int nCols = m[0].Length;
            List<float[]> ret = new List<float[]>();
            for (int i = 0; i < nRows; i++)
            {
                ret.Add(Vector.Mul(m[i], v));
            }
            return ret;
        }

        /// <summary>
        /// Multiplies every entry of a rectangular array by number into a new array.
        /// </summary>
        public static double[,] Multiply(double[,] input, double number)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[,] output = new double[inputRows, inputCols];

            for (int i = 0; i < inputRows; i++)
            {
                for (int j = 0; j < inputCols; j++)
                {
                    output[i, j] = input[i, j] * number;
                }
            }
            return output;
        }

        /// <summary>
        /// Divides every entry by number into a new array.
        /// </summary>
        public static double[,] Divide(double[,] input, double number)
        {
            int inputRows = input.GetUpperBound(0) + 1;
            int inputCols = input.GetUpperBound(1) + 1;
            double[,] output = new double[inputRows, inputCols];

            for (int i = 0; i < inputRows; i++)
            {
                for (int j = 0; j < inputCols; j++)
                {
                    output[i, j] = input[i, j] / number;
                }
            }
            return output;
        }

        /// <summary>
        /// Standard triple-loop product of rectangular arrays; output entries start at 0 so the +=
        /// accumulates the dot product over q.
        /// </summary>
        public static double[,] Multiply(double[,] input1, double[,] input2)
        {
            int inputRows = input1.GetUpperBound(0) + 1;
            int inputCols = input1.GetUpperBound(1) + 1;

            int input2Cols = input2.GetUpperBound(1) + 1;


            // The inner dimensions must match, otherwise a plain Exception is thrown before any
            // allocation.
            if (inputCols != (input2.GetUpperBound(0) + 1))
                throw new Exception("Input1 nCols != Input2 nRows.");

            double[,] output = new double[inputRows, input2Cols];
            for (int i = 0; i < inputRows; i++)
            {
                for (int j = 0; j < input2Cols; j++)
                {
                    for (int q = 0; q < inputCols; q++)
                    {
                        output[i, j] += input1[i, q] * input2[q, j];
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Applies Vector.TranslateScale with the same offset and scale to each row.
        /// </summary>
        public static float[][] TranslateScale(float[][] m, float offset, float scale)
        {
            float[][] res = new float[m.Length][];
            for (int i = 0; i < m.Length; i++)
            {
                res[i] = Vector.TranslateScale(m[i], offset, scale);
            }
            return res;
        }

        /// <summary>
        /// Magnitude of each complex entry, sqrt(x*x + y*y), computed in double and narrowed to
        /// float; e.g. 3+4i gives 5.
        /// </summary>
        public static float[][] Abs(this complex[][] m)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new float[nCols];
                for (int j = 0; j < nCols; j++)
                {
                    double y = m[i][j].y;
                    double x = m[i][j].x;
                    ret[i][j] = (float)Math.Sqrt(x * x + y * y);
                }
            }
            return ret;
        }

        /// <summary>
        /// Natural log of each entry; zero entries are left at 0 instead of becoming negative
        /// infinity.
        /// </summary>
        public static float[][] Log(float[][] m)
        {
            int nRows = m.Length;
            int nCols = m[0].Length;
            float[][] ret = new float[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new float[nCols];
                for (int j = 0; j < nCols; j++)
                    if (m[i][j] != 0) ret[i][j] = (float)Math.Log(m[i][j]);
            }
            return ret;
        }

        /// <summary>
        /// Exact float comparison over m1's dimensions; returns false at the first differing entry.
        /// </summary>
        public static bool Equals(float[][] m1, float[][] m2)
        {
            int nRows = m1.Length;
            int nCols = m1[0].Length;
            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                {
                    if (m1[i][j] != m2[i][j]) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Doolittle LU with partial pivoting on a copy of m, producing PA = LU with L unit lower
        /// triangular. For [[0,1],[2,3]] the pivot swaps the rows, giving U = [[2,3],[0,1]], L =
        /// identity and P with ones at (0,1) and (1,0).
        /// </summary>
        public static void LUPDecomposition(float[][] m, out float[][] l, out float[][] u, out float[][] p)
        {
            // make copy
            float[][] a = Clone(m);
            int n = a.Length;

            // permutation matrix
            int[] pi = new int[n];
            // pi[i] records which original row ends up in row i; it starts as the identity order.
            for (int i = 0; i < n; i++)
                pi[i] = i;

            // iterate columns
            for (int k = 0; k < n; k++)
            {
                // find pivot
                float maxpivot = 0;
                int kk_ = k; // pivot in kth column > maxpivot

                // Picks the row at or below k with the largest absolute value in column k, which
                // keeps the multipliers at most 1 in magnitude.
                for (int i = k; i < n; i++)
                {
                    if (maxpivot < Math.Abs(a[i][k]))
                    {
                        maxpivot = Math.Abs(a[i][k]);
                        kk_ = i;
                    }
                }
                // Only an exact zero column below the diagonal counts as singular; all three
                // outputs are null in that case.
                if (maxpivot == 0)
                {
                    // singular
                    l = null;
                    u = null;
                    p = null;
                    return;
                }

                // swap permutation matrix
                float tmp = pi[k];
                pi[k] = pi[kk_];
                pi[kk_] = (int)tmp;

                // permute rows
                for (int i = 0; i < n; i++)
                {
                    // The whole row is swapped, including the multipliers already stored in
                    // columns before k, so L stays consistent with the new row order.
                    tmp = a[k][i];
                    a[k][i] = a[kk_][i];
                    a[kk_][i] = tmp;
                }

                // schur
                for (int i = k + 1; i < n; i++)
                {
                    // The multiplier is stored in place of the eliminated entry, so after the loop
                    // a holds L below the diagonal and U on and above it.
                    a[i][k] = a[i][k] / a[k][k];
                    for (int j = k + 1; j < n; j++)
                        a[i][j] = a[i][j] - a[i][k] * a[k][j];
                }
            }

            // u = upper triangular part of a
            u = new float[n][];
            // Copies a's diagonal and upper part into U; the lower part stays zero.
            for (int i = 0; i < n; i++)
            {
                u[i] = new float[n];
                for (int j = i; j < n; j++)
                    u[i][j] = a[i][j];
            }

            // l = lower triangular part of a + identity diagonal
            l = new float[n][];
            // L gets a unit diagonal plus the stored multipliers below it.
            for (int i = 0; i < n; i++)
            {
                l[i] = new float[n];
                l[i][i] = 1;
                for (int j = 0; j < i; j++)
                    l[i][j] = a[i][j];
            }

            // p = permutation matrix, row i = column pi[i] of identity
            p = new float[n][];
            // Builds P so that row i has its 1 in column pi[i], which makes (P A)[i] = A[pi[i]].
            for (int i = 0; i < n; i++)
            {
                p[i] = new float[n];
                p[i][pi[i]] = 1;
            }
        }

        /// <summary>
        /// Solves A x = b from the factors of PA = LU: recovers pi from P, solves L y = P b by
        /// forward substitution, then U x = y by back substitution.
        /// </summary>
        public static void LUPSolve(float[][] l, float[][] u, float[][] p, float[] b, out float[] x)
        {
            int n = l.Length;

            // permutation
            int[] pi = new int[n];
            int i, j;
            for (i = 0; i < n; i++)
            {
                for (j = 0; j < n; j++)
                {
                    // Takes the first nonzero column in each row of P as that row's source index.
                    if (p[i][j] != 0)
                    {
                        pi[i] = j;
                        break;
                    }
                }
            }

            // forward substitution
            float[] y = new float[n];
            for (i = 0; i < n; i++)
            {
                float tmp = 0;
                for (int k = 0; k < i; k++)
                    tmp += l[i][k] * y[k];
                // b[pi[i]] is entry i of P b; no division is needed because L has a unit diagonal.
                y[i] = b[pi[i]] - tmp;
            }

            // back substitution
            x = new float[n];
            for (int ii = n - 1; ii >= 0; ii--)
            {
                float tmp = 0;
                for (int k = ii + 1; k < n; k++)
                    tmp += u[ii][k] * x[k];
                // Divides by the U diagonal, which LUPDecomposition only produced when every pivot
                // was nonzero.
                x[ii] = (y[ii] - tmp) / u[ii][ii];
            }
        }

        /// <summary>
        /// Same substitutions without a permutation, so b must already be permuted; Inverse passes
        /// columns of P's transpose here.
        /// </summary>
        public static void LUPSolve(float[][] l, float[][] u, float[] b, out float[] x)
        {
            int n = l.Length;

            // forward substitution
            float[] y = new float[n];
            for (int i = 0; i < n; i++)
            {
                float tmp = 0;
                for (int k = 0; k < i; k++)
                    tmp += l[i][k] * y[k];
                y[i] = b[i] - tmp;
            }

            // back substitution
            x = new float[n];
            for (int ii = n - 1; ii >= 0; ii--)
            {
                float tmp = 0;
                for (int k = ii + 1; k < n; k++)
                    tmp += u[ii][k] * x[k];
                x[ii] = (y[ii] - tmp) / u[ii][ii];
            }
        }

        /// <summary>
        /// Solves a x = b; x is null when the decomposition finds a singular matrix.
        /// </summary>
        public static void Solve(float[][] a, float[] b, out float[] x)
        {
            float[][] l, u, p;
            Matrix.LUPDecomposition(a, out l, out u, out p);
            if (l == null)
            {
                x = null;
                return;
            }   
            Matrix.LUPSolve(l, u, p, b, out x);
        }

        /// <summary>
        /// Like Solve, and also returns det(a) from the same factors, or 0 with x null when a is
        /// singular.
        /// </summary>
        public static void Solve(float[][] a, float[] b, out float[] x, out float detA)
        {
            float[][] l, u, p;
            Matrix.LUPDecomposition(a, out l, out u, out p);
            if (l == null)
            {
                x = null; detA = 0;
                return;
            }
            Matrix.LUPSolve(l, u, p, b, out x);
            detA = mylib.Matrix.PermutationSign(p) * Matrix.DeterminantDiagonal(l) * Matrix.DeterminantDiagonal(u);
        }
        #region "eigenvectors"
        /// <summary>
        /// Symmetric eigen-decomposition through ALGLIB: the 1 asks for eigenvectors and false
        /// means only the lower triangle of the matrix is read. ALGLIB returns eigenvalues in
        /// ascending order with eigenvectors as columns.
        /// </summary>
        public static void PCASymmetric(float[][] matr, out double[] eigvalues, out double[,] eigvectors)
        {
            double[,] mat = ConversionUtility.To2DArrayDouble(matr);
            eigvalues = new double[] { };
            eigvectors = new double[,] { };
            evd.smatrixevd(mat, mat.GetLength(0), 1, false, ref eigvalues, ref eigvectors);
        }

        /// <summary>
        /// Reuses the symmetric solver, so the roots are real and are wrapped as complex values;
        /// the largest eigenvalue lands at index 0.
        /// </summary>
        public static complex[] CalculateCharacteristicRoots(float[][] matr)
        {
            double[] eigvalues = new double[] { };
            double[,] eigvectors = new double[,] { };
            PCASymmetric(matr, out eigvalues, out eigvectors);
            int n = eigvalues.Length;
            complex[] ret = new complex[n];
            for (int i = 0; i < n; i++)
            {
                ret[i] = (complex)eigvalues[n - i - 1]; // sorted in descending order
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Gram matrix of the given vectors: entry (p, q) is the dot product of vectors p and q.
        /// Only the pairs with q &gt; p are computed and then mirrored, so m vectors need m(m+1)/2
        /// dot products.
        /// </summary>
        public static float[][] ComputeGramMatrix(IList<float[]> vs)
        {
            int m = vs.Count;
            float[][] ns = Matrix.Zeros(m, m);
            
            for (int p = 0; p < m; p++)
            {
                // diagonal
                ns[p][p] = Vector.DotProduct(vs[p], vs[p]);

                for (int q = p + 1; q < m; q++)
                {
                    float sum = Vector.DotProduct(vs[p], vs[q]);
                    ns[p][q] = sum;
                    ns[q][p] = sum; // symmetric
                }
            }

            return ns;
        }

        /// <summary>
        /// sets the matrix at given positions to given value
        /// </summary>
        /// <param name="m"></param>
        /// <param name="pts"></param>
        /// <param name="val"></param>
        public static void SetValuesAt<T>(T[][] m, List<int[]> pts, T val)
        {
            // Each point is read as ind[0] = column (x) and ind[1] = row (y); repeated points just
            // set the same cell again.
            foreach (var ind in pts)
            {
                int x = ind[0]; int y = ind[1];
                m[y][x] = val;
            }
        }

        /// <summary>
        /// Point form of SetValuesAt: X selects the column and Y the row.
        /// </summary>
        public static void SetValuesAt<T>(T[][] m, List<Point> pts, T val)
        {
            foreach (var ind in pts)
                m[ind.Y][ind.X] = val;
        }

        /// <summary>
        /// sets the matrix at given positions to given value
        /// </summary>
        /// <param name="m"></param>
        /// <param name="pts"></param>
        /// <param name="val"></param>
        public static void SetValuesAt<T>(T[] m, int width, List<int[]> pts, T val)
        {
            // Flat row-major version: cell (x, y) is at index y * width + x, e.g. (2,1) with width
            // 4 is index 6.
            foreach (var ind in pts)
            {
                int x = ind[0]; int y = ind[1];
                int i = y * width + x;
                m[i] = val;
            }

        }

        /// <summary>
        /// Point form of the flat setter, using the same y * width + x indexing.
        /// </summary>
        public static void SetValuesAt<T>(T[] m, int width, List<Point> pts, T val)
        {
            foreach (var ind in pts)
            {
                int i = ind.Y * width + ind.X;
                m[i] = val;
            }
        }

        /// <summary>
        /// Returns the values at the points in list order, reading m[Y][X].
        /// </summary>
        public static T[] GetValuesAt<T>(T[][] m, List<Point> pts)
        {
            T[] res = new T[pts.Count];
            for (int i = 0; i < pts.Count; i++)
                res[i] = m[pts[i].Y][pts[i].X];
            return res;
        }

        /// <summary>
        /// Flat row-major read of each point at index Y * width + X.
        /// </summary>
        public static T[] GetValuesAt<T>(T[] m, int width, List<Point> pts)
        {
            T[] res = new T[pts.Count];
            for (int i = 0; i < pts.Count; i++)
                res[i] = m[pts[i].Y * width + pts[i].X];
            return res;
        }

        /// <summary>
        /// Bounds are inclusive on both ends: rows 1..2 and columns 0..1 give a 2x2 copy.
        /// </summary>
        public static T[][] Submatrix<T>(this T[][] m, int beginRow, int endRow, int beginCol, int endCol)
        {
            int nRows = endRow - beginRow + 1;
            int nCols = endCol - beginCol + 1;
            T[][] ret = new T[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                ret[i] = new T[nCols];
            }

            for (int i = beginRow, r_ = 0; i <= endRow; i++, r_++)
            {
                int c_ = 0;
                for (int j = beginCol; j <= endCol; j++, c_++)
                {
                    ret[r_][c_] = m[i][j];
                }
            }
            return ret;
        }

        /// <summary>
        /// Flat row-major submatrix with inclusive bounds, returned as a flat array of
        /// (endRow-beginRow+1) * (endCol-beginCol+1) values; height is not read.
        /// </summary>
        public static T[] Submatrix<T>(T[] m, int width, int height, int beginRow, int endRow, int beginCol, int endCol)
        {
            int nRows = endRow - beginRow + 1;
            int nCols = endCol - beginCol + 1;
            T[] ret = new T[nRows * nCols];
            int r_ = 0;
            for (int i = beginRow; i <= endRow; i++)
            {
                int icol = i * width;
                for (int j = beginCol; j <= endCol; j++)
                {
                    ret[r_] = m[icol + j];
                    r_++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes subM into m starting at (beginRow, beginCol), clipping at m's bottom and right
        /// edges so any overhang of subM is dropped.
        /// </summary>
        public static void SetSubmatrix<T>(this T[][] m, T[][] subM, int beginRow, int beginCol)
        {
            int nCols = m[0].Length;
            int nRows = m.Length;
            int nColsS = subM[0].Length;
            int nRowsS = subM.Length;

            for (int i = beginRow, r = 0; i < nRows && r < nRowsS; i++, r++) // r-th row
            {
                for (int j = beginCol, c = 0; j < nCols && c < nColsS; j++, c++) // c-th col
                {
                    m[i][j] = subM[r][c];
                }
            }
        }

        /// <summary>
        /// Flat row-major version of SetSubmatrix: source row r starts at r * subWidth, destination
        /// row i at i * width, and writes stop at m's width and height.
        /// </summary>
        public static void SetSubmatrix<T>(this T[] m, int width, int height, int beginRow, int beginCol, T[] subM, int subWidth, int subHeight)
        {
            for (int i = beginRow, r = 0; i < height && r < subHeight; i++, r++) // r-th row
            {
                int icol = i * width;
                int srcitr = r * subWidth;
                for (int j = beginCol, c = 0; j < width && c < subWidth; j++, c++) // c-th col
                {
                    m[icol + j] = subM[srcitr + c];
                }
            }
        }

        /// <summary>
        /// gets 4-neighborhood, outside values are replaced by default(T) values...
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="m"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static T[] Get4Neighborhood<T>(T[][] m, int x, int y)
        {
            // Result order is up, right, down, left, i.e. (x, y-1), (x+1, y), (x, y+1), (x-1, y);
            // x is the column and y the row.
            int P1 = 0; int P2 = 1; int P3 = 2; int P4 = 3;
            T[] res = new T[4];
            int nRows = m.Length;
            int nCols = m[0].Length;
            res[P1] = (y > 0) ? m[y - 1][x] : default(T);
            res[P2] = (x < nCols - 1) ? m[y][x + 1] : default(T);
            res[P3] = (y < nRows - 1) ? m[y + 1][x] : default(T);
            res[P4] = (x > 0) ? m[y][x - 1] : default(T);
            return res;
        }

    }
}
