using System.Collections.Generic;
using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Statistics;
using CYNOVIK.Lib.Mathematics.Morphology;
using CYNOVIK.Lib.Mathematics.Regression;

namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    /// <summary>
    /// Parameters for the illumination bias filtering.
    /// </summary>
    public class IlluminationBiasParam : FilteringParam
    {
        /// <summary>
        /// Initial values of WindowSize and Sigma when the caller sets neither.
        /// </summary>
        public const int DEFAULT_WIN_SIZE = 2;
        public const float DEFAULT_SIGMA = 1;

        /// <summary>
        /// Gets or sets the window size
        /// </summary>
        /// <value>
        /// Window size
        /// </value>
        public int WindowSize { get; set; } = DEFAULT_WIN_SIZE;

        /// <summary>
        /// Gets or sets the sigma.
        /// </summary>
        /// <value>
        /// Sigma
        /// </value>
        public float Sigma { get; set; } = DEFAULT_SIGMA;
    }

    /// <summary>
    /// Illumination bias correction filtering.
    /// </summary>
    public class IlluminationBias : AbstractFiltering
    {
        #region public and overriden methods

        /// <summary>
        /// Compute the illumination bias filtering.
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="parameters">Additional parameters.</param>
        public override void Compute(float[] input, int width, int height, float[] output, FilteringParam parameters)
        {
            // The cast throws InvalidCastException for any other FilteringParam type, and a null
            // parameters throws when WindowSize is read.
            int winSize = ((IlluminationBiasParam)parameters).WindowSize; // window size
            float sigma = ((IlluminationBiasParam)parameters).Sigma; // sigma
            Compute(input, width, height, output, winSize, sigma);
        }
        #endregion

        #region public static and interface method

        /// <summary>
        /// Compute the illumination bias filtering.
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="winSize">Window size for the morphological local max..</param>
        /// <param name="sigma">Sigma value for the filtering.</param>
        public static void Compute(float[] input, int width, int height, float[] output, int winSize, float sigma)
        {
            // Every buffer holds width * height values, so input and output must hold at least
            // that many.
            int n = width * height;

            float[] outputBlured = new float[n];

            // Peak positions and heights are taken from this blurred copy, not from the raw input.
            Convolve.Fast_2D(input, width, height, 1, outputBlured, ConvolutionKernel.Gaussian1D(sigma), BoundaryCondition.Replicate);

            float[] peaksImg = new float[n];

            // WindowSize is passed on here and Sigma only to the blur above.
            Morphology2D.LocalMax(outputBlured, width, height, peaksImg, winSize);


            int nPeaks = 0;
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();
            List<double> yListZ = new List<double>();

            // Each pixel with a positive value in peaksImg becomes one sample: its column, its row
            // and its blurred intensity.
            for (int i = 0; i < n; i++)
            {
                if (peaksImg[i] > 0)
                {
                    nPeaks++;
                    xList.Add(i % width);
                    yList.Add(i / width);
                    yListZ.Add((double)outputBlured[i]);
                }
            }
            // Each row holds the terms of the quadratic surface z = a x² + b x + c y² + d y + e xy
            // + f. The six unknowns need at least six peaks for a determined fit.
            float[][] designMatrix = new float[nPeaks][];
            float[] points = new float[nPeaks];

            for (int i = 0; i < nPeaks; i++)
            {
                designMatrix[i] = new float[6];
            }

            for (int i = 0; i < nPeaks; i++)
            {
                designMatrix[i][0] = (float)(xList[i] * xList[i]);
                designMatrix[i][1] = (float)xList[i];
                designMatrix[i][2] = (float)(yList[i] * yList[i]);
                designMatrix[i][3] = (float)yList[i];
                designMatrix[i][4] = (float)(xList[i] * yList[i]);
                designMatrix[i][5] = (float)1;
                points[i] = (float)yListZ[i];
            }
            float[] outX = LinearRegression.LeastSquares(designMatrix, points);

            double x = 0;
            double y = 0;

            float[] outGaussian = new float[n];
            for (int i = 0; i < n; i++)
            {
                x = i % width;
                y = i / width;

                // The fitted surface is evaluated at every pixel and raised by 1 before it is used
                // as a divisor below.
                outGaussian[i] = (float)((outX[0] * x * x + outX[1] * x + outX[2] * y * y + outX[3] * y + outX[4] * x * y + outX[5])) + 1;
            }

            float[] minMax = Basic.MinMax(outGaussian);
            float minVal = minMax[0];
            float maxVal = minMax[1];
            // Midpoint of the surface range. A surface from 11 to 31 gives 21, so a pixel under 31
            // is scaled by 21/31 ≈ 0.68 and one under 11 by 21/11 ≈ 1.91.
            float correctionMean = (maxVal + minVal) / 2;

            for (int j = 0; j < n; j++)
            {
                // Dividing by the surface flattens the illumination, and multiplying by
                // correctionMean keeps the result near the surface's mid level.
                output[j] = input[j] * correctionMean / outGaussian[j];
            }
        }
        #endregion
    }
}
