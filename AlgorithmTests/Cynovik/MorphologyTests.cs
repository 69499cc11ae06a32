/*
 * Checks flat morphology on small arrays: 1D dilation with plain and wrapping borders, 2D disk
 * dilation and box opening, and 3D box dilation and reconstruction from a marker.
 */
namespace AlgorithmTests.Cynovik
{
    using System.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using CYNOVIK.Lib.Mathematics.Morphology;

    [TestClass]
    public class MorphologyTests
    {
        [TestMethod]
        public void Dilation1DPlainAndCyclic()
        {
            // Radius 1 reaches one neighbour on each side: the 1 at index 1 covers 0..2 and the 3
            // at index 5 covers 4..6.
            CollectionAssert.AreEqual(new float[] { 1, 1, 1, 0, 3, 3, 3 }, Morphology1D.Dilation(new float[] { 0, 1, 0, 0, 0, 3, 0 }, 1));
            // With wrapping, index 0 lies within 2 of indices 5 and 6 and takes the larger value
            // 2; index 2 lies 3 away from both and stays 0.
            CollectionAssert.AreEqual(new float[] { 2, 1, 0, 2, 2, 2, 2 }, Morphology1D.DilationCyclic(new float[] { 0, 0, 0, 0, 0, 2, 1 }, 2));
        }

        [TestMethod]
        public void Morphology2DCircleAndBoxOpening()
        {
            float[] dot = new float[81];
            dot[4 * 9 + 4] = 1;

            float[] disk = Morphology2D.DilationCircle(dot, 9, 9, 2);

            // Radius 2 keeps the 5x5 square around the dot minus its four corners, 21 pixels; (2,
            // 2) is a corner and (3, 2) is not.
            Assert.AreEqual(21, disk.Count(v => v == 1));
            Assert.AreEqual(0f, disk[2 * 9 + 2]);
            Assert.AreEqual(1f, disk[2 * 9 + 3]);

            float[] img = new float[81];
            for (int y = 1; y <= 3; y++)
                for (int x = 1; x <= 3; x++)
                    img[y * 9 + x] = 5;
            img[6 * 9 + 6] = 5;

            float[] opened = Morphology2D.OpeningBox(img, 9, 9, 3, 3);

            // The 3x3 square fits the 3x3 box and survives unchanged; the lone pixel at 6 * 9 + 6
            // = 60 is removed.
            CollectionAssert.AreEqual(img.Select((v, i) => i == 60 ? 0 : v).ToArray(), opened);
        }

        [TestMethod]
        public void Morphology3DBoxDilationAndReconstruction()
        {
            float[] vol = new float[125];
            vol[2 * 25 + 2 * 5 + 2] = 1;

            float[] cube = Morphology3D.DilationBox(vol, 5, 5, 5, new[] { 3, 3, 3 });

            // A single voxel grows into the 3x3x3 cube from (1, 1, 1) to (3, 3, 3).
            Assert.AreEqual(27, cube.Count(v => v == 1));
            Assert.AreEqual(1f, cube[1 * 25 + 1 * 5 + 1]);
            Assert.AreEqual(0f, cube[0]);

            // two objects in a 4x3x2 volume; the first one spans both slices
            float[] mask = new float[24];
            mask[0] = mask[12] = mask[13] = 1;
            mask[12 + 11] = 1;
            float[] marker = new float[24];
            marker[0] = 1;

            float[] rec = Morphology3D.Reconstruction(mask, 4, 3, marker);

            // Index 12 lies under index 0 in the next 12-pixel slice and 13 beside it, so both
            // connect to the marker; 23 stands apart and is dropped.
            CollectionAssert.AreEqual(new[] { 0, 12, 13 }, Enumerable.Range(0, 24).Where(i => rec[i] == 1).ToArray());
        }

        [TestMethod]
        public void BoxOpeningWithEvenWidthKeepsAFittingBar()
        {
            float[] bar = { 0, 0, 1, 1, 1, 1, 0, 0, 0, 0 };

            // A width of 4 fits the four-pixel bar exactly, leaving it unchanged.
            CollectionAssert.AreEqual(bar, Morphology2D.OpeningBox(bar, 10, 1, 4, 1));
        }
    }
}
