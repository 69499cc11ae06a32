/*
 * Provides 2D image operations on row-major float data held in Image3DStub: grey dilation and
 * erosion, grey reconstruction driven by intensity buckets, binary reconstruction built on
 * connected-component labelling, and separable Gaussian smoothing. Dilation, Erosion and
 * Convolution2 share one scheme: for each non-zero kernel weight they sweep the whole image once
 * with pointers shifted by that weight's offset, instead of visiting the kernel at every pixel.
 * boundary3D (constant fill, or cropping for negative widths) and boundary3DMirror (reflection)
 * pad images, and Convolution2 and the array-returning Reconstruction index into those enlarged
 * buffers.
 */
using System;
using im3light;

namespace mylib.im3
{
    public class MathMorphoDradetix
    {
        public const int DONT_CARE = 0;

        public MathMorphoDradetix()
        {
        }

        /// <summary>
        /// Grey dilation: each output pixel is the maximum of the input at itself and at every
        /// offset whose element weight is non-zero; offsets falling outside the image are ignored,
        /// not padded. The element is not mirrored: the weight at row j + halfHeight, column k +
        /// halfWidth pulls the input at (row + j, column + k). Because the output starts as a copy
        /// of the input, the centre always counts even when its weight is zero.
        /// </summary>
        public static unsafe Image3DStub Dilation(Image3DStub inputImage, Image3DStub strel)
        {
            // strel.Data is read as Width × Height weights in row-major order.
            if (strel.Width % 2 != 1 || strel.Height % 2 != 1)
            {
                throw new ArgumentException("Structural element width and height must be odd");
            }

            Image3DStub outputImage = new Image3DStub(inputImage.Width, inputImage.Height, 0, 0);

            int w = inputImage.Width;
            int h = inputImage.Height;
            int rowOffset = w;

            int startRow;
            int endRow;
            int startCol;
            int endCol;

            int halfHeight = strel.Height / 2;
            int halfWidth = strel.Width / 2;

            int boundedCols;

            float[] kernel = strel.Data;
            float[] outputData = outputImage.Data;

            int cnt = 0;

            // Taking &Data[0] needs at least one pixel; the copy loop runs over outputData.Length,
            // so input Data must be at least that long.
            fixed (float* output = &outputData[0], input = &inputImage.Data[0])
            {
                float* pres = output;
                float* pimg = input;

                //memcpy
                for (int b = 0; b < outputData.Length; b++, pres++, pimg++)
                {
                    *pres = *pimg;
                }

                // cnt follows (j, k) in row-major order and is advanced in the inner loop's
                // iterator, so it stays in step when a zero weight is skipped with continue.
                for (int j = -halfHeight; j < halfHeight + 1; j++)
                {
                    // Keeps jj + j inside [0, h): for h = 4 and j = 1 output rows 0..2 read input
                    // rows 1..3; for j = -1 rows 1..3 read rows 0..2.
                    startRow = Math.Max(-j, 0);
                    endRow = Math.Min(h - j, h);

                    for (int k = -halfWidth; k < halfWidth + 1; k++, cnt++)
                    {
                        startCol = Math.Max(-k, 0);
                        endCol = Math.Min(w - k, w);

                        // After a row both pointers sit at endCol; adding the skipped count moves
                        // them to startCol of the next row. With w = 5 and k = 1, startCol = 0,
                        // endCol = 4, boundedCols = 1.
                        boundedCols = startCol + w - endCol;

                        if(kernel[cnt] == 0.0)
                        {
                            continue;
                        }

                        pres = output + startRow * rowOffset + startCol;
                        pimg = input + (startRow + j) * rowOffset + (startCol + k);

                        for (int jj = startRow; jj < endRow; jj++)
                        {
                            for (int kk = startCol; kk < endCol; kk++)
                            {
                                if (*pres < *pimg)
                                {
                                    *pres = *pimg;
                                }
                                pimg++;
                                pres++;
                            }

                            pres += boundedCols;
                            pimg += boundedCols;
                        }
                    }
                }
            }

            return outputImage;
        }


