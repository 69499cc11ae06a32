/*
 * Applies a square median filter to a 2D image. The jagged-array overload flattens the matrix,
 * runs the flat overload into a new buffer and converts the result back to rows. The flat overload
 * visits every pixel in row-major order, gathers its window and writes the window's median to the
 * same index of the output.
 */
using mylib;

namespace im3light
{
    public class Filtering
    {
        public static float[][] Median2D(float[][] m, int radius)
        {
            // Width comes from the first row, so every row is assumed to have that length.
            int nx = m[0].Length;
            int ny = m.Length;
            float[] gf_mTemp = new float[nx * ny];
            Median2D(Conversion.ToVector(m), nx, ny, gf_mTemp, radius);
            return Conversion.ToMatrix(gf_mTemp, ny);
        }

        public static void Median2D(float[] input, int width, int height, float[] output, int radius)
        {
            float[]
            m = input,
            mOut = output;
            // Holds one window of (2r+1)² values, so radius 2 gives 25 slots; each slot is
            // overwritten for every pixel before the median is taken.
            float[] median = new float[((radius << 1) + 1) * ((radius << 1) + 1)];
        
            int i, j, j1, i1, add_mult, u, v;
            // u is the flat index of the current pixel and advances once per pixel, so it always
            // equals j1*width + i1.
            u = 0;
    
            for (j1 = 0; j1 < height; j1++)
            {
                for (i1 = 0; i1 < width; i1++)
                {
                    v = 0;
                    for (j = -radius; j <= radius; j++)
                        for (i = -radius; i <= radius; i++)
                        {
                            // A neighbour outside the image is replaced by its mirror through the
                            // centre pixel, flipping only the offset that leaves the image, or
                            // both when both do; e.g. radius 1, width 4, pixel (0,0), offset
                            // (-1,-1) gives 0+1+4 = 5, pixel (1,1).
                            if (i1 + i < 0)
                            {
                                //1
                                if (j1 + j < 0 || (j1 + j) > height - 1)
                                {
                                    //1.1
                                    add_mult = u - i - j * width;
                                }
                                else
                                {
                                    //1.2
                                    add_mult = u - i + j * width;
                                }
                            }
                            else if (j1 + j < 0)
                            {
                                //2
                                if (i1 + i < 0 || (i1 + i) > width - 1)
                                {
                                    //2.1
                                    add_mult = u - i - j * width;
                                }
                                else
                                {
                                    //2.2
                                    add_mult = u + i - j * width;
                                }
                            }
                            else if (i1 + i > width - 1)
                            {
                                //3
                                if (j1 + j < 0 || (j1 + j) > height - 1)
                                {
                                    //3.1
                                    add_mult = u - i - j * width;
                                }
                                else
                                {
                                    //3.2
                                    add_mult = u - i + j * width;
                                }
                            }
                            else if (j1 + j > height - 1)
                            {
                                //4
                                if (j1 + j < 0 || (i1 + i) > width - 1)
                                {
                                    //4.1
                                    add_mult = u - i - j * width;
                                }
                                else
                                {
                                    //4.2
                                    add_mult = u + i - j * width;
                                }
                            }
                            else
                            {
                                //0
                                add_mult = u + i + j * width;
                            }
                
                                // The mirrored index stays in range only while radius is smaller
                                // than both width and height.
                                median[v] = m[add_mult];
                                v++;
                            }
                        // The result goes to index u of the output, which must therefore hold
                        // width*height values.
                        mOut[u] = Statistics.Median(median);
                        u++;
                }
            }
        }
  
    }
}
