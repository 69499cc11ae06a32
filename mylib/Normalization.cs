/*
 * Computes studentized residuals under an intercept-only regression: each deviation from the mean
 * is divided by the standard deviation times sqrt(1 - h_ii), where h_ii is a diagonal entry of the
 * hat matrix.
 */
using System.Collections.Generic;

namespace mylib
{
    public class Normalization
    {
        public static float[] StudentizedResiduals(float[] data)
        {
            float mean = Statistics.Mean(data);
            float var = Statistics.Variance(data, mean);
            float stddev = (float)System.Math.Sqrt(var);
            return StudentizedResiduals(data, mean, stddev);
        }

        public static float[] StudentizedResiduals(float[] data, float mean, float stddev)
        {
            int n = data.Length;
            List<float[]> desMat = new List<float[]>();
            desMat.Add(NumericUtils.Units(n));

            // Design matrix X is one n×1 column from NumericUtils.Units; HT becomes X(XᵀX)⁻¹Xᵀ.
            var x = Matrix.FromColumns(desMat);
            var xT = Matrix.Transpose(x);
            var H = Matrix.Mul(xT, x);
            H = Matrix.Inverse(H);
            var HT = Matrix.Mul(x, H);
            HT = Matrix.Mul(HT, xT);

            float[] lr = new float[n];
            for (int i = 0; i < n; i++)
            {
                // HT[i][i] is the leverage of sample i.
                lr[i] = (float)((data[i] - mean) / (stddev * System.Math.Sqrt(1 - HT[i][i])));
            }
            return lr;
        }
	}
}
