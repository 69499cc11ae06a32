using System;
using System.Collections.Generic;
using System.Linq;
using mylib;


namespace Algorithms
{
    /// <summary>
    /// Compute and scale images to upper and lower percentiles
    /// </summary>
    public class Percentile
    {
        /// <summary>
        /// Scale image data in place to a maximum and minimum percentiles
        /// </summary>
        /// <param name="data">input image data</param>
        /// <param name="percentLower">lower percentile value [0...100]</param>
        /// <param name="percentHigher">upper percentile value [0...100]</param>
        /// <param name="scaleValueMin">min scaling value, e.g. 0</param>
        /// <param name="scaleValueMax">max scaling value, e.g. 1</param>
        public static void ScaleMinMaxPercentiles(float[] data, float percentLower, float percentHigher, float scaleValueMin, float scaleValueMax)
        {
            // Scaling is done in place, so the caller's data is changed.
            var list = data.ToList();         

            // Results come back in the order of the requested levels, so [1] is the lower and [3]
            // the upper percentile. The 0, 50 and 100 entries are not read here.
            var percentiles = FindPercentile<float>(list, new float[] { 0f, percentLower, 50f, percentHigher, 100 });
            float[] Source = { percentiles[1], percentiles[3] };
            float[] Target = { scaleValueMin, scaleValueMax };

            // This linear map sends Source[0] to Target[0] and Source[1] to Target[1]. Example:
            // Source {10, 50} and Target {0, 1} give scale 0.025 and offset -0.25, so 10 maps to
            // 0, 30 to 0.5 and 50 to 1.
            float scale = (Target[1] - Target[0]) / (Source[1] - Source[0]);
            float offset = scale * (Target[0] * Source[1] - Target[1] * Source[0]) / (Target[1] - Target[0]);
            for (int i = 0; i < data.Length; ++i)
            {
                // Values outside the percentile range are clamped to the target limits rather than
                // extrapolated.
                if (data[i] < Source[0])
                    data[i] = Target[0];
                else if (data[i] > Source[1])
                    data[i] = Target[1];
                else
                    data[i] = scale * data[i] + offset;
            }
        }

        /// <summary>
        /// Get the point of which is a given percentage of all the values in the collection data 
        /// </summary>
        /// <typeparam name="T">Data type, e.g., int or float</typeparam>
        /// <param name="data">Collection of data values</param>
        /// <param name="percents">Percentage level, 0-100.</param>
        /// <returns>point on which the percentage level falls</returns>
        public static T[] FindPercentile<T>(List<T> data, float[] percents)
        {
            return FindPercentile<T>(data.ToArray(), percents);
        }

        /// <summary>
        /// Get the point one which the percentage level of values in the data falls
        /// </summary>
        /// <typeparam name="T">Data type, e.g., int or float</typeparam>
        /// <param name="data">Collection of data values</param>
        /// <param name="percents">Collection of percentage levels, 0-100.</param>
        /// <returns>points of the percentiles</returns>
        public static T[] FindPercentile<T>(T[] data, float[] percents)
        {
            if (data == null)
            {
                throw new ArgumentException("data is null.");
            }
            if (data.Length == 0)
            {
                throw new ArgumentException("data is empty");
            }
            if (percents == null)
            {
                throw new ArgumentException("percents is null.");
            }

            foreach (var v in percents)
            {
                float perc = v;
                if (perc < 0 || perc > 100)
                {
                    throw new ArgumentException("percents is outside [0;100].");
                }
            }

            var dataLength = data.Length;

            var points = new T[percents.Length];

            // The sort runs on a clone so the caller's array keeps its order.
            var sorted = (T[])(data.Clone());
            Array.Sort(sorted);

            for (var j = 0; j < percents.Length; j++)
            {
                // This is a nearest-rank index using Math.Round's round-half-to-even, clamped to
                // the last element. Example: 10 values at 95% give round(9.5) = 10, clamped to 9.
                // At 25% they give round(2.5) = 2.
                var k = (int)Math.Round(dataLength * percents[j] / 100f);
                k = k > dataLength - 1 ? dataLength - 1 : k;
                k = k < 0 ? 0 : k;
                points[j] = sorted[k];
            }

            return points;
        }


    }
}
