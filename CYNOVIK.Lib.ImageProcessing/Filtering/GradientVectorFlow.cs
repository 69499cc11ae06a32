using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Morphology;
using CYNOVIK.Lib.Mathematics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    /// <summary>
    /// Gradient, normalization and flow-following labelling over flat row-major float arrays of
    /// width*height.
    /// </summary>
    public class GradientVectorFlow
    {
        /// <summary>
        /// Computes the horizontal and vertical derivatives.
        /// </summary>
        /// <param name="srcData">Source data.</param>
        /// <param name="width">Width in pixels of the image.</param>
        /// <param name="height">Height in pixels of the image.</param>
        /// <param name="gradX">Result out with horzintal derivative.</param>
        /// <param name="gradY">Result out with vertical derivative.</param>
        public static void Compute(float[] srcData, int width, int height, out float[] gradX, out float[] gradY)
        {
            Compute(srcData, width, height, out gradX, out gradY, 1, 1);
        }

        /// <summary>
        /// Computes the horizontal and vertical derivatives.
        /// </summary>
        /// <param name="srcData">Source data.</param>
        /// <param name="width">Width in pixels of the image.</param>
        /// <param name="height">Height in pixels of the image.</param>
        /// <param name="gradX">Result out with horzintal derivative.</param>
        /// <param name="gradY">Result out with vertical derivative.</param>
        /// <param name="gradientOffset">Forward offset used in the horizontal finite differences operation.</param>
        /// <param name="gridSize">Step during iterations.</param>
        public static void Compute(float[] srcData, int width, int height, out float[] gradX, out float[] gradY, int gradientOffset, int gridSize)
        {
            int i, j;
            // pad keeps i+gradientOffset, i-1 and i±width inside the array. Pixels in the pad
            // border, and pixels skipped by the gridSize stride, keep a zero gradient.
            int pad = Math.Max(gradientOffset, gridSize);

            gradX = new float[width * height];
            gradY = new float[width * height];

            for (j = pad; j < height - pad; j += gridSize)
            {
                int shift = j * width;  // because of integer multiplication this is done only once

                for (i = pad; i < width - pad; i += gridSize)
                {
                    // Horizontal gradient: f(x+offset, y)-f(x-1,y)
                    // Vertical gradient: f(x, y+1)-f(x,y-1)
                    if (srcData[i + shift] != 0)
                    {
                        // Forward offset paired with a one-pixel backward step, not divided by
                        // two: with offset 1, f(x+1)=5 and f(x-1)=2 give 3. Zero source pixels are
                        // skipped, so they carry no flow further on.
                        gradX[i + shift] = srcData[i + gradientOffset + shift] - srcData[i - 1 + shift];
                        gradY[i + shift] = srcData[i + shift + width] - srcData[i + shift - width];
                    }
                }
            }
        }


        /// <summary>
        /// Normalizes the vector field in both x and y directions(horizontal and vertical).
        /// </summary>
        /// <param name="srcImgX">Input horizontal derivative.</param>
        /// <param name="srcImgY">Input vertical derivative.</param>
        /// <param name="desImgX">Result out normalized horizontal derivative.</param>
        /// <param name="desImgY">Result out normalized vertical derivative.</param>
        /// <param name="maxNormalizedVal">Normalized value.</param>
        public static void NormalizeVectorField(float[] srcImgX, float[] srcImgY, out float[] desImgX, out float[] desImgY, float maxNormalizedVal = 1)
        {
            desImgX = new float[srcImgX.Length];
            desImgY = new float[srcImgX.Length];

            for (int i = 0; i < srcImgX.Length; i++)
            {
                // Zero vectors stay zero, which avoids dividing by a zero norm and keeps them as
                // "no flow" for ClassifyGradientVectorFlow.
                if (srcImgX[i] != 0 || srcImgY[i] != 0)
                {
                    float norm = (float)Math.Sqrt(srcImgX[i] * srcImgX[i] + srcImgY[i] * srcImgY[i]);
                    // Scales each vector to length maxNormalizedVal: (3,4) with 1 gives (0.6,0.8).
                    desImgX[i] = srcImgX[i] * maxNormalizedVal / norm;
                    desImgY[i] = srcImgY[i] * maxNormalizedVal / norm;
                }
            }
        }

        /// <summary>
        /// The main goal of ClassifyGradientVectorFlow is to detect if each segment is separated from other or is merging with others.
        /// Pixel that are sarting from inside the object will have a positive value even the the vector flow direction is inside the object or outside
        /// </summary>
        /// <param name="srcImgX">Input horizontal derivative.</param>
        /// <param name="srcImgY">Input vertical derivative.</param>
        /// <param name="width">Width in pixels of the image.</param>
        /// <param name="height">Height in pixels of the image.</param>
        /// <param name="desImg">Source image, pixel value will be update based on thier rolls.</param>
        /// <param name="sigma">Size of the gaussian filters.</param>
        /// <returns>Returns the next free group value.</returns>
        public static float ClassifyGradientVectorFlow(float[] srcImgX, float[] srcImgY, int width, int height, float[] desImg, float sigma)
        {
            int n = width * height;
            /// we are looking for all the neighbors with a square regions, this is the radius of the square
            int testRange = 1;
            // log10 is truncated, so sigma below 100, or not positive, gives 1 and 100 to 999
            // gives 2.
            if (sigma > 0)
                testRange = (int)Math.Log10((double)sigma);
            if (testRange < 1)
                testRange = 1;
            /// at the begining all object will have differen color/value, it will always have a positive value.
            float id_group = 1;
            /// we pass threw all pixels until we find one that has a non null vector flow
            for (int indXY = 0; indXY < n; indXY++)
            {
                // Each start pixel walks the rounded flow until it meets a label, hits a stop
                // condition or leaves the array. Every visited pixel is kept so the whole path
                // gets one label at once.
                if (srcImgX[indXY] != 0 || srcImgY[indXY] != 0)
                {
                    /// we keep track of all the indexes of pixels that are in the same group, we'll update them at the end
                    List<int> lstIndexToChange = new List<int>();
                    int i_start_pnt = indXY;
                    while (true)
                    {
                        /// we add it to the list of pixel to update
                        lstIndexToChange.Add(i_start_pnt);
                        // For a unit field each component rounds to -1, 0 or 1, so a step moves to
                        // one of the 8 neighbours. Components of magnitude 0.5 or less round to 0
                        // on that axis.
                        int xdir = (int)Math.Round(srcImgX[i_start_pnt]);
                        int ydir = (int)Math.Round(srcImgY[i_start_pnt]);
                        /// we find the next pixel following the flow
                        int idx_direction_plus_pnt = i_start_pnt + (xdir + ydir * width);
                        // Positive values are labels, either given in desImg on input or assigned
                        // by earlier walks. The path, including this pixel, joins that label.
                        if (desImg[i_start_pnt] > 0)
                        {
                            float fillColor = desImg[i_start_pnt];
                            /// all pixels because of the same group will have the same value.
                            for (int i = 0; i < lstIndexToChange.Count; i++)
                            {
                                desImg[lstIndexToChange[i]] = fillColor;
                            }
                            break;
                        }
                        /// we test if the pixe is a boundary pixels, if it continue an infinity lood, and if it is out of the image boundaries
                        if (desImg[i_start_pnt] < 0 || xdir == 0 && ydir == 0 || idx_direction_plus_pnt < 0 || idx_direction_plus_pnt >= n)
                        {
                            /// we test if it has a neighbor with a positive value, in this case we fill it with this value.
                            bool foundVal = false;
                            // Reached on a negative value (a -1 set earlier in this walk, or a
                            // negative value given in desImg), on a zero step, or on a step
                            // outside the array.
                            float colorCopy = 0;
                            /// neighbors inside the image, they join the new group if none has a value
                            List<int> lstNeighbors = new List<int>();
                            // The square has side 2*testRange+1 and is clipped to the image. If
                            // several neighbours are labelled, the last one in row-major scan
                            // order wins.
                            for (int jj = -testRange; jj < testRange + 1; jj++)
                            {
                                for (int ii = -testRange; ii < testRange + 1; ii++)
                                {
                                    int x_cur_pnt = i_start_pnt % width + ii;
                                    int y_cur_pnt = i_start_pnt / width + jj;

                                    if (x_cur_pnt >= 0 && x_cur_pnt < width && y_cur_pnt >= 0 && y_cur_pnt < height)
                                    {
                                        lstNeighbors.Add(x_cur_pnt + y_cur_pnt * width);
                                        if (desImg[x_cur_pnt + y_cur_pnt * width] > 0)
                                        {
                                            colorCopy = desImg[x_cur_pnt + y_cur_pnt * width];
                                            foundVal = true;
                                        }
                                    }
                                }
                            }
                            if (foundVal)
                            {
                                for (int i = 0; i < lstIndexToChange.Count; i++)
                                {
                                    desImg[lstIndexToChange[i]] = colorCopy;
                                }
                                break;
                            }
                            else
                            {
                                /// otherwise, we fill it with a new group value.
                                for (int i = 0; i < lstIndexToChange.Count; i++)
                                {
                                    desImg[lstIndexToChange[i]] = id_group;
                                }
                                /// we add the rectangle/square.
                                for (int i = 0; i < lstNeighbors.Count; i++)
                                {
                                    // The new label is also stamped on the whole square, including
                                    // unlabelled pixels, so later walks ending nearby merge into
                                    // this group.
                                    desImg[lstNeighbors[i]] = id_group;
                                }
                                id_group += 1;
                                break;
                            }
                        }
                        else
                        {
                            // we update the value of the pixel to -1, useful to detec lopp and infinit loop
                            desImg[i_start_pnt] = -1;
                            // Marking with -1 before moving means a walk can never enter a pixel
                            // twice, so it takes at most n steps.
                            i_start_pnt = idx_direction_plus_pnt;
                        }
                    }
                }
            }
            // One past the last label created, or 1 if none were created. Float labels stay exact
            // integers only up to 16,777,216.
            return id_group;
        }
    }
}
