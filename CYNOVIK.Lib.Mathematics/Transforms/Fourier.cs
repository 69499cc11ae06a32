/*
 * Computes 2D discrete Fourier transforms of float grids with alglib one-dimensional FFTs, one
 * axis at a time. It also offers helpers to centre the spectrum and to turn it into a viewable
 * magnitude image. FFT transforms each row as real data, transposes, transforms each former column
 * as complex data and transposes back, keeping the height-by-width layout. IFFT undoes the two
 * axes in the reverse order and ends on a real inverse.
 */
using System.Collections.Generic;
using CYNOVIK.Lib.Mathematics.Statistics;
using mylib;

namespace CYNOVIK.Lib.Mathematics.Transforms
{
	public class Fourier
	{

        /// <summary>
        /// Size comes from the first row, so every row must share its length; an empty array throws
        /// on data[0].
        /// </summary>
        public static alglib.complex[][] FFT(float[][] data)
        {
            int height = data.Length;
            int width = data[0].Length;

            return FFT(data, height, width);
        }

        public static alglib.complex[][] FFT(float[][] data, int height, int width)
        {
            List<alglib.complex[]> x = new List<alglib.complex[]>();
            List<alglib.complex[]> y = new List<alglib.complex[]>();

            for (int i = 0; i < height; i++)
            {
                var result = new alglib.complex[width];
                alglib.fft.fftr1d(Conversion.ToDoubles(data[i]), width, ref result);

                x.Add(result);
            }

            List<alglib.complex[]> columns = Matrix.Transpose<alglib.complex>(x);

            for (int i = 0; i < width; i++)
            {
                var result = columns[i];

                alglib.fft.fftc1d(ref result, height);

                y.Add(result);
            }

            List<alglib.complex[]> transposed = Matrix.Transpose<alglib.complex>(y);

            return transposed.ToArray();
        }

        /// <summary>
        /// Rows are inverted first with the complex inverse. Each column is then the spectrum of a
        /// real column, so fftr1dinv can return real values directly. This holds only for spectra
        /// of real grids, such as FFT's output.
        /// </summary>
        public static float[][] IFFT(alglib.complex[][] fft)
        {
            int height = fft.Length;
            int width = fft[0].Length;
            List<alglib.complex[]> x = new List<alglib.complex[]>();

            for (int i = 0; i < height; i++)
            {
                alglib.complex[] row = (alglib.complex[])fft[i].Clone(); //just to make sure that the original is not altered by IFFT
                alglib.fft.fftc1dinv(ref row, width);

                x.Add(row);
            }

            List<alglib.complex[]> columns = Matrix.Transpose<alglib.complex>(x);

            List<float[]> y = new List<float[]>();

            for (int i = 0; i < width; i++)
            {
                var result = new double[height];
                alglib.fft.fftr1dinv(columns[i], height, ref result);
                y.Add(Conversion.ToFloats(result));
            }

            List<float[]> transposed = Matrix.Transpose<float>(y);

            return transposed.ToArray();
        }

        /// <summary>
        /// Moves the [0][0] entry to [rows/2][cols/2]. Rows move down by rows/2 with wraparound.
        /// Columns move right by cols/2, with the last cols/2 wrapping to the front. With 5
        /// columns, columns 0,1,2 go to 2,3,4 and columns 3,4 go to 0,1.
        /// </summary>
        public static T[][] FftShift<T>(T[][] fft)
        {
            int rows = fft.Length;
            int cols = fft[0].Length;

            T[][] shifted = new T[rows][];
            for (int r = 0; r < rows; r++) shifted[r] = new T[cols];

            int halfrows = rows / 2;
            int halfcols = cols / 2;

            for (int r = 0; r < rows; r++) for (int c = 0; c < cols - halfcols; c++)
            {
                shifted[(r + halfrows) % rows][c + halfcols] = fft[r][c];
            }

            for (int r = 0; r < rows; r++) for (int c = cols - halfcols; c < cols; c++)
            {
                shifted[(r + halfrows) % rows][c - (cols - halfcols)] = fft[r][c];
            }
            
            return shifted;
        }

        /// <summary>
        /// Adds one before Matrix.Log so zero magnitudes don't reach log of zero, then scales
        /// everything so the largest value becomes 255.
        /// </summary>
        public static float[][] GetAbs(alglib.complex[][] fft)
        {
            float[][] result = Matrix.Abs(fft);

            Matrix.Add(ref result, 1f);
            result = Matrix.Log(result);

            float max = Basic.Max(result);

            Matrix.Multiply(ref result, 255f / max);
            return result;
        }
    }
}
