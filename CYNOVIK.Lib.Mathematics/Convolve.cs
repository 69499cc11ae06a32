/*
 * Applies a kernel to a flat float array holding depth slices of height rows of width values
 * (row-major, x fastest) and writes the results into a separate output array. The 1D passes (_1DX,
 * _1DY, _1DZ) turn each axis into runs, each given by a start index, a stride and a count, and
 * hand them to Zero1D, Mirror1D or Clamp1D. Fast_2D and Fast_3D chain those passes through
 * temporary buffers, using the same 1D kernel on every axis. _2D and _3D instead visit every
 * kernel weight for each output element. The BoundaryCondition argument decides how neighbours
 * past an edge are supplied: dropped, reflected or repeated from the edge.
 */
using System;

namespace CYNOVIK.Lib.Mathematics {
    /// <summary>
    /// All members are static and keep no state between calls; each method writes only into the
    /// output array it is given and into buffers it allocates itself.
    /// </summary>
    public class Convolve {
        
        /// <summary>
        /// Treats every row of every slice as one run: start indices 0, width, 2*width and so on
        /// below width*height*depth, with stride 1 and width elements per run. For width 4, height
        /// 2 and depth 1 the runs start at 0 and 4. output must be a different array from input,
        /// because each run reads neighbours of elements it has already written.
        /// </summary>
        public static void _1DX(float[] input, int width, int height, int depth, float[] output, float[] kernel, BoundaryCondition cond) {

            if (cond == BoundaryCondition.Zero) {
                for (int i = 0; i < width * height * depth; i += width) {
                    Zero1D(input, output, kernel, i, 1, width);
                }
            }

            else if (cond == BoundaryCondition.Mirror) {
                for (int i = 0; i < width * height * depth; i += width) {
                    Mirror1D(input, output, kernel, i, 1, width);
                }
            }

            else if (cond == BoundaryCondition.Clamp) {
                for (int i = 0; i < width * height * depth; i += width) {
                    Clamp1D(input, output, kernel, i, 1, width);
                }
            }

            else {
                throw new NotImplementedException("only support zero or mirror boundary conditions");
            }

        }

        /// <summary>
        /// Runs go down columns: for each slice and each column i, the run starts at
        /// slice*width*height + i, steps by width and covers height elements. For width 4 and
        /// height 3, column 1 of slice 0 visits indices 1, 5 and 9.
        /// </summary>
        public static void _1DY(float[] input, int width, int height, int depth, float[] output, float[] kernel, BoundaryCondition cond) {


            if (cond == BoundaryCondition.Zero) {
                int slice = 0;
                int begin = 0;

                while (slice < depth) {
                    for (int i = 0; i < width; i++) {
                        Zero1D(input, output, kernel, begin + i, width, height);
                    }

                    slice++;
                    begin += width * height;
                }
            }

            else if (cond == BoundaryCondition.Mirror) {
                int slice = 0;
                int begin = 0;

                while (slice < depth) {
                    for (int i = 0; i < width; i++) {
                        Mirror1D(input, output, kernel, begin + i, width, height);
                    }

                    slice++;
                    begin += width * height;
                }
            }

            else if (cond == BoundaryCondition.Clamp) {
                // Same runs as the Zero and Mirror branches, with begin stepping a whole slice
                // (width*height) at a time.
                for (int begin = 0; begin < width * height * depth; begin += width * height) {
                    for (int i = 0; i < width; i++) {
                        Clamp1D(input, output, kernel, begin + i, width, height);
                    }
                }
            }

            else {
                throw new NotImplementedException("only support zero or mirror boundary conditions");
            }
        }

        /// <summary>
        /// One run per (x, y) position of the plane: start i from 0 to width*height-1, stride
        /// width*height, depth elements. For width 2, height 2 and depth 3, position 1 visits
        /// indices 1, 5 and 9. Only Zero and Mirror are handled here, so Fast_3D with Clamp throws
        /// after its X and Y passes have already run.
        /// </summary>
        public static void _1DZ(float[] input, int width, int height, int depth, float[] output, float[] kernel, BoundaryCondition cond) {

            if (cond == BoundaryCondition.Zero) {
                for (int i = 0; i < width * height; i++) {
                    Zero1D(input, output, kernel, i, width * height, depth);
                }
            }

            else if (cond == BoundaryCondition.Mirror) {
                for (int i = 0; i < width * height; i++) {
                    Mirror1D(input, output, kernel, i, width * height, depth);

                }
            }

            else {
                throw new NotImplementedException("only support zero or mirror boundary conditions");
            }
        }


