namespace CYNOVIK.Lib.Mathematics.Morphology
{
    using CYNOVIK.Lib.Mathematics.Geometry;

    /// <summary>
    /// Morphological filters on single-channel images stored row-major in a flat array, with pixel
    /// (i, j) at index j * width + i. Every operation forwards to Morphology3D with a depth of 1,
    /// so the 3D routines do the work on a single plane.
    /// </summary>
    public class Morphology2D
    {
        /// <summary>
        /// Box closing based on cumulative sum. 
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="r">Box radius.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void ClosingBox(float[] input, int width, int height, float[] output, int r)
        {
            // A box of radius r spans 2r + 1 pixels per side, e.g. r = 2 gives a 5 x 5 box.
            int[] size = new int[] { 2 * r + 1, 2 * r + 1 };

            // Closing is dilation followed by erosion, and swapping the two calls would turn it
            // into an opening. The dilated image is an intermediate array, and only the erosion
            // writes into output.
            var f1 = Morphology3D.DilationBox(input, width, height, 1, size);
            Morphology3D.ErosionBox(f1, width, height, 1, output, size);
        }
        /// <summary>
        /// Allocating overload. Output gets input's length and starts zero-filled, as in the other
        /// allocating overloads of this class.
        /// </summary>
        static public float[] ClosingBox(float[] input, int width, int height, int r)
        {
            float[] output = new float[input.Length];
            Morphology2D.ClosingBox(input, width, height, output, r);
            return output;
        }
        /// <summary>
        /// Circle closing. 
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="radius">Circle radius.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void ClosingCircle(float[] input, int width, int height, float[] output, int radius)
        {
            // The element is taken to be a square of side 2 * radius + 1, which is the size passed
            // on below. The two must agree or the routines step through strel with the wrong row
            // length.
            var strel = StructuralElementMaker.MakeCircle2D(radius);
            int strelWidth = radius * 2 + 1;
            int strelHeight = strelWidth;

            // Dilation first, then erosion, so dark gaps narrower than the disc are filled while
            // larger shapes keep their outline.
            var f1 = Morphology2D.Dilation(input, width, height, strel, strelWidth, strelHeight);
            Morphology2D.Erosion(f1, width, height, output, strel, strelWidth, strelHeight);
        }
        static public float[] ClosingCircle(float[] input, int width, int height, int radius)
        {
            float[] output = new float[input.Length];
            Morphology2D.ClosingCircle(input, width, height, output, radius);
            return output;
        }
        /// <summary>
        /// Opening. 
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="strel">Structural element.</param>
        /// <param name="strelWidth">Structural element width.</param>
        /// <param name="strelHeight">Structural element height.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void Opening(float[] input, int width, int height, float[] output, float[] strel, int strelWidth, int strelHeight)
        {
            // Opening is erosion followed by dilation, so bright details smaller than the element
            // are removed and the rest keep their extent.
            var f1 = Morphology2D.Erosion(input, width, height, strel, strelWidth, strelHeight);
            Morphology2D.Dilation(f1, width, height, output, strel, strelWidth, strelHeight);
        }
        static public float[] Opening(float[] input, int width, int height, float[] strel, int strelWidth, int strelHeight)
        {
            float[] output = new float[input.Length];
            Morphology2D.Opening(input, width, height, output, strel, strelWidth, strelHeight);
            return output;
        }
        /// <summary>
        /// Circle opening. 
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="radius">Circle radius.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void OpeningCircle(float[] input, int width, int height, float[] output, int radius)
        {
            var strel = StructuralElementMaker.MakeCircle2D(radius);
            int strelWidth = radius * 2 + 1;
            int strelHeight = strelWidth;

            // Same order as Opening, with the disc sized as in ClosingCircle.
            var f1 = Morphology2D.Erosion(input, width, height, strel, strelWidth, strelHeight);
            Morphology2D.Dilation(f1, width, height, output, strel, strelWidth, strelHeight);
        }
        static public float[] OpeningCircle(float[] input, int width, int height, int radius)
        {
            float[] output = new float[input.Length];
            Morphology2D.OpeningCircle(input, width, height, output, radius);
            return output;
        }
        /// <summary>
        /// Box opening.
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="strelWidth">Box mask width.</param>
        /// <param name="strelHeight">Box mask height.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void OpeningBox(float[] input, int width, int height, float[] output, int strelWidth, int strelHeight)
        {
            // The eroded image goes to its own buffer, and the dilation then reads it and writes
            // output.
            var f1 = new float[input.Length];
            Morphology2D.ErosionBox(input, width, height, f1, strelWidth, strelHeight);
            Morphology2D.DilationBox(f1, width, height, output, strelWidth, strelHeight);
        }
        static public float[] OpeningBox(float[] input, int width, int height, int strelWidth, int strelHeight)
        {
            float[] output = new float[input.Length];
            Morphology2D.OpeningBox(input, width, height, output, strelWidth, strelHeight);
            return output;
        }
        /// <summary>
        /// Closing. 
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="strel">Structural element.</param>
        /// <param name="strelWidth">Structural element width.</param>
        /// <param name="strelHeight">Structural element height.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void Closing(float[] input, int width, int height, float[] output, float[] strel, int strelWidth, int strelHeight)
        {
            var f1 = new float[input.Length];
            Morphology2D.Dilation(input, width, height, f1, strel, strelWidth, strelHeight);

            Morphology2D.Erosion(f1, width, height, output, strel, strelWidth, strelHeight);
        }
        static public float[] Closing(float[] input, int width, int height, float[] strel, int strelWidth, int strelHeight)
        {
            float[] output = new float[input.Length];
            Morphology2D.Closing(input, width, height, output, strel, strelWidth, strelHeight);
            return output;
        }
        /// <summary>
        /// Dilation.
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="strel">Structural element.</param>
        /// <param name="strelWidth">Structural element width.</param>
        /// <param name="strelHeight">Structural element height.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void Dilation(float[] input, int width, int height, float[] output, float[] strel, int strelWidth, int strelHeight)
        {
            // A depth of 1 for both the image and the element keeps the 3D routine within one
            // plane.
            Morphology3D.Dilation(input, width, height, 1, output, strel, strelWidth, strelHeight, 1);
        }
        static public float[] Dilation(float[] input, int width, int height, float[] strel, int strelWidth, int strelHeight)
        {
            float[] output = new float[input.Length];
            Morphology3D.Dilation(input, width, height, 1, output, strel, strelWidth, strelHeight, 1);
            return output;
        }
        /// <summary>
        /// Dilation box.
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="strelWidth">Box mask width.</param>
        /// <param name="strelHeight">Box mask height.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void DilationBox(float[] input, int width, int height, float[] output, int strelWidth, int strelHeight)
        {
            // The box size is given as {width, height, depth}, and a depth of 1 keeps the box
            // within one plane.
            Morphology3D.DilationBox(input, width, height, 1, output, new int[] { strelWidth, strelHeight, 1 });
        }
        static public float[] DilationBox(float[] input, int width, int height, int strelWidth, int strelHeight)
        {
            float[] output = new float[input.Length];
            Morphology3D.DilationBox(input, width, height, 1, output, new int[] { strelWidth, strelHeight, 1 });
            return output;
        }
        /// <summary>
        /// Dilation circle.
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="radius">Circle radius.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void DilationCircle(float[] input, int width, int height, float[] output, int radius)
        {
            var strel = StructuralElementMaker.MakeCircle2D(radius);
            int strelWidth = 2 * radius + 1;
            int strelHeight = 2 * radius + 1;

            Morphology3D.Dilation(input, width, height, 1, output, strel, strelWidth, strelHeight, 1);
        }
        static public float[] DilationCircle(float[] input, int width, int height, int radius)
        {
            float[] output = new float[input.Length];
            Morphology2D.DilationCircle(input, width, height, output, radius);
            return output;
        }
        /// <summary>
        /// Erosion.
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="strel">Structural element.</param>
        /// <param name="strelWidth">Structural element width.</param>
        /// <param name="strelHeight">Structural element height.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void Erosion(float[] input, int width, int height, float[] output, float[] strel, int strelWidth, int strelHeight)
        {
            Morphology3D.Erosion(input, width, height, 1, output, strel, strelWidth, strelHeight, 1);
        }
        static public float[] Erosion(float[] input, int width, int height, float[] strel, int strelWidth, int strelHeight)
        {
            float[] output = new float[input.Length];
            Morphology3D.Erosion(input, width, height, 1, output, strel, strelWidth, strelHeight, 1);
            return output;
        }
        /// <summary>
        /// Erosion circle.
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="radius">Circle radius.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void ErosionCircle(float[] input, int width, int height, float[] output, int radius)
        {
            var strel = StructuralElementMaker.MakeCircle2D(radius);
            int strelWidth = 2 * radius + 1;
            int strelHeight = 2 * radius + 1;

            Morphology3D.Erosion(input, width, height, 1, output, strel, strelWidth, strelHeight, 1);
        }
        static public float[] ErosionCircle(float[] input, int width, int height, int radius)
        {
            float[] output = new float[input.Length];
            Morphology2D.ErosionCircle(input, width, height, output, radius);
            return output;
        }
        /// <summary>
        /// Erosion box.
        /// </summary>
        /// <param name="input">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="strelWidth">Box mask width.</param>
        /// <param name="strelHeight">Box mask height.</param>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void ErosionBox(float[] input, int width, int height, float[] output, int strelWidth, int strelHeight)
        {
            Morphology3D.ErosionBox(input, width, height, 1, output, new int[] { strelWidth, strelHeight, 1 });
        }
        static public float[] ErosionBox(float[] input, int width, int height, int strelWidth, int strelHeight)
        {
            float[] output = new float[input.Length];
            Morphology3D.ErosionBox(input, width, height, 1, output, new int[] { strelWidth, strelHeight, 1 });
            return output;
        }
        /// <summary>
        /// Find local maxima points.
        /// </summary>
        /// <param name="data">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="size">Size of considered square neighbourhood for found local maxima points.</param>
        /// <remarks>Point [a] is considered to be local max if in [size]x[size] neighbourhood there is no greater value.</remarks>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void LocalMax(float[] data, int width, int height, float[] output, int size)
        {
            // Copies into output the pixels that are no smaller than any neighbour in a size x
            // size window. All other output cells are left untouched, so output must be cleared
            // beforehand, which the allocating overload does.
            float a;
            // The half window is rounded down. Size 5 gives 2, a 5 x 5 window, while size 4 gives
            // 1, so an even size acts as the next smaller odd one.
            int positive = (size - 1) / 2;
            int negative = -positive;

            // k tracks the flat index j * width + i and is pre-incremented, so it starts one
            // before the first pixel.
            int k = -1;

            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    a = data[++k];

                    // Zero pixels are skipped and never reported as maxima, even inside an
                    // all-zero region.
                    if (a != 0)
                    {
                        var isMax = true;

                        for (int n = negative; n <= positive; n++)
                        {
                            for (int m = negative; m <= positive; m++)
                            {
                                // Neighbours outside the image are left out rather than
                                // extrapolated. Checking i + m and j + n separately also stops a
                                // column offset from wrapping into the previous or next row of the
                                // flat array.
                                if ((i + m >= 0) && (i + m < width) && ((j + n >= 0) && (j + n < height)))
                                {
                                    // >= lets ties pass, so every pixel of a flat plateau is
                                    // reported.
                                    isMax &= (a >= data[k + m + (n * width)]);
                                    if (!isMax)
                                    {
                                        // Stops at the first larger neighbour, and the check after
                                        // the inner loop leaves the row loop as well.
                                        break;
                                    }
                                }
                            }
                            if (!isMax)
                                break;
                        }

                        if (isMax)
                        {
                            // Output takes the pixel's own value, not a flag.
                            output[k] = data[k];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Find local maxima points.
        /// </summary>
        /// <param name="data">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="size">Size of considered square neighbourhood for found local maxima points.</param>
        /// <remarks>Point [a] is considered to be local max if in [size]x[size] neighbourhood there is no greater value.</remarks>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public float[] LocalMax(float[] data, int width, int height, int size)
        {
            float[] output = new float[data.Length];
            Morphology2D.LocalMax(data, width, height, output, size);
            return output;
        }
        /// <summary>
        /// Find local minima points.
        /// </summary>
        /// <param name="data">Input array.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="output">Output array.</param>
        /// <param name="size">Size of considered square neighbourhood for found local minima points.</param>
        /// <remarks>Point [a] is considered to be local min if in [size]x[size] neighbourhood there is no lower value.</remarks>
        /// <remarks>Extrapolation is based on nearest known value.</remarks>
        static public void LocalMin(float[] data, int width, int height, float[] output, int size)
        {
            // Same scan as LocalMax with the comparison reversed, except that zero pixels are not
            // skipped here.
            float a;
            int positive = (size - 1) / 2;
            int negative = -positive;

            int k = -1;

            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    a = data[++k];

                    var isMin = true;

                    for (int n = negative; n <= positive; n++)
                    {
                        for (int m = negative; m <= positive; m++)
                        {
                            if ((i + m >= 0) && (i + m < width) && ((j + n >= 0) && (j + n < height)))
                            {
                                // <= lets ties pass, so every pixel of a flat valley is reported.
                                isMin &= (a <= data[k + m + (n * width)]);
                                if (!isMin)
                                {
                                    break;
                                }
                            }
                        }
                        if (!isMin)
                            break;
                    }

                    if (isMin)
                    {
                        output[k] = data[k];
                    }
                }
            }
        }
        /// <summary>
        /// Output starts zero-filled, so a cell that is not a minimum reads 0, the same as a
        /// minimum whose value is 0.
        /// </summary>
        static public float[] LocalMin(float[] data, int width, int height, int size)
        {
            float[] output = new float[data.Length];
            Morphology2D.LocalMin(data, width, height, output, size);
            return output;
        }
    }
}
