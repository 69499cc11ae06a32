/*
 * Provides grayscale dilation and erosion with a flat structuring element, plus separable Gaussian
 * blurring, all on row-major Image3DStub images. GaussConvBox builds a one-row and a one-column
 * kernel and runs Convolution2 once per axis. Convolution2 first pads the input with
 * boundary3DMirror or boundary3D so that every kernel tap reads a valid padded pixel, then adds
 * one scaled, shifted copy of the padded image per tap. The morphology routines and the
 * convolution loop walk raw pointers inside fixed blocks, so images must be non-empty and their
 * sizes must match their arrays.
 */
using System;

namespace im3light
{
    public class MathMorphoDradetix
    {
        /// <summary>
        /// Convolution2 recognizes these border names after lowercasing; any string other than
        /// mirror gets zero padding.
        /// </summary>
        public const string MIRROR_BOUNDARY_CONDITION = "mirror";
        public const string ZERO_BOUNDARY_CONDITION = "zero";
        public const int DONT_CARE = 0;

        /// <summary>
        /// Each output pixel is the maximum of the input over the positions where the structuring
        /// element is nonzero; the element's values act only as on/off. The output starts as a copy
        /// of the input, so a pixel's own value always takes part, even when the element's centre
        /// is 0.
        /// </summary>
        public static Image3DStub Dilation(Image3DStub inputImage, Image3DStub strel)
        {
            // strel width and height must be odd
            if ((strel.Width % 2) != 1 || (strel.Height % 2) != 1)
                throw new System.ArgumentException("Structural element width and height must be odd");

            Image3DStub outputImage = new Image3DStub(inputImage.Width, inputImage.Height);

            int width = inputImage.Width;
            int height = inputImage.Height;
            
            // for speed improvement, use unsafe

            int area = width * height;
            int rowOffset = width;
            int startRow, endRow, boundedRows;
            int startCol, endCol, boundedCols;
            int halfStrelHeight = strel.Height / 2;
            int halfStrelWidth = strel.Width / 2;
            float[] strelData = strel.Data;
            float[] outputData = outputImage.Data;
            int idx = 0;
            
            // copy the first image
            unsafe
            {
                fixed (float* output = &outputData[0], input = &inputImage.Data[0])
                {
                    float* o = output, i = input;
                    for (int k = 0; k < outputData.Length; k++)
                    {
                        *o++ = *i++;
                    }

                    // dilation
                    for (int sRowOffset = -halfStrelHeight; sRowOffset < halfStrelHeight + 1; sRowOffset++)
                    {
                        // startRow..endRow are the output rows whose neighbour sRowOffset rows
                        // away lies inside the image: offset −2 gives rows 2..height−1, and +2
                        // gives rows 0..height−3.
                        startRow = Math.Max(-sRowOffset, 0);
                        endRow = Math.Min(height - sRowOffset, height);
                        boundedRows = (startRow + height - endRow);

                        // idx walks the element row-major in step with the offsets. It is in the
                        // for-increment, so the continue below still advances it.
                        for (int sColOffset = -halfStrelWidth; sColOffset < halfStrelWidth + 1; sColOffset++, idx++)
                        {
                            startCol = Math.Max(-sColOffset, 0);
                            endCol = Math.Min(width - sColOffset, width);
                            // Columns skipped per row: with width 10 and column offset 2, eight
                            // pixels are compared and the pointers then jump 2 to reach the next
                            // row.
                            boundedCols = (startCol + width - endCol);

                            if (strelData[idx] == 0.0f)
                                continue;

                            o = output + (startRow * rowOffset + startCol);
                            // The pointers start at output (startRow, startCol) and at the input
                            // pixel shifted by the current offset, so output(x, y) is compared
                            // with input(x + sColOffset, y + sRowOffset).
                            i = input + ((startRow + sRowOffset) * rowOffset + (startCol + sColOffset));

                            for (int row = startRow; row < endRow; row++, o += boundedCols, i += boundedCols)
                            {
                                for (int col = startCol; col < endCol; col++)
                                {
                                    if (*o < *i)
                                        *o = *i;
                                    i++;
                                    o++;
                                }
                            }
                        }
                    }
                }
            }


            return outputImage;
        }

