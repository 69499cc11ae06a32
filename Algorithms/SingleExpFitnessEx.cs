using System.Collections.Generic;
using mylib;


namespace Algorithms
{
    /// <summary>
    /// Simple LS based fitness function for fitting a single exponetial decay to intensity data from TCSPC images
    /// </summary>
     public class SingleExpFitnessEx : FitnessFunction
     {
        /// <summary>
        /// Arrays of x-like input values i.e. time in TCSPC images
        /// </summary>
        public List<double[]> XValues;
        /// <summary>
        /// Array of y-like target values i.e. photon counts in TCSPC images
        /// </summary>
        public double[] YValues;
        /// <summary>
        /// Array of weights e.g. STD of photon counts per channel
        /// </summary>
        public float[] Weights;
        /// <summary>
        /// Model fitting parameters
        /// </summary>
        public Utils.FittingParams FittingPars;
        /// <summary>
        /// Compute the fitness of a proposed solution
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public override Fitness Compute(float[] v)
        {
            // Holds the sum of squared residuals, with no square root or mean taken.
            double rms = 0;
            for (int i = 0; i < XValues.Count; i++)
            {
                double residue = 0;
                // The parameters are converted again on every iteration, although v does not
                // change inside the loop.
                Utils.SingleExpFastCallback(Conversion.ToDoubles(v), XValues[i], ref residue, FittingPars);
                double res = YValues[i] - residue;
                // The weight multiplies the squared residual, so it counts once. For a residual of
                // 3 and weight 2 this adds 18. When Weights is null, every sample gets weight 1.
                rms += Weights != null ? res * res * Weights[i] : res * res;
            }
            
            return new Fitness((float)rms);
        }
     }
}
