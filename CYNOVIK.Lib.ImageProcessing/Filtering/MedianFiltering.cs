using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Statistics;

namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    /// <summary>
    /// Holder of parameters for median filtering.
    /// </summary>
    public class MedianFilterParam : FilteringParam
    {
        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>
        /// The radius.
        /// </value>
        public int Radius { get; set; }


    }

    /// <summary>
    /// Filtering supressing noise and stch in the image.
    /// </summary>
    public class MedianFiltering : AbstractFiltering
    {
        /// <summary>
        /// Compute the Median filtering.
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="parameters">Additional parameters.</param>
        public override void Compute(float[] input, int width, int height, float[] output, FilteringParam parameters)
        {
            // The cast throws when parameters is of another type. Radius has no initializer, so a
            // fresh MedianFilterParam passes 0.
            im3light.Filtering.Median2D(input, width, height, output, ((MedianFilterParam)parameters).Radius);
        }

        /// <summary>
        /// Compute the Median filtering.
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="radius">Radius.</param>
        public static void Compute(float[] input, int width, int height, float[] output, int radius)
        {
            // Static overload taking the radius directly. Both overloads end in the same im3light
            // call.
            im3light.Filtering.Median2D(input, width, height, output, radius);
        }

    }
}
