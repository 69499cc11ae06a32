namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    /// <summary>
    /// Base class of the parameters of a filtering.
    /// </summary>
    public class FilteringParam
    {
    }

    /// <summary>
    /// Base class of the filterings.
    /// </summary>
    public abstract class AbstractFiltering
    {
        /// <summary>
        /// Compute the filtering.
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="parameters">Additional parameters.</param>
        public abstract void Compute(float[] input, int width, int height, float[] output, FilteringParam parameters);
    }
}