        /// <summary>
        /// Same sweep as Dilation keeping the minimum: each output pixel is the smallest input
        /// value among itself and the in-image offsets with non-zero weight, so border pixels
        /// simply see fewer neighbours.
        /// </summary>
        public static unsafe Image3DStub Erosion(Image3DStub inputImage, Image3DStub strel)
        {
            if (strel.Width % 2 != 1 || strel.Height % 2 != 1)
            {
                throw new ArgumentException("Structural element width and height must be odd");
            }

            Image3DStub outputImage = new Image3DStub(inputImage.Width, inputImage.Height, 0, 0);

            int w = inputImage.Width;
            int h = inputImage.Height;
            int rowOffset = w;

            int startRow;
            int endRow;
            int startCol;
            int endCol;

            int halfHeight = strel.Height / 2;
            int halfWidth = strel.Width / 2;

            int boundedCols;

            float[] kernel = strel.Data;
            float[] outputData = outputImage.Data;

            int cnt = 0;

            fixed (float* output = &outputData[0], input = &inputImage.Data[0])
            {
                float* pres = output;
                float* pimg = input;

                //memcpy
                for (int b = 0; b < outputData.Length; b++, pres++, pimg++)
                {
                    *pres = *pimg;
                }

                for (int j = -halfHeight; j < halfHeight + 1; j++)
                {
                    startRow = Math.Max(-j, 0);
                    endRow = Math.Min(h - j, h);

                    for (int k = -halfWidth; k < halfWidth + 1; k++, cnt++)
                    {
                        startCol = Math.Max(-k, 0);
                        endCol = Math.Min(w - k, w);

                        boundedCols = startCol + w - endCol;

                        if (kernel[cnt] == 0.0)
                        {
                            continue;
                        }

                        pres = output + startRow * rowOffset + startCol;
                        pimg = input + (startRow + j) * rowOffset + (startCol + k);

                        for (int jj = startRow; jj < endRow; jj++)
                        {
                            for (int kk = startCol; kk < endCol; kk++)
                            {
                                if (*pres > *pimg)
                                {
                                    *pres = *pimg;
                                }

                                pimg++;
                                pres++;
                            }

                            pres += boundedCols;
                            pimg += boundedCols;
                        }

                    }
                }
            }

            return outputImage;
        }

        /* Main operation of morphological reconstruction. This is optimized
         * for images with large areas of the same intensity.
         */

