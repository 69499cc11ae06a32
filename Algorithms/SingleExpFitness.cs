using System;
using System.Collections.Generic;


using mylib;


namespace Algorithms
{
    /// <summary>
    /// Simple LS based fitness function for FRET
    /// </summary>
    public class SingleExpFitness : FitnessFunction
    {
        /// <summary>
        /// Arrays of x-like input values, e.g., time in TCSPC images
        /// </summary>
        public List<double[]> XValues;
        /// <summary>
        /// Array of y-like target values, e.g., photon counts in TCSPC images
        /// </summary>
        public double[] YValues;
        /// <summary>
        /// Array of weights, e.g., STD of photon counts per channel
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
        public override mylib.Fitness Compute(float[] v)
        {
            // Holds the sum of squared residuals, with no square root or mean taken, despite its
            // name.
            double rms = 0;
            // The parameters are converted once, before the loop, and reused for every sample.
            double[] parameters = Conversion.ToDoubles(v);
            for (int i = 0; i < XValues.Count; i++)           
            {
                double residue = 0;
                // The model value for sample i is written into residue through the ref parameter.
                Utils.SingleExGaussianNoIrfLC4(parameters, XValues[i], ref residue, FittingPars);
                // The weight scales the residual before squaring, so it counts squared. For a
                // residual of 3 and weight 2 this adds 36. YValues and Weights must have at least
                // XValues.Count entries.
                var res = Weights != null ? (YValues[i] - residue) * Weights[i] : YValues[i] - residue;
                rms += res * res;
            }                  
            return new mylib.Fitness((float)rms);
        }
    }
}
