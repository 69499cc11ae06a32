/*
 * Extension helpers that convert a jagged float array to a rectangular double array and int arrays
 * to float arrays.
 */
using System;

namespace CYNOVIK.Lib.Mathematics
{
    public static class ConversionUtility
    {
        public static double[,] To2DArrayDouble(float[][] m)
        {
            // The column count comes from the first row, so every row needs at least that many
            // entries, and longer rows are cut to it.
            double[,] ret = new double[m.Length, m[0].Length];
            for (int i = 0; i < m.Length; i++)
                for (int j = 0; j < m[0].Length; j++)
                    ret[i, j] = m[i][j];
            return ret;
        }

        public static float[] ToFloats(this int[] v)
        {
            return Array.ConvertAll(v, x => (float)x);
        }

        public static float[][] ToFloats(this int[][] m)
        {
            // Each row is converted by the one-dimensional overload.
            return Array.ConvertAll(m, ToFloats);
        }
    }
}
