/*
 * Builds signed chamfer distance maps for 2D and 3D grids stored as flat arrays, with x varying
 * fastest, then y, then z. Each signed method splits the grid at a threshold into two seed maps,
 * each zero on one side and input.Length on the other. It runs the matching two-pass chamfer
 * update on each map and merges the two into the output. The updates rewrite their map in place,
 * and width*height (times depth) must match the array lengths.
 */
using System;

namespace CYNOVIK.Lib.Mathematics
{
	public class DistanceMap
	{
	    #region Parameters

	    /// <summary>
	    /// Step costs for moving to a neighbour that differs in one, two or three coordinates; the
	    /// 2D update uses only the first two.
	    /// </summary>
	    private const float SQRT1 = 1f;
	    private const float SQRT2 = 1.4142135f;
	    private const float SQRT3 = 1.7320508f;

		#endregion

		#region Methods

        /// <summary>
        /// Inside cells (above threshold) get their chamfer distance to the nearest outside cell,
        /// so they read 1 or more. Outside cells get 1 minus their distance to the nearest inside
        /// cell, so those touching the boundary read 0 and farther ones go negative. Example, one
        /// row 0,0,5,5,5 with threshold 1: mapIn ends 0,0,1,2,3, mapOut ends 2,1,0,0,0, and the
        /// output is -1,0,1,2,3.
        /// </summary>
        public static void SignedDistanceMap2D(float[] input, int width, int height, float[] output, float threshold)
        {
            float[] src = input;
            float[] dst = output;

            float[] mapIn = new float[output.Length];
            float[] mapOut = new float[output.Length];

            // input.Length acts as the unreached distance, larger than any chamfer path the grid
            // can hold. If no cell is above threshold, or every cell is, one map has no zero seed
            // and stays at input.Length everywhere. The output is then 1 - input.Length, or
            // input.Length, in every cell.
            for (int i = 0; i < input.Length; i++)
            {
                if (src[i] > threshold) { mapIn[i] = input.Length; }
                else { mapOut[i] = input.Length; }
            }

            // mapIn is zero on outside cells and mapOut is zero on inside cells, so each map
            // measures distance to the opposite region.
            UpdateUnsignedChamferDistance2D(width, height, ref mapIn);
            UpdateUnsignedChamferDistance2D(width, height, ref mapOut);

            for (int i = 0; i < input.Length; i++)
            {
                dst[i] = src[i] > threshold ? mapIn[i] : 1 - mapOut[i];
            }
        }

		#endregion

		#region Methods - 3D
		
        /// <summary>
        /// Same scheme as the 2D method over a width*height*depth grid, using the 3D update.
        /// </summary>
        public static void SignedDistanceMap3D(float[] input, int width, int height, int depth, float[] output, float threshold)
        {
            float[] src = input;
            float[] dst = output;

            float[] mapIn = new float[output.Length];
            float[] mapOut = new float[output.Length];

            for (int i = 0; i < input.Length; i++)
            {
                if (src[i] > threshold) { mapIn[i] = input.Length; }
                else { mapOut[i] = input.Length; }
            }

            UpdateUnsignedChamferDistance3D(width, height, depth, ref mapIn);
            UpdateUnsignedChamferDistance3D(width, height, depth, ref mapOut);

            for (int i = 0; i < input.Length; i++)
            {
                dst[i] = src[i] > threshold ? mapIn[i] : 1 - mapOut[i];
            }
        }

		#endregion 
        
		#region Methods - for internal use

        /// <summary>
        /// Pushes distances rather than pulling them. In scan order, each cell offers its value
        /// plus the step cost to the neighbours that come later: right, below, below-left and
        /// below-right. The reverse pass then offers to left, above, above-left and above-right. A
        /// cell is settled by every earlier cell before it pushes, and one pass alone only spreads
        /// toward later cells. Offset (2,1) ends at 1 + 1.4142135 = 2.414, against the Euclidean
        /// 2.236.
        /// </summary>
        public static void UpdateUnsignedChamferDistance2D(int width, int height, ref float[] map)
        {
            int x, y;
            int index = 0;

            // forward pass
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    float orthogonal = map[index] + SQRT1;
                    float diagonal = map[index] + SQRT2;

                    if (x < width - 1)  map[index + 1] = Math.Min(map[index + 1], orthogonal);

                    if (y < height - 1)
                    {
                        map[index + width] = Math.Min(map[index + width], orthogonal);

                        if (x < width - 1) map[index + 1 + width] = Math.Min(map[index + 1 + width], diagonal);
                        if (x > 0) map[index - 1 + width] = Math.Min(map[index - 1 + width], diagonal);
                    }

                    index++;
                }
            }

            // The forward loop leaves index one past the last cell; stepping back makes the
            // reverse walk start on the last cell.
            index--;

