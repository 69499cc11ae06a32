/*
 * Distance between two scalars, which in one dimension is the absolute difference; 3 and 7 give 4.
 */
using System;

namespace CYNOVIK.Lib.Mathematics.Geometry
{
    public class Distance
    {
        public static float EuclidianDistance(float v1, float v2)
        {
            return Math.Abs(v1 - v2);
        }
    }
}
