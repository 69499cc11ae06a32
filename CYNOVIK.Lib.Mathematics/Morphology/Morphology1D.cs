namespace CYNOVIK.Lib.Mathematics.Morphology
{
    using System;
    using CYNOVIK.Lib.Mathematics.Geometry;
    using CYNOVIK.Lib.Mathematics.Statistics;
    using mylib;

    /// <summary>
    /// 1D grayscale morphology on float arrays with a window of 2*r + 1 samples around each
    /// position.
    /// </summary>
    public class Morphology1D
    {
        /// <summary>
        ///  Dilation of 1D signal. 
        /// </summary>
        /// <param name="v">Input signal as array of values.</param>
        /// <param name="res">Output dilated signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        /// <remarks>Defined as max in structuring element.</remarks>
        static public void Dilation(float[] v, float[] output, int r)
        {
            Morphology1D.DilationFast(v, output, r);
        }
        static public float[] Dilation(float[] v, int r)
        {
            var output = new float[v.Length];
            Morphology1D.Dilation(v, output, r);
            return output;
        }
        /// <summary>
        ///  Dilation of 1D signal with optimized computation. Slow for big [r] values.
        /// </summary>
        /// <param name="v">Input signal as array of values.</param>
        /// <param name="res">Output dilated signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        /// <remarks>Defined as max in structuring element.</remarks>
        static public void DilationFast(float[] v, float[] res, int r)
        {
            // Sliding maximum over 2*r + 1 samples. Needs v.Length >= 2*r + 1 and res at least as
            // long as v. The first and last r outputs use the window cut at the array ends instead
            // of padding.
            int n = v.Length;
            int r1 = 2 * r + 1;
            float rMax = v[0];

            for (int i = 1; i < r1; i++)
            {
                if (v[i] > rMax)
                {
                    rMax = v[i];
                }
            }

            res[r] = rMax;

            // Slides the window one step. Only when the sample leaving it equals the current
            // maximum, ties included, is the window rescanned; otherwise only the entering sample
            // is compared. Rescans make the worst case n*(2*r + 1).
            for (int g2 = 1; g2 < n - r1 + 1; g2++)
            {
                if (v[g2 - 1] == rMax)
                {
                    rMax = v[g2];
                    for (int j = 1; j < r1; j++)
                    {
                        if (v[g2 + j] > rMax)
                        {
                            rMax = v[g2 + j];
                        }
                    }
                }
                else
                {
                    if (v[g2 + r1 - 1] > rMax)
                    {
                        rMax = v[g2 + r1 - 1];
                    }
                }

                res[g2 + r] = rMax;
            }

            // Fills the r outputs at each end, which the sliding loop leaves unset.
            for (int i = 0; i < r; i++)
            {
                res[i] = Basic.Max(Vector.Subvector(v, 0, i + r + 1));
                res[n - 1 - i] = Basic.Max(Vector.Subvector(v, n - 1 - i - r, i + r + 1));
            }
        }
        static public float[] DilationFast(float[] v, int r)
        {
            var output = new float[v.Length];
            Morphology1D.DilationFast(v, output, r);
            return output;
        }
        /// <summary>
        ///  Dilation of 1D signal similar to pseudocyclic vector.
        /// </summary>
        /// <param name="v">Input signal as array of values.</param>
        /// <param name="res">Output dilated signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        /// <remarks>Defined as max in structuring element.</remarks>
        static public void DilationCyclic(float[] v, float[] res, int r)
        {
            // Reads v1[i .. i + 2*r] for every i, so ToPseudoCyclicVector must return at least n +
            // 2*r values. Cost is n*(2*r + 1), and sE is reused as the window buffer.
            int n = v.Length;
            var v1 = Vector.ToPseudoCyclicVector(v, r);
            int sEsize = 2 * r + 1;
            var sE = new float[sEsize];

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < sEsize; j++)
                {
                    sE[j] = v1[i + j];
                }

                res[i] = Basic.Max(sE);
            }
        }
        static public float[] DilationCyclic(float[] v, int r)
        {
            var output = new float[v.Length];
            Morphology1D.DilationCyclic(v, output, r);
            return output;
        }
        /// <summary>
        ///  Erosion of 1D signal similar to pseudocyclic vector.
        /// </summary>
        /// <param name="v">Input signal as array of values.</param>
        /// <param name="res">Output dilated signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        /// <remarks>Defined as min in structuring element.</remarks>
        static public void ErosionCyclic(float[] v, float[] res, int r)
        {
            // Same window walk as DilationCyclic, taking minima.
            int n = v.Length;
            var v1 = Vector.ToPseudoCyclicVector(v, r);
            int sEsize = 2 * r + 1;
            var sE = new float[sEsize];

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < sEsize; j++)
                {
                    sE[j] = v1[i + j];
                }

                res[i] = Basic.Min(sE);
            }
        }
        static public float[] ErosionCyclic(float[] v, int r)
        {
            var output = new float[v.Length];
            Morphology1D.ErosionCyclic(v, output, r);
            return output;
        }
        /// <summary>
        ///  Opening for 1D signal as erosion+dilation.
        /// </summary>
        /// <param name="v">Input signal as array of values.</param>
        /// <param name="output">Output opened signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        static public void OpeningCyclic(float[] v, float[] res, int r)
        {
            Morphology1D.ErosionCyclic(v, res, r);
            // The dilation writes into a fresh array, so res is never both input and output of the
            // same call.
            Array.Copy(Morphology1D.DilationCyclic(res, r), res, res.Length);
        }
        static public float[] OpeningCyclic(float[] v, int r)
        {
            var output = new float[v.Length];
            Morphology1D.OpeningCyclic(v, output, r);
            return output;
        }
        /// <summary>
        ///  Closing for 1D signal as dilation+erosion.
        /// </summary>
        /// <param name="v">Input signal as array of values.</param>
        /// <param name="output">Output closed signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        static public void ClosingCyclic(float[] v, float[] res, int r)
        {
            Morphology1D.DilationCyclic(v, res, r);
            Array.Copy(Morphology1D.ErosionCyclic(res, r), res, res.Length);
        }
        static public float[] ClosingCyclic(float[] v, int r)
        {
            var output = new float[v.Length];
            Morphology1D.ClosingCyclic(v, output, r);
            return output;
        }
        /// <summary>
        ///  Reconstruction dilation for 1D signal.
        /// </summary>
        /// <param name="mask">Input mask signal as array of values.</param>
        /// <param name="marker">Input marker signal as array of values.</param>
        /// <param name="output">Output reconstructed signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        static public void Reconstruction(float[] mask, float[] marker, float[] res, int r)
        {
            // Repeats dilate-then-clip-by-mask until the L2 change between iterations is at most
            // eps. mask, marker and res must have equal length.
            float eps = 0.000001f;

            Morphology1D.Dilation(marker, res, r);
            Basic.MinInplace(res, mask);

            // After the first step, res stays at or below mask and never decreases, and every
            // value comes from marker or mask, so the loop reaches an exact fixed point. Each pass
            // spreads values by at most r samples, so long plateaus need about length / r passes.
            while (true)
            {
                var res1 = Morphology1D.Dilation(res, r);
                Basic.MinInplace(res1, mask);

                float[] subres = Vector.Sub(res, res1);
                float norm = NumericUtils.L2norm(subres);
               
                // Copied before the test so res always holds the latest iterate.
                Array.Copy(res1, res, res.Length);

                if (norm <= eps)
                {
                    break;
                }
            }
        }
        static public float[] Reconstruction(float[] mask, float[] marker, int r)
        {
            var output = new float[mask.Length];
            Morphology1D.Reconstruction(mask, marker, output, r);
            return output;
        }
        /// <summary>
        ///  Reconstruction dilation for 1D signal similar to pseudocyclic vector.
        /// </summary>
        /// <param name="mask">Input mask signal as array of values.</param>
        /// <param name="marker">Input marker signal as array of values.</param>
        /// <param name="res">Output reconstructed signal as array of values.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        static public void ReconstructionCyclic(float[] mask, float[] marker, float[] res, int r)
        {
            // Same scheme as Reconstruction with the cyclic dilation. It stops on a strict < eps.
            float eps = 0.000001f;

            Morphology1D.DilationCyclic(marker, res, r);
            Basic.MinInplace(res, mask);

            while (true)
            {
                var res1 = Morphology1D.DilationCyclic(res, r);
                Basic.MinInplace(res1, mask);

                float norm = NumericUtils.EuclidianDistance(res, res1);
               
                Array.Copy(res1, res, res.Length);

                if ( norm < eps)
                {
                    break;
                }
            }
        }

        static public float[] ReconstructionCyclic(float[] mask, float[] marker, int r)
        {
            var output = new float[mask.Length];
            Morphology1D.ReconstructionCyclic(mask, marker, output, r);
            return output;
        }
        /// <summary>
        ///  H-Dome transformation for 1D signal which emphasise local delse maxima for given [hDome] value.
        /// </summary>
        /// <param name="v">Input signal as array of values</param>
        /// <param name="res">Output high-dome signal as array of values.</param>
        /// <param name="hDome">Threshold value of high-dome transformation.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        /// <param name="eps">Superfluous threshold value.</param>
        static public void LocalMaxima(float[] v, float[] res, float hDome, int r, float eps = 0.000001f)
        {
            // In edge(from cyclic -> noncyclic) solution
            var v6 = new float[v.Length + r * 2];
            // v sits at v6[r .. r + n - 1]. The r samples on each side stay zero in the mask and
            // become -hDome in the marker.
            Array.Copy(v, 0, v6, r, v.Length);
            // rec6 never drops below this marker, so v6 - rec6 is at most hDome.
            var alpha6 = Vector.Sub(v6, hDome);

            var rec6 = Morphology1D.Reconstruction(v6, alpha6, r); //do not use Morphology1D.ReconstructionCyclic!!!
            var alpha = Vector.Sub(v6, rec6);
            alpha = Vector.Subvector(alpha, r, v.Length);

            // Keeps v[i] where the dome height reaches hDome within eps, and writes 0 elsewhere.
            // For example, v = {0, 5, 0}, hDome = 2 and r = 1 give rec6 = {0, 0, 3, 0, 0}, alpha =
            // {0, 2, 0} and res = {0, 5, 0}.
            for (int i = 0; i < alpha.Length; i++)
            {
                res[i] = (alpha[i] - hDome < -eps) ? 0.0f : (res[i] = v[i]);
            }
        }

        static public float[] LocalMaxima(float[] v, float hDome, int r, float eps = 0.000001f)
        {
            var output = new float[v.Length];
            Morphology1D.LocalMaxima(v, output, hDome, r, eps);
            return output;
        }
        /// <summary>
        ///  H-Dome transformation for 1D signal which emphasise local delse maxima for given [hDome] value.
        /// </summary>
        /// <param name="v">Input signal as array of values</param>
        /// <param name="res">Output high-dome signal as array of values.</param>
        /// <param name="hDome">Threshold value of high-dome transformation.</param>
        /// <param name="r">Radius of structural element converted to 1D.</param>
        /// <param name="eps">Superfluous threshold value.</param>
        static public void LocalMaximaCyclic(float[] v, float[] res, float hDome, int r, float eps = 0.000001f)
        {
            // Same steps as LocalMaxima without padding, using the cyclic reconstruction.
            var rec = Morphology1D.ReconstructionCyclic(v, Vector.Sub(v, hDome), r);
            var alpha = Vector.Sub(v, rec);
            
            // Two-sided test: keeps v[i] only when the dome height is within eps of hDome, unlike
            // the one-sided test in LocalMaxima.
            for (int i = 0; i < alpha.Length; i++)
                res[i] = (Math.Abs(alpha[i] - hDome) < eps) ? (res[i] = v[i]) : 0.0f;        
        }
        static public float[] LocalMaximaCyclic(float[] v, float hDome, int r, float eps = 0.000001f)
        {
            var output = new float[v.Length];
            Morphology1D.LocalMaximaCyclic(v, output, hDome, r, eps);
            return output;
        }
    }
}
