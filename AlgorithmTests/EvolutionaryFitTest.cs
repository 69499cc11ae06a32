namespace AlgorithmTests
{
    using System;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using Algorithms;

    /// <summary>
    /// The real coded genetic algorithm (mylib's EA types, Fitting.RCGAFitting) fitting an ex-Gaussian decay
    /// through SingleExpFitness, as FlimAlgorithms.EstimateLifetimeRCGALUT joins them.
    /// </summary>
    [TestClass]
    public class EvolutionaryFitTest
    {
        [TestMethod]
        public void TestThatTheGeneticAlgorithmFindsTheLifetime()
        {
            // mu 3 ns, sigma 0.15 ns, tau 2 ns, amplitude 1; fitted from bin 25 on
            float[] trace = Utils.ComputeExGaussianLC4(new double[] { 3, 0.15, 2.0, 1 });
            // Bins before 25 are dropped, and the 25 is passed along with the cut trace.
            float[] pts = new float[200];
            Array.Copy(trace, 25, pts, 0, pts.Length);

            float[] res = FlimAlgorithms.EstimateLifetimeRCGALUT(pts, null, 25);

            // The result follows the parameter order of the trace: mu at 0, tau at 2.
            Assert.AreEqual(4, res.Length);
            Assert.AreEqual(2.0, res[2], 0.1);
            Assert.AreEqual(3.0, res[0], 0.1);
        }
    }
}
