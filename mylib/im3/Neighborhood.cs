/*
 * Finds the values and indexes of the voxels around a given voxel in an image stored as a flat
 * float array. The array runs column fastest, then line, then slice, so index = column +
 * line*width + slice*width*height. indexes splits a flat index back into coordinates, and Left,
 * Right, Upper and Lower each read one adjacent value. The Neighbors and NeighborsIndex overloads
 * walk a square window in the voxel's plane, and the Neighbors3 methods walk a cube. A position
 * off the image gives NaN for a value or -1 for an index, so callers must skip those entries.
 */
using System;
using im3light;

namespace mylib.im3
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of images. Upper is static; every other
    /// method needs an instance.
    /// </summary>
    public class Neighborhood
    {
        public Neighborhood()
        {
        }

        public int[] indexes(Image3DStub Img, int idx)
        {
            // Integer division by the slice area gives the slice. For width 4, height 3 and idx
            // 29, the slice area is 12, so slice = 2.
            int slice = idx / (Img.Width * Img.Height);

            int restOfdiv = idx - slice * Img.Width * Img.Height;

            int line = restOfdiv / Img.Width;
            int column = restOfdiv % Img.Width;

            // The order is column, line, slice, which is x, y, z, not the order in which they were
            // computed.
            return new int[]{column, line, slice};
        }

        public float Left(float[] imageData, int lineSize, int pos)
        {
            // A remainder of 0 means pos is the first column of its line, which has no left
            // neighbour.
            if (pos % lineSize != 0)
            {
                return imageData[pos - 1];
            }
            return float.NaN;
        }

        public float Right(float[] imageData, int lineSize, int pos)
        {
            // A remainder of lineSize - 1 means the last column. Without this check, pos + 1 would
            // read the first voxel of the next line.
            if (pos % lineSize != (lineSize - 1))
            {
                return imageData[pos + 1];
            }
            return float.NaN;
        }

        public static float Upper(float[] imageData, int lineSize, int sliceSize, int pos)
        {
            // An offset inside the slice below lineSize means the first line of the slice. pos -
            // lineSize would then reach the previous slice or a negative index.
            if (pos % sliceSize >= lineSize)
            {
                return imageData[pos - lineSize];
            }
            return float.NaN;
        }

        public float Lower(float[] imageData, int lineSize, int sliceSize, int pos)
        {
            // The line below belongs to the same slice only if adding one line does not change the
            // slice number. With lineSize 4 and sliceSize 12, pos 9 gives 0 and 21/12 = 1, so it
            // returns NaN.
            if (pos / sliceSize == (pos + lineSize) / sliceSize)
            {
                return imageData[pos + lineSize];
            }
            return float.NaN;
        }

        public float[] Neighbors(Image3DStub image, int halfSize, int pos)
        {
            // The window is (2*halfSize+1) squared entries. halfSize 1 gives a 3x3 window of 9
            // entries.
            int size = (2 * halfSize + 1);
            size *= size;

            float[] kernel = new float[size];

            int line = pos / image.Width;
            int col = pos % image.Width;

            int i = 0;

            // first is the flat index of the window's top-left corner. It moves one step per
            // column and is never recomputed from l and k.
            int first = pos - halfSize * image.Width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    // Only the column k is tested against the width. A line above or below the
                    // image is caught only when first leaves the array, so in a multi-slice Data
                    // it reads from the adjacent slice.
                    if (k < 0 || k >= image.Width || first < 0 || first >= image.Data.Length)
                    {
                        kernel[i] = Single.NaN;
                    }
                    else
                    {
                        kernel[i] = image.Data[first];
                    }

                    i++;

                    first++;
                }

                // This skips from just past the window's right edge to its left edge on the next
                // line. With width 5, halfSize 1 and pos 7, the rows read are 1..3, 6..8 and
                // 11..13.
                first += image.Width - windowWidth;
            }

            return kernel;
        }

        /// <summary>
        /// Same walk as the method above, but it writes into the caller's kernel, which must
        /// already hold (2*halfSize+1)^2 entries. That lets one buffer be reused across positions.
        /// </summary>
        public void Neighbors(Image3DStub image, ref float[] kernel, int halfSize, int pos)
        {
            int line = pos / image.Width;
            int col = pos % image.Width;

            int i = 0;

            int first = pos - halfSize * image.Width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    if (k < 0 || k >= image.Width || first < 0 || first >= image.Data.Length)
                    {
                        kernel[i] = Single.NaN;
                    }
                    else
                    {
                        kernel[i] = image.Data[first];
                    }

                    i++;

                    first++;
                }

                first += image.Width - windowWidth;
            }
        }

        /// <summary>
        /// Same window over a bare array with an explicit width. height is taken but not used;
        /// lines are bounded only by the array length.
        /// </summary>
        public float[] Neighbors(float[] image, int width, int height, int halfSize, int pos)
        {
            int size = (2 * halfSize + 1);
            size *= size;

            float[] kernel = new float[size];

            int line = pos / width;
            int col = pos % width;

            int i = 0;

            int first = pos - halfSize * width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    if (k < 0 || k >= width || first < 0 || first >= image.Length)
                    {
                        kernel[i] = Single.NaN;
                    }
                    else
                    {
                        kernel[i] = image[first];
                    }

                    i++;

                    first++;
                }

                first += width - windowWidth;
            }

            return kernel;
        }

        /// <summary>
        /// The caller passes the column x and line y of idx instead of having them derived from
        /// idx. They must match idx, because only x decides the column edges while first follows
        /// idx.
        /// </summary>
        public void Neighbors(Image3DStub image, ref float[] kernel, int halfSize, int x, int y, int idx)
        {
            int i = 0;

            int first = idx - halfSize * image.Width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = y - halfSize; l <= y + halfSize; l++)
            {
                for (int k = x - halfSize; k <= x + halfSize; k++)
                {
                    if (k < 0 || k >= image.Width || first < 0 || first >= image.Data.Length)
                    {
                        kernel[i] = Single.NaN;
                    }
                    else
                    {
                        kernel[i] = image.Data[first];
                    }

                    i++;

                    first++;
                }

                first += image.Width - windowWidth;
            }
        }

        /// <summary>
        /// Bare-array form that fills the caller's kernel. Its sizing rule is the same as the
        /// Image3DStub ref overload.
        /// </summary>
        public void Neighbors(float[] image, ref float[] kernel, int width, int height, int halfSize, int pos)
        {
            int line = pos / width;
            int col = pos % width;

            int i = 0;

            int first = pos - halfSize * width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    if (k < 0 || k >= width || first < 0 || first >= image.Length)
                    {
                        kernel[i] = Single.NaN;
                    }
                    else
                    {
                        kernel[i] = image[first];
                    }

                    i++;

                    first++;
                }

                first += width - windowWidth;
            }
        }

        /// <summary>
        /// Produces the same window as Neighbors but stores flat indexes. Entries off the image are
        /// -1, so the result can index Data directly after skipping negatives.
        /// </summary>
        public int[] NeighborsIndex(Image3DStub image, int halfSize, int pos)
        {
            int size = (2 * halfSize + 1);
            size *= size;

            int[] kernel = new int[size];

            int line = pos / image.Width;
            int col = pos % image.Width;

            int i = 0;

            int first = pos - halfSize * image.Width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    if (k < 0 || k >= image.Width || first < 0 || first >= image.Data.Length)
                    {
                        kernel[i] = -1;
                    }
                    else
                    {
                        kernel[i] = first;
                    }

                    i++;

                    first++;
                }

                first += image.Width - windowWidth;
            }

            return kernel;
        }

        /// <summary>
        /// Fills a caller-supplied int buffer of at least (2*halfSize+1)^2 entries, with the same
        /// -1 rule.
        /// </summary>
        public void NeighborsIndex(Image3DStub image, ref int[] kernel, int halfSize, int pos)
        {
            int line = pos / image.Width;
            int col = pos % image.Width;

            int i = 0;

            int first = pos - halfSize * image.Width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    if (k < 0 || k >= image.Width || first < 0 || first >= image.Data.Length)
                    {
                        kernel[i] = -1;
                    }
                    else
                    {
                        kernel[i] = first;
                    }

                    i++;

                    first++;
                }

                first += image.Width - windowWidth;
            }
        }

        /// <summary>
        /// With no image at hand, lines are checked against height instead of the array length. Any
        /// line outside 0..height-1 yields -1 even when its index would fall inside a larger array.
        /// </summary>
        public int[] NeighborsIndex(int width, int height, int halfSize, int pos)
        {
            int size = (2 * halfSize + 1);
            size *= size;

            int[] kernel = new int[size];

            int line = pos / width;
            int col = pos % width;

            int i = 0;

            int first = pos - halfSize * width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    if (k < 0 || k >= width || l < 0 || l >= height)
                    {
                        kernel[i] = -1;
                    }
                    else
                    {
                        kernel[i] = first;
                    }

                    i++;

                    first++;
                }

                first += width - windowWidth;
            }

            return kernel;
        }

        /// <summary>
        /// Buffer-filling form of the width/height overload, using the same line and column tests.
        /// </summary>
        public void NeighborsIndex(ref int[] kernel, int width, int height, int halfSize, int pos)
        {
            int line = pos / width;
            int col = pos % width;

            int i = 0;

            int first = pos - halfSize * width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = line - halfSize; l <= line + halfSize; l++)
            {
                for (int k = col - halfSize; k <= col + halfSize; k++)
                {
                    if (k < 0 || k >= width || l < 0 || l >= height)
                    {
                        kernel[i] = -1;
                    }
                    else
                    {
                        kernel[i] = first;
                    }

                    i++;

                    first++;
                }

                first += width - windowWidth;
            }
        }

        /// <summary>
        /// x and y must be the column and line of pos. The bounds test uses x for columns and the
        /// array length for lines.
        /// </summary>
        public void NeighborsIndex(Image3DStub image, ref int[] kernel, int halfSize, int x, int y, int pos)
        {
            int i = 0;

            int first = pos - halfSize * image.Width - halfSize;
            int windowWidth = 2 * halfSize + 1;

            for (int l = y - halfSize; l <= y + halfSize; l++)
            {
                for (int k = x - halfSize; k <= x + halfSize; k++)
                {
                    if (k < 0 || k >= image.Width || first < 0 || first >= image.Data.Length)
                    {
                        kernel[i] = -1;
                    }
                    else
                    {
                        kernel[i] = first;
                    }

                    i++;

                    first++;
                }

                first += image.Width - windowWidth;
            }
        }

        public float[] Neighbors3(float[] image, int width, int height, int halfSize, int pos)
        {
            // The cube holds (2*halfSize+1)^3 entries, so halfSize 1 gives 27.
            int size = 2 * halfSize + 1;
            size *= size * size;

            int width2 = 2 * halfSize + 1;

            int idx2, idx1;

            // tmp is the area of one slice. K*tmp moves by whole slices.
            int tmp = width * height;

            float[] k = new float[size];

            for (int K = -halfSize; K <= halfSize; K++)
            {
                for (int l = -halfSize; l <= halfSize; l++)
                {
                    for (int i = -halfSize; i <= halfSize; i++)
                    {
                        idx1 = pos + i + l * width + K * tmp;
                        // Position in the output cube: i runs fastest, then l, then K. For
                        // halfSize 1 the centre (0, 0, 0) lands at 1 + 3 + 9 = 13.
                        idx2 = i + halfSize + (l + halfSize) * width2 + (K + halfSize) * width2 * width2;


                        // These tests check the column and the line within the slice against the
                        // image edges. Slices are checked through the array bounds and the count
                        // of whole slices, image.Length / tmp.
                        if (idx1 < 0 ||
                            pos % width + i < 0 || pos % width + i >= width ||
                            pos % tmp / width + l < 0 || pos % tmp / width + l >= height ||
                            idx1 % tmp < 0 ||
                            idx1 >= image.Length || idx1 / tmp >= (image.Length / tmp))
                        {
                            k[idx2] = float.NaN;
                        }
                        else
                        {
                            k[idx2] = image[idx1];
                        }
                    }
                }
            }

            return k;
        }

        /// <summary>
        /// Here l steps by one voxel and i by one line. The output layout is still column fastest,
        /// then line, then slice, because l is the fastest term of idx2.
        /// </summary>
        public float[] Neighbors3(Image3DStub image, int halfSize, int pos)
        {
            int size = 2 * halfSize + 1;
            size = size * size * size;

            int width2 = 2 * halfSize + 1;

            int idx2, idx1;

            int tmp = image.Width * image.Height;

            float[] k = new float[size];

            for (int K = -halfSize; K <= halfSize; K++)
            {
                for (int l = -halfSize; l <= halfSize; l++)
                {
                    for (int i = -halfSize; i <= halfSize; i++)
                    {
                        idx1 = pos + l + i * image.Width + K * tmp;
                        idx2 = l + halfSize + (i + halfSize) * width2 + (K + halfSize) * width2 * width2;

                        // Only the array bounds decide NaN here. No column or line edge test is
                        // made, so an offset past a line end reads whatever index it lands on.
                        try
                        {
                            k[idx2] = image.Data[idx1];
                        }
                        catch (IndexOutOfRangeException)
                        {
                            k[idx2] = float.NaN;
                        }
                    }
                }
            }

            return k;
        }

        /// <summary>
        /// Same cube walk as the Image3DStub version but returns flat indexes. l is the column
        /// offset and i the line offset.
        /// </summary>
        public int[] Neighbors3Index(int width, int height, int halfSize, int pos)
        {
            int size = 2 * halfSize + 1;
            size = size * size * size;

            int width2 = 2 * halfSize + 1;

            int idx2, idx1;

            int tmp = width * height;

            int[] k = new int[size];

            for (int K = -halfSize; K <= halfSize; K++)
            {
                for (int l = -halfSize; l <= halfSize; l++)
                {
                    for (int i = -halfSize; i <= halfSize; i++)
                    {
                        idx1 = pos + l + i * width + K * tmp;
                        idx2 = l + halfSize + (i + halfSize) * width2 + (K + halfSize) * width2 * width2;

                        try
                        {
                            // Column and line are tested against width and height, and a negative
                            // index is rejected. No depth is passed, so no upper slice limit is
                            // applied.
                            if (idx1 < 0 ||
                                pos % width + l < 0 || pos % width + l >= width ||
                                pos % tmp / width + i < 0 || pos % tmp / width + i >= height)
                            {
                                k[idx2] = -1;
                            }
                            else
                            {
                                k[idx2] = idx1;
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                            k[idx2] = -1;
                        }
                    }
                }
            }

            return k;
        }
    }
}
