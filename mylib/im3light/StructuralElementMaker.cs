/*
 * Builds square binary structuring elements of side 2·radius + 1 for Dilation and Erosion, with 1
 * marking pixels that belong to a disk, the full square or a centred cross.
 */
using System;

namespace im3light
{
    public class StructuralElementMaker
    {
        /// <summary>
        /// A pixel is in the disk when its distance from the centre is below radius + 0.5. Radius 1
        /// fills all of the 3×3 square, while radius 2 drops the four corners (√8 ≈ 2.83) and keeps
        /// (2, 1) at √5 ≈ 2.24.
        /// </summary>
        public static Image3DStub MakeCircle(int radius)
        { 
            double fRadius=radius + 0.5;
            int iRadius=radius, jRadius =radius, sizex = 2 * radius + 1, sizey = 2 * radius + 1;
            Image3DStub output = new Image3DStub(sizex, sizey);

            int index = 0;
            for (int j = 0; j < sizey; j++)
            {
                for (int i = 0; i < sizex; i++, index++)
                {
                    output.Data[index] = (Math.Sqrt((i - iRadius) * (i - iRadius) + (j - jRadius) * (j - jRadius)) < fRadius) ? 1 : 0;
                }
            }

            return output;
        }
        
        public static Image3DStub MakeSquare(int radius)
        {
            int size = 2 * radius + 1;
            Image3DStub output = new Image3DStub(size, size);

            for (int i = 0, len = output.Data.Length; i < len; i++)
            {
                output.Data[i] = 1;
            }
            return output;
        }

        /// <summary>
        /// Sets every pixel in the crossWidth rows or crossWidth columns centred on the middle, so
        /// radius 2 and width 1 give a plus sign of 9 pixels. An odd crossWidth is what keeps the
        /// band centred.
        /// </summary>
        public static Image3DStub Make2DCross(int radius, int crossWidth)
        {
            if (crossWidth % 2 == 0)
                throw new System.ArgumentException("[crossWidth] must be odd");

            int size = 2 * radius + 1;
            Image3DStub output = new Image3DStub(size, size);

            int startCross = radius - crossWidth / 2;
            int endCross = radius + crossWidth / 2;

            int index = 0;
            for (int j = 0; j < size; j++)
            {
                for (int i = 0; i < size; i++, index++)
                {
                    if (((startCross <= i) && (i <= endCross)) || ((startCross <= j) && (j <= endCross)))
                    {
                        output.Data[index] = 1;
                    }
                }
            }
            return output;
        }
    }
}
