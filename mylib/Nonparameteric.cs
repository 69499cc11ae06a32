/*
 * Estimates a density on an evenly spaced grid by summing one Gaussian kernel per sample, with
 * bandwidth from Silverman's rule of thumb, then L1-normalizing.
 */
namespace mylib
{
    public class Nonparameteric
    {
		/// <summary>
		/// Silverman's rule: 1.06·σ·n^(-1/5).
		/// </summary>
		public static float GetGaussianBandwidth(float stddev, int size)
		{
			return (float)(1.06 * stddev * System.Math.Pow(size, -0.2));
		}

		public static float[] EstimateDensity(float[] data, float start, float end, float step)
		{
			float stddev = Statistics.StdDev(data);
			float h = GetGaussianBandwidth(stddev, data.Length);

			// The cast truncates; when (end - start)/step is whole, both ends are included, e.g.
			// start 0, end 1, step 0.25 gives 5 points.
			int size = (int)((end - start) / step + 1);
			float[] x = new float[size];
			for (int i = 0; i < size; i++)
			{
				x[i] = start + step * i;
			}

			float[] density = new float[size];
			for (int i = 0; i < data.Length; i++)
			{
				float[] diff = NumericUtils.Gaussian(x, data[i], h);
				NumericUtils.Accumulate(ref density, diff);
			}

			NumericUtils.NormalizeL1(ref density);

			return density;
		}
	}
}