        /// <summary>
        /// Uses the same traversal as Dilation but keeps the minimum, so each pixel becomes the
        /// smallest input value under the nonzero part of the element, its own value included.
        /// </summary>
        public static Image3DStub Erosion(Image3DStub inputImage, Image3DStub strel)
        {
            // strel width and height must be odd
            if ((strel.Width % 2) != 1 || (strel.Height % 2) != 1)
                throw new System.ArgumentException("Structural element width and height must be odd");

            Image3DStub outputImage = new Image3DStub(inputImage.Width, inputImage.Height);
            
            int width = inputImage.Width;
            int height = inputImage.Height;
            
            // for speed improvement, use unsafe

            int area = width * height;
            int rowOffset = width;
            int startRow, endRow, boundedRows;
            int startCol, endCol, boundedCols;
            int halfStrelHeight = strel.Height / 2;
            int halfStrelWidth = strel.Width / 2;
            float[] strelData = strel.Data;
            float[] outputData = outputImage.Data;
            int idx = 0;

            // copy the first image
            unsafe
            {
                fixed (float* output = &outputData[0], input = &inputImage.Data[0])
                {
                    float* o = output, i = input;
                    for (int k = 0; k < outputData.Length; k++)
                    {
                        *o++ = *i++;
                    }

                    for (int sRowOffset = -halfStrelHeight; sRowOffset < halfStrelHeight + 1; sRowOffset++)
                    {
                        startRow = Math.Max(-sRowOffset, 0);
                        endRow = Math.Min(height - sRowOffset, height);
                        boundedRows = (startRow + height - endRow);

                        for (int sColOffset = -halfStrelWidth; sColOffset < halfStrelWidth + 1; sColOffset++, idx++)
                        {
                            startCol = Math.Max(-sColOffset, 0);
                            endCol = Math.Min(width - sColOffset, width);
                            boundedCols = (startCol + width - endCol);

                            if (strelData[idx] == 0.0f)
                                continue;

                            o = output + (startRow * rowOffset + startCol);
                            i = input + ((startRow + sRowOffset) * rowOffset + (startCol + sColOffset));

                            for (int row = startRow; row < endRow; row++, o += boundedCols, i += boundedCols)
                            {
                                for (int col = startCol; col < endCol; col++)
                                {
                                    if (*o > *i)
                                        *o = *i;
                                    i++;
                                    o++;
                                }
                            }
                        }
                    }
                }
            }


            return outputImage;
        }

        /// <summary>
        /// Instance overload for a flat array; it always uses zero padding and returns the new
        /// output array.
        /// </summary>
        public float[] GaussConvBox(float[] img, int width, int height, float[] sigma)
        {
            string borderCondition = ZERO_BOUNDARY_CONDITION;
            Image3DStub inputImage = new Image3DStub(img, width, height);
            Image3DStub outputImage = MathMorphoDradetix.GaussConvBox(inputImage, sigma, borderCondition);
            return outputImage.Data;
        }

        /// <summary>
        /// Jagged-array overload, also with zero padding; the width comes from the first row.
        /// </summary>
        public static float[][] GaussConvBox(float[][] img, float[] sigma)
        {
            string borderCondition = ZERO_BOUNDARY_CONDITION;
            Image3DStub inputImage = new Image3DStub(img);
            Image3DStub outputImage = MathMorphoDradetix.GaussConvBox(inputImage, sigma, borderCondition);
            return mylib.Conversion.ToMatrix(outputImage.Data, outputImage.Height);
        }

        /// <summary>
        /// Blurs along x with sigma[0] and then along y with sigma[1], each with a kernel of radius
        /// ceil(3·sigma): sigma 4 gives 25 taps and sigma 0.5 gives 5. An axis whose sigma is 0 or
        /// negative is skipped, and a one-element sigma blurs only along x.
        /// </summary>
        public static Image3DStub GaussConvBox(Image3DStub img, float[] sigma, string borderCond)
        {
            int width = img.Width;
            int height = img.Height;
            
            Image3DStub outputImage;

            int n = sigma.Length;
            int[] rad = new int[n];
            for (int i = 0; i < n; i++)
                rad[i] = (int)Math.Ceiling(3 * sigma[i]);

            //
            //  convolution with Gaussian
            //
            float[] krn;
            // apply gaussian filter to the first axis
            if (sigma[0] > 0)
            {
                krn = IM3Utils.MakeGaussianKernel(rad[0], sigma[0]);
                Image3DStub krnImg = new Image3DStub(krn, krn.Length, 1);
                outputImage = MathMorphoDradetix.Convolution2(img, krnImg, borderCond);
            }
            else
            {
                // With no x blur, the result wraps img.Data itself, so if the y blur is skipped
                // too, the returned image shares its array with the input.
                outputImage = new Image3DStub(img.Data, img.Width, img.Height);
            }

            // convolution on the second axis
            if (sigma.Length >= 2)
            {
                if (sigma[1] > 0)
                {
                    krn = IM3Utils.MakeGaussianKernel(rad[1], sigma[1]);
                    // A kernel one pixel wide and krn.Length tall makes Convolution2 pad only rows
                    // and sum vertically.
                    Image3DStub krnImg = new Image3DStub(krn, 1, krn.Length);
                    outputImage = MathMorphoDradetix.Convolution2(outputImage, krnImg, borderCond);
                }
            }

            return outputImage;
        }
        