        public static unsafe float[] Reconstruction(Image3DStub maskImg, Image3DStub markerImg)
        {
            // Grey reconstruction by dilation on one plane: marker values spread to 4-connected
            // neighbours, each step capped by the mask, and the w × h result is returned. Pixels
            // are handled from the highest integer intensity down, so a pixel is final once its
            // bucket is drained. Values are bucketed by integer part and expected to be
            // non-negative; a marker value below 1 never starts a propagation.
            int i, j, k;
            int w = maskImg.Width;
            int h = maskImg.Height;
            int neighbor, neighborIntensity;
            int current;
            int maxIntensity = 0;
            float K;
            float markerImgMax = 0.0f;

            int[] dims = { w, h, 1 };
            // A one-pixel ring of zeros lets each queued pixel add a neighbour offset without
            // bounds checks; the ring is never queued, since min with its mask of 0 gives 0, which
            // is not above its own 0.
            float[] listPadded = boundary3D(maskImg.Data, dims, 1, 1, 0);
            float[] resImgPadded = boundary3D(markerImg.Data, dims, 1, 1, 0);

            int listPaddedSize = listPadded.Length;

            // Strides of the padded buffer: ±1 along a row, ±lineSize between rows, ±sliceSize
            // between planes.
            int lineSize = dims[0] + 2; //include padding size
            int sliceSize = (dims[0] + 2) * (dims[1] + 2);

            int[] neighbors;

            if(dims[2] > 1)
            {
                 neighbors = new int[] 
                { 
                    -sliceSize, 
                    -lineSize, 
                    -1, 1, 
                    lineSize, 
                    sliceSize 
                };
            }
            else
            {
                // Four face neighbours in the plane, as dims[2] is 1.
                neighbors = new int[] 
                { 
                    -lineSize,
                    -1, 1,
                    lineSize, 
                };
            }

            // markerImgMax starts at 0, so a marker with nothing above 0 gives maxIntensity 0 and
            // no buckets.
            for (i = 0; i < resImgPadded.Length; ++i)
            {
                if (resImgPadded[i] > markerImgMax)
                {
                    markerImgMax = resImgPadded[i];
                }
            }

            /*conversion of maxIntensity into an integer*/
            maxIntensity = (int)markerImgMax;

            /*
            * We will use two queues, indexed by intensity value. For 8 bit images
            * these corresponds to 256 different intensity values. This could also be used for 16 bit
            * images but would require 65536 different entries on the array. For 16 bit
            * or signed intensity values we simply reduce the number of entries on
            * the queue by storing less info on each entry and using the initial image
            * value to determine which location we are at any given moment.
            */
            int[] queue = new int[maxIntensity + listPaddedSize * 2];

            // queue is split by pointers: this_pixel[-v] (queueHead[-maxIntensity..-1]) holds the
            // first pixel of bucket v, queueHead[0..N-1] each pixel's back link and
            // queueNextElement[0..N-1] its forward link, N being the padded length. A negative
            // link means no pixel; a back link of -v says the pixel heads bucket v. Double links
            // let a pixel be removed from mid-list when its value rises.
            fixed (int* tqueue = &queue[0])
            {

                int* queueHead = tqueue + maxIntensity;
                int* queueNextElement = queueHead + listPaddedSize;

                int* this_pixel = queueHead;

                /* Initialization of the two queues.
                */

                // Each intensity slot of the indices part starts out holding its own (negative) index
                for (j = -maxIntensity; j < 0; ++j)
                {
                    // An empty bucket holds its own negative slot index, which reads as
                    // end-of-list.
                    this_pixel[j] = j;
                }

                // Enqueue all initialized pixels after the end of the indices part
                for (k = listPaddedSize - 1; k >= 0; --k)
                {
                    // Each pixel with a positive integer marker is pushed to the front of its
                    // bucket; scanning downward leaves buckets in ascending index order, so pixels
                    // 12 then 7 of value 3 read 7, 12.
                    if ((int)resImgPadded[k] > 0)
                    {
                        current = -(int)resImgPadded[k]; //* negate this to read it as the start of the list

                        queueHead[k] = current;

                        queueNextElement[k] = this_pixel[current];

                        this_pixel[current] = k;

                        if (queueNextElement[k] >= 0)
                        {
                            queueHead[queueNextElement[k]] = k;
                        }
                    }
                }

                int queue_sum = 0;
                /* Main propagation loop
                */
                for (j = -maxIntensity; j < 0; ++j)
                {
                    // Buckets drain from maxIntensity down to 1. The head is re-read after each
                    // pixel because neighbours raised to exactly this level are pushed onto this
                    // same bucket and must be handled before moving lower.
                    current = this_pixel[j];
                    while (current >= 0)
                    {
                        ++queue_sum;

                        /* Remove this pixel from the queue */
                        this_pixel[j] = queueNextElement[current];
                        queueHead[current] = j;

                        /* Look at all of the face neighbors.
                         */
                        for (int kk = 0; kk < neighbors.Length; ++kk)
                        {
                            i = current + neighbors[kk];

                            neighborIntensity = (int)resImgPadded[i];
                            // Candidate value: the current value capped by the neighbour's mask.
                            // Current 7, mask 5, neighbour 2 gives K = 5, so the neighbour rises
                            // to 5 and moves to bucket 5.
                            K = resImgPadded[current] < listPadded[i] ? resImgPadded[current] : listPadded[i];
                            k = (int)K;

                            // Compared on integer parts, so 4.2 raised towards 4.8 is not
                            // propagated.
                            if (neighborIntensity < k)
                            {
                                // A non-zero neighbour still sits in bucket neighborIntensity,
                                // which is below the current level and not yet drained; it is
                                // unlinked through the bucket slot if it is the head, else through
                                // its predecessor.
                                if (neighborIntensity != 0)
                                {
                                    if (queueHead[i] < 0)
                                        this_pixel[queueHead[i]] = queueNextElement[i];
                                    else
                                        queueNextElement[queueHead[i]] = queueNextElement[i];

                                    if (queueNextElement[i] >= 0)
                                    {
                                        queueHead[queueNextElement[i]] = queueHead[i];
                                    }
                                }

                                // k is at least 1 here, since it exceeds a non-negative
                                // neighborIntensity, so -k names a valid bucket.
                                resImgPadded[i] = K;

                                queueHead[i] = -k;
                                queueNextElement[i] = this_pixel[-k];
                                this_pixel[-k] = i;

                                if (queueNextElement[i] >= 0)
                                {
                                    queueHead[queueNextElement[i]] = i;
                                }
                            }
                        }

                        current = this_pixel[j];
                    }
                }
            }

            // Negative widths make boundary3D drop one column and row from each side of the (w +
            // 2) × (h + 2) buffer; only dims[0] and dims[1] are read.
            dims[0] = w + 2;
            dims[1] = h + 2;
            dims[2] = 3;

            resImgPadded = boundary3D(resImgPadded, dims, -1, -1, -1);

            return resImgPadded;
        }

        

