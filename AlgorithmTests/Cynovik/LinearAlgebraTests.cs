/*
 * Checks Matrix, MathUtility, LinearRegression and Fitting on small problems whose answers are
 * known: a 2x2 inverse, a solve that needs a row swap, a determinant sign, a symmetric
 * eigen-decomposition, polynomial roots, a least-squares line and a nonlinear fit through an
 * alglib callback.
 */
namespace AlgorithmTests.Cynovik
{
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using CYNOVIK.Lib.Mathematics;
    using CYNOVIK.Lib.Mathematics.Regression;

    [TestClass]
    public class LinearAlgebraTests
    {
        [TestMethod]
        public void InverseOfTwoByTwo()
        {
            // Determinant 4 * 6 - 7 * 2 = 10, so the inverse is [6, -7; -2, 4] / 10.
            float[][] inv = Matrix.Inverse(new[] { new float[] { 4, 7 }, new float[] { 2, 6 } });

            CollectionAssert.AreEqual(new[] { 0.6f, -0.7f }, inv[0], new FloatComparer(1e-6f));
            CollectionAssert.AreEqual(new[] { -0.2f, 0.4f }, inv[1], new FloatComparer(1e-6f));
        }

        [TestMethod]
        public void SolveNeedingPivoting()
        {
            float[] x;
            // The zero in the first pivot forces a row exchange; x = (1, 2, 3) gives 0 + 4 + 3 =
            // 7, 1 + 2 = 3 and 2 + 9 = 11.
            Matrix.Solve(new[] { new float[] { 0, 2, 1 }, new float[] { 1, 1, 0 }, new float[] { 2, 0, 3 } }, new float[] { 7, 3, 11 }, out x);

            CollectionAssert.AreEqual(new[] { 1f, 2f, 3f }, x, new FloatComparer(1e-5f));
        }

        [TestMethod]
        public void DeterminantCountsRowSwaps()
        {
            // Swapping the two rows of the identity flips the sign once.
            Assert.AreEqual(-1f, Matrix.Determinant(new[] { new float[] { 0, 1 }, new float[] { 1, 0 } }), 1e-6f);
        }

        [TestMethod]
        public void SymmetricEigenvaluesAscendingWithEigenvectors()
        {
            double[] vals;
            double[,] vecs;
            Matrix.PCASymmetric(new[] { new float[] { 2, 1 }, new float[] { 1, 2 } }, out vals, out vecs);

            Assert.AreEqual(1.0, vals[0], 1e-9);
            Assert.AreEqual(3.0, vals[1], 1e-9);
            // Eigenvalue 3 has eigenvector (1, 1) / sqrt(2) up to sign, so column 1 of vecs sums
            // to plus or minus sqrt(2).
            Assert.AreEqual(1.0, System.Math.Abs(vecs[0, 1] + vecs[1, 1]) / System.Math.Sqrt(2), 1e-9);
        }

        [TestMethod]
        public void PolynomialRootsFromAscendingCoefficients()
        {
            // Coefficients run from the constant term up: 6 - 5x + x^2 = (x - 2)(x - 3), and 1 +
            // x^2 has roots -i and i; x and y of each root are its real and imaginary parts.
            var real = MathUtility.FindPolynomialRoots(new float[] { 6, -5, 1 }).OrderBy(r => r.x).ToArray();
            var imaginary = MathUtility.FindPolynomialRoots(new float[] { 1, 0, 1 }).OrderBy(r => r.y).ToArray();

            Assert.AreEqual(2.0, real[0].x, 1e-5);
            Assert.AreEqual(3.0, real[1].x, 1e-5);
            Assert.AreEqual(0.0, real[1].y, 1e-9);
            Assert.AreEqual(-1.0, imaginary[0].y, 1e-5);
            Assert.AreEqual(1.0, imaginary[1].y, 1e-5);
        }

        [TestMethod]
        public void LeastSquaresFitsALine()
        {
            float[][] a = Enumerable.Range(0, 5).Select(x => new float[] { x, 1 }).ToArray();
            float[] b = { 1.1f, 2.9f, 5.1f, 6.9f, 9.0f };

            float[] line = LinearRegression.LeastSquares(a, b);

            // Mean x is 2 and mean y is 5; the centred cross sum 19.8 over 10 gives slope 1.98 and
            // intercept 5 - 3.96 = 1.04.
            Assert.AreEqual(1.98f, line[0], 1e-3f);
            Assert.AreEqual(1.04f, line[1], 1e-3f);
        }

        [TestMethod]
        public void AlglibFittingRecoversAnExponentialDecay()
        {
            var x = Enumerable.Range(0, 20).Select(i => new float[] { i * 0.5f }).ToList();
            float[] y = x.Select(p => 3f * (float)System.Math.Exp(-0.7 * p[0])).ToArray();

            // Starting from (1, 1), the fit returns the coefficients in the order Decay reads
            // them: amplitude c[0], rate c[1].
            float[] fit = Fitting.AlglibFitting(x, y, Decay, new float[] { 1, 1 }, null);

            Assert.AreEqual(3f, fit[0], 1e-3f);
            Assert.AreEqual(0.7f, fit[1], 1e-3f);
        }

        private static void Decay(double[] c, double[] x, ref double func, object obj)
        {
            func = c[0] * System.Math.Exp(-c[1] * x[0]);
        }
    }
}