            // backward pass
            for (y = height - 1; y >= 0; y--)
            {
                for (x = width - 1; x >= 0; x--)
                {
                    float orthogonal = map[index] + SQRT1;
                    float diagonal = map[index] + SQRT2;

                    if (x > 0) map[index - 1] = Math.Min(map[index - 1], orthogonal);

                    if (y > 0)
                    {
                        map[index - width] = Math.Min(map[index - width], orthogonal);

                        if (x > 0) map[index - 1 - width] = Math.Min(map[index - 1 - width], diagonal);
                        if (x < width - 1) map[index + 1 - width] = Math.Min(map[index + 1 - width], diagonal);
                    }

                    index--;
                }
            }
        }

		#endregion

        #region Methods - for internal use. 3D

        /// <summary>
        /// Does the same as the 2D update over 26 neighbours. The forward pass offers to the 13
        /// neighbours that come later in scan order: all nine in the next slice plus four in the
        /// current slice. The reverse pass covers the mirrored 13.
        /// </summary>
        public static void UpdateUnsignedChamferDistance3D(int width, int height, int depth, ref float[] map)
        {
            int x, y, z;
            int index = 0;
            // Cells per z-slice; adding it moves one step in z.
            int widthDepth = width * height;

            // forward pass
            for (z = 0; z < depth; z++)
            {
                for (y = 0; y < height; y++)
                {
                    for (x = 0; x < width; x++)
                    {
                        float orthogonal = map[index] + SQRT1;
                        float diagonal = map[index] + SQRT2;
                        float diagonalPlane = map[index] + SQRT3;

                        // Offsets such as index - width + widthDepth reach the previous row of the
                        // next slice, which still lies later in scan order, so they belong in the
                        // forward pass.
                        if (z < depth - 1)
                        {
                            map[index + widthDepth] = Math.Min(map[index + widthDepth], orthogonal);

                            if (y < height - 1)
                            {
                                map[index + width + widthDepth] = Math.Min(map[index + width + widthDepth], diagonal);
                                if (x > 0) map[index - 1 + width + widthDepth] = Math.Min(map[index - 1 + width + widthDepth], diagonalPlane);
                                if (x < width - 1) map[index + 1 + width + widthDepth] = Math.Min(map[index + 1 + width + widthDepth], diagonalPlane);
                            }

                            if (y > 0)
                            {
                                map[index - width + widthDepth] = Math.Min(map[index - width + widthDepth], diagonal);
                                if (x > 0) map[index - 1 - width + widthDepth] = Math.Min(map[index - 1 - width + widthDepth], diagonalPlane);
                                if (x < width - 1) map[index + 1 - width + widthDepth] = Math.Min(map[index + 1 - width + widthDepth], diagonalPlane);
                            }

                            if (x > 0) map[index - 1 + widthDepth] = Math.Min(map[index - 1 + widthDepth], diagonal);
                            if (x < width - 1) map[index + 1 + widthDepth] = Math.Min(map[index + 1 + widthDepth], diagonal);
                        }

                        if (y < height - 1)
                        {
                            map[index + width] = Math.Min(map[index + width], orthogonal);
                            if (x < width - 1) map[index + 1 + width] = Math.Min(map[index + 1 + width], diagonal);
                            if (x > 0) map[index - 1 + width] = Math.Min(map[index - 1 + width], diagonal);
                        }

                        if (x < width - 1) map[index + 1] = Math.Min(map[index + 1], orthogonal);

                        index++;
                    }
                }
            }

            index--;

            // backward pass
            for (z = depth - 1; z >= 0; z--)
            {
                for (y = height - 1; y >= 0; y--)
                {
                    for (x = width - 1; x >= 0; x--)
                    {
                        float orthogonal = map[index] + SQRT1;
                        float diagonal = map[index] + SQRT2;
                        float diagonalPlane = map[index] + SQRT3;

                        if (z > 0)
                        {
                            map[index - widthDepth] = Math.Min(map[index - widthDepth], orthogonal);

                            if (y > 0)
                            {
                                map[index - width - widthDepth] = Math.Min(map[index - width - widthDepth], diagonal);
                                if (x > 0) map[index - 1 - width - widthDepth] = Math.Min(map[index - 1 - width - widthDepth], diagonalPlane);
                                if (x < width - 1) map[index + 1 - width - widthDepth] = Math.Min(map[index + 1 - width - widthDepth], diagonalPlane);
                            }

                            if (y < height - 1)
                            {
                                map[index + width - widthDepth] = Math.Min(map[index + width - widthDepth], diagonal);
                                if (x > 0) map[index - 1 + width - widthDepth] = Math.Min(map[index - 1 + width - widthDepth], diagonalPlane);
                                if (x < width - 1) map[index + 1 + width - widthDepth] = Math.Min(map[index + 1 + width - widthDepth], diagonalPlane);
                            }

                            if (x > 0) map[index - 1 - widthDepth] = Math.Min(map[index - 1 - widthDepth], diagonal);
                            if (x < width - 1) map[index + 1 - widthDepth] = Math.Min(map[index + 1 - widthDepth], diagonal);
                        }

                        if (y > 0)
                        {
                            map[index - width] = Math.Min(map[index - width], orthogonal);
                            if (x > 0) map[index - 1 - width] = Math.Min(map[index - 1 - width], diagonal);
                            if (x < width - 1) map[index + 1 - width] = Math.Min(map[index + 1 - width], diagonal);
                        }

                        if (x > 0) map[index - 1] = Math.Min(map[index - 1], orthogonal);

                        index--;
                    }
                }
            }
        }

		#endregion

	}
}
