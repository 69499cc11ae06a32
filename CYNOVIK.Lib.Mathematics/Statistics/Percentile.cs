/*
 * Extension method that picks percentile values by rank from a sorted copy of the data.
 */
using System;

namespace CYNOVIK.Lib.Mathematics.Statistics
{
    public static class Percentile
    {
        /// <summary>
        /// Values below which the given percentages (0-100) of the data fall.
        /// </summary>
        public static T[] FindPercentile<T>(this T[] data, float[] percents)
        {
            // Sorting a clone leaves the caller's array in its original order.
            var sorted = (T[])data.Clone();
            Array.Sort(sorted);

            var points = new T[percents.Length];
            for (int j = 0; j < percents.Length; j++)
            {
                // The rank is rounded and clamped: 10 values at 50% give index 5, and 100% gives
                // 10, clamped to 9. Math.Round sends halves to even, so 5 values at 50% give 2.5,
                // which becomes 2.
                int k = (int)Math.Round(data.Length * percents[j] / 100f);
                points[j] = sorted[Math.Max(0, Math.Min(data.Length - 1, k))];
            }

            return points;
        }
    }
}
