/*
 * Splits an image into superpixels with a SLIC-style clustering. The image is converted to three
 * Lab channels and seeds are laid on a regular grid. Each seed is nudged to the lowest-gradient
 * pixel in its 3x3 neighbourhood. Ten rounds then give each pixel in a window around every seed to
 * the seed with the smallest combined colour-and-position distance, and move each seed to the mean
 * position of its pixels. The result is an image of the input's size holding labels 1 to spCount,
 * with -1 left on pixels that no window reached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Morphology;
using CYNOVIK.Lib.ImageProcessing.Filtering;

namespace CYNOVIK.Lib.ImageProcessing.Segmentation
{
    public class SuperpixelSegmentation
    {
        public static Core.Image SlicAlgorithm(Core.Image img, int spCount)
        {
            Core.Image[] imgLab = ImageConversion.Mono2Lab(img);
            // The grid step is the side of the square area each superpixel gets on average: a
            // 100x100 image with spCount 100 gives a step of 10, and seeds start half a step (5)
            // in from the corner.
            float gridStep = (float)Math.Sqrt((float)img.Data.Length / (float)spCount);
            float hgs = gridStep * 0.5f;

            List<Point> kti = new List<Point>();
            float gx = hgs, gy = hgs;
            int count = 0;
            // Seeds are placed row by row until exactly spCount exist. When x passes the width it
            // wraps to the next row. Once y would leave the image it is pinned to Height-2, so
            // surplus seeds pile up on that row. For 100x100 and 100 seeds, x runs 5, 15, ..., 95,
            // then 105 wraps to y = 15.
            while (count < spCount) 
            {
                if (gx > img.Width)
                {
                    gx = hgs;
                    gy += gridStep;
                    if (gy >= img.Height)
                    {
                        gy = img.Height - 2;
                    }
                }
                kti.Add(new Point((int)gx, (int)gy));
                count++;
                gx += gridStep;
            }

            Core.Image grd = ImageGradient.Compute(imgLab);
            for (int i = 0; i < kti.Count; i++)
            {
                Point kt = kti[i];
                // Seeds on the outermost pixel ring are left where they are, which also keeps
                // every 3x3 read below inside the array.
                if (kt.X < 1 || kt.Y < 1 || kt.X >= img.Width - 1 || kt.Y >= img.Height - 1) continue;
                int idx = kt.Y * img.Width + kt.X;
                int idxtm = idx - img.Width;
                int idxbm = idx + img.Width;
                int x1 = kt.X, y1 = kt.Y;
                float minGval = grd.Data[idx];

                // The comparisons are strict, so the centre stays unless a neighbour is strictly
                // lower, and on ties the neighbour checked first in this order wins.
                if (minGval > grd.Data[idxtm - 1]) { minGval = grd.Data[idxtm - 1]; x1 = kt.X - 1; y1 = kt.Y - 1; }
                if (minGval > grd.Data[idxtm])     { minGval = grd.Data[idxtm];     x1 = kt.X    ; y1 = kt.Y - 1; }
                if (minGval > grd.Data[idxtm + 1]) { minGval = grd.Data[idxtm + 1]; x1 = kt.X + 1; y1 = kt.Y - 1; }
                if (minGval > grd.Data[idx - 1])   { minGval = grd.Data[idx - 1];   x1 = kt.X - 1; y1 = kt.Y    ; }
                if (minGval > grd.Data[idx + 1])   { minGval = grd.Data[idx + 1];   x1 = kt.X + 1; y1 = kt.Y    ; }
                if (minGval > grd.Data[idxbm - 1]) { minGval = grd.Data[idxbm - 1]; x1 = kt.X - 1; y1 = kt.Y + 1; }
                if (minGval > grd.Data[idxbm])     { minGval = grd.Data[idxbm];     x1 = kt.X    ; y1 = kt.Y + 1; }
                if (minGval > grd.Data[idxbm + 1]) { minGval = grd.Data[idxbm + 1]; x1 = kt.X + 1; y1 = kt.Y + 1; }
                // Point is a value type, so the moved copy has to be stored back into the list.
                kt.X = x1; kt.Y = y1; kti[i] = kt;
            }

            //* ASSIGNMENT *//
            float ss2 = gridStep * 2.0f;
            int[] labels = new int[img.Data.Length];
            float[] distances = new float[img.Data.Length];
            // Maps each label k+1 to the pixel indices it currently holds; it is kept in step with
            // labels and is used only to recompute the centres.
            Dictionary<int, List<int>> klists = new Dictionary<int, List<int>>();
            for (int t = 0; t < spCount; t++)
            {
                klists.Add(t + 1, new List<int>());
            }

            // The number of rounds is fixed at ten with no convergence test. Labels and distances
            // are reset every round, so each pixel is won afresh against the moved seeds.
            for (int iter = 0; iter < 10; iter++)
            {
                //initialize parameters
                for (int i = 0; i < labels.Length; i++)
                {
                    labels[i] = -1;
                }
                for (int i = 0; i < distances.Length; i++)
                {
                    distances[i] = float.MaxValue;
                }

                for (int k = 0; k < spCount; k++)
                {
                    klists[k + 1].Clear();
                    Point kt = kti[k];
                    // The window bounds are clamped to the image, so seeds near an edge search a
                    // smaller area.
                    int xmn = (int)(kt.X - ss2);
                    if (xmn < 0) xmn = 0;
                    int xmx = (int)(kt.X + ss2);
                    if (xmx >= (img.Width - 1)) xmx = img.Width - 1;
                    int ymn = (int)(kt.Y - ss2);
                    if (ymn < 0) ymn = 0;
                    int ymx = (int)(kt.Y + ss2);
                    if (ymx >= (img.Height - 1)) ymx = img.Height - 1;

                    int idx = kt.Y * img.Width + kt.X;
                    // The seed's colour is re-read from the pixel under it in every round; only
                    // its position is averaged in the update step.
                    float[] a1 = new float[5] { imgLab[0].Data[idx], 
                                                imgLab[1].Data[idx], 
                                                imgLab[2].Data[idx], 
                                                kt.X, kt.Y };

                    float[] a2 = new float[5];
                    for (int y = ymn; y <= ymx; y++)
                    {
                        a2[4] = (float)y;
                        int btm = y * img.Width + xmn;
                        for (int x = xmn; x <= xmx; x++)
                        {
                            a2[0] = imgLab[0].Data[btm];
                            a2[1] = imgLab[1].Data[btm];
                            a2[2] = imgLab[2].Data[btm];
                            a2[3] = x;
                            float dist = ComputeSlicDistance(a1, a2, gridStep);
                            // A pixel moves to seed k only when it is strictly closer, so an
                            // earlier seed keeps a tie. Removing the index from its previous owner
                            // keeps klists consistent with labels.
                            if (dist < distances[btm])
                            {
                                if (labels[btm] > 0)
                                {
                                    klists[labels[btm]].Remove(btm);
                                }

                                distances[btm] = dist;
                                labels[btm] = k + 1;
                                klists[k + 1].Add(btm);
                            }
                            btm++;
                        }
                    }
                }
                //recalc spixel centers
                for (int k = 0; k < spCount; k++)
                {
                    List<int> spidxs = klists[k + 1];
                    if (spidxs.Count == 0) continue;
                    int xsum = 0;
                    int ysum = 0;
                    foreach (int idx in spidxs)
                    {
                        xsum += idx % img.Width;
                        ysum += idx / img.Width;
                    }
                    // The integer division truncates the mean position. Seeds that won no pixels
                    // keep their previous position.
                    kti[k] = new Point(xsum / spidxs.Count, ysum / spidxs.Count);
                }
            }
            Core.Image label = new Core.Image(img.Width, img.Height, labels.ToFloats());
            return label;
        }

        /// <summary>
        /// Returns the squared colour difference of the first three entries plus the squared x/y
        /// difference of the last two, scaled by 10/gridStep. Example: equal colours, an offset of
        /// (3,4) and step 10 give 25 * 10 / 10 = 25.
        /// </summary>
        protected static float ComputeSlicDistance(float[] v1, float[] v2, float gridStep)
        {
            float dif = v1[0] - v2[0];
            float y = dif * dif;
            dif = v1[1] - v2[1]; y += dif * dif;
            dif = v1[2] - v2[2]; y += dif * dif;
            dif = v1[3] - v2[3]; float y2 = dif * dif;
            dif = v1[4] - v2[4]; y2 += dif * dif;
            float dst = y + y2 * 10.0f / gridStep;
            return dst;
        }
    }
}
