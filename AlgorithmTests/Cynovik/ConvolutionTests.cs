/*
 * Checks, for each boundary condition, which values Convolve reads past the array ends: a five-tap
 * kernel shifts four samples along X and along Y, and a 3x3 Laplacian is applied to an impulse in
 * the corner of a 4x4 image.
 */
namespace AlgorithmTests.Cynovik
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using CYNOVIK.Lib.Mathematics;

    [TestClass]
    public class ConvolutionTests
    {
        [DataTestMethod]
        [DataRow(BoundaryCondition.Zero, new float[] { 0, 0, 1, 2 }, new float[] { 3, 4, 0, 0 }, -4f)]
        [DataRow(BoundaryCondition.Mirror, new float[] { 2, 1, 1, 2 }, new float[] { 3, 4, 4, 3 }, -2f)]
        [DataRow(BoundaryCondition.Replicate, new float[] { 1, 1, 1, 2 }, new float[] { 3, 4, 4, 4 }, -2f)]
        public void BordersOfEachBoundaryCondition(BoundaryCondition cond, float[] shiftedRight, float[] shiftedLeft, float cornerLaplacian)
        {
            float[] v = { 1, 2, 3, 4 };
            // With the weight on the first tap each output takes the sample two places to its left
            // (Zero gives 0, 0, 1, 2); on the last tap, two places to its right. Mirror reflects
            // about the edge sample itself, so index -1 reads 1 and -2 reads 2.
            float[] fromLeft = { 1, 0, 0, 0, 0 }, fromRight = { 0, 0, 0, 0, 1 };
            float[] row = new float[4], column = new float[4];

            Convolve._1DX(v, 4, 1, 1, row, fromLeft, cond);
            Convolve._1DY(v, 1, 4, 1, column, fromRight, cond);

            CollectionAssert.AreEqual(shiftedRight, row);
            CollectionAssert.AreEqual(shiftedLeft, column);

            float[] delta = new float[16], lap = new float[16];
            delta[0] = 1;
            Convolve._2D(delta, lap, 4, 4, 1, ConvolutionKernel.Laplacian2D, 3, 3, cond);

            // Zero keeps only the -4 centre term; Mirror and Replicate fold each of the two
            // outside neighbours back onto the impulse, adding 1 twice: -4 + 2 = -2.
            Assert.AreEqual(cornerLaplacian, lap[0]);
            Assert.AreEqual(1f, lap[1]);
            Assert.AreEqual(0f, lap[5]);
        }
    }
}
