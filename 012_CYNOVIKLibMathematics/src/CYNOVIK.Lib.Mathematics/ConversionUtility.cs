namespace CYNOVIK.Lib.Mathematics
{
    public class ConversionUtility
    {
        public static double[,] To2DArrayDouble(float[][] m)
        {
            double[,] ret = new double[m.Length, m[0].Length];
            for (int i = 0; i < m.Length; i++)
                for (int j = 0; j < m[0].Length; j++)
                    ret[i, j] = m[i][j];
            return ret;
        }
    }
}