        /// <summary>
        /// Computes out(x, y) = Σ k(kx, ky)·in(x + kx − rj, y + ky − ri) over the kernel, where ri
        /// and rj are its half height and half width; the kernel is not flipped. Pixels outside the
        /// image come from the padded copy made by the chosen border rule.
        /// </summary>
        public static Image3DStub Convolution2(Image3DStub inputImage, Image3DStub kernel, String borderCond)
        {
            Image3DStub outputImage = new Image3DStub(inputImage.Width, inputImage.Height);

            // read the src and destination images
            int width = inputImage.Width;
            int height = inputImage.Height;

            int ri = kernel.Height / 2;
            int rj = kernel.Width / 2;

            float[] filtKrn = kernel.Data;

            float[] outputData = outputImage.Data;

            // Do the inner-product
            int mappingIdx = 0;

            // boundary condition
            int[] sizes = new int[3];
            sizes[0] = inputImage.Width;
            sizes[1] = inputImage.Height;

            // Lowercasing makes the border name case-insensitive.
            borderCond = borderCond.ToLower();

            
            float[] src;
            switch (borderCond)
            {
                case MIRROR_BOUNDARY_CONDITION:
                    // boundary3DMirror takes the column pad before the row pad, so rj (the half
                    // width) goes first.
                    src = boundary3DMirror(inputImage.Data, sizes, rj, ri);
                    break;
                default:
                    src = boundary3D(inputImage.Data, sizes, rj, ri);
                    break;
            }


            int area = (width + 2 * rj) * (height + 2 * ri);
            // Stride of the padded buffer, which is 2·rj wider than the image.
            int colOffset = (width + 2 * rj);
            int rowOffset = (width + 2 * rj) * 2 * ri;
            int colJump = 2 * rj;

            // Offset of each kernel tap from the centre, in padded-buffer indices: −2..2 for a 1×5
            // kernel, and −2·colOffset..2·colOffset for a 5×1 kernel.
            int[] krnMap = new int[filtKrn.Length];
            for (int y = 0; y < kernel.Height; y++)
                for (int x = 0; x < kernel.Width; x++, mappingIdx++)
                    krnMap[mappingIdx] = x - rj + (y - ri) * colOffset;

            unsafe
            {
                fixed (float* oD = &outputData[0], sd = &src[0])
                {

                    float* tempO = oD, tempI = sd, tempI2 = sd;
                    for (int i = 0; i < outputData.Length; i++, tempO++)
                        *tempO = (float)0.0;

                    // Padded position of image pixel (0, 0).
                    tempI2 = sd + ri * colOffset + rj;
                    for (int i = 0; i < filtKrn.Length; i++)
                    {
                        tempO = oD;
                        tempI = tempI2 + krnMap[i];

                        float krnVal = filtKrn[i];

                        if (krnVal == 0)
                            continue;

                        // After width pixels, tempI is 2·rj short of the matching position in the
                        // next padded row, and colJump moves it there. tempO needs no jump because
                        // the output is unpadded.
                        for (int y = 0; y < height; y++, tempI += colJump)
                        {
                            for (int x = 0; x < width; x++, tempO++, tempI++)
                            {
                                *tempO = *tempO + *tempI * krnVal;
                            }
                        }
                    }
                }
            }

            return outputImage;


        }

