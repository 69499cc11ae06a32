namespace CYNOVIK.Lib.Mathematics.Morphology
{
    using System;

    public class StructuralElementMaker
    {
        // Make array for the 2D structural element of the given [size] and [shape].
        public static float[] MakeCircle2D(int radius)
        {
            // Adding 0.5 with the strict comparison below keeps edge cells just past the radius.
            // For radius 2, r is 2.5, so a cell at offset (1,2), distance about 2.24, is set and a
            // corner at (2,2), distance about 2.83, is not.
            double r      = (double) radius + 0.5;
            int    anchor = radius;
            int    center = radius;
            // The side is always odd, so index radius is the exact centre. Radius 0 gives a single
            // cell.
            int    n      = (2 * radius) + 1;

            float[] kernel = new float[n * n];

            int ind = 0;

            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    kernel[ind] = (Math.Sqrt((i - anchor) * (i - anchor) + (j - center) * (j - center)) < r) ? 1f : 0f;
                        ind++;
                }
            }

            return kernel;
        }
        // Make array for the 2D structural element of the given [size] and [shape].
        public static float[] MakeBox2D(int radius)
        {
            int n = (2 * radius) + 1;

            float[] kernel = new float[n * n];

            int siz = kernel.Length;
            for (int i = 0; i < siz; i++)
            {
                kernel[i] = 1.0f;
            }

            return kernel;
        }
        // Make array for the 2D structural element of the given [size] and [shape].
        public static float[] MakeCross2D(int radius, int crossWidth)
        {
            // An odd width makes the band symmetric about the centre. Width 3 with radius 2 covers
            // indices 1 to 3.
            if(crossWidth % 2 == 0)
                throw new ArgumentException("[crossWidth] must be odd");

            int n = (2 * radius) + 1;

            float[] kernel = new float[n * n];

            int lowInx = radius - crossWidth / 2;
            int higInx = radius + crossWidth / 2;

            int ind = 0;

            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    if ( (lowInx <= i && i <= higInx) || (lowInx <= j && j <= higInx) )
                    {
                        // Cells outside both bands keep the array's default 0.
                        kernel[ind] = 1.0f;
                    }
                    ind++;
                }
            }

            return kernel;
        }
    }
}