        /// <summary>
        /// Binary reconstruction: every connected component of non-zero input pixels, as labelled
        /// by Labelling, that contains a pixel where markers is also non-zero becomes 1; all else
        /// becomes 0. outputImage serves first as the label buffer, then holds the result; markers
        /// must be at least as long as it.
        /// </summary>
        public static void Reconstruction(Image3DStub inputImage, Image3DStub markers, Image3DStub outputImage)
        {
            Labelling(inputImage, outputImage);

            float max = Statistics.Max(outputImage.Data);

            // Labels run 1..max after Labelling, so max + 1 flags cover them; flag 0 stays 0.
            float[] pass = new float[(int)max + 1];

            for (int i = 0; i < outputImage.Data.Length; i++)
            {
                if (markers.Data[i] != 0 && inputImage.Data[i] != 0)
                {
                    pass[(int)outputImage.Data[i]] = 1;
                }
            }

            for (int i = 0; i < outputImage.Data.Length; i++)
            {
                outputImage.Data[i] = inputImage.Data[i] != 0 ? pass[(int)outputImage.Data[i]] : 0.0f;
            }
        }

        /// <summary>
        /// Two-pass labelling with a union-find array: the first raster pass gives each non-zero
        /// pixel a provisional label from neighbours and records which labels meet, then every
        /// label is resolved to its root, then roots are renumbered 1, 2, 3 in order of first
        /// appearance. Only entries 0 to 3 of the getWindow result are consulted, -1 meaning
        /// outside the image; their labels are read from outputImage, so those positions must
        /// precede the pixel in scan order.
        /// </summary>
        public static void Labelling(Image3DStub inputImage, Image3DStub outputImage)
        {
            float[] ss = inputImage.Data;
            float[] ss3 = outputImage.Data;

            int w = inputImage.Width;
            int h = inputImage.Height;

            // set is the parent array indexed by label, each label starting as its own root; prev
            // maps a root to its final number, 0 meaning not yet numbered.
            float[] set = new float[ss.Length];
            float[] prev = new float[ss.Length];

            float curIdx = 0;

            NeighboorIndexes ni = new NeighboorIndexes(inputImage, 3, 3);

            Neighborhood neighbor = new Neighborhood();

            for (int s = 0; s < set.Length; s++)
            {
                set[s] = s;
                prev[s] = 0;
            }

            for (int i = 0; i < ss.Length; i++)
            {
                if (ss[i] == 0.0f)
                {
                    continue;
                }

                float[] pixs = new float[9];
                int[] indexes;

                indexes = ni.getWindow(i);

                for (int j = 0; j < pixs.Length; j++)
                {
                    pixs[j] = indexes[j] != -1 ? ss[indexes[j]] : float.NaN;
                }

                // No non-zero consulted neighbour: start a new label. Labels begin at 1 so 0 can
                // mean background.
                if ((float.IsNaN(pixs[0]) || pixs[0] == 0.0f) && (float.IsNaN(pixs[1]) || pixs[1] == 0.0f) &&
                    (float.IsNaN(pixs[2]) || pixs[2] == 0.0f) && (float.IsNaN(pixs[3]) || pixs[3] == 0.0f))
                {
                    curIdx = curIdx + 1;
                    ss3[i] = curIdx;
                    continue;
                }

                indexes = ni.getWindow(i);

                for (int j = 0; j < pixs.Length; j++)
                {
                    pixs[j] = indexes[j] != -1 ? ss3[indexes[j]] : float.NaN;
                }

                // eq stays true only when every in-image consulted neighbour has one shared
                // non-zero label; a zero label, before or after the first label found, makes it
                // false. Background entries of outputImage are not written in this pass, so they
                // must be 0 on entry.
                bool eq = true;
                float v = Single.MaxValue;

                for (int j = 0; j < 4; j++)
                {
                    if (!float.IsNaN(pixs[j]))
                    {
                        if (v == Single.MaxValue && pixs[j] != 0.0f)
                        {
                            v = pixs[j];
                        }
                        else
                        {
                            eq = eq && pixs[j] == v;
                        }
                    }
                }

                if (eq)
                {
                    ss3[i] = v;
                }
                else
                {
                    // Take the smallest positive neighbour label (v already holds the first found)
                    // and give the pixel that label's parent.
                    for (int j = 0; j < 4; j++)
                    {
                        if (indexes[j] != -1)
                        {
                            v = (ss3[indexes[j]] > 0.0 && ss3[indexes[j]] < v) ? ss3[indexes[j]] : v;
                        }
                    }

                    float idx = set[(int)v];
                    ss3[i] = idx;

                    // For each labelled neighbour whose parent differs from idx's parent, walk to
                    // its root pointing each visited label at idx's parent, then attach the root
                    // too. Example: set[4] = 2, set[2] = 2 and idx's parent 1 give set[4] = 1,
                    // then set[2] = 1.
                    for (int j = 0; j < 4; j++) //grab root
                    {
                        if (indexes[j] != -1 && ss3[indexes[j]] != 0.0)
                        {
                            float v3 = ss3[indexes[j]];
                            if (set[(int)v3] != set[(int)idx])
                            {
                                while (set[(int)v3] != v3) //path comp
                                {
                                    float o = v3;
                                    v3 = set[(int)v3];
                                    set[(int)o] = set[(int)idx];
                                }

                                set[(int)v3] = set[(int)idx];
                            }
                        }
                    }
                }
            }

            // Flatten every chain so one lookup gives the root.
            for (int x = 0; x < set.Length; x++)
            {
                float z;
                for (z = x; set[(int)z] != z; z = set[(int)z])
                {
                    continue;
                }

                set[x] = z;
            }

            for (int x = 0; x < ss3.Length; x++)
            {
                ss3[x] = ss[x] != 0.0f ? set[(int)ss3[x]] : 0.0f;
            }

            /*
               relabel
            */

            curIdx = 0.0f;

            // Renumber roots in order of first appearance: roots 5, 2, 5 become 1, 2, 1.
            for (int x = 0; x < ss3.Length; x++)
            {
                if (ss3[x] != 0.0f)
                {
                    if (prev[(int)ss3[x]] == 0.0f)
                    {
                        curIdx = curIdx + 1;
                        prev[(int)ss3[x]] = curIdx;
                    }

                    ss3[x] = prev[(int)ss3[x]];
                }
            }
        }

