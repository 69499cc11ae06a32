/*
 * Segments cells with a gradient vector flow field. The instance path runs Segment, then
 * GVFSegmentation, then the static pipeline, then a size filter, and keeps the labelled image in
 * the base class field. The static pipeline rescales intensities so the brightest pixel is 255,
 * blurs the image, computes the flow field and diffuses each component anisotropically. It then
 * cuts the field against a second, lightly blurred copy of the image, normalizes it and classifies
 * pixels into labelled regions. When verbose is set, each stage is written to a PNG under a
 * relative name.
 */
using System.Collections.Generic;
using System.Linq;
using CYNOVIK.Core;
using CYNOVIK.Lib.ImageProcessing.Filtering;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Graph;
using CYNOVIK.Lib.Mathematics.Statistics;


namespace CYNOVIK.Lib.ImageProcessing.Segmentation
{
    public class GradientVectorFlowSegmentation : SegmentationAlgorithm
    {
        #region Constants
        /// <summary>
        /// The noise-removal sigma blurs the image that feeds the flow computation, while the much
        /// smaller border sigma blurs the copy used as the reference for the threshold cut.
        /// </summary>
        public const float DEFAULT_NOISE_REMOVAL_SIGMA = 4;
        public const float DEFAULT_BORDER_SIGMA = 0.5f;
        public const int DEFAULT_MIN_CELL_SIZE = 1;
        public const int DEFAULT_MAX_CELL_SIZE = 100000;
        /// <summary>
        /// Window radius used when flow vectors are classified into labels; the instance path
        /// always uses this value because the private field is only ever set to it.
        /// </summary>
        public const int DEFAULT_CELL_CLASSIFICATION_RADIUS = 4;
        #endregion

        #region Member variables
        private float _noiseRemovalSigma;
        private float _borderSigma;
        /// <summary>
        /// Built with its own defaults in the constructor and passed unchanged to both anisotropic
        /// diffusion calls.
        /// </summary>
        private AnisotropicDiffusionParam _anisotropicDiffusionParams;
        private int _cellClassificationWinRadius;
        private int _minCellSize;
        private int _maxCellSize;
        #endregion

        #region Constructors
        /// <summary>
        /// 引数で指定しなかったパラメーターはdefault値を採用。
        /// </summary>
        public GradientVectorFlowSegmentation(Image srcImg)
            : this(srcImg, DEFAULT_NOISE_REMOVAL_SIGMA, DEFAULT_BORDER_SIGMA, DEFAULT_MIN_CELL_SIZE, srcImg.Width * srcImg.Height/2)
        { }

        /// <summary>
        /// The one-argument constructor sets maxCellSize to half the pixel count with integer
        /// division, so a 640 by 480 image gives 153600.
        /// </summary>
        public GradientVectorFlowSegmentation(Image srcImg, float noiseRemovalSigma, float borderSigma, int minCellSize, int maxCellSize) : base(srcImg)
        {
            _noiseRemovalSigma = noiseRemovalSigma;
            _borderSigma = borderSigma;
            _anisotropicDiffusionParams = new AnisotropicDiffusionParam();
            _cellClassificationWinRadius = DEFAULT_CELL_CLASSIFICATION_RADIUS;
            _minCellSize = minCellSize;
            _maxCellSize = maxCellSize;
        }
        #endregion


        #region Methods
        public override List<SegmentedObjectSet> Segment()
        {
            return Segment(false);
        }

        /// <summary>
        /// A call to Segment() with no arguments resolves to the override above, not to this
        /// overload, because C# prefers the candidate that needs no default arguments; that
        /// override passes false here.
        /// </summary>
        public List<SegmentedObjectSet> Segment(bool verbose = false)
        {
            SegmentedObjectSet segObjs = GVFSegmentation(verbose);
            // Storing the result in the base field makes ResultImg return it after this call.
            _labeledObjImg = ImageUtils.FromSegmentedObjects(segObjs.Components, _srcImg.Width, _srcImg.Height, false);

            return new List<SegmentedObjectSet>() { segObjs };
        }

        private SegmentedObjectSet GVFSegmentation(bool verbose = false)
        {
            SegmentedObjectSet segObjs =  Segment(_srcImg.Data, _srcImg.Width, _noiseRemovalSigma, _borderSigma, _anisotropicDiffusionParams, _cellClassificationWinRadius, verbose);
            // Components outside the minCellSize to maxCellSize range are dropped after labelling.
            segObjs = SegmentedObjectUtils.FilterBySize(segObjs, _minCellSize, _maxCellSize);

            return segObjs;
        }

        public static SegmentedObjectSet Segment(float[] srcData, int width, float noiseRemovalSigma, float borderSigma, bool verbose = false)
        {
            
            return Segment(srcData, width, noiseRemovalSigma, borderSigma, new AnisotropicDiffusionParam(), DEFAULT_CELL_CLASSIFICATION_RADIUS, verbose);
        }

