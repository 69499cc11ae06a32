/*
 * Smooths a 2-D image while keeping its edges. Each iteration computes a diffusivity from the
 * gradient of a Gauss-smoothed copy. It then takes one semi-implicit step by solving a tridiagonal
 * system along every row and every column and averaging the two results.
 */
using System;

namespace im3light
{
    public class AnisotropicDiffusion
    {
        /// <summary>
        /// Edge-preserving nonlinear diffusion (regularised Perona-Malik, diffusivity 1 / (1 + |grad(G_lengthScale * u)|^2 / edgeSensitivity^2)),
        /// semi-implicit AOS steps of size timeScale; writes the result into dst.
        /// </summary>
        public static void AnisotropicDiffusion2D(Image3DStub src, Image3DStub dst, float timeScale, float lengthScale,
            float edgeSensitivity, int iterations)
        {
            int width = src.Width;
            int height = src.Height;
            // Works on a copy, so src is unchanged and dst may be the same image as src.
            float[] u = (float[])src.Data.Clone();
            float[] g = new float[u.Length];
            float lambdaSqr = edgeSensitivity * edgeSensitivity;

            for (int it = 0; it < iterations; it++)
            {
                float[] smooth = MathMorphoDradetix.GaussConvBox(new Image3DStub(u, width, height),
                    new float[] { lengthScale, lengthScale }, MathMorphoDradetix.MIRROR_BOUNDARY_CONDITION).Data;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int i = x + y * width;
                        float gx = (smooth[Math.Min(x + 1, width - 1) + y * width] - smooth[Math.Max(x - 1, 0) + y * width]) / 2;
                        float gy = (smooth[x + Math.Min(y + 1, height - 1) * width] - smooth[x + Math.Max(y - 1, 0) * width]) / 2;
                        // Uses central differences, one-sided at the border. A gradient magnitude
                        // equal to edgeSensitivity gives diffusivity 0.5, and flat areas give
                        // nearly 1.
                        g[i] = 1 / (1 + (gx * gx + gy * gy) / lambdaSqr);
                    }
                }

                float[] next = new float[u.Length];
                for (int y = 0; y < height; y++)
                    DiffuseLine(u, g, y * width, 1, width, 2 * timeScale, next);
                for (int x = 0; x < width; x++)
                    DiffuseLine(u, g, x, width, height, 2 * timeScale, next);
                u = next;
            }

            Array.Copy(u, dst.Data, u.Length);
        }

        // Solves (I - tau * A(g)) v = u along one line (Thomas algorithm) and adds v / 2 to res.
        private static void DiffuseLine(float[] u, float[] g, int start, int step, int n, float tau, float[] res)
        {
            float[] c = new float[n];
            float[] d = new float[n];
            float prevC = 0, prevD = 0;
            for (int k = 0; k < n; k++)
            {
                int i = start + k * step;
                float lower = k > 0 ? -tau * (g[i - step] + g[i]) / 2 : 0;
                float upper = k < n - 1 ? -tau * (g[i] + g[i + step]) / 2 : 0;
                // Forward sweep of the Thomas algorithm: the diagonal is 1 + tau * (neighbour
                // diffusivities), and the off-diagonals are zero at the line ends so nothing flows
                // out. c and d hold the eliminated coefficients for the back substitution.
                float m = 1 - lower - upper - lower * prevC;
                c[k] = prevC = upper / m;
                d[k] = prevD = (u[i] - lower * prevD) / m;
            }

            float v = 0;
            for (int k = n - 1; k >= 0; k--)
            {
                v = d[k] - c[k] * v;
                res[start + k * step] += v / 2;
            }
        }
    }
}
