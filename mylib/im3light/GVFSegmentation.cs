/*
 * Segments cells in a 2D image by following a gradient vector field: the image is rescaled to
 * 0–255, Otsu-thresholded, blurred, differentiated, smoothed by anisotropic diffusion, masked to
 * the foreground, reduced to unit vectors and then traced pixel by pixel, so that pixels whose
 * paths end at the same place share a label. Segment runs this chain on the image given to a
 * constructor, allocating a fresh buffer for every stage, and hands the label image to
 * ConnectedComponentSet with 8-connectivity and the stored size limits. The gradient,
 * normalization and tracing steps are static helpers that can also be called on their own. With
 * Verbose set, each stage is also saved as a PNG named gvf_N_*.png.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mylib;

namespace im3light
{
    public class GVFSegmentation
    {
        public const float DEFAULT_NOISE_REMOVAL_SIGMA = 4;
        public const float DEFAULT_BORDER_SIGMA = 0.5f;
		public const float DEFAULT_THR_FACTOR = 0.5f;
        public const int DEFAULT_MIN_CELL_SIZE = 1;
        public const int DEFAULT_MAX_CELL_SIZE = 100000;

        private float _thrFactor;
        private float _noiseRemovalSigma;
        private float _borderSigma;
        private float _anisotropicTimeScale;
        private float _anisotropicLengthScale;
        private float _anisotropicEdgeSensitivity;
        private int _anisotropicNoIteration;
        private int _cellClassificationWinRadius;
        private int _minCellSize;
        private int _maxCellSize;

        private Image3DStub _srcImg;
        private Image3DStub _labeledObjImg;

        /// <summary>
        /// Uses the default threshold factor, noise and border sigmas and minimum size, but sets
        /// the maximum cell size to half the pixel count rather than DEFAULT_MAX_CELL_SIZE; a
        /// 512×512 image gives 131072.
        /// </summary>
        public GVFSegmentation(Image3DStub srcImg) : this(srcImg, DEFAULT_THR_FACTOR, DEFAULT_NOISE_REMOVAL_SIGMA, DEFAULT_BORDER_SIGMA, DEFAULT_MIN_CELL_SIZE, srcImg.Width * srcImg.Height / 2)
        {
        }

        /// <summary>
        /// When true, Segment saves every intermediate image as a normalized PNG; only Segment
        /// reads it, so it can be set any time before that call.
        /// </summary>
        public bool Verbose = false;

        /// <summary>
        /// Stores the caller's threshold factor, sigmas and size limits; the anisotropic diffusion
        /// settings and the classification window value are fixed here and cannot be changed from
        /// outside.
        /// </summary>
        public GVFSegmentation(Image3DStub srcImg, float thrFactor, float noiseRemovalSigma, float borderSigma, int minCellSize, int maxCellSize)
        {
            _srcImg = srcImg;
			_thrFactor = thrFactor;
            _noiseRemovalSigma = noiseRemovalSigma;
            _borderSigma = borderSigma;

            _anisotropicTimeScale = 0.4f;
            _anisotropicLengthScale = 0.4f;
            _anisotropicEdgeSensitivity = 7;
            _anisotropicNoIteration = 25;

            // Passed to ClassifyGradientVectorFlow as its sigma, where (int)log10(4) = 0 is raised
            // to 1, so the tracing step searches a 3×3 window.
            _cellClassificationWinRadius = 4;

            _minCellSize = minCellSize;
            _maxCellSize = maxCellSize;
        }

        // same construcor without thrFactor
        public GVFSegmentation(Image3DStub srcImg, float noiseRemovalSigma, float borderSigma, int minCellSize, int maxCellSize)
        {
            // A threshold factor of 1 makes Segment use the Otsu level unscaled.
            _srcImg = srcImg;
			_thrFactor = 1;
            _noiseRemovalSigma = noiseRemovalSigma;
            _borderSigma = borderSigma;

            _anisotropicTimeScale = 0.4f;
            _anisotropicLengthScale = 0.4f;
            _anisotropicEdgeSensitivity = 7;
            _anisotropicNoIteration = 25;

            _cellClassificationWinRadius = 4;

            _minCellSize = minCellSize;
            _maxCellSize = maxCellSize;
        }
        
        /// <summary>
        /// Runs the whole pipeline on _srcImg and returns the labelled components. _labeledObjImg
        /// is replaced on every call, so a label image from an earlier call is lost. The source
        /// must not be constant, because imgMax − imgMin is a divisor in the rescaling.
        /// </summary>
        public ConnectedComponentSet Segment()
        {
            Image3DStub nrmImg = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub thrImg = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub noiseRemovalImg = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub gvfX = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub gvfY = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub anisotropX = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub anisotropY = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub borderDetectedImg = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub thrCutX = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub thrCutY = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub normGvfX = new Image3DStub(_srcImg.Width, _srcImg.Height);
            Image3DStub normGvfY = new Image3DStub(_srcImg.Width, _srcImg.Height);
            _labeledObjImg = new Image3DStub(_srcImg.Width, _srcImg.Height);

            float imgMax = Statistics.Max(_srcImg.Data);
            float imgMin = Statistics.Min(_srcImg.Data);
            // The offset and factor are those of the map 255·(x − min)/(max − min), so the darkest
            // pixel goes to 0 and the brightest to 255; Otsu's histogram then has at most 256
            // integer bins.
            nrmImg.Data = NumericUtils.TranslateScale(_srcImg.Data, -255.0f * imgMin / (imgMax - imgMin), 255.0f / (imgMax - imgMin));

            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(_srcImg.Data, _srcImg.Height), "gvf_1_norm.png");
            }

            // Pixels below the Otsu level × _thrFactor become 0, and the rest keep their 0–255
            // value because binarize is left false; with the default factor 0.5, a level of 120
            // keeps everything from 60 up.
            thrImg.Data = Thresholder.ApplyOtsuThreshold(nrmImg.Data, nrmImg.Width, nrmImg.Height, _thrFactor);            

            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(thrImg.Data, thrImg.Height), "gvf_2_otsu.png");
            }

            // A heavy blur of the thresholded image with mirrored borders. The blurred foreground
            // spreads into the background, and only pixels that stay nonzero receive a gradient in
            // the next step.
            noiseRemovalImg = MathMorphoDradetix.GaussConvBox(thrImg, new float[] { _noiseRemovalSigma, _noiseRemovalSigma }, MathMorphoDradetix.MIRROR_BOUNDARY_CONDITION);

            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(noiseRemovalImg.Data, noiseRemovalImg.Height), "gvf_3_noiseremove.png");
            }
            
            // Offset 1 and grid 1 give central differences at every pixel except a one-pixel
            // frame, which keeps the zero these fresh buffers were created with.
            ComputeGradientVectorFlow(noiseRemovalImg, gvfX, gvfY, 1, 1);
            
            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(gvfX.Data, gvfX.Height), "gvf_4_gvfX.png");
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(gvfY.Data, gvfY.Height), "gvf_4_gvfY.png");
            }

            // Each gradient component is diffused separately with the same settings and written
            // into its own buffer.
            AnisotropicDiffusion.AnisotropicDiffusion2D(gvfX, anisotropX, _anisotropicTimeScale, _anisotropicLengthScale,
                _anisotropicEdgeSensitivity, _anisotropicNoIteration);
            AnisotropicDiffusion.AnisotropicDiffusion2D(gvfY, anisotropY, _anisotropicTimeScale, _anisotropicLengthScale,
                _anisotropicEdgeSensitivity, _anisotropicNoIteration);

            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(anisotropX.Data, anisotropX.Height), "gvf_5_anisotrX.png");
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(anisotropY.Data, anisotropY.Height), "gvf_5_anisotrY.png");
            }

            // The mask is a light blur (sigma 0.5 by default) of the thresholded image, not the
            // noise-removed one. ThresholdCut keeps a diffused vector only where this blurred
            // value is at least 1, so background vectors are zeroed before tracing.
            borderDetectedImg = MathMorphoDradetix.GaussConvBox(thrImg, new float[] { _borderSigma, _borderSigma }, MathMorphoDradetix.MIRROR_BOUNDARY_CONDITION);
            Thresholder.ThresholdCut(anisotropX, thrCutX, borderDetectedImg, 1.0f);
            Thresholder.ThresholdCut(anisotropY, thrCutY, borderDetectedImg, 1.0f);

            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(thrCutX.Data, thrCutX.Height), "gvf_6_thrcutX.png");
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(thrCutY.Data, thrCutY.Height), "gvf_6_thrcutY.png");
            }            

            // Scales every nonzero vector to length 1, so rounding its components during tracing
            // moves at most one pixel along each axis.
            NormalizeVectorField(thrCutX, thrCutY, normGvfX, normGvfY, 1);

            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(normGvfX.Data, normGvfX.Height), "gvf_7_normgvfX.png");
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(normGvfY.Data, normGvfY.Height), "gvf_7_normgvfY.png");
            }

            // Fills _labeledObjImg, which starts all zero, with positive object ids; the returned
            // next id is not used here.
            ClassifyGradientVectorFlow(normGvfX, normGvfY, _labeledObjImg, _cellClassificationWinRadius);
            
            if (Verbose)
            {
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(_labeledObjImg.Data, _labeledObjImg.Height), "gvf_8_labelled.png");
            }

            // for GVF, we do not need to check if the center or centroid is inside the cell
            ConnectedComponentSet labeledObjs = new ConnectedComponentSet(_labeledObjImg,
                    Connectivity.TwoD_8, _minCellSize, _maxCellSize);
            return labeledObjs;
        }

        /// <summary>
        /// Writes central differences of srcImg into desImgX and desImgY. X is the right neighbour
        /// minus the left one at distance gradientOffset, and Y is the lower row minus the upper
        /// row; the differences are not halved. Only grid points of step gridSize inside a border
        /// of max(gradientOffset, gridSize) are visited, and among them only nonzero source pixels.
        /// Every other destination pixel keeps its old value, so callers pass zeroed images.
        /// Example: left 10 and right 30 give X = 20.
        /// </summary>
        public static void ComputeGradientVectorFlow(Image3DStub srcImg, Image3DStub desImgX, Image3DStub desImgY,
            int gradientOffset, int gridSize)
        {   // this is like "Gradient of Gaussian"
            int width = srcImg.Width;
            int height = srcImg.Height;
            int borderWidth = Math.Max(gradientOffset, gridSize);

            // Distance in the flat array between two rows that are gradientOffset apart.
            int yShiftWidth = gradientOffset * width;

            // Starting at borderWidth and stopping borderWidth short of each edge keeps i ±
            // gradientOffset and j ± gradientOffset inside the image.
            for (int j = borderWidth; j < height - borderWidth; j += gridSize)
            {
                int shiftWidth = j * width;
                for (int i = borderWidth; i < width - borderWidth; i += gridSize)
                {
                    if (srcImg.Data[i + shiftWidth] != 0)    // only compute the flow on the foreground
                    {
                        desImgX.Data[i + shiftWidth] = srcImg.Data[(i + gradientOffset) + shiftWidth] -
                            srcImg.Data[i - gradientOffset + shiftWidth];
                        desImgY.Data[i + shiftWidth] = srcImg.Data[i + shiftWidth + yShiftWidth] - 
                            srcImg.Data[i + shiftWidth - yShiftWidth];
                    }
                }
            }
        }

        /// <summary>
        /// Rescales each vector (srcImgX[i], srcImgY[i]) to length maxNormalizedVal; with 1, (3, 4)
        /// becomes (0.6, 0.8). Zero vectors are skipped, which avoids a zero magnitude as divisor
        /// and leaves those destination pixels unchanged. The branch for 1 only drops the
        /// multiplication, and both branches give the same result.
        /// </summary>
        public static void NormalizeVectorField(Image3DStub srcImgX, Image3DStub srcImgY, Image3DStub desImgX,
            Image3DStub desImgY, float maxNormalizedVal)
        {
            int area = srcImgX.Width * srcImgX.Height;

            if (maxNormalizedVal != 1)
            {
                for (int i = 0; i < area; i++)
                {
                    if (srcImgX.Data[i] != 0 || srcImgY.Data[i] != 0)
                    {
                        float magnitude = (float)Math.Sqrt(srcImgX.Data[i] * srcImgX.Data[i] + srcImgY.Data[i] * srcImgY.Data[i]);
                        desImgX.Data[i] = srcImgX.Data[i] * maxNormalizedVal / magnitude;
                        desImgY.Data[i] = srcImgY.Data[i] * maxNormalizedVal / magnitude;
                    }
                }
            }
            else
            {
                for (int i = 0; i < area; i++)
                {
                    if (srcImgX.Data[i] != 0 || srcImgY.Data[i] != 0)
                    {
                        float magnitude = (float)Math.Sqrt(srcImgX.Data[i] * srcImgX.Data[i] + srcImgY.Data[i] * srcImgY.Data[i]);
                        desImgX.Data[i] = srcImgX.Data[i] / magnitude;
                        desImgY.Data[i] = srcImgY.Data[i] / magnitude;
                    }
                }
            }
        }

        /// <summary>
        /// Labels pixels by walking the rounded vector field from each pixel that has a nonzero
        /// vector. A walk ends when it reaches a labelled pixel, revisits itself, meets a zero
        /// vector or would leave the flat array, and every pixel on the walk then gets one id.
        /// desImg must start at zero: positive values are ids and −1 marks the walk in progress.
        /// Returns one more than the number of ids created, starting from 1.
        /// </summary>
        public static float ClassifyGradientVectorFlow(Image3DStub srcImgX, Image3DStub srcImgY, Image3DStub desImg, float sigma)
        {
            int width = srcImgX.Width;
            int height = srcImgX.Height;
            int area = width*height;

            // The search radius is (int)log10(sigma) with a floor of 1. Sigma 4 gives 0, which is
            // raised to 1 (a 3×3 window); a radius of 2 needs sigma ≥ 100.
            int winRadius = 1;
            if (sigma > 0)
                winRadius = (int)Math.Log10(sigma);
            if (winRadius < 1) winRadius = 1;

            float nextObjId = 1;
            // Marks the walk in progress. Every walk ends by overwriting all its pixels with a
            // positive id, so a −1 met later can only belong to the current walk and means the
            // path has looped.
            float markingObjNumber = -1;
            for (int i = 0; i < area; i++)
            {
                // Pixels with a zero vector never start a walk, but they can still be labelled
                // when a walk lands on them or through the search window.
                if (srcImgX.Data[i] != 0 || srcImgY.Data[i] != 0)
                {
                    List<int> trajectory = new List<int>();
                    int currentPos = i;
                    bool shouldStop = false;

                    while (!shouldStop)
                    {
                        trajectory.Add(currentPos);
                        // Rounding a unit vector moves zero or one pixel per axis: (0.8, 0.6)
                        // steps by (1, 1) and (0.4, 0.92) by (0, 1). Math.Round rounds halves to
                        // even, so an exact 0.5 becomes 0.
                        int shiftX = (int)Math.Round(srcImgX.Data[currentPos]);
                        int shiftY = (int)Math.Round(srcImgY.Data[currentPos]);
                        int nextPos = currentPos + (shiftX + shiftY * width);

                        // if the current position has marked as part of object -> stop and assign all trajectory to that object
                        // note that this includes the case where the trajectory reached the object'd center
                        if (desImg.Data[currentPos]>0)
                        {
                            float objId = desImg.Data[currentPos];
                            for (int j = 0; j < trajectory.Count; j++)
                                desImg.Data[trajectory[j]] = objId;
                            shouldStop = true;
                        }
                        else
                        // if the current position is marked as visited, the vector is zero or it points outside the image -> stop
                        if (desImg.Data[currentPos] < 0 || (shiftX == 0 && shiftY == 0) || nextPos < 0 || nextPos >= area)
                        {
                            // check if there is an object nearby
                            bool isObjectFound = false;
                            float objIdFound = 0;
                            // Collects every in-image window pixel, visited or not, so that a new
                            // object also claims the whole window around the stopping point.
                            List<int> intermediate = new List<int>();
                            for (int yy = -winRadius; yy < winRadius+1; yy++)
                            {
                                for (int xx = -winRadius; xx < winRadius + 1; xx++)
                                {
                                    // Window coordinates come from the flat index and are clipped
                                    // to the image, so windows at the border are smaller.
                                    int xPos = currentPos%width + xx;
                                    int yPos = currentPos/width + yy;
                                    if (xPos >= 0 && xPos < width && yPos >=0 && yPos < height)
                                    {
                                        intermediate.Add(xPos + yPos*width);
                                        // If the window holds several ids, the last one in
                                        // row-major scan order wins.
                                        if (desImg.Data[xPos+yPos*width]>0)
                                        {
                                            objIdFound = desImg.Data[xPos + yPos*width];
                                            isObjectFound = true;
                                        }
                                    }                                    
                                }
                            }
                            if (isObjectFound)
                            {
                                for (int j = 0; j < trajectory.Count; j++)
                                    desImg.Data[trajectory[j]] = objIdFound;
                            }
                            else
                            {
                                // No object is nearby, so the walk and its window become a new
                                // object. None of the window pixels was positive, so no existing
                                // id is overwritten.
                                for (int j = 0; j < trajectory.Count; j++)
                                    desImg.Data[trajectory[j]] = nextObjId;
                                for (int j = 0; j < intermediate.Count; j++)
                                    desImg.Data[intermediate[j]] = nextObjId;
                                nextObjId++;
                            }
                            shouldStop = true;
                        }
                        else
                        {
                            // mark current position to show that we have visited it
                            desImg.Data[currentPos] = markingObjNumber;
                            // The −1 written above lets a later return to this pixel be detected
                            // as a loop.
                            currentPos = nextPos;
                        }
                    }
                }
            }

            // Ids run from 1 to nextObjId − 1, so an image with three objects returns 4, and one
            // with no nonzero vectors returns 1.
            return nextObjId;
        }
        
    }
}