        //====================================================================================

        public float[] GaussConvBox(float[] img, int width, int height, float[] sigma)
        {
            // Smooths a flat width × height array with zero borders and returns the result data.
            String borderCond = "zero";

            Image3DStub inputImage = new Image3DStub(img, width, height);

            Image3DStub outputImage = GaussConvBox(inputImage, sigma, borderCond);

            return outputImage.Data;
        }

        /// <summary>
        /// Same smoothing for a jagged array, handed back through Conversion.ToMatrix with the
        /// output height.
        /// </summary>
        public static float[][] GaussConvBox(float[][] img, float[] sigma)
        {
            String borderCond = "zero";

            Image3DStub inputImage = new Image3DStub(img);

            Image3DStub outputImage = GaussConvBox(inputImage, sigma, borderCond);

            return Conversion.ToMatrix(outputImage.Data, outputImage.Height);
        }

        /// <summary>
        /// Separable smoothing: sigma[0] drives a horizontal pass with a one-row kernel, sigma[1]
        /// if present a vertical pass with a one-column kernel, and a non-positive sigma skips its
        /// pass. The size handed to MakeGaussianKernel is ceil(3σ), so σ = 1.2 gives 4. sigma needs
        /// at least one entry.
        /// </summary>
        public static Image3DStub GaussConvBox(Image3DStub img, float[] sigma, string borderCond)
        {
            int S = sigma.Length;

            int w = img.Width;
            int h = img.Height;

            int[] filtSz = new int[S];

            for (int i = 0; i < S; i++)
            {
                filtSz[i] = (int)Math.Ceiling(3 * sigma[i]);
            }

            Image3DStub dimg, F, FT;

            if (sigma[0] > 0)
            {
                float[] gaus = IM3Utils.MakeGaussianKernel(filtSz[0], sigma[0]);

                F = new Image3DStub(gaus, gaus.Length, 1);

                dimg = Convolution2(img, F, borderCond);
            }
            else
            {
                dimg = new Image3DStub(img.Data, img.Width, img.Height);
            }

            if (sigma.Length >= 2 && sigma[1] > 0)
            {
                float[] gaus = IM3Utils.MakeGaussianKernel(filtSz[1], sigma[1]);

                FT = new Image3DStub(gaus, 1, gaus.Length);

                dimg = Convolution2(dimg, FT, borderCond);
            }

            return dimg;
        }