        /// <summary>
        /// Convolves one strided run covering beginIndex, beginIndex+stride and so on, below end.
        /// Kernel weight 0 pairs with the element halfKernelLength steps before ni, so the kernel
        /// is applied unflipped and is centred when its length is odd. Neighbours outside
        /// [beginIndex, end) add nothing, and the remaining weights are not rescaled. With a 3-tap
        /// kernel {k0, k1, k2} on the run [a, b, c], the first output is a*k1 + b*k2.
        /// </summary>
        private static void Zero1D(float[] input, float[] output, float[] kernel, int beginIndex, int nrPixelsBetweenElements, int nrElementsToConvolve) {
            float result;
            int nb;
            // end is one stride past the last element of the run; it bounds both the loop and the
            // test for valid neighbours.
            int end = beginIndex + nrElementsToConvolve * nrPixelsBetweenElements;
            int halfKernelLength = kernel.Length / 2;
            // Offset in array positions from an element to its first neighbour, for example
            // 2*width for a 5-tap kernel in a Y pass.
            var beginCounter = halfKernelLength * nrPixelsBetweenElements;


            for (int ni = beginIndex; ni < end; ni += nrPixelsBetweenElements) {
                result = 0.0f;
                nb = ni - beginCounter;

                foreach (var val in kernel) {
                    //v outside the boundaries are not taken into account
                    if (nb >= beginIndex && nb < end)
                        result += input[nb] * val;

                    nb += nrPixelsBetweenElements;
                }

                output[ni] = result;
            }
        }

        /// <summary>
        /// Same walk as Zero1D, but neighbours outside the run are reflected back into it with the
        /// edge element repeated. For a run of 5 starting at 0 with stride 1 (end 5), nb -1 reads
        /// index 0, nb -2 reads 1, nb 5 reads 4 and nb 6 reads 3. Reflected indices stay inside the
        /// run only while halfKernelLength is at most nrElementsToConvolve.
        /// </summary>
        private static void Mirror1D(float[] input, float[] output, float[] kernel, int beginIndex, int nrPixelsBetweenElements, int nrElementsToConvolve) {
            float result;
            int nb;
            int end = beginIndex + nrElementsToConvolve * nrPixelsBetweenElements;
            int halfKernelLength = kernel.Length / 2;
            var beginCounter = halfKernelLength * nrPixelsBetweenElements;

            for (int ni = beginIndex; ni < end; ni += nrPixelsBetweenElements) {
                result = 0.0f;
                nb = ni - beginCounter;

                foreach (var val in kernel) {
                    if (nb >= beginIndex && nb < end) {
                        result += input[nb] * val;
                        
                    }

                    else if (nb >= end) {
                        // Past the end, the distance nb - end is counted back from the last
                        // element, end - stride.
                        result += input[end - nrPixelsBetweenElements - (nb - end)] * val;
                    }

                    else {
                        // Before the start, nb is mirrored about beginIndex and shifted by one
                        // stride, so nb = beginIndex - stride maps to beginIndex itself.
                        result += input[beginIndex - (nb - beginIndex) - nrPixelsBetweenElements] * val;
                    }

                    nb += nrPixelsBetweenElements;
                }

                output[ni] = result;
            }
        }

        /// <summary>
        /// Clamps each neighbour index into [beginIndex, end - stride], so positions before the run
        /// read its first element and positions after it read its last. With the run [a, b, c] and
        /// a 5-tap kernel, the first output uses a, a, a, b, c.
        /// </summary>
        private static void Clamp1D(float[] input, float[] output, float[] kernel, int beginIndex, int nrPixelsBetweenElements, int nrElementsToConvolve) {
            int end = beginIndex + nrElementsToConvolve * nrPixelsBetweenElements;
            var beginCounter = kernel.Length / 2 * nrPixelsBetweenElements;

            for (int ni = beginIndex; ni < end; ni += nrPixelsBetweenElements) {
                float result = 0.0f;
                int nb = ni - beginCounter;

                foreach (var value in kernel) {
                    //v outside the boundaries take the value of the nearest edge element
                    result += input[Math.Min(Math.Max(nb, beginIndex), end - nrPixelsBetweenElements)] * value;
                    nb += nrPixelsBetweenElements;
                }

                output[ni] = result;
            }
        }

