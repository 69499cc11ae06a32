/*
 * Fits model parameters to data by nonlinear least squares through alglib's lsfit routines, with
 * the model differentiated numerically. Both overloads build an N×D coordinate matrix, create the
 * fitter from starting parameters b0, set stopping conditions, run the fit with a caller-supplied
 * value function, and read the results. An exception during the fit is caught and yields a zero
 * vector as long as b0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mylib;

namespace CYNOVIK.Lib.Mathematics.Regression
{
    /// <summary>
    /// <see cref="http://www.alglib.net/translator/man/manual.csharp.html#example_lsfit_e_param"/>
    /// </summary>
    public class Fitting
    {
        /// <summary>
        /// Each entry of x holds one sample's coordinates. Every row is read with x[0]'s length, so
        /// x must be non-empty and every entry at least that long. fitParams reaches func unchanged
        /// as its extra object argument.
        /// </summary>
        public static float[] AlglibFitting(List<float[]> x, float[] y,
            alglib.ndimensional_pfunc func, float[] b0, object fitParams)
        {
            // convert to double to work with alglib.net
            double[,] coords = new double[x.Count, x[0].Length];
            for (int i = 0; i < x.Count; i++)
            {
                for (int j = 0; j < x[0].Length; j++)
                    coords[i, j] = x[i][j];
            }

            double[] gray = Conversion.ToDoubles(y);
            double[] b = Conversion.ToDoubles(b0);

            // output values
            double[] c;
            // Stopping settings passed to lsfitsetcond. diffstep is the step alglib uses for its
            // finite-difference derivatives.
            double epsg = 0;
            double epsf = 0.00001;
            int maxits = 0;

            int info;
            alglib.lsfitstate state;
            alglib.lsfitreport rep;

            double diffstep = 0.0001;

            // Fitting without weights
            alglib.lsfitcreatef(coords, gray, b, diffstep, out state);
            alglib.lsfitsetcond(state, epsg, epsf, maxits);

            // finit diff...
            try
            {
                alglib.lsfitfit(state, func, null, fitParams);
                alglib.lsfitresults(state, out info, out c, out rep);
            }
            catch (Exception)
            {
                c = new double[b0.Length];
            }

            return Conversion.ToFloats(c);
        }
        /// <summary>
        /// One-dimensional variant: x becomes a single-column matrix, and pars supplies the model.
        /// Weights select the weighted fitter, and bounds apply only when both BoundaryLow and
        /// BoundaryHigh are set. Scale is set inside the guarded block, so an error there also
        /// returns zeros. pars itself is handed to ObjFunction as the extra argument.
        /// </summary>
        public static double[] AlglibFitting(double[] x, double[] y,
            double[] b0, FittingParams pars = null)
        {
            // Convert to double for algblib
            double[,] coords = new double[x.Length, 1];
            for (int j = 0; j < x.Length; j++)
                coords[j, 0] = x[j];

            // no conversion required in this case
            double[] gray = y;

            // output values
            double[] c;
            double epsg = 0;
            double epsf = 0.00001;
            int maxits = 0;
            int info;
            alglib.lsfitstate state;
            alglib.lsfitreport rep;
            double diffstep = 0.0001;

            double[] weights = pars.Weights != null ? pars.Weights : null;
            double[] boundaryLow = pars.BoundaryLow != null ? pars.BoundaryLow : null;
            double[] boundaryHigh = pars.BoundaryHigh != null ? pars.BoundaryHigh : null;
            double[] scale = pars.Scale != null ? pars.Scale : null;

            if (weights != null)
            {
                alglib.lsfitcreatewf(coords, gray, weights, b0, diffstep,
                    out state);
            }
            else
                alglib.lsfitcreatef(coords, gray, b0, diffstep,
                    out state);
            alglib.lsfitsetcond(state, epsg, epsf, maxits);
            if (boundaryHigh != null && boundaryLow != null)
            {
                alglib.lsfitsetbc(state, boundaryLow, boundaryHigh);
            }

            // finit diff...

            try
            {
                if (scale != null)
                    alglib.lsfitsetscale(state, scale);

                alglib.lsfitfit(state, pars.ObjFunction, null, pars);
                alglib.lsfitresults(state, out info, out c, out rep);
            }
            catch (Exception)
            {
                c = new double[b0.Length];
            }

            return c;
        }
    }

    /// <summary>
    /// Settings for the one-dimensional fit. Null arrays are ignored, and ObjFunction is called by
    /// lsfitfit.
    /// </summary>
    public class FittingParams
    {
        public double[] Weights;
        public double[] BoundaryHigh;
        public double[] BoundaryLow;
        public double[] Scale;
        public alglib.ndimensional_pfunc ObjFunction;
    }
}