        /// <summary>
        /// Correlation (weights not flipped, which changes nothing for symmetric kernels): the
        /// input is padded by half the kernel size on each side, zero-filled unless borderCond is
        /// "mirror" in any letter case, and the output keeps the input size.
        /// </summary>
        public static unsafe Image3DStub Convolution2(Image3DStub inputImage, Image3DStub kernel, string borderCond)
        {
            Image3DStub outputImage = new Image3DStub(inputImage.Width, inputImage.Height, 0, 0);

            int w = inputImage.Width;
            int h = inputImage.Height;

            int sH = kernel.Height / 2;
            int sW = kernel.Width / 2;

            float valor;

            float[] kernelData = kernel.Data;
            float[] res2 = outputImage.Data;

            int[] size = { inputImage.Width, inputImage.Height };

            int mappingIdx = 0;

            borderCond = borderCond.ToLower();

            float[] boundar;
            
            switch (borderCond)
            {
                case "mirror":
                    boundar = boundary3DMirror(inputImage.Data, size, sW, sH);
                    break;
                default:
                    boundar = boundary3D(inputImage.Data, size, sW, sH);
                    break;
            }

            int[] pad_size = { inputImage.Width + 2 * sW, inputImage.Height + 2 * sH };

            int[] idxs = new int[kernelData.Length];

            for (int y = 0; y < kernel.Height; y++)
            {
                for (int x = 0; x < kernel.Width; x++)
                {
                    // Offset of entry (x, y) from the centre in the padded buffer: a 3 × 3 kernel
                    // and w = 4 give padded width 6, so entry (0, 0) maps to -1 - 6 = -7.
                    idxs[mappingIdx] = x - sW + (y - sH) * pad_size[0];
                    mappingIdx++;
                }
            }

            fixed (float* tres = &res2[0], pimage = &boundar[0])
            {
                float* pres =  tres; //result buffer
                float* pimg = pimage; //image data pointer 

                float* tbuffer = pimage;
                float* buffer; //moveable buffer

                //clear the result buffer
                for (int i = 0; i < res2.Length; ++i, ++pres)
                {
                    *pres = 0;
                }

                // Padded row sH, column sW holds original pixel (0, 0).
                tbuffer = pimage + sH * pad_size[0] + sW; //move buffer to origin

                for (int k = 0; k < kernelData.Length; k++)
                {
                    pres = tres;
                    buffer = tbuffer + idxs[k];
                    valor = kernelData[k];
                    
                    if (valor == 0.0)
                    {
                        continue;
                    }

                    for (int i = 0; i < h; ++i)
                    {
                        for (int j = 0; j < w; ++j)
                        {
                            *pres += *buffer * valor;
                            ++buffer;
                            ++pres;
                        }

                        // Skips the 2·sW padding columns to the same column on the next row.
                        buffer += pad_size[0] - w;
                    }
                }
            }

            return outputImage;
        }

