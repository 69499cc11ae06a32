using System;

namespace mylib
{
    public static class Conversion
    {
        /// <summary>
        ///     Concatenates the rows of a matrix into one vector
        /// </summary>
        public static T[] ToVector<T>(this T[][] m)
        {
            // Row width comes from the first row, so every row must have that length, and an empty
            // matrix throws here. Example: 3 rows of 4 fill 12 slots, with row i starting at i*4.
            int width = m[0].Length;
            T[] v = new T[m.Length * width];
            for (int i = 0; i < m.Length; i++)
                Array.Copy(m[i], 0, v, i * width, width);
            return v;
        }

        /// <summary>
        ///     Splits a vector into the given number of rows
        /// </summary>
        public static T[][] ToMatrix<T>(this T[] v, int rows)
        {
            // The column count is v.Length / rows. For example, 12 values in 3 rows gives 4
            // columns. A rows value of zero throws.
            return Matrix.FromRows(v, v.Length / rows);
        }

        public static double[] ToDoubles(this float[] v)
        {
            return Array.ConvertAll(v, x => (double)x);
        }

        public static double[] ToDoubles(this int[] v)
        {
            return Array.ConvertAll(v, x => (double)x);
        }

        public static float[] ToFloats(this double[] v)
        {
            return Array.ConvertAll(v, x => (float)x);
        }
    }
}