        public static SegmentedObjectSet Segment(float[] srcData, int width, float noiseRemovalSigma, float borderSigma, AnisotropicDiffusionParam adParams, int cellClassificationRadius, bool verbose=false)
        {
            // Integer division gives the number of whole rows, and every later buffer holds width
            // times height values.
            int height = srcData.Length / width;
            float maxIntensity = Basic.Max(srcData);

            // 入力画像に信号がないので,何も分割できない。
            if (maxIntensity == 0)
            {
                return new SegmentedObjectSet();
            }

            float maxGrayscaleIntensity = 255;
            // Pixels are scaled so the maximum becomes 255; with a maximum of 1000 the factor is
            // 0.255 and a pixel of 500 becomes 127.5.
            float[] grayscaleSrcData = Vector.Mul(srcData, maxGrayscaleIntensity/ maxIntensity);
            // No smoothing happens here: both names refer to the same rescaled array, so both
            // Gaussian passes read it.
            float[] smoothedSrcData = grayscaleSrcData;


            float[] noiseSuppressedData = new float[width * height];
            // This blurred copy is the only input to the flow computation.
            Convolve.Fast_2D(smoothedSrcData, width, height, 1, noiseSuppressedData, ConvolutionKernel.Gaussian1D(noiseRemovalSigma), BoundaryCondition.BORDER);
            if (verbose) ImageUtils.SaveToPngNormalize(noiseSuppressedData, height, "3.noise.png");

            float[] gradientX, gradientY;
            GradientVectorFlow.Compute(noiseSuppressedData, width, height, out gradientX, out gradientY);
            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(gradientX, height, "4a.gradX.png");
                ImageUtils.SaveToPngNormalize(gradientY, height, "4b.gradY.png");
            }

            float[] diffusedGVFX = new float[width * height];
            float[] diffusedGVFY = new float[width * height];
            // The X and Y components are diffused separately with the same parameters, each into
            // its own new buffer.
            im3light.AnisotropicDiffusion.AnisotropicDiffusion2D(new im3light.Image3DStub(gradientX, width, height), new im3light.Image3DStub(diffusedGVFX, width, height), adParams.TimeScale, adParams.LengthScale, adParams.EdgeSensitivity, adParams.NumIterations);
            im3light.AnisotropicDiffusion.AnisotropicDiffusion2D(new im3light.Image3DStub(gradientY, width, height), new im3light.Image3DStub(diffusedGVFY, width, height), adParams.TimeScale, adParams.LengthScale, adParams.EdgeSensitivity, adParams.NumIterations);
            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(diffusedGVFX, height, "5a.diffusedGvfX.png");
                ImageUtils.SaveToPngNormalize(diffusedGVFY, height, "5b.diffusedGvfY.png");
            }

            float[] borderSuppressedData = new float[width * height];
            // A second blur of the same rescaled image with borderSigma, used only as the
            // reference for the threshold cut below.
            Convolve.Fast_2D(smoothedSrcData, width, height, 1, borderSuppressedData, ConvolutionKernel.Gaussian1D(borderSigma), BoundaryCondition.BORDER);

            // Both components are cut against the same reference with threshold 1, so their values
            // stay paired pixel by pixel.
            float[] thrCutdX = Vector.ThresholdCut(diffusedGVFX, borderSuppressedData, 1f);
            float[] thrCutdY = Vector.ThresholdCut(diffusedGVFY, borderSuppressedData, 1f);
            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(thrCutdX, height, "6a.thrCutX.png");
                ImageUtils.SaveToPngNormalize(thrCutdY, height, "6b.thrCutY.png");
            }

            float[] normGvfX, normGvfY;
            // The cut field is normalized with maxNormalizedVal 1 before classification.
            GradientVectorFlow.NormalizeVectorField(thrCutdX, thrCutdY, out normGvfX, out normGvfY, maxNormalizedVal: 1f);
            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(normGvfX, height, "7a.normGvfX.png");
                ImageUtils.SaveToPngNormalize(normGvfY, height, "7b.normGvfY.png");

            }

            float[] labels = new float[width * height];
            // Fills labels in place, using cellClassificationRadius as the window radius.
            GradientVectorFlow.ClassifyGradientVectorFlow(normGvfX, normGvfY, width, height, labels, cellClassificationRadius);
            if (verbose) ImageUtils.SaveToPngNormalize(labels, height, "8.labelData.png");

            // The per-pixel labels are turned into a set of segmented objects.
            SegmentedObjectSet segmentedData = SegmentedObjectMaker.MakeFromLabels(labels, width, height);
            return segmentedData;
        }


        #endregion
    }
}
