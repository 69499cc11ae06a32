using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;

namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    /// <summary>
    /// Parameters for the laplacian filtering.
    /// </summary>
    public class LaplaceFilteringParam : FilteringParam
    {
        /// <summary>
        /// Gets or sets the boundary condition.
        /// </summary>
        /// <value>
        /// The boundary condition.
        /// </value>
        public BoundaryCondition BoundCondition { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LaplaceFilteringParam"/> class.
        /// </summary>
        public LaplaceFilteringParam()
        {
            // Edge pixels are replicated unless the caller picks another condition.
            this.BoundCondition = BoundaryCondition.Replicate;
        }

    }

    /// <summary>
    /// Laplacian filtering.
    /// </summary>
    public class LaplaceFiltering : AbstractFiltering
    {
        /// <summary>
        /// <para> Compute the laplacian filtering. </para>
        /// <para>
        /// The parameters is expected to be of type LaplaceFilteringParam.
        /// </para>
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="parameters">Additional parameters.</param>
        public override void Compute(float[] input, int width, int height, float[] output, FilteringParam parameters)
        {
            // The cast throws InvalidCastException when parameters is of another type. The 3 by 3
            // size passed here must match ConvolutionKernel.Laplacian2D.
            Convolve._2D(input, output, width, height, 1, ConvolutionKernel.Laplacian2D, 3, 3, ((LaplaceFilteringParam)parameters).BoundCondition);
        }

        /// <summary>
        /// <para> Compute the laplacian filtering. </para>
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="boundCond">Boudary Condition.</param>
        public static void Compute(float[] input, int width, int height, float[] output, BoundaryCondition boundCond)
        {
            // Same convolution as the instance overload, but the caller passes the boundary
            // condition directly instead of through a parameter object.
            Convolve._2D(input, output, width, height, 1, ConvolutionKernel.Laplacian2D, 3, 3, boundCond);
        }
    }
}
