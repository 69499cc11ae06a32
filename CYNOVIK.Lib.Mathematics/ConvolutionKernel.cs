using System;

namespace CYNOVIK.Lib.Mathematics {
    public class ConvolutionKernel {
        #region Gaussian

        /// <summary>
        /// Returns a 1D array holding a Gaussian smoothing filter of the specified sigma ( = standard deviation), using a kernel radius of calculated as Ceiling(sigma*3).
        /// Typically, a 1D Gaussian is used in order to create a 2D kernel, by multiplying it with the transpose of the 1D kernel.
        /// </summary>
        public static float[] Gaussian1D(float sigma) {
            // The radius is the ceiling of 3 sigma. For example, sigma 1.5 gives radius 5 and an
            // 11-tap kernel.
            return Gaussian1D(sigma, (int)Math.Ceiling(sigma * 3));
        }

        /// <summary>
        /// Returns a 1D array holding a Gaussian smoothing filter of the specified sigma ( = standard deviation) and radius. A way to calculate the radius is int(sigma*3).
        /// Typically, a 1D Gaussian is used in order to create a 2D kernel, by multiplying it with its transpose.
        /// </summary>
        public static float[] Gaussian1D(float sigma, int radius) {
            // This factor cancels in Normalize; only the relative weights matter.
            double constant = 1.0 / (Math.Sqrt(2.0 * Math.PI) * sigma);
            double powConstant = -1.0 / (2.0 * sigma * sigma);

            // There are 2*radius+1 taps with the centre at index radius. Radius 0 gives the single
            // weight 1 after Normalize.
            float[] resizedV = new float[2 * radius + 1];

            for (int i = -radius; i <= radius; ++i) {
                resizedV[i + radius] = (float)(constant * Math.Exp(powConstant * (i * i)));
            }

            return Normalize(resizedV);
        }

        /// <summary>
        /// Returns a 2D array holding the 2D-Gaussian smoothing filter of the specified sigma (= standard deviation), using a kernel radius (width and height respectively) of calculated as Ceiling(sigma*3).
        /// </summary>
        public static float[] Gaussian2D(float sigma) {
            return Gaussian2D(sigma, (int)Math.Ceiling(sigma * 3));
        }

        /// <summary>
        /// Returns a 2D array holding the 2D-Gaussian smoothing filter of the specified sigma (= standard deviation) and radius.
        /// </summary>
        public static float[] Gaussian2D(float sigma, int radius) {
            float[] oneDGaussian = Gaussian1D(sigma, radius);
            float[] gaussian = new float[oneDGaussian.Length * oneDGaussian.Length];

            for (int i = 0; i < oneDGaussian.Length; i++) {
                for (int j = 0; j < oneDGaussian.Length; j++) {
                    // Outer product stored row-major, with i selecting the row. The length is
                    // (2r+1)^2, e.g. 49 for radius 3.
                    gaussian[i * oneDGaussian.Length + j] = oneDGaussian[j] * oneDGaussian[i];
                }
            }

            // Normalize again so float rounding in the products does not leave the total off 1.
            return Normalize(gaussian);
        }
        #endregion

        #region D1
        /// <summary>
        /// Each kernel property builds a new array, so callers may change it (Normalize works in
        /// place) without affecting later reads.
        /// </summary>
        public static float[] Gaussian1D3X1 {
            get { return new float[] { 0.1065071f, 0.7869859f, 0.1065071f }; }
        }

        /// <summary>
        /// The kernel is [-1, 0, 1], with index 1 left at the default 0. Convolve applies kernels
        /// without flipping, so this gives the next sample minus the previous one.
        /// </summary>
        public static float[] Gradient1D {
            get {
                float[] gradient = new float[3];
                gradient[0] = -1.0f;
                
                gradient[2] = 1.0f;

                return gradient;
            }        
        }
        #endregion D1

        #region D2