        /// <summary>
        /// Returns a copy padded by ri columns on each side and rj rows above and below, filled by
        /// reflection that repeats the edge pixel: with width 5 and ri 2, the row a b c d e becomes
        /// b a a b c d e e d. Needs ri ≤ width and rj ≤ height so that reflected reads stay inside
        /// the input. Top and bottom rows are filled only over the image columns, so the corner
        /// blocks stay 0; with the one-dimensional kernels GaussConvBox uses, one pad is always 0
        /// and there are no corners.
        /// </summary>
        public static unsafe float[] boundary3DMirror(float[] input, int[] size, int ri, int rj)
        {
            int width = size[0];
            int height = size[1];

            int outputWidth = width + 2 * ri;
            int outputHeight = height + 2 * rj;
            int totalOutputArea = outputWidth * outputHeight;
            float[] outputImage = new float[totalOutputArea];

            int xOffsetValue;
            int yOffsetValue;

            int imgRowOffset = size[0];

            int totalRows = size[1];
            int rowCopyAmount = size[0];

            int copyColOffset;
            int nextRowSkip = 2 * ri;

            int padbottomOffset;
            int bottomOffsetValue;

            fixed (float* op = &outputImage[0], ip = &input[0])
            {
                float* oPtr = op, iPtr = ip;

                // Interior copy: each row lands ri columns in and rj rows down, and nextRowSkip
                // steps over the 2·ri pad columns.
                oPtr = op + ri + rj * outputWidth;

                for (int y = 0; y < totalRows; y++, oPtr += nextRowSkip)
                {
                    for (int x = 0; x < rowCopyAmount; x++)
                    {
                        *oPtr = *iPtr;
                        iPtr++;
                        oPtr++;
                    }
                }

                if (ri > 0)
                {
                    copyColOffset = width + ri;

                    xOffsetValue = width + ri;
                    yOffsetValue = width - ri;

                    oPtr = op + rj * outputWidth;
                    // iPtr starts at input column ri−1 and runs leftwards while oPtr fills the
                    // left pad; the right pad at column x + width + ri reads input column
                    // width−1−x.
                    iPtr = ip + (ri - 1);

                    // After ri steps, oPtr is at column ri, so adding width + ri reaches column 0
                    // of the next row; iPtr is at column −1, and width + ri brings it to column
                    // ri−1 of the next row.
                    for (int y = 0; y < totalRows; y++, oPtr += copyColOffset, iPtr += xOffsetValue)
                    {
                        for (int x = 0; x < ri; x++)
                        {
                            *oPtr = *iPtr; // Copy the left side
                            *(oPtr + copyColOffset) = *(iPtr + yOffsetValue); // Copy to right side
                            oPtr++;
                            iPtr--;
                        }
                    }

                }

                if (rj > 0)
                {
                    padbottomOffset = (height + rj) * outputWidth;
                    bottomOffsetValue = (height - rj) * imgRowOffset;
                    nextRowSkip = 2 * ri;

                    oPtr = op + ri;
                    // Top pad row y reads input row rj−1−y, and bottom pad row height+rj+y reads
                    // input row height−1−y. iPtr moves back two rows per pad row because the inner
                    // loop has already advanced it by one.
                    iPtr = ip + (rj - 1) * imgRowOffset;

                    for (int y = 0; y < rj; y++, oPtr += nextRowSkip, iPtr -= 2 * imgRowOffset)
                    {
                        for (int x = 0; x < rowCopyAmount; x++)
                        {
                            *oPtr = *iPtr; // Copy the top side
                            *(oPtr + padbottomOffset) = *(iPtr + bottomOffsetValue); // Copy to bottom side
                            oPtr++;
                            iPtr++;
                        }
                    }
                }
            }
            return outputImage;
        }

        /// <summary>
        /// Pads by ri columns and rj rows filled with fillVal and copies the image into the middle;
        /// negative radii crop instead, so ri −1 on width 5 keeps columns 1..3. The fill runs only
        /// if some radius is positive, because otherwise the copy overwrites every output pixel.
        /// </summary>
        public static float[] boundary3D(float[] input, int[] size, int ri, int rj, float fillVal)
        {
            int width = size[0];
            int height = size[1];

            int outputWidth = width + 2 * ri;
            int outputHeight = height + 2 * rj;
            int totalOutputArea = outputWidth * outputHeight;
            float[] outputImage = new float[totalOutputArea];

            int arrangedWidth = width + 2 * Math.Max(ri, 0);
            int arrangedHeight = height + 2 * Math.Max(rj, 0);
            int arrangedArea = arrangedWidth * arrangedHeight;

            int leftPaddingSkip = Math.Max(2 * rj * arrangedWidth, 0);
            int rightProceedSkip = Math.Max(2 * ri, 0);
            int leftPadding = Math.Max(-2 * rj * arrangedWidth, 0);
            int rightProceed = Math.Max(-2 * ri, 0);

            int outLeftBlockAmount = Math.Min(size[1], size[1] + 2 * rj);
            int outRightBlockAmount = Math.Min(size[0], size[0] + 2 * ri);

            int startRow = 0, startCol = 0, ptrRow = 0;

            unsafe
            {
                fixed (float* op = &outputImage[0], ip = &input[0])
                {
                    float* oPtr = op, iPtr = ip;
                    if (ri > 0 || rj > 0)
                    {
                        for (int i = 0; i < outputImage.Length; i++, oPtr++)
                            *oPtr = fillVal;
                    }

                    oPtr = op + Math.Max(ri, 0) + Math.Max(rj, 0) * arrangedWidth;
                    iPtr = ip + Math.Max(-ri, 0) + Math.Max(-rj, 0) * arrangedWidth;

                    for (int y = startRow; y < outLeftBlockAmount; y++, oPtr += rightProceedSkip, iPtr += rightProceed)
                    {
                        for (int x = startCol; x < outRightBlockAmount; x++)
                        {
                            *oPtr = *iPtr;
                            iPtr++;
                            oPtr++;
                        }
                    }
                }
            }
            return outputImage;
        }

        /// <summary>
        /// Zero-filled padding, which Convolution2 uses for every border name other than mirror.
        /// </summary>
        public static float[] boundary3D(float[] input, int[] size, int ri, int rj)
        {
            float fillVal = 0;
            return boundary3D(input, size, ri, rj, fillVal);
        }

        
        
    }
}
