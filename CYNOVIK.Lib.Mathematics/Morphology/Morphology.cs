/*
 * Grey-level dilation and erosion of a flat float volume of width × height × depth, stored x
 * fastest, then y, then z, plus reconstruction of a marker under a mask. The pointer-based
 * Dilation and Erosion take a flat structuring element and, for each of its nonzero offsets, fold
 * the shifted input into the output with max or min. The box variants run one such pass per axis
 * through a temporary buffer. Reconstruction pads both volumes with boundary3D, spreads marker
 * values to six neighbours through queues of integer levels, and then strips the padding.
 */
using System;
using System.Linq;

namespace CYNOVIK.Lib.Mathematics.Morphology
{
    public class Morphology3D
    {
        /// <summary>
        /// Applies a box as successive one-dimensional passes along x, then y, then z. box[0] is
        /// required, while box[1] and box[2] are optional. A size of 1 or less skips that axis; for
        /// x it copies input instead. The z pass runs only when inputDepth &gt; 1. output must be
        /// as long as input.
        /// </summary>
        public static void DilationBox(float[] input, int inputWidth, int inputHeight, int inputDepth,
            float[] output, int[] box)
        {
            int n = box[0];
            if (n > 1)
            {
                // n | 1 rounds an even size up to the next odd one, which equals the 2·(n/2)+1
                // offsets that Dilation visits for width n. For n = 4 there are 5 entries and only
                // the first 4 are 1, so offsets -2 through +1 are used; for n = 5 all five are
                // used.
                float[] se = new float[n | 1];
                for (int i = 0; i < n; i++)
                    se[i] = 1.0f;
                Dilation(input, inputWidth, inputHeight, inputDepth, output, se, n, 1, 1);
            }
            else
                Array.Copy(input, output, input.Length);

            // Dilation reads its input while writing its output, so the y and z passes write into
            // this separate buffer and copy the result back.
            float[] im = new float[input.Length];
            if (box.Length >= 2)
            {
                int m = box[1];
                if (m > 1)
                {
                    float[] se = new float[m | 1];
                    for (int i = 0; i < m; i++)
                        se[i] = 1.0f;
                    Dilation(output, inputWidth, inputHeight, inputDepth, im, se, 1, m, 1);
                    Array.Copy(im, output, output.Length);
                }
            }

            if (box.Length >= 3 && inputDepth > 1)
            {
                int o = box[2];
                if (o > 1)
                {
                    float[] se = new float[o | 1];
                    for (int i = 0; i < o; i++)
                        se[i] = 1.0f;
                    Dilation(output, inputWidth, inputHeight, inputDepth, im, se, 1, 1, o);
                    Array.Copy(im, output, output.Length);
                }
            }
        }
        /// <summary>
        /// Allocates an output as long as input and returns it.
        /// </summary>
        public static float[] DilationBox(float[] input, int inputWidth, int inputHeight, int inputDepth, int[] box)
        {
            float[] output = new float[input.Length];
            DilationBox(input, inputWidth, inputHeight, inputDepth, output, box);

            return output;
        }
        /// <summary>
        /// Same pass structure as DilationBox, with each pass taking the minimum.
        /// </summary>
        public static void ErosionBox(float[] input, int inputWidth, int inputHeight, int inputDepth,
            float[] output, int[] box)
        {
            int n = box[0];
            if (n > 1)
            {
                float[] se = new float[n | 1];
                for (int i = 0; i < n; i++)
                    se[se.Length - 1 - i] = 1.0f;
                Erosion(input, inputWidth, inputHeight, inputDepth, output, se, n, 1, 1);
            }
            else
                Array.Copy(input, output, input.Length);

            float[] im = new float[input.Length];
            if (box.Length >= 2)
            {
                int m = box[1];
                if (m > 1)
                {
                    float[] se = new float[m | 1];
                    for (int i = 0; i < m; i++)
                        se[se.Length - 1 - i] = 1.0f;
                    Erosion(output, inputWidth, inputHeight, inputDepth, im, se, 1, m, 1);
                    Array.Copy(im, output, output.Length);
                }
            }

            if (box.Length >= 3 && inputDepth > 1)
            {
                int o = box[2];
                if (o > 1)
                {
                    float[] se = new float[o | 1];
                    for (int i = 0; i < o; i++)
                        se[se.Length - 1 - i] = 1.0f;
                    Erosion(output, inputWidth, inputHeight, inputDepth, im, se, 1, 1, o);
                    Array.Copy(im, output, output.Length);
                }
            }
        }
        /// <summary>
        /// Allocates an output as long as input and returns it.
        /// </summary>
        public static float[] ErosionBox(float[] input, int inputWidth, int inputHeight, int inputDepth, int[] box)
        {
            float[] output = new float[input.Length];
            ErosionBox(input, inputWidth, inputHeight, inputDepth, output, box);

            return output;
        }
        /// <summary>
        /// Flat grey dilation: each output voxel becomes the maximum of input over the nonzero
        /// offsets of the structuring element. The element is read in z, then y, then x order, with
        /// its centre at (width/2, height/2, depth/2), and needs one weight per visited offset.
        /// Only whether a weight is nonzero matters. Offsets that fall outside the volume are
        /// ignored rather than padded. Sizes are not checked here. input and output must be
        /// separate, non-empty arrays of width×height×depth entries.
        /// </summary>
        public static unsafe void Dilation(float[] input, int inputWidth, int inputHeight, int inputDepth,
            float[] output, float[] structuralElement,
            int structuralElementWidth, int structuralElementHeight, int structuralElementinputDepth)
        {
            // Pointer strides: one z step moves a whole slice, and one y step moves a row.
            int const_x_dim = inputWidth * inputHeight;
            int const_y_dim = inputWidth;
            int zmin, zmax, ymin, ymax, xmin, xmax;
            int dx = structuralElementWidth / 2;
            int dy = structuralElementHeight / 2;
            int dz = structuralElementinputDepth / 2;
            int srtEltIndex = 0;
            int numXpix, numYpix;

            fixed (float* imInitial = &output[0], img = &input[0])
            {
                float* pixPtrInitial = imInitial;
                float* pixPtr = img;

                // Initialize output array
                for (int i = 0; i < output.Length; i++)
                {
                    *pixPtrInitial = *pixPtr;
                    pixPtrInitial++;
                    pixPtr++;
                }

                // Copying input first puts each voxel's own value into the result, even when the
                // element's centre weight is zero.
                for (int z = -dz; z < dz + 1; z++)
                {
                    // distance in z-dimension with sign
                    zmin = Math.Max(-z, 0);
                    // zmin..zmax is the range of output slices whose source slice, shifted by z,
                    // stays inside the volume.
                    zmax = Math.Min(inputDepth - z, inputDepth);

                    for (int y = -dy; y < dy + 1; y++)
                    {
                        // distance in y-dimension with sign
                        ymin = Math.Max(-y, 0);
                        ymax = Math.Min(inputHeight - y, inputHeight);
                        // numYpix counts the rows outside ymin..ymax, which are skipped after each
                        // slice.
                        numYpix = ymin + inputHeight - ymax;

                        for (int x = -dx; x < dx + 1; x++)
                        {
                            // distance in x-dimension with sign
                            xmin = Math.Max(-x, 0);
                            xmax = Math.Min(inputWidth - x, inputWidth);
                            // For width 5 and x = 2: xmin = 0, xmax = 3 and numXpix = 2. Columns
                            // 0..2 read input columns 2..4, and both pointers jump 2 to reach the
                            // next row.
                            numXpix = xmin + inputWidth - xmax;

                            if (structuralElement[srtEltIndex] != 0)
                            {
                                pixPtrInitial = imInitial + (zmin) * const_x_dim + (ymin) * const_y_dim + xmin;
                                // Both pointers start at the first in-range voxel. The input
                                // pointer is displaced by the offset, so equal increments keep the
                                // two aligned.
                                pixPtr = img + (zmin + z) * const_x_dim + (ymin + y) * const_y_dim + (xmin + x);
                                for (int imz = zmin; imz < zmax; imz++)
                                {
                                    for (int imy = ymin; imy < ymax; imy++)
                                    {
                                        for (int imx = xmin; imx < xmax; imx++)
                                        {

                                            if (*pixPtrInitial < *pixPtr)
                                            {
                                                *pixPtrInitial = *pixPtr;
                                            }
                                            pixPtr++;
                                            pixPtrInitial++;
                                        }
                                        pixPtrInitial = pixPtrInitial + numXpix;
                                        pixPtr = pixPtr + numXpix;
                                    }
                                    pixPtrInitial = pixPtrInitial + numYpix * const_y_dim;
                                    pixPtr = pixPtr + numYpix * const_y_dim;
                                }
                            }
                            // Advances for zero weights too, so the index stays in step with the
                            // offset loops.
                            srtEltIndex = srtEltIndex + 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rejects any even size, depth included, so a 2D element needs a depth of 1. Allocates the
        /// output.
        /// </summary>
        public static float[] Dilation(float[] input, int inputWidth, int inputHeight, int inputDepth, float[] structuralElement,
            int structuralElementWidth, int structuralElementHeight, int structuralElementDepth)
        {
            if (structuralElementWidth % 2 != 1 || structuralElementHeight % 2 != 1 || structuralElementDepth % 2 != 1)
            {
                throw new ArgumentException("Structural element width and height must be odd");
            }

            float[] output = new float[input.Length];
            Dilation(input, inputWidth, inputHeight, inputDepth, output, structuralElement, structuralElementWidth, structuralElementHeight, structuralElementDepth);
            return output;
        }
        /// <summary>
        /// Same traversal as Dilation, but keeps the minimum instead of the maximum; the same
        /// preconditions hold.
        /// </summary>
        public static unsafe void Erosion(float[] input, int inputWidth, int inputHeight, int inputDepth,
        float[] output, float[] structuralElement,
        int structuralElementWidth, int structuralElementHeight, int structuralElementinputDepth)
        {
            int const_x_dim = inputWidth * inputHeight;
            int const_y_dim = inputWidth;
            int zmin, zmax, ymin, ymax, xmin, xmax;
            int dx = structuralElementWidth / 2;
            int dy = structuralElementHeight / 2;
            int dz = structuralElementinputDepth / 2;
            int srtEltIndex = 0;
            int numXpix, numYpix;

            fixed (float* imInitial = &output[0], img = &input[0])
            {
                float* pixPtrInitial = imInitial;
                float* pixPtr = img;

                // Initialize output array
                for (int i = 0; i < output.Length; i++)
                {
                    *pixPtrInitial = *pixPtr;
                    pixPtrInitial++;
                    pixPtr++;
                }

                for (int z = -dz; z < dz + 1; z++)
                {
                    // distance in z-dimension with sign
                    zmin = Math.Max(-z, 0);
                    zmax = Math.Min(inputDepth - z, inputDepth);

                    for (int y = -dy; y < dy + 1; y++)
                    {
                        // distance in y-dimension with sign
                        ymin = Math.Max(-y, 0);
                        ymax = Math.Min(inputHeight - y, inputHeight);
                        numYpix = ymin + inputHeight - ymax;

                        for (int x = -dx; x < dx + 1; x++)
                        {
                            // distance in x-dimension with sign
                            xmin = Math.Max(-x, 0);
                            xmax = Math.Min(inputWidth - x, inputWidth);
                            numXpix = xmin + inputWidth - xmax;

                            if (structuralElement[srtEltIndex] != 0)
                            {
                                pixPtrInitial = imInitial + (zmin) * const_x_dim + (ymin) * const_y_dim + xmin;
                                pixPtr = img + (zmin + z) * const_x_dim + (ymin + y) * const_y_dim + (xmin + x);
                                for (int imz = zmin; imz < zmax; imz++)
                                {
                                    for (int imy = ymin; imy < ymax; imy++)
                                    {
                                        for (int imx = xmin; imx < xmax; imx++)
                                        {

                                            if (*pixPtrInitial > *pixPtr)
                                            {
                                                *pixPtrInitial = *pixPtr;
                                            }
                                            pixPtr++;
                                            pixPtrInitial++;
                                        }
                                        pixPtrInitial = pixPtrInitial + numXpix;
                                        pixPtr = pixPtr + numXpix;
                                    }
                                    pixPtrInitial = pixPtrInitial + numYpix * const_y_dim;
                                    pixPtr = pixPtr + numYpix * const_y_dim;
                                }
                            }
                            srtEltIndex = srtEltIndex + 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rejects any even size, depth included, and allocates the output.
        /// </summary>
        public static float[] Erosion(float[] input, int inputWidth, int inputHeight, int inputDepth,
            float[] structuralElement, int structuralElementWidth, int structuralElementHeight, int structuralElementDepth)
        {
            if (structuralElementWidth % 2 != 1 || structuralElementHeight % 2 != 1 || structuralElementDepth % 2 != 1)
            {
                throw new ArgumentException("Structural element width and height must be odd");
            }

            float[] output = new float[input.Length];
            Erosion(input, inputWidth, inputHeight, inputDepth, output, structuralElement, structuralElementWidth, structuralElementHeight, structuralElementDepth);
            return output;
        }
        /// <summary>
        /// Grey-level reconstruction by dilation: marker values spread to six-connected neighbours,
        /// each capped by the mask at that neighbour, with higher levels processed first. Depth is
        /// inferred from maskData.Length, and markerData must be the same size. Queue levels are
        /// integer parts of values, so 3.7 is queued at level 3 while the voxel keeps 3.7. A voxel
        /// whose marker is below 1 is not queued at the start. A null output skips the copy.
        /// </summary>
        public static unsafe void Reconstruction(float[] maskData, int width, int height, float[] markerData, float[] output)
        {
            int i, k;
            int depth = maskData.Length / (width * height);

            int p, pp;
            int adr_h;
            int h, tmp3, level;
            float r_max = 0.0f;
            int[] size3d = { width, height, depth };
            // One voxel of zero padding on each side. The border has mask 0, so it is never raised
            // or queued, and each queued voxel's neighbours stay inside the array.
            float[] mask = boundary3D(maskData, size3d, 1, 1, 1);
            float[] mark = boundary3D(markerData, size3d, 1, 1, 1);

            int mask_length = mask.Length;
            int width_ext = size3d[0] + 2;
            int wh_ext = (size3d[0] + 2) * (size3d[1] + 2);
            // Index offsets in the padded volume for ±z, ±y and ±x. The four-entry set without z
            // is used when the padded slice size is zero.
            int[] pic_neigh;
            if (wh_ext != 0)
            {
                pic_neigh = new int[] {
                    -wh_ext,
                    -(width_ext),
                    -1, 1,
                    (width_ext),
                    (wh_ext)
                };
            }
            else
            {
                pic_neigh = new int[] { 
                    -(width_ext), 
                    -1, 1,
                    (width_ext),
                };
            }

            // initialization
            for (i = 0; i < mark.Length; i++)
            {
                if (mark[i] > r_max)
                {
                    r_max = mark[i];
                }
            }
            // The highest integer marker level fixes how many level lists exist.
            adr_h = (int)r_max;

            // tu holds adr_h list heads, then attr for each voxel, then prev. next addresses the
            // heads at negative indices but shares memory with attr, so next[p] for p ≥ 0 is
            // attr[p]. next[-L] is the first voxel at level L, and a negative value means the list
            // is empty or ended.
            int[] tu = new int[adr_h + mask_length * 2];
            fixed (int* ptr = &tu[0])
            {
                int* attr = ptr + adr_h;
                int* prev = attr + mask_length;
                int* next = attr;
                for (i = -adr_h; i < 0; i++)
                    next[i] = i;

                // Each voxel is pushed at the front of its level's list. prev links toward the
                // back, and attr links back to the predecessor, either a voxel or the negative
                // head, so a voxel can be unlinked in constant time.
                for (p = mask_length - 1; p >= 0; p--)
                {
                    if ((int)mark[p] > 0)
                    {
                        pp = -(int)(mark[p]);
                        attr[p] = pp;
                        prev[p] = next[pp];
                        next[pp] = p;
                        if (prev[p] >= 0)
                        {
                            attr[prev[p]] = p;
                        }
                    }
                }

                // run
                int count2 = 0;
                // Levels run from highest (h = -adr_h) down to 1. A voxel added at the current
                // level is picked up by the same while loop, and one added at a lower level is
                // picked up later.
                for (h = -adr_h; h < 0; h++)
                {
                    pp = next[h];
                    while (pp >= 0)
                    {
                        ++count2;
                        // Pops the front voxel, and attr[pp] = h records the level at which it was
                        // processed.
                        next[h] = prev[pp];
                        attr[pp] = h;
                        for (k = 0; k < pic_neigh.Length; k++)
                        {
                            p = pp + pic_neigh[k];

                            tmp3 = (int)mark[p];
                            // The value offered to the neighbour is min(mark at pp, mask at p). It
                            // never exceeds the current level, so the list that receives it is
                            // either the current one or a later one.
                            r_max = mark[pp];
                            if (r_max > mask[p])
                            {
                                r_max = mask[p];
                            }
                            level = (int)r_max;
                            // A voxel already processed has an integer mark at least as high as
                            // the current level, so it never passes this test again.
                            if (tmp3 < level)
                            {
                                // A nonzero integer mark means the neighbour is already in a list,
                                // so it is unlinked first through its attr predecessor.
                                if (tmp3 != 0)
                                { /* suppress from old list */
                                    if (attr[p] < 0)
                                        next[attr[p]] = prev[p];
                                    else
                                        prev[attr[p]] = prev[p];
                                    if (prev[p] >= 0)
                                        attr[prev[p]] = attr[p];
                                }
                                mark[p] = r_max; /* restore the object */
                                attr[p] = -level; /* include into new list */
                                prev[p] = next[-level];
                                next[-level] = p;
                                if (prev[p] >= 0)
                                    attr[prev[p]] = p;
                            }
                        }
                        pp = next[h];
                    }
                }
                // Writes the number of pops to the console.
                Console.WriteLine("count2 = " + count2);
            } // pointer declaration, work with array via pointers

            // to output image with indent +1 and put zeros to this indent (like a zigzag)
            size3d[0] = width + 2;
            // size3d now describes the padded volume, and radii of -1 strip the border back to
            // width × height × depth.
            size3d[1] = height + 2;
            size3d[2] = depth + 2;
            float[] result = boundary3D(mark, size3d, -1, -1, -1);
            if (output != null)
                Array.Copy(result, output, Math.Min(result.Length, output.Length));
        }
        /// <summary>
        /// Allocates an output as long as maskData and returns it.
        /// </summary>
        public static float[] Reconstruction(float[] maskData, int width, int height, float[] markerData)
        {
            float[] output = new float[maskData.Length];
            Reconstruction(maskData, width, height, markerData, output);
            return output;
        }
        #region Private Methods
        /// <summary>
        /// Pads the volume size[0]×size[1]×size[2] for positive radii, or crops it for negative
        /// radii, by ri, rj and rk voxels on both sides of x, y and z. When padding, the result is
        /// first set to fillVal and the input is copied into its interior. When cropping, the
        /// interior of the input is copied out. All three radii are expected to share a sign,
        /// because the strides below come from whichever volume is the larger.
        /// </summary>
        protected static unsafe float[] boundary3D(
        float[] input, int[] size, int ri, int rj, int rk, float fillVal = 0.0f)
        {
            // (radia == 0) - return original image;
            // (radia -) - resize image as image[] = resized_image[-] (drop elemnts)
            // (radia +) - resize image as resized_image[+] = 1 or 0 (drop element or add it)
            //                                        image[] = image[+] (just add)

            int total_size = (size[0] + 2 * ri) * (size[1] + 2 * rj) * (size[2] + 2 * rk);
            float[] result = new float[total_size];

            // Row and slice lengths of the larger volume: the result when padding, the input when
            // cropping.
            int result_width = size[0] + 2 * Math.Max(ri, 0);
            int result_depht = (size[0] + 2 * Math.Max(ri, 0)) * (size[1] + 2 * Math.Max(rj, 0));

            // Skips at the end of each row and slice: a padded result skips 2·ri columns and 2·rj
            // rows, and a cropped input skips -2·ri and -2·rj.
            int result_dj = Math.Max(2 * rj * (result_width), 0);
            int result_di = Math.Max(2 * ri, 0);

            int input_dj = Math.Max(-2 * rj * result_width, 0);
            int input_di = Math.Max(-2 * ri, 0);

            int input_nk = Math.Min(size[2], size[2] + 2 * rk);
            int input_nj = Math.Min(size[1], size[1] + 2 * rj);
            int input_ni = Math.Min(size[0], size[0] + 2 * ri);

            int k, j, i;

            fixed (float* resultFix = &result[0], inputFix = &input[0])
            {
                float* resultPtr = resultFix;

                // fill to the destiny structure                
                if (ri > 0 || rj > 0 || rk > 0)
                {
                    for (i = 0; i < result.Length; i++)
                    {
                        *resultPtr = fillVal;
                        resultPtr++;
                    }
                }

                // pixel pointers                
                resultPtr = resultFix + Math.Max(ri, 0) + Math.Max(rj, 0) * result_width + Math.Max(rk, 0) * result_depht;
                // For a 2×2×1 volume padded by 1, the result is 4×4×3 = 48 floats, and the copy
                // starts at 1 + 1·4 + 1·16 = 21.
                float* inputPtr = inputFix + Math.Max(-ri, 0) + Math.Max(-rj, 0) * result_width + Math.Max(-rk, 0) * result_depht;

                // the useful part of the voloume upload
                for (k = 0; k < input_nk; k++)
                {
                    for (j = 0; j < input_nj; j++)
                    {
                        for (i = 0; i < input_ni; i++)
                        {
                            *resultPtr = *inputPtr;
                            inputPtr++;
                            resultPtr++;
                        }
                        resultPtr = resultPtr + result_di;
                        inputPtr = inputPtr + input_di;
                    }
                    resultPtr = resultPtr + result_dj;
                    inputPtr = inputPtr + input_dj;
                }
            }

            return result;
        }
        #endregion
    }
}