        /// <summary>
        /// Convolve 2 dimensional
        ///
        /// The most basic 2D convolution implementation, with two for-loops and another for the kernel itself, meaning O(w X h X kw X kh) in time complexity
        /// </summary>
        public static void _2D(float[] input, float[] output, int width, int height, int depth, float[] kernel, int kwidth, int kheight, BoundaryCondition cond) {
            // Dispatches to one of three full-kernel loops. Each handles every slice on its own
            // and reads the kernel row by row, with 2*(kwidth/2)+1 weights per row and
            // 2*(kheight/2)+1 rows.
            if (cond == BoundaryCondition.Zero) {
                Zero2D(input, width, height, depth, output, kernel, kwidth, kheight);
            }

            else if (cond == BoundaryCondition.Mirror) {
                Mirror2D(input, width, height, depth, output, kernel, kwidth, kheight);
            }

            else if (cond == BoundaryCondition.Clamp) {
                Clamp2D(input, width, height, depth, output, kernel, kwidth, kheight);
            }

            else {
                throw new NotImplementedException("no support else than zero and mirror boundary condition yet");
            }

        }
        /// <summary>
        /// Fast Convolve2D
        /// 
        /// Convolve 2D more optimized since it is separable in two one dimensional convolves, first convolving in the x-direction and then convolving in the y-direction.
        /// Meaning that the complexity in time is O(w X h X (kw + kh)), which is faster explecially for large kernels.
        /// </summary>
        public static void Fast_2D(float[] input, int width, int height, int depth, float[] output, float[] kernel, BoundaryCondition cond) {
            // auxiliary holds the X-pass result, so the Y pass reads rows that are already
            // filtered and input is left unchanged. Because the same 1D kernel is used on both
            // axes, the effect on interior elements equals one 2D kernel that is its outer product
            // with itself, the form Gaussian2D builds.
            var auxiliary = new float[input.Length];

            //first convolve in X direction
            _1DX(input, width, height, depth, auxiliary, kernel, cond);

            //then convolve in Y direction
            _1DY(auxiliary, width, height, depth, output, kernel, cond);
        }



