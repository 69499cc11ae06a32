/*
 * Computes 2D discrete Fourier transforms with alglib by applying 1D transforms to rows and then
 * to columns, using Matrix.Transpose to turn columns into rows and back. FFT takes real float data
 * to a complex spectrum, and IFFT brings it back to real floats. FftShift moves the zero-frequency
 * element to the centre, and GetAbs turns a spectrum into a log-scaled magnitude image.
 */
using System.Collections.Generic;
using System.Linq;

namespace mylib
{
    public class Transforms
    {
        // Returns 2D Fourier images
        public static alglib.complex[][] FFT(float[][] data)
        {
            // get size
            int height = data.Length;
            int width = data[0].Length;
            return FFT(data, height, width);
        }

        /// <summary>
        /// height and width must not exceed the data dimensions; rows go through the real transform
        /// fftr1d, then each column of the complex result goes through fftc1d in place.
        /// </summary>
        public static alglib.complex[][] FFT(float[][] data, int height, int width)
        {
            // compute row FFTs            
            List<alglib.complex[]> temp = new List<alglib.complex[]>();
            for (int i = 0; i < height; i++)
            {
                alglib.complex[] tempRes = new alglib.complex[width];
                alglib.fft.fftr1d(Conversion.ToDoubles(data[i]), width, ref tempRes);
                temp.Add(tempRes);
            }
            temp = Matrix.Transpose(temp);

            // compute col FFTs
            List<alglib.complex[]> res = new List<alglib.complex[]>();
            for (int i = 0; i < width; i++)
            {
                alglib.complex[] val = temp[i];
                alglib.fft.fftc1d(ref val, height);
                res.Add(val);
            }
            res = Matrix.Transpose(res);

            return res.ToArray();
        }

        // Returns 2D spatial images
        public static float[][] IFFT(alglib.complex[][] fft)
        {
            int height = fft.Length;
            int width = fft[0].Length;

            List<alglib.complex[]> temp = new List<alglib.complex[]>();

            // compute row FFTs
            for (int i = 0; i < height; i++)
            {
                // Rows are cloned because fftc1dinv works in place through ref, which would
                // otherwise overwrite the caller's spectrum.
                alglib.complex[] invers = (alglib.complex[])fft[i].Clone();
                alglib.fft.fftc1dinv(ref invers, width);
                temp.Add(invers);
            }
            temp = Matrix.Transpose(temp);

            List<float[]> res = new List<float[]>();

            for (int i = 0; i < width; i++)
            {
                double[] re = new double[height];
                // The column pass uses the real inverse fftr1dinv, producing doubles that are
                // converted back to floats.
                alglib.fft.fftr1dinv(temp[i], height, ref re);

                res.Add(Conversion.ToFloats(re));
            }

            res = Matrix.Transpose(res);

            return res.ToArray();
        }

        public static T[][] FftShift<T>(T[][] fft)
        {
            int height = fft.Length;
            int width = fft[0].Length;

            T[][] shifted = new T[height][];

            for (int i = 0; i < height; i++)
                shifted[i] = new T[width];

            // Rows shift down cyclically by height/2, and columns are split at width-middleW: for
            // width 5, columns 0-2 move to 2-4 and columns 3-4 move to 0-1.
            int middleH = height / 2; // rounds down
            int middleW = width / 2;

            // lower-upper, left-right fours
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width - middleW; j++)
                {
                    shifted[(i + middleH) % height][j + middleW] = fft[i][j];
                }
            }

            // upper-lower, left-right fours
            for (int i = 0; i < height; i++)
            {
                for (int j = width - middleW; j < width; j++)
                {
                    shifted[(i + middleH) % height][j - (width - middleW)] = fft[i][j];
                }
            }

            return shifted;
        }      

        // make values in image intuitive i.e. range [0,255]       
        public static float[][] GetAbs(alglib.complex[][] fft)
        {
            // Magnitudes get +1 before the natural log so that zeros map to 0, then everything is
            // scaled so the largest value becomes 255.
            float[][] ret = Matrix.Abs(fft);
            Matrix.Add(ref ret, 1);
            ret = Matrix.Ln(ret);
            float max = Statistics.Max(ret);
            Matrix.Mul(ref ret, 255 / max);
            return ret;
        }
    }
}
