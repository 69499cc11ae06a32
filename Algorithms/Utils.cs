/*
 * Numeric helpers for three-dimensional count blocks indexed [row][column][bin] and for the
 * one-dimensional curves taken from them. Block reducers produce per-pixel bin totals, per-bin
 * totals and per-bin standard deviations, and the gradient filter can zero out the low values of
 * those curves. Model curves come from exponential decays convolved with an instrument response,
 * or from closed-form exGaussian shapes. Fits run through alglib's lsfit, and the callbacks get
 * their response, offset, time step and optional exponential table through the FittingParams
 * object passed as the callback's obj. The remaining helpers threshold, slice, crop and score
 * matrices and turn them into bitmaps or palette bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using mylib;
using im3light;

namespace Algorithms
{
    /// <summary>
    /// Stateless container: every member is static except the two nested helper classes, so calls
    /// share no state beyond the arguments and FittingParams objects the caller passes in.
    /// </summary>
    public class Utils
    {
        #region CIS
        /// <summary>
        /// Default spacing between consecutive bins, used when a caller gives no time step and
        /// always in ConvolveEx.
        /// </summary>
        public const float DEFAULT_DELTA_T = 0.0976563f;
        /// <summary>
        /// Fixed length of every model curve built here: the ExGaussian samplers and the
        /// convolution methods always return this many points, whatever the input length.
        /// </summary>
        public const int DEFAULT_TIME_COUNTS = 256;
        /// <summary>
        /// Collapses the bin axis: each output cell is NumericUtils.Sum of that pixel's bin vector,
        /// so the result has rows×cols cells; row and column counts are read from the first row and
        /// pixel, so the block must be rectangular.
        /// </summary>
        public static float[][] ComputeZSum(float[][][] block)
        {
            int rows = block.Length;
            int cols = block[0].Length;
            int depth = block[0][0].Length;
            float[][] Zsum = new float[rows][];
            for (int y = 0; y < rows; y++)
            {
                Zsum[y] = new float[cols];
                for (int x = 0; x < cols; x++)
                {
                    float sum = NumericUtils.Sum(block[y][x]);                    
                    Zsum[y][x] = sum;
                }
            }

            return Zsum;
        }

        /// <summary>
        /// Same per-pixel bin total as the int overload below, but the integer sum is stored as
        /// float; the sum is kept in an int until it is stored.
        /// </summary>
        public static float[][] ComputeZSumFloat(int[][][] block)
        {
            int rows = block.Length;
            int cols = block[0].Length;
            int depth = block[0][0].Length;
            float[][] Zsum = new float[rows][];
            for (int y = 0; y < rows; y++)
            {
                Zsum[y] = new float[cols];
                for (int x = 0; x < cols; x++)
                {
                    int sum = 0;
                    for (int z = 0; z < depth; z++)
                    {
                        sum += block[y][x][z];
                    }
                    Zsum[y][x] = sum;
                }
            }

            return Zsum;
        }

        /// <summary>
        /// Integer per-pixel bin total; every pixel is assumed to have as many bins as pixel
        /// [0][0].
        /// </summary>
        public static int[][] ComputeZSum(int[][][] block)
        {
            int rows = block.Length;
            int cols = block[0].Length;
            int depth = block[0][0].Length;
            int[][] Zsum = new int[rows][];
            for (int y = 0; y < rows; y++)
            {
                Zsum[y] = new int[cols];
                for (int x = 0; x < cols; x++)
                {
                    int sum = 0;
                    for (int z = 0; z < depth; z++)
                    {
                        sum += block[y][x][z];
                    }
                    Zsum[y][x] = sum;
                }
            }

            return Zsum;
        }

        /// <summary>
        /// Gives the opposite reduction to ComputeZSum: one total per bin over all pixels, giving
        /// the summed curve of the whole block. Example: a 2×2 block whose pixels each hold 3
        /// counts in bin 5 gives zSums[5] = 12.
        /// </summary>
        public static float[] ComputeZSums(int[][][] block)
        {

            int rows = block.Length;
            int cols = block[0].Length;
            int depth = block[0][0].Length;
            
            float[] zSums = new float[depth];

            for (int z = 0; z < depth; z++)
            {
                int sum = 0;
                int num = 0;
                for (int x = 0; x < cols; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        sum += block[y][x][z];
                        num++;
                    }
                }
                zSums[z] = sum;
            }

            return zSums;
        }

        /// <summary>
        /// Builds the summed curve of a square window centred on (x, y) and returns, through
        /// sigmas, the standard deviation of the window's counts in each bin.
        /// </summary>
        public static float[] GetDecayTrace(int[][][] block, int x, int y, int bin, out float[] sigmas)
        {
            int rows = block.Length;
            int cols = block[0].Length;
            int depth = block[0][0].Length;

            // The window reaches bin pixels on each side and is clipped to the block, so near an
            // edge it shrinks. Example: x = 0, bin = 2 on a 10-column block gives columns 0..2
            // instead of -2..2.
            int left = x - bin, right = x + bin;
            int top = y - bin, bottom = y + bin;

            if (left < 0) { left = 0; }
            if (right >= cols) { right = cols - 1; }
            if (top < 0) { top = 0; }
            if (bottom >= rows) { bottom = rows - 1; }

            // Pixel count of the clipped window; sigData has this length and is refilled for each
            // bin, so idx restarts at 0 each time.
            int count = (bottom - top + 1) * (right - left + 1);
            float[] zSums = new float[depth];
            sigmas = new float[depth];

            float[] sigData = new float[count];

            #region fill decay trace vector
            for (int z = 0; z < depth; z++)
            {
                int idx = 0;
                for (int yi = top; yi <= bottom; yi++)
                {
                    for (int xi = left; xi <= right; xi++)
                    {
                        zSums[z] += block[yi][xi][z];
                        sigData[idx] = block[yi][xi][z];
                        idx++;
                    }
                }

                // The spread is taken over the window's pixels for this one bin, not over time.
                sigmas[z] = Statistics.StdDev(sigData);
            }
            #endregion

            return zSums;
        }

        /// <summary>
        /// Per-bin standard deviation over every pixel of the block, taken around that bin's mean.
        /// </summary>
        public static float[] ComputeZSigmas(int[][][] block)
        {
            int rows = block.Length;
            int cols = block[0].Length;
            int depth = block[0][0].Length;

            float[] zSigmas = new float[depth];

            for (int z = 0; z < depth; z++)
            {
                // Holds all pixel values of one bin; the gathering order does not change the mean
                // or deviation.
                int[] v = new int[cols * rows];

                int i = 0;
                for (int x = 0; x < cols; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        v[i] = block[y][x][z];
                        i++;
                    }
                }
                float mean = Statistics.Mean(v);

                zSigmas[z] = Statistics.StdDev(v, mean);
            }

            return zSigmas;
        }

        /// <summary>
        /// Per-bin deviation curve passed through FilterByGradient, which zeroes values below the
        /// threshold it derives.
        /// </summary>
        public static float[] ComputeZSigmasFiltered(int[][][] block)
        {
            float[] zSigmas = Utils.ComputeZSigmas(block);
            FilterByGradient(ref zSigmas);
            return zSigmas;
        }

        /// <summary>
        /// Per-bin total curve passed through FilterByGradient.
        /// </summary>
        public static float[] ComputeZSumsFiltered(int[][][] block)
        {
            float[] zSums = Utils.ComputeZSums(block);
            FilterByGradient(ref zSums);
            return zSums;
        }

        /// <summary>
        /// Zeroes in place the values of v below a threshold chosen from the curve's rise. It works
        /// on the step-to-step differences and takes the index of the largest one from
        /// Statistics.IndexOfMax. From there it measures how many steps pass before the first
        /// negative difference, then steps back the same distance from that index to read the
        /// threshold.
        /// </summary>
        public static void FilterByGradient(ref float[] v)
        {
            #region compute gradient of zSigmas
            // grad[i] is the change from v[i] to v[i+1], so it is one shorter than v.
            float[] grad = new float[v.Length - 1];

            for (int i = 0; i < grad.Length; i++)
            {
                grad[i] = v[i + 1] - v[i];
            }
            #endregion

            #region get the longest run of positive values in the gradient
            int longestRunStartAhead;

            {
                int longestRunStart;
                int runSize;

                longestRunStart = Statistics.IndexOfMax(grad);

                // Scans forward from the steepest step until the first falling difference; if none
                // falls, the scan stops at grad.Length.
                for (longestRunStartAhead = longestRunStart + 1; longestRunStartAhead < grad.Length; longestRunStartAhead++)
                {
                    if (grad[longestRunStartAhead] < 0)
                    {
                        break;
                    }
                }

                // Example: v = [1, 2, 5, 9, 10, 8] gives grad = [1, 3, 4, 1, -2]; if the steepest
                // step is index 2, the scan stops at 4 (grad[4] = -2), so runSize = 2.
                runSize = longestRunStartAhead - longestRunStart;

                #endregion

                // Steps back runSize positions from the steepest step, clamped at index 0. In the
                // example above, v[max(0, 2 - 2)] = v[0] = 1 becomes the threshold, so values
                // below 1 are zeroed and the rest are kept.
                float iRfThreshold = v[Math.Max(0, longestRunStart - runSize)];

                ApplyThreshold(ref v, iRfThreshold);
            }
        }

        /// <summary>
        /// Scales each matrix so its own maximum becomes 127.5 before adding them, so both inputs
        /// count equally and the sum peaks at 255 at most. A matrix whose maximum is zero makes its
        /// scale factor a float division by zero.
        /// </summary>
        public static float[][] CombineCfpYfp(float[][] cfp, float[][] yfp)
        {
            float max1 = Statistics.Max(cfp);
            float max2 = Statistics.Max(yfp);
            float[][] cfpz = Matrix.Mul(cfp, 127.5f / max1);
            float[][] yfpz = Matrix.Mul(yfp, 127.5f / max2);

            float[][] result = Matrix.Add(cfpz, yfpz);
            return result;
        }

        /// <summary>
        /// Adds the two curves first and then scales the sum so its peak is 255, which keeps the
        /// original ratio between the two inputs, unlike CombineCfpYfp.
        /// </summary>
        public static float[] CombineCfpYfpPreserveRatio(float[] cfp, float[] yfp)
        {
            float[] result = NumericUtils.Add(cfp, yfp);
            float max = Statistics.Max(result);
            return NumericUtils.Mul(result, 255 / max);
        }

        /// <summary>
        /// Vector form of the matrix version: each input is scaled to a peak of 127.5, then the two
        /// are added.
        /// </summary>
        public static float[] CombineCfpYfp(float[] cfp, float[] yfp)
        {
            float max1 = Statistics.Max(cfp);
            float max2 = Statistics.Max(yfp);
            float[] cfpz = NumericUtils.Mul(cfp, 127.5f / max1);
            float[] yfpz = NumericUtils.Mul(yfp, 127.5f / max2);

            float[] result = NumericUtils.Add(cfpz, yfpz);
            return result;
        }

        /// <summary>
        /// Samples SingleExGaussianNoIrf at times 0, timestep, 2·timestep and so on, for
        /// DEFAULT_TIME_COUNTS points. args must hold at least mu, sigma and rate; a fourth value,
        /// if present, is the amplitude.
        /// </summary>
        public static float[] ComputeExGaussian(double[] args, float timestep = DEFAULT_DELTA_T)
        {
            float[] res = new float[DEFAULT_TIME_COUNTS];
            for (int i = 0; i < DEFAULT_TIME_COUNTS; i++)
            {
                double fVal = 0;
                // The callback takes the time as a one-element point array and writes its result
                // through ref; obj is unused by this model, so null is passed.
                Utils.SingleExGaussianNoIrf(args, new double[] { i * timestep }, ref fVal, null);
                res[i] = (float)fVal;
            }
            return res;
        }

        /// <summary>
        /// Same sampling as ComputeExGaussian but with the LC4 form, which needs args of length
        /// four or more: mu, sigma, tau and amplitude.
        /// </summary>
        public static float[] ComputeExGaussianLC4(double[] args, float timestep = DEFAULT_DELTA_T)
        {
            float[] res = new float[DEFAULT_TIME_COUNTS];
            for (int i = 0; i < DEFAULT_TIME_COUNTS; i++)
            {
                double fVal = 0;
                Utils.SingleExGaussianNoIrfLC4(args, new double[] { i * timestep }, ref fVal, null);
                res[i] = (float)fVal;
            }
            return res;
        }

        /// <summary>
        /// Generic sampler for any alglib model delegate; func gets a null obj, so it must be a
        /// model that does not cast obj to FittingParams.
        /// </summary>
        public static float[] ComputeExGaussian(double[] args, alglib.ndimensional_pfunc func, float timestep = DEFAULT_DELTA_T)
        {
            float[] res = new float[DEFAULT_TIME_COUNTS];
            for (int i = 0; i < DEFAULT_TIME_COUNTS; i++)
            {
                double fVal = 0;
                func(args, new double[] { i * timestep }, ref fVal, null);
                res[i] = (float)fVal;
            }
            return res;
        }
        #endregion

        #region segments analysis helpers
        /// <summary>
        /// Splits a matrix into borders.Length - 1 layers of the same size. Each value is copied to
        /// exactly one layer, and every other cell of that layer stays zero.
        /// </summary>
        public static List<float[][]> GetSlices(float[][] m, float[] borders)
        {
            int rows = m.Length;
            int cols = m[0].Length;
            List<float[][]> slices = new List<float[][]>();
            for (int i = 0; i < borders.Length - 1; i++)
            {
                slices.Add(Matrix.Zeros(cols, rows));
            }

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    int slice = 0;
                    float val = m[y][x];
                    // A value goes to the first layer whose upper border is at least the value;
                    // values above every inner border fall through to the last layer. Example:
                    // borders [0, 10, 20, 30] give layers for values 5 → 0, 10 → 0, 15 → 1 and 40
                    // → 2.
                    for (; slice < borders.Length - 2; slice++)
                    {
                        if (val <= borders[slice + 1])
                        {
                            break;
                        }
                    }
                    slices[slice][y][x] = val;
                }
            }

            return slices;
        }

        /// <summary>
        /// Turns a label image into one layer per label. Label k, for k from 1 to the largest
        /// label, lands in layer k - 1, keeping the value k; zero cells are treated as background
        /// and go nowhere.
        /// </summary>
        public static List<float[][]> GetSlicesLabelled(float[][] m)
        {
            float n_segments = Statistics.Max(m);
            int rows = m.Length;
            int cols = m[0].Length;
            List<float[][]> slices = new List<float[][]>();
            // The layer count comes from the largest value, so labels must be positive whole
            // numbers; fractional labels are truncated by the cast below.
            for (int i = 0; i < n_segments; i++)
            {
                slices.Add(Matrix.Zeros(cols, rows));
            }

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    float val = m[y][x];
                    if (val != 0)
                    {
                        int slice = (int)val;
                        slices[slice - 1][y][x] = val;
                    }
                }
            }

            return slices;
        }

        /// <summary>
        /// Returns the row-major flat index y·cols + x of every nonzero cell. Example: on a
        /// 3-column matrix, cell (y = 1, x = 2) is index 5.
        /// </summary>
        public static int[] GetNonZeroIndices1d(float[][] m)
        {
            List<int> l = new List<int>();
            int rows = m.Length;
            int cols = m[0].Length;
            int i = 0;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    if (m[y][x] != 0)
                    {
                        l.Add(i);
                    }
                    i++;
                }
            }
            return l.ToArray();
        }
        
        /// <summary>
        /// Keeps only the values strictly greater than thr, wherever they stand in the vector, so
        /// negative values are dropped as well as near-zero ones.
        /// </summary>
        public static float[] RemoveLeadingZeros(float[] v, float thr = 1e-6f)
        {
            List<float> l = new List<float>();

            foreach (float num in v)
            {
                float n = num;
                if (n > thr)
                {
                    l.Add(n);
                }
            }
            return l.ToArray();
        }

        /// <summary>
        /// Halves width and height by averaging each 2×2 block. Integer division drops a trailing
        /// odd row or column, so a 5×5 input gives 2×2 built from its top-left 4×4.
        /// </summary>
        public static float[][] HalfDimensions(float[][] m)
        {
            int cols = m[0].Length / 2;
            int rows = m.Length / 2;
            float[][] m2 = new float[rows][];
            for (int y = 0; y < rows; y++)
            {
                m2[y] = new float[cols];
                for (int x = 0; x < cols; x++)
                {
                    int y2 = y * 2;
                    int x2 = x * 2;
                    m2[y][x] = 0.25f * (m[y2][x2] + m[y2 + 1][x2] + m[y2][x2 + 1] + m[y2 + 1][x2 + 1]);
                }
            }
            return m2;
        }
        #endregion
        #region helpers
        /// <summary>
        /// Drops exact zeros and keeps everything else, including negatives, in original order.
        /// </summary>
        public static float[] GetNonZeros(float[] v)
        {
            List<float> l = new List<float>();

            foreach (float num in v)
            {
                float n = num;
                if (n != 0)
                {
                    l.Add(n);
                }
            }
            return l.ToArray();
        }

        /// <summary>
        /// Rescales integer data with Matrix.Normalize1, multiplies by 255 in place to reach the
        /// byte range, then converts.
        /// </summary>
        public static Image ToBitmap(int[][] data)
        {
            float[][] m = Matrix.Normalize1(data);
            Matrix.Mul(ref m, 255);
            return ImageUtils.ConvertToBitmap(m);
        }

        public static Image ToBitmap(float[] data, int width)
        {
            return ImageUtils.ConvertToBitmap(data, width);
        }

        public static Image ToBitmap(float[][] data)
        {
            return ImageUtils.ConvertToBitmap(data);
        }

        /// <summary>
        /// Colours each cell by using its value as an index into three parallel channel tables.
        /// palette[0], [1] and [2] must have equal length, the cell values must be non-negative,
        /// and fractional values are truncated.
        /// </summary>
        public static Image ToBitmapWithPalette(float[][] data, byte[][] palette)
        {
            int cols = data[0].Length;
            int rows = data.Length;
            Bitmap bmp = new Bitmap(cols, rows);
            var rect = new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height);
            var opts = System.Drawing.Imaging.ImageLockMode.ReadWrite;
            var picFrm = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            var fmt = bmp.LockBits(rect, opts, picFrm);
            // For 32-bit pixels the stride is width·4, so the rows are contiguous and the running
            // tmpIdx below stays aligned with each row.
            int bytesCount = fmt.Height * fmt.Stride;
            byte[] rgb = new byte[bytesCount];

            // retrieve the bits from the image
            System.Runtime.InteropServices.Marshal.Copy(fmt.Scan0, rgb, 0, bytesCount);

            int tmpIdx = 0;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    // Values above the last palette entry are capped at that entry instead of
                    // indexing past the table.
                    int idx = (int)Math.Min(data[y][x], palette[0].Length - 1);
                    // Format32bppArgb stores each pixel in memory as blue, green, red, alpha, so
                    // palette[2] is written first and palette[0] ends up as the red channel; alpha
                    // is set fully opaque.
                    rgb[tmpIdx] = palette[2][idx];
                    rgb[tmpIdx + 1] = palette[1][idx];
                    rgb[tmpIdx + 2] = palette[0][idx];
                    rgb[tmpIdx + 3] = 255;
                    tmpIdx += 4;
                }
            }

            // copy back the data
            System.Runtime.InteropServices.Marshal.Copy(rgb, 0, fmt.Scan0, bytesCount);

            // release image bits
            bmp.UnlockBits(fmt);

            return bmp;
        }

        /// <summary>
        /// Same colour lookup as ToBitmapWithPalette but returns a tightly packed array of
        /// cols·rows·4 bytes with no stride padding.
        /// </summary>
        public static byte[] ToBytesWithPalette(float[][] data, byte[][] palette)
        {
            int cols = data[0].Length;
            int rows = data.Length;
            int bytesCount = cols * rows * 4;
            byte[] rgb = new byte[bytesCount];

            int tmpIdx = 0;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    int idx = (int)Math.Min(data[y][x], palette[0].Length - 1);
                    rgb[tmpIdx] = palette[2][idx];
                    rgb[tmpIdx + 1] = palette[1][idx];
                    rgb[tmpIdx + 2] = palette[0][idx];
                    // Unlike the bitmap version, the fourth byte of each pixel is left at 0.
                    rgb[tmpIdx + 3] = 0;
                    tmpIdx += 4;
                }
            }

            return rgb;
        }

        /// <summary>
        /// Multiplies all four bytes of pixel p, including the fourth, by scales[p]; i / 4 maps
        /// each byte to its pixel. The product is truncated by the byte cast, so scales should keep
        /// results within 0..255.
        /// </summary>
        public static byte[] ApplyIntensityScaling(byte[] bytes, float[] scales)
        {
            byte[] res = new byte[bytes.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = (byte)(bytes[i] * scales[i / 4]);
            }
            return res;
        }

        /// <summary>
        /// Caps p at max and truncates it to an int; the divide and multiply by max cancel out
        /// apart from float rounding.
        /// </summary>
        private static int scaleValue(float p, int max)
        {
            p = Math.Min(max, p);
            float scaled = (p / max) * max;
            return (int)scaled;
        }
        #endregion

        
        #region Analysis

        /// <summary>
        /// Returns the index of the first component in set whose bounding box shares more than half
        /// of its own area, or more than half of the reference box's area, with the reference box;
        /// -1 if there is none.
        /// </summary>
        public static int FindOverlappingSegmentIdx(ConnectedComponent refCc, ConnectedComponentSet set)
        {
            float overlapMinPorportion = 0.5f;
            System.Drawing.Rectangle r1 = new Rectangle(refCc.MinX, refCc.MinY, refCc.Width, refCc.Height);
            int a1 = r1.Width * r1.Height;
            for (int i = 0; i < set.Count; i++)
            {
                ConnectedComponent cc = set[i];

                System.Drawing.Rectangle r2 = new Rectangle(cc.MinX, cc.MinY, cc.Width, cc.Height);
                int a2 = r2.Width * r2.Height;
                
                // Components with an empty bounding box are skipped, so they never cause a
                // division by zero in the ratio below.
                if (a2 == 0)
                {
                    continue;
                }

                float overlap = ComputeOverlap(r1, r2);
                // Either ratio is enough. Example: a 4×4 box fully inside a 10×10 reference
                // overlaps by 16, and 16/16 = 1 exceeds 0.5 even though 16/100 does not.
                if (overlap / a1 > overlapMinPorportion || overlap / a2 > overlapMinPorportion)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Collects every component whose bounding box is covered by the reference box for more
        /// than overlapThr of the component's own area; only the candidate's area is tested here.
        /// </summary>
        public static List<int> FindOverlappingSegmentsIdx(ConnectedComponent refCc, ConnectedComponentSet set, float overlapThr = 0.8f)
        {
            System.Drawing.Rectangle r1 = new Rectangle(refCc.MinX, refCc.MinY, refCc.Width, refCc.Height);
            int a1 = r1.Width * r1.Height;

            List<int> l = new List<int>();

            for (int i = 0; i < set.Count; i++)
            {
                ConnectedComponent cc = set[i];

                System.Drawing.Rectangle r2 = new Rectangle(cc.MinX, cc.MinY, cc.Width, cc.Height);
                int a2 = r2.Width * r2.Height;

                if (a2 == 0)
                {
                    continue;
                }

                float overlap = ComputeOverlap(r1, r2);
                if (overlap / a2 > overlapThr)
                {
                    l.Add(i);
                }
            }
            return l;
        }
        #endregion

        /// <summary>
        /// Cluster quality score: mean squared distance to the assigned centres divided by the
        /// smallest squared gap between neighbouring centres, so lower values mean tighter, better
        /// separated classes.
        /// </summary>
        public static float ComputeValidity(float[] data, float[] thr, float[] centers)
        {
            float intra = ComputeIntraMeasure(data, thr, centers);
            float inter = ComputeInterMeasure(centers);
            return intra / inter;
        }

        /// <summary>
        /// Assigns each value to class j, the first threshold strictly greater than it, or
        /// thr.Length if there is none, and averages the squared distance to centers[j]. centers
        /// therefore needs thr.Length + 1 entries. Example: thr [10, 20], centers [5, 15, 25];
        /// value 12 goes to class 1 and adds (12 - 15)² = 9.
        /// </summary>
        public static float ComputeIntraMeasure(float[] data, float[] thr, float[] centers)
        {
            float r = 0;
            for (int i = 0; i < data.Length; i++)
            {
                float val = data[i];
                int j = 0;
                for (; j < thr.Length; j++)
                {
                    if (val < thr[j])
                    {
                        break;
                    }
                }

                float dist = val - centers[j];
                r += dist * dist;
            }
            // Dividing by data.Length gives a mean; empty data yields NaN from the float division.
            r /= data.Length;
            return r;
        }

        /// <summary>
        /// Smallest squared difference between adjacent centres; with fewer than two centres it
        /// stays float.MaxValue. Only neighbours are compared, so the centres are expected in
        /// order.
        /// </summary>
        public static float ComputeInterMeasure(float[] centers)
        {
            float dist = float.MaxValue;
            for (int i = 1; i < centers.Length; i++)
            {
                float d = centers[i] - centers[i - 1];
                d *= d;
                if (dist > d)
                {
                    dist = d;
                }
            }
            return dist;
        }

        /// <summary>
        /// Assumes data is a rectangle of data where rows have the same length
        /// </summary>
        public static float[][] LoadMatrix(string file)
        {
            string[] lines = System.IO.File.ReadAllLines(file);
            // Each line becomes one row, split on single spaces by StringUtils.ToFloats.
            List<float[]> l = StringUtils.ToFloats(lines, ' ');
            return l.ToArray();
        }

        /// <summary>
        /// Area of the intersection of the two rectangles; Rectangle.Intersect returns an empty
        /// rectangle when they do not meet, so disjoint inputs give 0.
        /// </summary>
        public static float ComputeOverlap(Rectangle rect1, Rectangle rect2)
        {
            Rectangle rect = Rectangle.Intersect(rect1, rect2);
            return rect.Width * rect.Height;
        }

        /// <summary>
        /// Overlap area of the two components' bounding boxes, built from MinX, MinY, Width and
        /// Height.
        /// </summary>
        public static float ComputeRectOverlap(ConnectedComponent cc1, ConnectedComponent cc2)
        {
            System.Drawing.Rectangle r1 = new Rectangle(cc1.MinX, cc1.MinY, cc1.Width, cc1.Height);
            System.Drawing.Rectangle r2 = new Rectangle(cc2.MinX, cc2.MinY, cc2.Width, cc2.Height);
            return ComputeOverlap(r1, r2);
        }

        /// <summary>
        /// In place: values below thr become 0, and values equal to or above it become 1.
        /// </summary>
        public static void Binarize(ref float[][] m, float thr)
        {
            int rows = m.Length;
            int cols = m[0].Length;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    m[y][x] = (m[y][x] < thr) ? (0) : (1);
                }
            }
        }

        /// <summary>
        /// In place: values strictly below thr become 0; values equal to thr are kept.
        /// </summary>
        public static void ApplyThreshold(ref float[] m, float thr)
        {
            int len = m.Length;
            for (int x = 0; x < len; x++)
            {
                if (m[x] < thr)
                {
                    m[x] = 0;
                }
            }
        }

        /// <summary>
        /// Matrix form of ApplyThreshold; the column count comes from row 0, so the rows must be of
        /// equal length.
        /// </summary>
        public static void ApplyThreshold(ref float[][] m, float thr)
        {
            int rows = m.Length;
            int cols = m[0].Length;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    if (m[y][x] < thr)
                    {
                        m[y][x] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// In place: values strictly above thr are replaced by newValue, which clips the top of the
        /// range.
        /// </summary>
        public static void ApplyThresholdTop(ref float[] v, float thr, float newValue)
        {
            int len = v.Length;
            for (int x = 0; x < len; x++)
            {
                if (v[x] > thr)
                {
                    v[x] = newValue;
                }
            }
        }

        /// <summary>
        /// Matrix form of ApplyThresholdTop, with the same rectangular-row requirement.
        /// </summary>
        public static void ApplyThresholdTop(ref float[][] m, float thr, float newValue)
        {
            int rows = m.Length;
            int cols = m[0].Length;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    if (m[y][x] > thr)
                    {
                        m[y][x] = newValue;
                    }
                }
            }
        }

        public static float[][] MaskMul(float[][] data, float[][] mask)
        {
            return Matrix.MaskMul(data, mask);
        }

        /// <summary>
        /// Returns a new matrix without the last right columns and bottom rows; the top-left corner
        /// is kept.
        /// </summary>
        public static T[][] CropRightBottom<T>(T[][] m, int right, int bottom)
        {
            int newWidth = m[0].Length - right;
            int newHeight = m.Length - bottom;
            T[][] c = new T[newHeight][];
            for (int y = 0; y < newHeight; y++)
            {
                c[y] = new T[newWidth];

                for (int x = 0; x < newWidth; x++)
                {
                    c[y][x] = m[y][x];
                }
            }
            return c;
        }

        /// <summary>
        /// Returns a new matrix without left columns at the start of each row and right columns at
        /// the end; the row count is unchanged.
        /// </summary>
        public static T[][] CropLeftRight<T>(T[][] m, int left, int right)
        {
            int newWidth = m[0].Length - left - right;
            int newHeight = m.Length;
            T[][] c = new T[newHeight][];
            for (int y = 0; y < newHeight; y++)
            {
                c[y] = new T[newWidth];

                for (int x = 0; x < newWidth; x++)
                {
                    c[y][x] = m[y][x + left];
                }
            }
            return c;
        }

        /// <summary>
        /// Flattens with Conversion.ToVector, then keeps only the nonzero entries in that order.
        /// </summary>
        public static float[] ToVectorNonZeroes(float[][] m)
        {
            float[] v = Conversion.ToVector(m);
            List<float> l = new List<float>();
            foreach (float f in v)
            {
                float n = f;
                if (n != 0)
                {
                    l.Add(n);
                }
            }
            return l.ToArray();
        }

        public static T[] ToVector<T>(T[][] m)
        {
            return Conversion.ToVector(m);
        }

        public static float[][] ToMatrix(float[] v, int rowsCount)
        {
            return Conversion.ToMatrix(v, rowsCount);
        }


        /// <summary>
        /// Divides every element by the matrix maximum so the largest becomes 1. An all-zero or
        /// empty-peak matrix (max 0) is cloned unchanged to avoid dividing by zero.
        /// </summary>
        public static float[][] Normalize(float[][] m)
        {
            int rows = m.Length;
            float max = Statistics.Max(m);
            if (max == 0)
            {
                return Matrix.Clone(m);
            }
            float[][] c = new float[rows][];
            for (int y = 0; y < rows; y++)
            {
                c[y] = NumericUtils.Mul(m[y], 1 / max);
            }
            return c;
        }

        /// <summary>
        /// Resizes by round-tripping through a Bitmap, so the values come back as whatever
        /// ImageUtils' conversion and grayscale readback produce, not in the input's scale.
        /// </summary>
        public static float[][] Resize(float[][] m, int width, int height)
        {
            Bitmap bmpOriginal = ImageUtils.ConvertToBitmap(m);
            Bitmap bmpResized = ImageUtils.Resize(bmpOriginal, width, height);
            float[][] m2 = ImageUtils.ConvertToGrayscaleTableFloat(bmpResized);
            return m2;
        }

        public static float[][] Dilate(float[][] img, int radius)
        {
            return ImageUtils.Dilate(img, radius);
        }
        
        /// <summary>
        /// Decay of amplitude a and lifetime tau convolved with irf, with the response shifted by
        /// ts bins. The time step is always DEFAULT_DELTA_T, and the output always has
        /// DEFAULT_TIME_COUNTS points.
        /// </summary>
        public static float[] ConvolveEx(float a, float tau, float[] irf, int ts)
        {
            float[] result = new float[DEFAULT_TIME_COUNTS];
            for (int j = 0; j < result.Length; j++)
            {
                // start is how far output bin j lies past the end of the shifted response; while
                // it is negative, only irf.Length + start response samples are summed.
                int start = ts + j - irf.Length;

                float sum = 0;
                // Example: irf of 10 samples and ts = 5; at j = 0, start = -5, so 5 terms are
                // summed; from j = 5 on, all 10 are.
                for (int i = 0; i < irf.Length + start && i < irf.Length; i++)
                {
                    sum += (float)Math.Exp(-(j + i) * DEFAULT_DELTA_T / tau) * irf[i];
                }
                result[j] = a * sum;
            }
            return result;
        }

        /// <summary>
        /// Like ConvolveEx, but the exponent offset depends on start instead of j, and the time
        /// step is passed in. Before the response has fully passed (start ≤ 0), a truncated
        /// response is used with no offset; after it, every sample is used with the decay offset by
        /// start bins.
        /// </summary>
        public static float[] Convolve(float a, float tau, float[] irf, int ts, float timestep)
        {
            float[] result = new float[DEFAULT_TIME_COUNTS];
            for (int j = 0; j < result.Length; j++)
            {
                int start = ts + j - irf.Length;

                float sum = 0;
                // Example: irf of 10 samples and ts = 5. At j = 6, start = 1, so the terms are
                // exp(-(i + 1)·timestep/tau)·irf[i]. At j = 5, start = 0, so the else branch sums
                // all 10 terms with no offset.
                if(start > 0)
                {
                    for (int i = 0; i < irf.Length; i++)
                    {
                        sum += (float)Math.Exp(-(i + start) * timestep / tau) * irf[i];
                    }
                }
                else
                {
                    for (int i = 0; i < irf.Length + start; i++)
                    {
                        sum += (float)Math.Exp(-(i) * timestep / tau) * irf[i];
                    }
                }
                
                result[j] = a * sum;
            }
            return result;
        }

        /// <summary>
        /// Same result as Convolve, but each exponential comes from the previous one by multiplying
        /// with a constant factor. expLut, if given, replaces Math.Exp for the two starting values.
        /// </summary>
        public static float[] ConvolveLUT(float a, float tau, float[] irf, int ts, float timestep, Lut expLut)
        {
            float[] result = new float[DEFAULT_TIME_COUNTS];
            for (int j = 0; j < DEFAULT_TIME_COUNTS; j++)
            {
                int start = ts + j - irf.Length;

                float sum = 0;

                // Equals irf.Length once start ≥ 0; if start ≤ -irf.Length it is zero or negative,
                // the loop below does not run, and the bin stays 0.
                int count = Math.Min(irf.Length, irf.Length + start);
                float ts_tau = timestep / tau;
                // The first term's exponent is -start·timestep/tau only after the response has
                // passed, matching the two branches in Convolve.
                float argInc = start > 0 ? start * ts_tau : 0;

                float ex, ex_tau;
                if (expLut == null)
                {
                    ex = (float)Math.Exp(-argInc);
                    ex_tau = (float)Math.Exp(-ts_tau);
                }
                else
                {
                    ex = expLut.GetValue(-argInc);
                    ex_tau = expLut.GetValue(-ts_tau);
                }


                // After i steps, ex equals exp(-(start + i)·timestep/tau) when start > 0, or
                // exp(-i·timestep/tau) otherwise, so no exponential is evaluated inside the loop.
                for (int i = 0; i < count; i++)
                {
                    sum += ex * irf[i];
                    ex *= ex_tau;
                }
                
                result[j] = a * sum;
            }
            return result;
        }

        /// <summary>
        /// Element-wise 1/v with zeros mapped to 0 instead of infinity.
        /// </summary>
        public static float[] Reciprocal(float[] v)
        {
            float[] r = new float[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                r[i] = v[i] != 0 ? (1f / v[i]) : 0;
            }
            return r;
        }

        /// <summary>
        /// Cuts out subvector from start to end (both inclusive)
        /// </summary>
        public static T[] Subvector<T>(T[] v, int start, int end)
        {
            T[] res = new T[end - start + 1];
            for (int i = start; i <= end; i++)
            {
                res[i - start] = v[i];
            }
            return res;
        }

        /// <summary>
        /// Cuts out subvector from start to end (both inclusive), filters out single points in the second half
        /// </summary>
        public static float[] SubvectorFilterEnd(float[] v, int start, int end)
        {
            // res[k] is v[start + k].
            float[] res = Subvector(v, start, end);

            // Only the second half is scanned, and the last element is never tested because it
            // lacks a right neighbour; the start index is at least 1 whenever the loop runs, so
            // res[i - 1] is valid.
            for (int i = res.Length / 2; i < res.Length - 1; i++)
            {
                // A nonzero value with zeros on both sides counts as an isolated point and is
                // zeroed.
                if (res[i] != 0 && res[i - 1] == 0 && res[i + 1] == 0)
                {
                    res[i] = 0;
                    // The next element is a zero just checked as a neighbour, so it is skipped.
                    i++;
                }
            }

            return res;
        }

        /// <summary>
        /// Plain integer sum; an empty array gives 0.
        /// </summary>
        public static int Sum(int[] v)
        {
            int s = 0;
            for (int i = 0; i < v.Length; i++)
            {
                s += v[i];
            }
            return s;
        }

        /// <summary>
        /// Returns a scaled copy; the input array is left untouched.
        /// </summary>
        public static int[] Mul(int[] v, int a)
        {
            int[] res = (int[])v.Clone();
            for (int i = 0; i < v.Length; i++)
            {
                res[i] *= a;
            }
            return res;
        }

        /// <summary>
        /// Divides each entry by the total so the result sums to 1. A zero total gives NaN or
        /// infinities from the float division, not an exception.
        /// </summary>
        public static float[] NormalizeL1(int[] v)
        {
            int sum = Sum(v);
            float[] r = new float[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                r[i] = v[i] / (float)sum;
            }
            return r;
        }

        /// <summary>
        /// Least-squares line through (x, y) by the normal equations. l has two rows, x and all
        /// ones, so solving (l·lᵀ)·a = l·y gives a[0] as the coefficient of x and a[1] as the
        /// constant term.
        /// </summary>
        public static float[] LinearFit(float[] x, float[] y)
        {
            List<float[]> l = new List<float[]>();
            l.Add(x);
            float[] buf = new float[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                buf[i] = 1;
            }
            l.Add(buf);

            // l·lᵀ is the 2×2 matrix of sums Σx², Σx, Σx, n, and l·y is the pair Σxy, Σy.
            List<float[]> ot = Matrix.Transpose(l);
            float[] a;
            Matrix.Solve(Matrix.Mul(l.ToArray(), ot.ToArray()), Matrix.Mul(l.ToArray(), y), out a);
            return a;
        }
        
        /// <summary>
        /// Fits SingleExpFastCallback to (x, y) with alglib, starting from b0, which must have two
        /// or three parameters. Box bounds and per-parameter scales are fixed here; pars supplies
        /// the response, shift, time step, optional weights and exponential table to the callback.
        /// </summary>
        public static float[] AlglibFitting(double[] x, double[] y, double[] b0, FittingParams pars = null)
        {
            // alglib's lsfit takes the sample points as an n×1 matrix, so each x becomes one row.
            double[,] xx = new double[x.Length, 1];
            for (int i = 0; i < x.Length; i++)
            {
                xx[i, 0] = x[i];
            }
            double[] wsqrt = y;

            double[] c; // where result is stored
            int pCount = b0.Length; // parameters count

            double epsx = 0.0;
            double epsf = 0.00001;
            int maxits = 0; // default 0

            alglib.lsfitstate state;
            alglib.lsfitreport rep;

            double diff = 1e-4;
            double[] weights = pars.Weights != null ? Conversion.ToDoubles(pars.Weights) : null;
            
            // Bounds: parameter 0 in [0, 1], parameter 1 in [5, 45] and, with three parameters,
            // parameter 2 in [0, 5]; unset entries stay 0.
            double[] lbs = new double[pCount];
            lbs[1] = 5;
            double[] hbs = new double[pCount];
            hbs[0] = 1;
            hbs[1] = 45;
            if (pCount > 2)
            {
                hbs[2] = 5;
            }

            // With weights the weighted least-squares form is used; otherwise every point counts
            // equally.
            if (weights != null)
            {
                alglib.lsfitcreatewf(xx, wsqrt, weights, b0, diff, out state);
            }
            else
            {
                alglib.lsfitcreatef(xx, wsqrt, b0, diff, out state);
            }
            // Only epsf is set to stop the fit; epsx and maxits are left at 0.
            alglib.lsfitsetcond(state, epsx, epsf, maxits);
            alglib.lsfitsetbc(state, lbs, hbs);           

            try
            {
                if (pCount > 2)
                {
                    // The scale tells the optimizer the typical size of each parameter, so a step
                    // in parameter 1 is treated as 1000 times larger than one in parameter 0.
                    alglib.lsfitsetscale(state, new double[] { 1, 1000, 10 });
                }
                else
                {
                    alglib.lsfitsetscale(state, new double[] { 1, 1000 });
                }
                // pars is passed as the callback's obj argument, which is how the callback reaches
                // the response and shift.
                alglib.lsfitfit(state, SingleExpFastCallback, null, pars);
                alglib.lsfitresults(state, out int info, out c, out rep);
            }
            catch (Exception ex)
            {
                // If alglib throws, two zeros are returned instead of a result, so callers see a
                // zero amplitude rather than an exception.
                c = new double[2];
            }

            return Conversion.ToFloats(c);
        }

        /// <summary>
        /// General lsfit driver: the model, bounds and optional scale all come from pars.
        /// BoundaryLow and BoundaryHigh must match b0 in length, and the model delegate receives
        /// pars as obj.
        /// </summary>
        public static float[] AlglibFittingExGauss(double[] x, double[] y, double[] b0, FittingParams pars)
        {
            double[,] xx = new double[x.Length, 1];
            for (int i = 0; i < x.Length; i++)
            {
                xx[i, 0] = x[i];
            }
            double[] wsqrt = y;

            double[] c; // where result is stored

            double epsx = 0.0;
            double epsf = 0.00001;
            int maxits = 0; // default 0

            alglib.lsfitstate state;
            alglib.lsfitreport rep;

            double diff = 1e-4;
            double[] weights = pars.Weights != null ? Conversion.ToDoubles(pars.Weights) : null;

            double[] lbs = Conversion.ToDoubles(pars.BoundaryLow);
            double[] hbs = Conversion.ToDoubles(pars.BoundaryHigh);
            double[] scale = Conversion.ToDoubles(pars.Scale);

            alglib.ndimensional_pfunc func = pars.ObjFunction;

            if (weights != null)
            {
                alglib.lsfitcreatewf(xx, wsqrt, weights, b0, diff, out state);
            }
            else
            {
                alglib.lsfitcreatef(xx, wsqrt, b0, diff, out state);
            }
            alglib.lsfitsetcond(state, epsx, epsf, maxits);
            alglib.lsfitsetbc(state, lbs, hbs);           

            try
            {
                // Scaling is optional here; without pars.Scale, alglib uses its default scaling.
                if (pars.Scale != null)
                {
                    alglib.lsfitsetscale(state, scale);
                }
                alglib.lsfitfit(state, func, null, pars);
                alglib.lsfitresults(state, out int info, out c, out rep);
            }
            catch (Exception ex)
            {
                // On failure the initial guess comes back unchanged, so callers cannot tell a
                // failed fit from a fit that did not move.
                c = b0;
            }

            return Conversion.ToFloats(c);
        }

        #region fitting callbacks
        /// <summary>
        /// c[0] - amplitude
        /// c[1] - decay constant
        /// </summary>
        public static void SingleExpCallback(double[] c, double[] x, ref double func, object obj)
        {
            FittingParams pars = (FittingParams)obj;
            int ts = pars.ts;
            float[] irf = pars.irf;

            int i = (int)x[0];
            // Uses the same bin shift as the convolution methods: start < 0 means the response is
            // only partly inside at bin i.
            int start = ts + i - irf.Length;

            float val = 0;

            int count = Math.Min(irf.Length, irf.Length + start);
            // No time step is applied here, so c[1] is measured in bins.
            float ts_tau = (float)(1 / c[1]);
            float argInc = start > 0 ? start * ts_tau : 0;

            // Without a table, the exponent grows by ts_tau at each response sample and Math.Exp
            // is called once per term.
            if (pars.ExpLut == null)
            {
                for (int j = 0; j < count; j++)
                {
                    val += (float)Math.Exp(-argInc) * irf[j];
                    argInc += ts_tau;
                }
            }
            else
            {
                // With a table, each term is interpolated inline: lutIdx is the table cell below
                // -argInc, t2 is the fraction toward the next cell and t1 its complement. The
                // argument must stay inside the table so that lutIdx + 1 is valid.
                float c1 = 1 / pars.ExpLut.StepX;
                for (int j = 0; j < count; j++)
                {
                    int lutIdx = (int)((-argInc - pars.ExpLut.StartX) * c1);
                    float t2 = Math.Abs((-argInc - (pars.ExpLut.StartX + pars.ExpLut.StepX * lutIdx)) * c1);
                    float t1 = 1 - t2;
                    val += ((pars.ExpLut.Values[lutIdx] * t1 + pars.ExpLut.Values[lutIdx + 1] * t2) * irf[j]);
                    argInc += ts_tau;
                }
            }

            func = c[0] * val;
        }

        /// <summary>
        /// c[0] - amplitude
        /// c[1] - decay constant
        /// c[2] - starting time for convolution
        /// </summary>
        public static void SingleExpFastCallback(double[] c, double[] x, ref double func, object obj)
        {
            FittingParams pars = (FittingParams)obj;
            // With three fit parameters the response shift is fitted (c[2]) instead of taken from
            // pars.ts, and it may be fractional.
            float ts = c.Length > 2 ? (float)c[2] : pars.ts;
            float[] irf = pars.irf;
            float timeStep = pars.timeStep;

            int i = (int)x[0];
            // Adding 0.5 before the int cast rounds non-negative values to the nearest bin.
            // Example: ts = 12.6, i = 3, irf of 10 samples gives 6.1 and therefore start = 6.
            int start = (int)(ts + i - irf.Length + 0.5f);

            float val = 0;

            int count = Math.Min(irf.Length, irf.Length + start);
            float ts_tau = (float)(timeStep / c[1]);
            float argInc = start > 0 ? start * ts_tau : 0;

            float ex, ex_tau;
            // Same recurrence as ConvolveLUT: one start value and one per-step factor, then one
            // multiplication per response sample.
            if (pars.ExpLut == null)
            {
                ex = (float)Math.Exp(-argInc);
                ex_tau = (float)Math.Exp(-ts_tau);
            }
            else
            {
                // A zero argument skips the table and uses exp(0) = 1 directly, so GetValue is
                // only asked for negative arguments.
                ex = argInc > 0 ? pars.ExpLut.GetValue(-argInc) : 1;
                ex_tau = ts_tau > 0 ? pars.ExpLut.GetValue(-ts_tau) : 1;
            }

            for (int j = 0; j < count; j++)
            {
                val += ex * irf[j];
                ex *= ex_tau;
            }

            // c[0] scales the whole convolved curve, matching ConvolveLUT's a.
            func = c[0] * val;
        }

        /// <summary>
        /// c[0] - amplitude
        /// c[1] - decay constant
        /// </summary>
        public static void SingleExGaussianCallback(double[] c, double[] x, ref double func, object obj)
        {
            FittingParams pars = (FittingParams)obj;
            // The response is normalized to unit sum so that Mean and SD below treat it as a
            // distribution over positions.
            float irfSum = NumericUtils.Sum(pars.irf);
            float[] irfNorm = NumericUtils.Mul(pars.irf, 1f / irfSum);
            // Positions for the response samples come from NumericUtils.Sequence, starting at 1
            // with step 1.
            float[] xx = NumericUtils.Sequence(1f, irfNorm.Length, 1f);
            int ts = pars.ts;
            // nu is the response's weighted centre and sigma its weighted spread; they stand in
            // for the Gaussian part of the model. All of this is recomputed on every evaluation.
            float nu = Mean(xx, irfNorm);

            float sigma = SD(xx, irfNorm, nu);
            float sigma2 = sigma * sigma;
            // c[1] is the decay time in bins; inv_T is its rate.
            float inv_T = (float)(1d / c[1]);

            float eta2 = inv_T * sigma2;
            int ti = (int)x[0];
            float a = nu - ti;
            // Exponent of the closed form: (1/T)·((nu - t) + sigma²/(2T)).
            float sp2 = inv_T * 0.5f * (2 * a + eta2);
            float sp = (float)(c[0]);
            sp *= (float)(inv_T * 0.5f * Math.Exp((sp2)));
            float z = 0.70710677f * (a + eta2) / sigma;
            // The amplitude term times 1 - erf of the scaled argument gives the decaying shape at
            // bin ti.
            func = sp * (1 - (float)NumericUtils.Erf(z));
        }

        /// <summary>
        /// Closed-form exGaussian at time x[0]. c[0] is the Gaussian centre, c[1] its width and
        /// c[2] the decay rate (a rate, not a time); the optional c[3] is the amplitude, which
        /// otherwise defaults to 1.
        /// </summary>
        public static void SingleExGaussianNoIrf(double[] c, double[] x, ref double func, object obj)
        {
            double mu = c[0];
            double sigma = c[1];
            double sigma2 = sigma * sigma;
            double lambda = c[2];
            double eta2 = lambda * sigma2;
            double t = x[0];
            double a = mu - t;
            double sp2 = lambda * 0.5 * (2 * a + eta2);
            double sp = lambda * 0.5 * Math.Exp(sp2);
            // Lets the same callback serve three- and four-parameter fits.
            double amplitude = c.Length > 3 ? c[3] : 1;
            double z = 0.7071067690849304 * (a + eta2) / sigma;
            func = amplitude * sp * (1 - (float)NumericUtils.Erf(z));
        }

        /// <summary>
        /// exGaussian with c[2] as a decay time tau. It uses NumericUtils.Phi of a standardized
        /// argument instead of the erf form, and the peak factor is 1/tau.
        /// </summary>
        public static void SingleExGaussianNoIrfLC3(double[] c, double[] x, ref double func, object obj)
        {
            double mu = c[0];
            double sigma = c[1];
            double sigma2 = sigma * sigma;
            double tau = c[2];
            double invTau = 1.0 / tau;
            double u = (x[0] - mu - sigma2 * invTau) / sigma;
            double phi = NumericUtils.Phi(u);
            double arg = invTau * (mu + sigma2 * 0.5 * invTau - x[0]);
            double ex = Math.Exp(arg);
            func = invTau * ex * phi;
        }

        /// <summary>
        /// Same shape as LC3 but c[3] replaces the 1/tau factor as a free amplitude, so c needs
        /// four entries.
        /// </summary>
        public static void SingleExGaussianNoIrfLC4(double[] c, double[] x, ref double func, object obj)
        {
            double mu = c[0];
            double sigma = c[1];
            double sigma2 = sigma * sigma;
            double tau = c[2];
            double invTau = 1.0 / tau;
            double u = (x[0] - mu - sigma2 * invTau) / sigma;
            double phi = NumericUtils.Phi(u);
            double arg = invTau * (mu + sigma2 * 0.5 * invTau - x[0]);
            double ex = Math.Exp(arg);
            func = c[3] * ex * phi;
        }

        /// <summary>
        /// LC4 plus a constant baseline c[4]; c needs five entries.
        /// </summary>
        public static void SingleExGaussianNoIrfLC4Offset(double[] c, double[] x, ref double func, object obj)
        {
            double mu = c[0];
            double sigma = c[1];
            double sigma2 = sigma * sigma;
            double tau = c[2];
            double invTau = 1.0 / tau;
            double u = (x[0] - mu - sigma2 * invTau) / sigma;
            double phi = NumericUtils.Phi(u);
            double arg = invTau * (mu + sigma2 * 0.5 * invTau - x[0]);
            double ex = Math.Exp(arg);
            double offset = c[4];
            func = c[3] * ex * phi + offset;
        }

        /// <summary>
        /// Shifts the centre by c[4] before evaluating; unlike LC4, the amplitude c[3] multiplies
        /// 1/tau instead of replacing it.
        /// </summary>
        public static void SingleExGaussianNoIrfLC4Shift(double[] c, double[] x, ref double func, object obj)
        {
            double mu = c[0];
            double sigma = c[1];
            double sigma2 = sigma * sigma;
            double tau = c[2];
            double invTau = 1.0 / tau;
            double shift = c[4];
            mu += shift;
            double u = (x[0] - mu - sigma2 * invTau) / sigma;
            double phi = NumericUtils.Phi(u);
            double arg = invTau * (mu + sigma2 * 0.5 * invTau - x[0]);
            double ex = Math.Exp(arg);
            func = c[3] * invTau * ex * phi;
        }

        /// <summary>
        /// Shifted form with a constant baseline c[5] added; c needs six entries.
        /// </summary>
        public static void SingleExGaussianNoIrfLC4ShiftOffset(double[] c, double[] x, ref double func, object obj)
        {
            double mu = c[0];
            double sigma = c[1];
            double sigma2 = sigma * sigma;
            double tau = c[2];
            double invTau = 1.0 / tau;
            double shift = c[4];
            mu += shift;
            double u = (x[0] - mu - sigma2 * invTau) / sigma;
            double phi = NumericUtils.Phi(u);
            double arg = invTau * (mu + sigma2 * 0.5 * invTau - x[0]);
            double ex = Math.Exp(arg);
            double offset = c[5];
            func = c[3] * invTau * ex * phi + offset;
        }
        #endregion

        #region obsolete
        public static void InitFittingTerms(float[] irf)
        {
        }
        #endregion

        #region segments analysis

        /// <summary>
        /// Shannon entropy (natural log) of how the data fall into thr.Length + 1 bins, each value
        /// going to the first threshold strictly above it. Example: four values split two and two
        /// over three bins give p = 0.5, 0.5 and 0, so the entropy is ln 2 ≈ 0.693.
        /// </summary>
        public static float ComputeEntropy(float[] data, float[] thr)
        {
            int[] frequency = new int[thr.Length + 1];
            for (int i = 0; i < data.Length; i++)
            {
                float val = data[i];
                int j = 0;
                for (; j < thr.Length; j++)
                {
                    if (val < thr[j])
                    {
                        break;
                    }
                }
                frequency[j]++;
            }

            float entropy = 0;
            foreach (int f in frequency)
            {
                float p = (float)f / data.Length;
                // Empty bins are skipped, so p·log p never meets log 0. Empty data makes every p
                // NaN, which fails this test, so the result is 0.
                if (p > 0)
                {
                    entropy -= (float)(p * Math.Log(p));
                }
            }
            return entropy;
        }

        /// <summary>
        /// Same binning, but only bins from startIdx on enter the sum; their probabilities are
        /// still relative to all the data, so the lower bins still dilute them.
        /// </summary>
        public static float ComputeEntropy(float[] data, float[] thr, int startIdx)
        {
            int[] frequency = new int[thr.Length + 1];
            for (int i = 0; i < data.Length; i++)
            {
                float val = data[i];
                int j = 0;
                for (; j < thr.Length; j++)
                {
                    if (val < thr[j])
                    {
                        break;
                    }
                }
                frequency[j]++;
            }

            float entropy = 0;
            for (int i = startIdx; i < frequency.Length; i++)
            {
                int f = frequency[i];
                float p = (float)f / data.Length;
                if (p > 0)
                {
                    entropy -= (float)(p * Math.Log(p));
                }
            }
            return entropy;
        }

        public static float ComputeReducedChiSquare(float[] target, float[] vals, float[] sigmas, int paramsCount, out float[] chi2vals)
        {
            // sgm holds the squared sigmas; sigmas itself is left untouched.
            float[] sgm = (float[])sigmas.Clone();
            NumericUtils.Sqr(ref sgm);
            chi2vals = NumericUtils.Sub(target, vals);
            float[] chi2vals2 = (float[])chi2vals.Clone();
            NumericUtils.Sqr(ref chi2vals2);
            for (int i = 0; i < sgm.Length; i++)
            {
                // Points with zero sigma or zero target are excluded by setting both outputs to 0,
                // but they still count in the degrees of freedom below.
                if (sgm[i] != 0 && target[i] != 0)
                {
                    chi2vals2[i] /= sgm[i];
                    // The returned per-point residuals are divided by sigma squared, not by sigma.
                    chi2vals[i] /= sgm[i];
                }
                else
                {
                    chi2vals2[i] = 0;
                    chi2vals[i] = 0;
                }
            }
            float s = NumericUtils.Sum(chi2vals2);
            // Divides by n - paramsCount - 1. Example: 256 points and a 2-parameter fit give 253.
            return s / (sgm.Length - paramsCount - 1);
        }

        /// <summary>
        /// Squared residuals are divided by the target value, as in Pearson's statistic, for points
        /// start..end inclusive. The sum is averaged over that range rather than divided by degrees
        /// of freedom.
        /// </summary>
        public static float ComputeChiSquare(float[] target, float[] vals, int start, int end, out float[] chi2vals)
        {
            chi2vals = NumericUtils.Sub(target, vals);
            float[] chi2vals2 = (float[])chi2vals.Clone();
            NumericUtils.Sqr(ref chi2vals2);
            // Entries outside start..end keep the raw residual in chi2vals and take no part in the
            // sum.
            for (int i = start; i <= end; i++)
            {
                if (target[i] != 0)
                {
                    chi2vals2[i] /= target[i];
                    chi2vals[i] /= target[i];
                }
                else
                {
                    chi2vals2[i] = 0;
                    chi2vals[i] = 0;
                }
            }
            // Subvector is inclusive on both ends, so the range holds end - start + 1 points.
            float s = NumericUtils.Sum(Subvector(chi2vals2, start, end));
            return s / (end - start + 1);
        }

        /// <summary>
        /// Weighted third central moment over sd³. There is no division by the weight total, so
        /// freq must already sum to 1 for this to be the skewness.
        /// </summary>
        public static float Skew(float[] x, float[] freq, float mean, float sd)
        {
            float res = 0;
            for (int i = 0; i < x.Length; i++)
            {
                float d = x[i] - mean;
                res += freq[i] * d * d * d;
            }
            res /= (sd * sd * sd);
            return res;
        }

        public static double Skew(double[] x, double[] freq, double mean, double sd)
        {
            double res = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double d = x[i] - mean;
                res += freq[i] * d * d * d;
            }
            res /= (sd * sd * sd);
            return res;
        }

        /// <summary>
        /// Unweighted skewness: the sum of cubed deviations over sd³, then divided by the sample
        /// count.
        /// </summary>
        public static float Skew(float[] x, float mean, float sd)
        {
            float res = 0;
            for (int i = 0; i < x.Length; i++)
            {
                float d = x[i] - mean;
                res += d * d * d;
            }
            res /= (sd * sd * sd);
            res /= x.Length;
            return res;
        }

        /// <summary>
        /// Σ x·freq, which is a true mean only when freq sums to 1, as the normalized response in
        /// SingleExGaussianCallback does.
        /// </summary>
        public static float Mean(float[] x, float[] freq)
        {
            float res = 0;
            for (int i = 0; i < x.Length; i++)
            {
                res += x[i] * freq[i];
            }
            return res;
        }

        public static double Mean(double[] x, double[] freq)
        {
            double res = 0;
            for (int i = 0; i < x.Length; i++)
            {
                res += x[i] * freq[i];
            }
            return res;
        }

        /// <summary>
        /// Square root of the freq-weighted squared deviations about mean, again assuming freq sums
        /// to 1.
        /// </summary>
        public static float SD(float[] x, float[] freq, float mean)
        {
            float res = 0;
            for (int i = 0; i < x.Length; i++)
            {
                float d = x[i] - mean;
                res += freq[i] * d * d;
            }
            return (float)Math.Sqrt(res);
        }

        public static double SD(double[] x, double[] freq, double mean)
        {
            double res = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double d = x[i] - mean;
                res += freq[i] * d * d;
            }
            return Math.Sqrt(res);
        }

        /// <summary>
        /// Index of the first value strictly above thr, or v.Length when none is, so the result can
        /// serve directly as an exclusive end.
        /// </summary>
        public static int FirstAbove(float[] v, float thr)
        {
            for (int i = 0; i < v.Length; i++)
            {
                if (v[i] > thr)
                {
                    return i;
                }
            }
            return v.Length;
        }

        /// <summary>
        /// Element-wise maximum with the length of v1; v2 must be at least as long.
        /// </summary>
        public static float[] Max(float[] v1, float[] v2)
        {
            float[] res = new float[v1.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = v1[i] > v2[i] ? v1[i] : v2[i];
            }
            return res;
        }
        #endregion
        /// <summary>
        /// Bundle passed as the obj argument of the fitting callbacks. irf is the response being
        /// convolved, ts its shift in bins, and timeStep the bin spacing (read only by
        /// SingleExpFastCallback). Weights, bounds, Scale and ObjFunction are read by the alglib
        /// drivers; ExpLut, when set, replaces Math.Exp.
        /// </summary>
        public class FittingParams
        {
            public float[] irf;
            public int ts;
            public float timeStep;
            public float[] Weights;
            public Lut ExpLut;
            public float[] BoundaryHigh;
            public float[] BoundaryLow;
            public float[] Scale;
            public alglib.ndimensional_pfunc ObjFunction;
        }

        /// <summary>
        /// Table of exp sampled at evenly spaced points, read by linear interpolation.
        /// </summary>
        public class Lut
        {
            public float StartX, StepX;
            public float[] Values;

            /// <summary>
            /// Stores exp(x) for x = startX, startX + stepX, … up to endX. Example: startX = -10,
            /// endX = 0, stepX = 0.5 gives count = 21 and an array of 22.
            /// </summary>
            public static Lut CreateExpLut(float startX, float endX, float stepX)
            {
                Lut lut = new Lut();
                lut.StartX = startX;
                lut.StepX = stepX;
                int count = (int)((endX - startX) / stepX + 1);
                // One slot beyond count, so that interpolation at the last sample can read
                // Values[i + 1] and a float-accumulated loop that overshoots by one still fits.
                lut.Values = new float[count + 1];
                int i = 0;
                for(float x = startX; x <= endX; x += stepX)
                {
                    lut.Values[i] = (float)Math.Exp(x);
                    i++;
                }
                return lut;
            }

            /// <param name="arg">has to be negative</param>
            public float GetValue(float arg)
            {
                // Fractional table position of arg. Example with the table above: arg = -3.25
                // gives idx = 13.5, so the result is half of Values[13] (exp(-3.5)) plus half of
                // Values[14] (exp(-3)).
                float idx = (arg - StartX) / StepX;
                int i = (int)idx;
                float t1 = Math.Abs(idx - i);
                float t2 = 1 - t1;
                // Positions whose truncated index falls below zero return the first entry; there
                // is no matching guard at the upper end, so arguments at or above the last sample
                // read past the filled part.
                if(i < 0)
                {
                    return Values[0];
                }
                return Values[i] * t2 + Values[i + 1] * t1;
            }
        }
    }
}
