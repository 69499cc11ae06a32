/*
 * Grayscale morphology on 1-D signals treated as cyclic: dilation and erosion take the maximum or
 * minimum over a window of 2r + 1 samples read from a padded copy made by
 * NumericUtils.ToPseudoCyclicVector. Opening and closing compose the two. Reconstruction repeats
 * dilation clipped by a mask until it stops changing, and the LocalMaxima overloads use it to
 * extract h-domes.
 */
namespace mylib
{
    public class Morphology1D
    {
        public static float[] DilationCyclic(float[] v, int r)
        {
            int l = v.Length;
            float[] res = new float[l];
            // The window for output i spans vb[i] to vb[i + 2r], so the padded vector must hold at
            // least Length + 2r samples.
            float[] vb = NumericUtils.ToPseudoCyclicVector<float>(v, r);
            int size = 2 * r + 1;
            float[] n = new float[size];
            for (int i = 0; i < l; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    n[j] = vb[i + j];
                }
                res[i] = Statistics.Max(n);
            }
            return res;
        }

        public static float[] ErosionCyclic(float[] v, int r)
        {
            int l = v.Length;
            float[] res = new float[l];
            float[] vb = NumericUtils.ToPseudoCyclicVector<float>(v, r);
            int size = 2 * r + 1;
            float[] n = new float[size];
            for (int i = 0; i < l; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    n[j] = vb[i + j];
                }
                res[i] = Statistics.Min(n);
            }
            return res;
        }

        /// <summary>
        /// Erosion followed by dilation removes peaks narrower than the window.
        /// </summary>
        public static float[] OpeningCyclic(float[] v, int r)
        {
            float[] d = ErosionCyclic(v, r);
            d = DilationCyclic(d, r);
            return d;
        }

        /// <summary>
        /// Dilation followed by erosion fills valleys narrower than the window.
        /// </summary>
        public static float[] ClosingCyclic(float[] v, int r)
        {
            float[] d = DilationCyclic(v, r);
            d = ErosionCyclic(d, r);
            return d;
        }

        /// <summary>
        /// Reconstruction by dilation: the marker is dilated and clipped under mask with
        /// element-wise Statistics.Min, repeatedly, until two successive results differ by less
        /// than 1e-6 in Euclidean distance.
        /// </summary>
        public static float[] ReconstructionCyclic(float[] mask, float[] marker, int r)
        {
            float eps = 1e-6f;
            float[] marker1 = DilationCyclic(marker, r);
            marker1 = Statistics.Min(marker1, mask);

            float dist;
            float[] marker2;
            do
            {
                marker2 = DilationCyclic(marker1, r);
                marker2 = Statistics.Min(marker2, mask);
                dist = NumericUtils.EuclidianDistance(marker1, marker2);
                marker1 = marker2;
            } while (!(dist < eps));

            return marker1;
        }

        /// <summary>
        /// Here mask holds v - hDome and is used as the marker reconstructed under v. Where the
        /// reconstruction stays at or below v - hDome, the peak rises at least hDome above its
        /// surroundings and v is kept; every other entry is 0.
        /// </summary>
        public static float[] LocalMaximaCyclic(float[] v, float hDome, int r)
        {
            float[] mask = NumericUtils.Sub(v, hDome);
            float[] marker = ReconstructionCyclic(v, mask, r);
            float[] regMax = NumericUtils.Sub(v, marker);
            float[] res = new float[v.Length];
            for (int i = 0; i < regMax.Length; i++)
            {
                if (marker[i] <= mask[i])
                    res[i] = v[i];
            }

            return res;
        }

        /// <summary>
        /// Keeps v where v minus the reconstruction lies within eps of hDome, i.e. at the tops of
        /// the domes.
        /// </summary>
        public static float[] LocalMaximaCyclic(float[] v, float hDome, int r, float eps)
        {
            float[] mask = NumericUtils.Sub(v, hDome);
            float[] marker = ReconstructionCyclic(v, mask, r) ;
            float[] regMax = NumericUtils.Sub(v, marker);
            float[] res = new float[v.Length];
            for (int i = 0; i < regMax.Length; i++)
            {
                if (System.Math.Abs(regMax[i] - hDome) < eps)
                    res[i] = v[i];
            }

            return res;
        }
    }
}