        /// <summary>
        /// For each element, sums weights times neighbours inside the current slice. Rows that fall
        /// outside are skipped whole and columns outside are skipped one by one, while counterK
        /// still advances so each weight stays paired with its offset. The in-bounds weights are
        /// also added into sumKernel for the rescale at the end.
        /// </summary>
        private static void Zero2D(float[] input, int width, int height, int depth, float[] output, float[] kernel, int kwidth, int kheight) {
            int kx = kwidth >> 1;    //int-division with 2
            int ky = kheight >> 1;

            int x, y;
            int index = 0;

            for (int slice = 0; slice < depth; slice++) {
                for (y = 0; y < height; y++) {
                    for (x = 0; x < width; x++) {
                        float sumKernel = 0.0f;
                        output[index] = 0.0f;

                        //from center of kernel to upper row of image
                        for (int i = -ky, counterK = 0; i <= ky; i++) {
                            if (y + i >= 0 && y + i < height) {
                                // horizontal
                                for (int j = -kx; j <= kx; j++, counterK++) {
                                    if (x + j >= 0 && x + j < width) {
                                        //for normalizing in case that the kernel is touching the boundaries
                                        sumKernel += kernel[counterK];
                                        // index already points at (x, y) in the current slice, so
                                        // adding i*width + j reaches the neighbour; the row and
                                        // column checks keep it inside that slice.
                                        output[index] += (input[index + (i * width) + j] * kernel[counterK]);
                                    }
                                }
                            }
                            else {
                                // Keeps counterK aligned: a skipped row still uses up its 2*kx+1
                                // weights.
                                counterK += 2 * kx + 1;
                            }
                        }

                        // Divides by the weights that actually landed in the image, so near a
                        // border a kernel summing to 1 still gives a weighted average. With a 3x3
                        // kernel of 1/9 weights, a corner element has 4 in-bounds weights, so
                        // sumKernel is 4/9 and the result is the mean of those 4 values. No
                        // division takes place when sumKernel is zero or Vector.Sum(kernel) is
                        // zero.
                        if (sumKernel != 0 && Vector.Sum(kernel) != 0)
                            output[index] /= sumKernel;

                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Full-kernel loop in which out-of-slice rows and columns are reflected with the edge
        /// repeated. incrementorDepth is the start of the current slice and advances by
        /// width*height after each slice, so begin is always an absolute row start. Reflections
        /// stay in range only while kx is at most width and ky is at most height.
        /// </summary>
        private static void Mirror2D(float[] input, int width, int height, int depth, float[] output, float[] kernel, int kwidth, int kheight) {
            int kx = kwidth >> 1;    //int-division with 2
            int ky = kheight >> 1;

            int x, y;
            int index = 0;

            var incrementorDepth = 0;

            for (int slice = 0; slice < depth; slice++) {
                for (y = 0; y < height; y++) {
                    for (x = 0; x < width; x++) {

                        output[index] = 0.0f;

                        //from center of kernel to upper row of image
                        for (int i = -ky, counterK = 0; i <= ky; i++) {
                            int begin;

                            if (y + i >= 0 && y + i < height) {
                                begin = incrementorDepth + ((y + i) * width);
                            }

                            else if (y + i < 0) {
                                // y+i = -1 gives row 0 and y+i = -2 gives row 1.
                                begin = incrementorDepth + (-1 - y - i) * width;
                            }

                            else {
                                // y+i = height gives row height-1 and height+1 gives height-2.
                                begin = incrementorDepth + (2 * height - y - i - 1) * width;
                            }

                            // horizontal
                            for (int j = -kx; j <= kx; j++, counterK++) {
                                //inside image
                                if (x + j >= 0 && x + j < width) {
                                    output[index] += (input[begin + x + j] * kernel[counterK]);
                                }

                                //pixel values outside the left boundary of the image
                                else if (x + j < 0) {
                                    // begin - 1 - x - j equals begin + (-1 - (x + j)): column -1
                                    // maps to 0 and column -2 maps to 1.
                                    output[index] += (input[begin - 1 - x - j] * kernel[counterK]);
                                }

                                //pixel values outside the right boundary of the image
                                else {
                                    // Column x+j = width maps to width-1 and width+1 maps to
                                    // width-2.
                                    output[index] += (input[begin + (2 * width) - x - j - 1] * kernel[counterK]);
                                }

                            }

                        }

                        index++;
                    }
                }

                incrementorDepth += width * height;
            }
        }



        /// <summary>
        /// Full-kernel loop that repeats the nearest edge row and column for out-of-range
        /// neighbours. Every weight is used at every element, with no rescaling, and begin is
        /// computed from slice directly instead of from a running offset.
        /// </summary>
        private static void Clamp2D(float[] input, int width, int height, int depth, float[] output, float[] kernel, int kwidth, int kheight) {
            int kx = kwidth >> 1;
            int ky = kheight >> 1;
            int index = 0;

            for (int slice = 0; slice < depth; slice++) {
                for (int y = 0; y < height; y++) {
                    for (int x = 0; x < width; x++) {
                        output[index] = 0.0f;

                        for (int i = -ky, counterK = 0; i <= ky; i++) {
                            // For height 3, row -1 clamps to 0 and row 3 clamps to 2;
                            // (slice*height + row)*width is then the absolute row start.
                            int begin = (slice * height + Math.Min(Math.Max(y + i, 0), height - 1)) * width;

                            for (int j = -kx; j <= kx; j++, counterK++) {
                                output[index] += input[begin + Math.Min(Math.Max(x + j, 0), width - 1)] * kernel[counterK];
                            }
                        }

                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Convolve 3 dimensional
        ///
        /// The most basic 3D convolution, with three for-loops and another 3 for the kernel itself, meaning O(w X h X d X kw X kh X kd), which is slow.
        ///</summary>
        public static void _3D(float[] input, float[] output, int width, int height, int depth, float[] kernel, int kwidth, int kheight, int kdepth, BoundaryCondition cond) {

            // The kernel is read as 2*(kdepth/2)+1 slices, each holding rows of 2*(kwidth/2)+1
            // weights, with z outermost and x innermost.
            if (cond == BoundaryCondition.Zero) {
                Zero3D(input, output, width, height, depth, kernel, kwidth, kheight, kdepth);
            }

            else if (cond == BoundaryCondition.Mirror) {
                Mirror3D(input, output, width, height, depth, kernel, kwidth, kheight, kdepth);
            }

            else {
                throw new NotImplementedException("Convolve._3D() supports only zero or mirror boundary condition");
            }

        }

        /// <summary>
        /// Fast Convolve 3 dimensional
        ///
        /// Convolve 3D more optimized since it is separable in three one dimensional convolves, first convolving in the x-direction and then convolving in the y-direction
        /// and finally convolving in the z-direction. Meaning that the complexity in time is O(w X h X d X (kw + kh + kd)), which is faster explecially for large kernels.
        /// </summary>        
        public static void Fast_3D(float[] input, float[] output, int width, int height, int depth, float[] kernel, BoundaryCondition cond) {
            // Two buffers are needed because each pass reads one array while writing another: X
            // writes into auxiliary, Y into auxiliary2 and Z into output.
            var auxiliary = new float[input.Length];
            var auxiliary2 = new float[input.Length];
            
            //first convolve in X direction
            _1DX(input, width, height, depth, auxiliary, kernel, cond);

            //second convolve in Y direction
            _1DY(auxiliary, width, height, depth, auxiliary2, kernel, cond);

            //finally convolve in Z direction
            _1DZ(auxiliary2, width, height, depth, output, kernel, cond);
        }

        

        /// <summary>
        /// 3D form of Zero2D. Out-of-volume slices and rows are skipped whole, with counterK
        /// advanced past their weights, and columns are skipped one by one. The result is rescaled
        /// by the in-bounds weight sum under the same conditions as in Zero2D. hxw is the index
        /// distance between neighbouring slices.
        /// </summary>
        private static void Zero3D(float[] input, float[] output, int width, int height, int depth, float[] kernel, int kwidth, int kheight, int kdepth) {
            int kx = kwidth >> 1;
            int ky = kheight >> 1;
            int kz = kdepth >> 1;
            int hxw = width * height;

            int x, y;
            int index = 0;

            for (int slice = 0; slice < depth; slice++) {
                for (y = 0; y < height; y++) {
                    for (x = 0; x < width; x++) {
                        float sumKernel = 0.0f;
                        output[index] = 0.0f;

                        //from previous (negative) to next (positive) slice
                        for (int z = -kz, counterK = 0; z <= kz; z++) {
                            if (slice + z >= 0 && slice + z < depth) {
                                // vertical
                                for (int i = -ky; i <= ky; i++) {
                                    if (y + i >= 0 && y + i < height) {
                                        // horizontal
                                        for (int j = -kx; j <= kx; j++, counterK++) {
                                            if (x + j >= 0 && x + j < width) {
                                                //for normalizing in case that the kernel is touching the boundaries
                                                sumKernel += kernel[counterK];
                                                // index + z*hxw + i*width + j is the neighbour at
                                                // offset (j, i, z); the three bounds checks keep it
                                                // inside the volume.
                                                output[index] += (input[index + z * hxw + i * width + j] * kernel[counterK]);
                                            }
                                        }
                                    }
                                    else {
                                        counterK += 2 * kx + 1;
                                    }
                                }
                            }
                            else {
                                // A skipped slice uses up (2*kx+1)*(2*ky+1) weights, which is 9
                                // for a 3x3x3 kernel.
                                counterK += (2 * kx + 1) * (2 * ky + 1);
                            }
                        }
                        if (sumKernel != 0 && Vector.Sum(kernel) != 0)
                            output[index] /= sumKernel;

                        index++;
                    }
                }
            }

        }

        /// <summary>
        /// Reflects each axis on its own the same way as Mirror2D: slicebegin handles z and begin
        /// handles y, so a sample may be reflected on any combination of axes. No rescaling is
        /// applied.
        /// </summary>
        private static void Mirror3D(float[] input, float[] output, int width, int height, int depth, float[] kernel, int kwidth, int kheight, int kdepth) {
            int kx = kwidth >> 1;
            int ky = kheight >> 1;
            int kz = kdepth >> 1;
            int hxw = width * height;

            int x, y;
            int index = 0;

            for (int slice = 0; slice < depth; slice++) {
                for (y = 0; y < height; y++) {
                    for (x = 0; x < width; x++) {

                        output[index] = 0.0f;

                        //from previous (negative) to next (positive) slice
                        for (int z = -kz, counterK = 0; z <= kz; z++) {

                            int slicebegin;

                            if (slice + z >= 0 && slice + z < depth) {
                                slicebegin = (slice + z) * hxw;
                            }

                            else if (slice + z < 0) {
                                // slice+z = -1 gives slice 0 and slice+z = -2 gives slice 1.
                                slicebegin = (-1 - slice - z) * hxw;
                            }

                            else {
                                // slice+z = depth gives slice depth-1.
                                slicebegin = (2 * depth - slice - z - 1) * hxw;
                            }

                            // vertical
                            for (int i = -ky; i <= ky; i++) {

                                int begin;

                                if (y + i >= 0 && y + i < height) {
                                    begin = slicebegin + ((y + i) * width);
                                }

                                else if (y + i < 0) {
                                    begin = slicebegin + (-1 - y - i) * width;
                                }

                                else {
                                    begin = slicebegin + ((2 * height) - y - i - 1) * width;
                                }

                                // horizontal
                                for (int j = -kx; j <= kx; j++, counterK++) {

                                    if (x + j >= 0 && x + j < width) {
                                        output[index] += (input[begin + x + j] * kernel[counterK]);
                                    }

                                    else if (x + j < 0) {
                                        output[index] += (input[begin - 1 - x - j] * kernel[counterK]);
                                    }

                                    else {
                                        output[index] += (input[begin + 2 * width - x - j - 1] * kernel[counterK]);
                                    }

                                }

                            }

                        }

                        index++;

                    }
                }
            }

        }
    }
}