        /// <summary>
        /// Discrete approximation to the Laplace operator (Laplacian)
        /// </summary>
        public static float[] Laplacian2D {
            // All 2D kernels here are 3x3 row-major, for Convolve._2D with kwidth = kheight = 3.
            // The Laplacian, Prewitt, Sobel and Kirsch weights sum to 0, and Zero2D rescales only
            // when Vector.Sum(kernel) is nonzero.
            get { return new float[] { 
                0f, 1f, 0f, 
                1f, -4f, 1f, 
                0f, 1f, 0f };
            }
        }

        public static float[] VerticalPrewitt2D {
            get {
                return new float[] {
                -1.0f,  0.0f,  1.0f, 
                -1.0f,  0.0f,  1.0f, 
                -1.0f,  0.0f,  1.0f};                
            }
        }

        public static float[] HorizontalPrewitt2D {
            get {
                return new float[] {
                     1.0f,  1.0f,  1.0f, 
                     0.0f,  0.0f,  0.0f, 
                    -1.0f, -1.0f, -1.0f};                
            }       
        }

        public static float[] VerticalSobel2D {
            get {
                return new float[] { 
                -1.0f,  0.0f,  1.0f, 
                -2.0f,  0.0f,  2.0f, 
                -1.0f,  0.0f,  1.0f};                
            }       
        }

        public static float[] HorizontalSobel2D {
            get {
                return new float[] {
                     1.0f,  2.0f,  1.0f, 
                     0.0f,  0.0f,  0.0f, 
                    -1.0f, -2.0f, -1.0f};                
            }       
        }

        /// <summary>
        /// The eight Kirsch masks are 45-degree rotations of each other: three 5s on the named
        /// side, -3 elsewhere, and 0 at the centre.
        /// </summary>
        public static float[] NorthKirsch2D {
            get {
                return new float[] {
                    5.0f,  5.0f,  5.0f, 
                   -3.0f,  0.0f, -3.0f, 
                   -3.0f, -3.0f, -3.0f};                
            }
        }

        public static float[] NorthEastKirsch2D {
            get {
                return new float[]{
                    -3.0f,  5.0f,  5.0f, 
                    -3.0f,  0.0f,  5.0f, 
                    -3.0f, -3.0f, -3.0f};                
            }
        }

        public static float[] EastKirsch2D {
            get {
                return new float[] {
                    -3.0f, -3.0f,  5.0f,
                    -3.0f,  0.0f,  5.0f,
                    -3.0f, -3.0f,  5.0f };
            }
        }

        public static float[] SouthEastKirsch2D {
            get {
                return new float[] {
                    -3.0f, -3.0f, -3.0f,
                    -3.0f,  0.0f,  5.0f,
                    -3.0f,  5.0f,  5.0f};
            }
        }

        public static float[] SouthKirsch2D {
            get {
                return new float[] {
                    -3.0f, -3.0f, -3.0f, 
                    -3.0f,  0.0f, -3.0f, 
                     5.0f,  5.0f,  5.0f};                
            }
        }

        public static float[] SouthWestKirsch2D {
            get {
                return new float[] {
                    -3.0f, -3.0f, -3.0f,
                     5.0f,  0.0f, -3.0f, 
                     5.0f,  5.0f, -3.0f};                
            }
        }

        public static float[] WestKirsch2D {
            get {
                return new float[] {
                     5.0f, -3.0f, -3.0f, 
                     5.0f,  0.0f, -3.0f, 
                     5.0f, -3.0f, -3.0f};                
            }
        }

        public static float[] NorthWestKirsch2D {
            get {
                return new float[] {
                     5.0f,  5.0f, -3.0f, 
                     5.0f,  0.0f, -3.0f, 
                    -3.0f, -3.0f, -3.0f};                
            }
        }
        #endregion D2

        /// <summary>
        /// Divides in place and returns the same array. The check is exact float equality, so a sum
        /// only near 1 is still rescaled.
        /// </summary>
        public static float[] Normalize(float[] kernel) {
            float sum = 0f;

            foreach (float val in kernel) {
                sum += val;               
            }
                       
            if (sum != 1f) {
                for (int i = 0; i < kernel.Length; i++) {
                    kernel[i] /= sum;                    
                }
            }

            return kernel;
        }

    }
}