        /// <summary>
        /// Pads a size[0] × size[1] image by ri columns per side and rj rows top and bottom,
        /// reflecting with the edge pixel repeated: with w = 5 and ri = 2 the left margin gets
        /// columns 1, 0 and the right margin 4, 3. ri must not exceed the width nor rj the height,
        /// or reads leave the input.
        /// </summary>
        public static unsafe float[] boundary3DMirror(float[] input, int[] size, int ri, int rj)
        {

            int[] newSize = { size[0] + 2 * ri, size[1] + 2 * rj };

            int newLength = newSize[0] * newSize[1];

            float[] output = new float[newLength];

            int newStride1 = size[0] + 2 * ri, newStride2 = size[0], oldStride3 = size[1], rowSkip = 2 * ri;

            fixed (float* pres = &output[0], pimg = &input[0])
            {
                float* tempoutput = pres;
                float* tempinput = pimg;

                tempoutput = pres + ri + rj * newStride1;

                for (int k = 0; k < oldStride3; k++)
                {
                    for (int i = 0; i < newStride2; i++, tempoutput++, tempinput++)
                    {
                        *tempoutput = *tempinput;
                    }

                    tempoutput += rowSkip;
                }

                if (ri > 0)
                {
                    rowSkip = size[0] + ri;
                    int oldStride1 = size[0] + ri;

                    tempoutput = pres + rj * newStride1;
                    tempinput = pimg + (ri - 1);

                    int lrFill1 = size[0] + ri;
                    int lrFill2 = size[0] - ri;

                    // Output column i takes input column ri - 1 - i, and column w + ri + i takes w
                    // - 1 - i; tempinput walks backwards to one before the row start, and adding w
                    // + ri reaches column ri - 1 of the next row.
                    for (int k = 0; k < oldStride3; k++)
                    {
                        for (int i = 0; i < ri; i++, tempoutput++, tempinput--)
                        {
                            *tempoutput = *tempinput;
                            tempoutput[lrFill1] = tempinput[lrFill2];
                        }

                        tempoutput += rowSkip;
                        tempinput += oldStride1;
                    }
                }

                if (rj > 0)
                {
                    rowSkip = 2 * ri;
                    int oldStride1 = size[0];

                    tempoutput = pres + ri;
                    tempinput = pimg + (rj - 1) * oldStride1;

                    int tbFill1 = (size[1] + rj) * newStride1;
                    int tbFill2 = (size[1] - rj) * oldStride1;

                    // Top row k takes input row rj - 1 - k and bottom row h + rj + k takes h - 1 -
                    // k; only the w central columns of these rows are written. tempinput steps
                    // back two rows since the inner loop advanced it one.
                    for (int k = 0; k < rj; k++)
                    {
                        for (int i = 0; i < newStride2; i++, tempoutput++, tempinput++)
                        {
                            *tempoutput = *tempinput;
                            tempoutput[tbFill1] = tempinput[tbFill2];
                        }

                        tempoutput += rowSkip;
                        tempinput -= 2 * oldStride1;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Copies a size[0] × size[1] image into a frame grown by ri columns per side and rj rows
        /// top and bottom, margins set to fillVal; negative widths crop instead. w = 3, h = 2, ri =
        /// rj = 1 gives a 5 × 4 output with the image at rows 1-2, columns 1-3; ri = rj = -1 on
        /// that 5 × 4 returns its 3 × 2 interior.
        /// </summary>
        public static unsafe float[] boundary3D(float[] input, int[] size, int ri, int rj, float fillVal)
        { 
            int[] newSize = { size[0] + 2 * ri, size[1] + 2 * rj };

            int newLength = newSize[0] * newSize[1];

            float[] output = new float[newLength];

            // For ri ≤ 0 newStride1 is the input width, used to find the first kept pixel; for ri
            // > 0 it is the output width.
            int newStride1 = size[0] + 2 * Math.Max(ri, 0), 
                newStride2 = size[0], newStride3 = Math.Max(ri, 0), 
                oldStride3 = size[1], newStride4 = Math.Max(rj, 0),
                newStride5 = Math.Max(2 * rj * newStride1, 0), 
                newStride6 = Math.Max(2 * ri, 0), newStride7 = Math.Max(-2 * rj * newStride1, 0), newStride8 = Math.Max(-2 * ri, 0);

            int endRow = Math.Min(size[1], size[1] + 2 * rj), 
                endCol = Math.Min(size[0], size[0] + 2 * ri), startRow = 0, startCol = 0;

            fixed (float* pres = &output[0], pimg = &input[0])
            {
                float* tempoutput = pres;

                // Without positive widths the copy loop writes every output cell, so no fill is
                // needed.
                if (ri > 0 || rj > 0)
                {
                    for (int i = 0; i < newLength; i++)
                    {
                        *tempoutput = fillVal;
                        tempoutput++;
                    }
                }

                tempoutput = pres + Math.Max(ri, 0) + Math.Max(rj, 0) * newStride1;
                float* tempinput = pimg + Math.Max(-ri, 0) + Math.Max(-rj, 0) * newStride1;

                for (int j = startRow; j < endRow; j++)
                {
                    for (int i = startCol; i < endCol; i++, tempinput++, tempoutput++)
                    {
                        *tempoutput = *tempinput;
                    }

                    // Padding skips 2·ri output columns per row, cropping skips 2·|ri| input
                    // columns; one of the two is 0.
                    tempoutput += newStride6;
                    tempinput += newStride8;
                }
            }

            return output;
        }

        public static float[] boundary3D(float[] input, int[] size, int ri, int rj)
        {
            float fillVal = 0.0f;
            return boundary3D(input, size, ri, rj, fillVal);
        }

    }

}
