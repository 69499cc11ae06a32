namespace CYNOVIK.Lib.Mathematics.Regression
{
    public class LinearRegression
    {
        // using linear system analytic solution with 'expensive' pseudo inverse matrix calculation
        public static float[] LeastSquares(float[][] a, float[] b)
        {
            // Computes x = (AᵀA)⁻¹Aᵀb; AᵀA must be invertible, so a needs linearly independent
            // columns.
            var aT = Matrix.Transpose(a);
            var prod1 = Matrix.Multiply(aT, a);
            prod1 = Matrix.Inverse(prod1);
            prod1 = Matrix.Multiply(prod1, aT);
            var x = Matrix.Multiply(prod1, b);

            return x;
        }
    }
}
