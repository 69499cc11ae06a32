/*
 * Builds one-dimensional Gaussian kernels as float arrays. The two sampled versions pass their
 * result through NumericUtils.NormalizeL1 before returning it, and GaussConvBox uses the (radius,
 * sigma) version.
 */
using System;
using mylib;

namespace im3light
{
    public class IM3Utils
    {
        /// <summary>
        /// Returns a fixed three-tap symmetric kernel regardless of any sigma.
        /// </summary>
        public static float[] MakeGaussianKernel()
        {   // this make a default Gaussian kernel, with center at 0.78GW (0.21 +0.073 +0.015)
            float[] gaussian = {0.1065071f, 0.7869859f, 0.1065071f}; 
            return gaussian;
        }

        /// <summary>
        /// The radius is ceil(3·sigma), so sigma 1 gives 7 taps, and each tap is the Gaussian
        /// density at x. Unlike the other overloads, this one needs an IM3Utils instance.
        /// </summary>
        public float[] MakeGaussianKernel(float sigma)
        {
            float sigma_sqr = sigma * sigma;
            int radius = (int)Math.Ceiling(sigma * 3), width = 2 * radius + 1;
            float[] kernel = new float[width];
            float val;

            for (int x = -radius; x <= radius; x++)
            {
                val = 1f / (float)(Math.Sqrt(2.0 * Math.PI) * sigma *
                            Math.Exp((double)(x * x / sigma_sqr * 0.5f)));
                kernel[x + radius] = val;
            }

            NumericUtils.NormalizeL1(ref kernel);
            return kernel;
        }

        /// <summary>
        /// Samples NumericUtils.Gaussian at 0..2·radius around centre radius, so tap number radius
        /// is the peak.
        /// </summary>
        public static float[] MakeGaussianKernel(int radius, float sigma)
        {
            int width = radius * 2 + 1;
            float[] kernel = new float[width];
            float center = (float)radius;
            for (int x = 0; x < width; x++)
            {
                kernel[x] = NumericUtils.Gaussian((float)x, center, sigma);
            }

            NumericUtils.NormalizeL1(ref kernel);
            return kernel;
        }
    }
}
