/*
 * Turns ranges of four curve parameters (floor, top, shift, slope) into sample points on a grid
 * from -9 to -5 in steps of 0.01, and simulates noisy readings at given points. The border methods
 * evaluate NumericUtils.Sigmoid4 at each grid point with chosen parameter bounds, which gives a
 * lower and an upper border curve. The importance methods turn the gap between these curves into a
 * weight per grid point. The concentration methods then split the total weight into quanta and use
 * their centres of mass as grid indices, which NumericUtils.TranslateScale maps back to grid
 * coordinates using the grid start and step. The constrained path asks alglib's BLEIC optimizer
 * for the quant bounds and leaves them in the shared QuantBounds field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace mylib
{
    public class ConcentrationUtils
    {
        /// <summary>
        /// Picks both the importance method in ComputeImportance and the splitting method in
        /// ComputeConcentrations; names with "Constrained" go through the optimizer, and the others
        /// go through ComputeConcentrationsSpan.
        /// </summary>
        public enum ConcentrationsType
        {
            Standard,
            ConstrainedQuantization,
            WeightedImp,
            WeightedJoinImp,
            ConstrainedWeighted,
            WeightedImp2,
            ConstrainedWeighted2,
            ImpLibra,
            ImpLibraRect
        }

        public enum MeasurementMode
        {
            SignalNoise,
            BetaNoise,
            SignalBetaNoise
        };
        /// <summary>
        /// Eight coordinates: each integer from -9 to -6, followed by that integer plus log10(5)
        /// (about 0.699). Raising 10 to these values gives 1 and 5 times each power of ten from
        /// 1e-9 to 1e-6.
        /// </summary>
        public static float[] ManualConcentrationsCoords = {-9, (float)(-9 + Math.Log10(5)), -8, (float)(-8 + Math.Log10(5)), -7, (float)(-7 + Math.Log10(5)), -6, (float)(-6 + Math.Log10(5))};
        /// <summary>
        /// Largest quant width in coordinate units; dividing by CONC_STEP turns it into grid steps,
        /// so 1 / 0.01 = 100.
        /// </summary>
        private const float DEFAULT_QUANT_SIZE_LIMIT = 1;
        /// <summary>
        /// Together with MAX_CONC_X and CONC_STEP this defines the grid used throughout: (-5 - -9)
        /// / 0.01 + 1 gives 401 points.
        /// </summary>
        private const float MIN_CONC_X = -9;
        private const float MAX_CONC_X = -5;
        private const float CONC_STEP = 0.01f;
        /// <summary>
        /// Positions of floor, top, shift and slope inside the min/max arrays that the array
        /// overloads unpack. The GetMeasurements methods read drc[0..3] directly in the same order.
        /// </summary>
        public static int DEFAULT_FLOOR_IDX = 0;
        public static int DEFAULT_TOP_IDX = 1;
        public static int DEFAULT_SHIFT_IDX = 2;
        public static int DEFAULT_SLOPE_IDX = 3;
        /// <summary>
        /// Holds the quant bounds, in grid indices, from the most recent
        /// ComputeConcentrationsQuantConstr call; every call overwrites it.
        /// </summary>
        public static float[] QuantBounds; 
        /// <summary>
        /// A positive lower slope bound selects the plain border pair, and any other value selects
        /// the R pair. The two pairs differ in which side of the shift bound gets which slope
        /// bound.
        /// </summary>
        public static void ComputeBorders(ParamRange floor, ParamRange top, ParamRange shift, ParamRange slope, float start, float end,
            float step, out float[] lower, out float[] upper)
        {

            if (slope.LowerBorder > 0)
            {
                lower = ComputeLowerBorder(floor, top, shift, slope, start, end, step);
                upper = ComputeUpperBorder(floor, top, shift, slope, start, end, step);
            }
            else
            {
                lower = ComputeLowerBorderR(floor, top, shift, slope, start, end, step);
                upper = ComputeUpperBorderR(floor, top, shift, slope, start, end, step);
            }
        }

        /// <summary>
        /// Unpacks min/max arrays by the DEFAULT_*_IDX positions into ParamRanges; both arrays need
        /// at least four entries.
        /// </summary>
        public static void ComputeBorders(float[] min, float[] max, float start, float end,
            float step, out float[] lower, out float[] upper)
        {
            ParamRange floor = new ParamRange { LowerBorder = min[DEFAULT_FLOOR_IDX], UpperBorder = max[DEFAULT_FLOOR_IDX] };
            ParamRange top = new ParamRange { LowerBorder = min[DEFAULT_TOP_IDX], UpperBorder = max[DEFAULT_TOP_IDX] };
            ParamRange shift = new ParamRange { LowerBorder = min[DEFAULT_SHIFT_IDX], UpperBorder = max[DEFAULT_SHIFT_IDX] };
            ParamRange slope = new ParamRange { LowerBorder = min[DEFAULT_SLOPE_IDX], UpperBorder = max[DEFAULT_SLOPE_IDX] };
            ComputeBorders(floor, top, shift, slope, start, end, step, out lower, out upper);
        }

        /// <summary>
        /// Upper border for the R case: it always uses the upper floor, top and shift. Beyond the
        /// upper shift it uses the lower slope, and at or before it the upper slope.
        /// </summary>
        public static float[] ComputeUpperBorderR(ParamRange floor, ParamRange top, ParamRange shift,
            ParamRange slope, float start, float end, float step)
        {
            // For the default grid, 4 / 0.01 + 1 truncates to 401 slots; the float loop below
            // fills one slot per step.
            int count = (int)((end - start) / step + 1);
            float[] coords = new float[count];
            int ci = 0;
            for (float x = start; x <= end; x += step)
            {
                float y = 0;
                if (x > shift.UpperBorder)
                {
                    y = NumericUtils.Sigmoid4(floor.UpperBorder, top.UpperBorder, shift.UpperBorder, slope.LowerBorder, x);
                }
                else
                {
                    y = NumericUtils.Sigmoid4(floor.UpperBorder, top.UpperBorder, shift.UpperBorder, slope.UpperBorder, x);
                }
                coords[ci] = y;
                ci++;
            }
            // If the accumulated float x passes end one step early, the last slot keeps its
            // default 0 and is filled from its neighbour. This needs at least two slots.
            if (coords[count - 1] == 0)
            {
                coords[count - 1] = coords[count - 2];
            }
            return coords;
        }


        /// <summary>
        /// Lower border for the R case: it always uses the lower floor, top and shift. Beyond the
        /// lower shift it uses the upper slope, and otherwise the lower slope.
        /// </summary>
        public static float[] ComputeLowerBorderR(ParamRange floor, ParamRange top, ParamRange shift,
            ParamRange slope, float start, float end, float step)
        {
            int count = (int)((end - start) / step + 1);
            float[] coords = new float[count];
            int ci = 0;
            for (float x = start; x <= end; x += step)
            {
                float y = 0;
                if (x > shift.LowerBorder)
                {
                    y = NumericUtils.Sigmoid4(floor.LowerBorder, top.LowerBorder, shift.LowerBorder, slope.UpperBorder, x);
                }
                else
                {
                    y = NumericUtils.Sigmoid4(floor.LowerBorder, top.LowerBorder, shift.LowerBorder, slope.LowerBorder, x);
                }
                coords[ci] = y;
                ci++;
            }
            if (coords[count - 1] == 0)
            {
                coords[count - 1] = coords[count - 2];
            }
            return coords;
        }

        /// <summary>
        /// Upper border when the lower slope bound is positive: it uses the upper floor and top
        /// with the lower shift. Before that shift it takes the upper slope, and from it on the
        /// lower slope.
        /// </summary>
        public static float[] ComputeUpperBorder(ParamRange floor, ParamRange top, ParamRange shift,
            ParamRange slope, float start, float end, float step)
        {
            int count = (int)((end - start) / step + 1);
            float[] coords = new float[count];
            int ci = 0;
            for (float x = start; x <= end; x += step)
            {
                float y = 0;
                if (x < shift.LowerBorder)
                {
                    y = NumericUtils.Sigmoid4(floor.UpperBorder, top.UpperBorder, shift.LowerBorder, slope.UpperBorder, x);
                }
                else
                {
                    y = NumericUtils.Sigmoid4(floor.UpperBorder, top.UpperBorder, shift.LowerBorder, slope.LowerBorder, x);
                }
                coords[ci] = y;
                ci++;
            }
            if (coords[count - 1] == 0)
            {
                coords[count - 1] = coords[count - 2];
            }
            return coords;
        }

        /// <summary>
        /// Lower border when the lower slope bound is positive: it uses the lower floor and top
        /// with the upper shift. Before that shift it takes the lower slope, and from it on the
        /// upper slope.
        /// </summary>
        public static float[] ComputeLowerBorder(ParamRange floor, ParamRange top, ParamRange shift,
            ParamRange slope, float start, float end, float step)
        {
            int count = (int)((end - start) / step + 1);
            float[] coords = new float[count];
            int ci = 0;
            for (float x = start; x <= end; x += step)
            {
                float y = 0;
                if (x < shift.UpperBorder)
                {
                    y = NumericUtils.Sigmoid4(floor.LowerBorder, top.LowerBorder, shift.UpperBorder, slope.LowerBorder, x);
                }
                else
                {
                    y = NumericUtils.Sigmoid4(floor.LowerBorder, top.LowerBorder, shift.UpperBorder, slope.UpperBorder, x);
                }
                // Only this border clamps values below zero to 0, so the lower curve never goes
                // negative.
                coords[ci] = y > 0 ? y : 0;
                ci++;
            }
            if (coords[count - 1] == 0)
            {
                coords[count - 1] = coords[count - 2];
            }
            return coords;
        }

        /// <summary>
        /// Builds both borders over the fixed grid and then picks an importance formula by cType.
        /// Any value that is not listed throws.
        /// </summary>
        public static float[] ComputeImportance(float[] min, float[] max, ConcentrationsType cType)
        {
            float[] upper, lower;
            ComputeBorders(min, max, MIN_CONC_X, MAX_CONC_X, CONC_STEP, out lower, out upper);
            float[] imp;
            if (cType == ConcentrationsType.Standard || cType == ConcentrationsType.ConstrainedQuantization)
            {
                imp = ComputeImportance(lower, upper);
            }
            else if (cType == ConcentrationsType.WeightedImp || cType == ConcentrationsType.ConstrainedWeighted)
            {
                imp = ComputeImportanceDerivative(lower, upper);
            }
            else if (cType == ConcentrationsType.ImpLibra)
            {
                imp = ComputeImportanceLibra(lower, upper);
            }
            else if (cType == ConcentrationsType.ImpLibraRect)
            {
                imp = ComputeImportanceLibraRect(lower, upper);
            }
            else if (cType == ConcentrationsType.WeightedJoinImp)
            {
                imp = ComputeImportanceDerivativeJoin(lower, upper);
            }
            else if (cType == ConcentrationsType.WeightedImp2 || cType == ConcentrationsType.ConstrainedWeighted2)
            {
                // The sample curve for WeightedImp2 takes the midpoint of min and max for each
                // parameter, formed with NumericUtils.Add and then scaled by 0.5.
                float[] drc = NumericUtils.Add(min, max);
                NumericUtils.Mul(ref drc, 0.5f);
                imp = ComputeImportanceDerivative2(lower, upper, drc);
            }
            else
            {
                throw new NotImplementedException("[ComputeImportance]:\tUnknown method for computing concentrations (" + cType + ")");
            }
            return imp;
        }

        /// <summary>
        /// The importance at each point is the width of the band between the borders; for example,
        /// upper 0.8 and lower 0.3 give 0.5. Both arrays must have the same length.
        /// </summary>
        public static float[] ComputeImportance(float[] lowerBound, float[] upperBound)
        {
            int count = lowerBound.Length;
            float[] imp = new float[count];
            for (int i = 0; i < count; i++)
            {
                imp[i] = upperBound[i] - lowerBound[i];
            }
            return imp;
        }

        /// <summary>
        /// Scales each width by 1 + 100 times the larger step to the next point of either border.
        /// For example, steps of 0.02 and 0.01 give p = 3, so a width of 0.5 becomes 1.5.
        /// </summary>
        public static float[] ComputeImportanceDerivative(float[] lowerBound, float[] upperBound)
        {
            int count = lowerBound.Length;
            float[] imp = new float[count];
            for (int i = 0; i < count - 1; i++)
            {
                float a = Math.Abs(upperBound[i + 1] - upperBound[i]);
                float b = Math.Abs(lowerBound[i + 1] - lowerBound[i]);
                float p = 1 + Math.Max(a, b) * 100;
                imp[i] = p * (upperBound[i] - lowerBound[i]);
            }
            // The last point has no next neighbour, so it keeps the plain width.
            imp[count - 1] = upperBound[count - 1] - lowerBound[count - 1];
            return imp;
        }

        /// <summary>
        /// Weights the widths like ComputeImportanceDerivative. It also records where each border
        /// changes most between neighbours and replaces the weights between those two points with a
        /// straight line.
        /// </summary>
        public static float[] ComputeImportanceDerivativeJoin(float[] lowerBound, float[] upperBound)
        {
            int count = lowerBound.Length;
            float[] imp = new float[count];
            float k = 100;
            float lb = 0, ub = 0;
            // If no step is positive, the indices stay at the two ends of the array, so the whole
            // interior becomes a line.
            int lbi = 0, ubi = count - 1;
            for (int i = 0; i < count - 1; i++)
            {
                float a = Math.Abs(upperBound[i + 1] - upperBound[i]);
                float b = Math.Abs(lowerBound[i + 1] - lowerBound[i]);
                float max = Math.Max(a, b) * k;
                float p = 1 + max;
                imp[i] = p * (upperBound[i] - lowerBound[i]);
                if (lb < b)
                {
                    lb = b;
                    lbi = i;
                }
                if (ub < a)
                {
                    ub = a;
                    ubi = i;
                }
            }
            imp[count - 1] = upperBound[count - 1] - lowerBound[count - 1];
            // The line runs from the weighted value at the steepest lower-border point to the one
            // at the steepest upper-border point; the swap makes lbi the smaller index.
            lb = imp[lbi];
            ub = imp[ubi];
            if (lbi > ubi)
            {
                int t = lbi;
                lbi = ubi;
                ubi = t;
                float f = lb;
                lb = ub;
                ub = f;
            }
            // Example: lbi = 10 with value 2 and ubi = 14 with value 6 give step 1, so points 11
            // to 13 become 3, 4 and 5. When lbi equals ubi the loop does not run.
            float step = (ub - lb) / (ubi - lbi);
            for (int i = lbi + 1, j = 1; i < ubi; i++, j++)
            {
                imp[i] = imp[lbi] + j * step;
            }
            return imp;
        }

        /// <summary>
        /// Weights each width by how steeply a sample curve changes, not the borders. The curve
        /// comes from NumericUtils.ComputeSigmoid with sampleDRC over the same grid, so it must
        /// have at least as many points. The square root compresses the result.
        /// </summary>
        public static float[] ComputeImportanceDerivative2(float[] lowerBound, float[] upperBound, float[] sampleDRC)
        {
            float[] coords = NumericUtils.ComputeSigmoid(sampleDRC[0],
                sampleDRC[1], sampleDRC[2], sampleDRC[3], MIN_CONC_X, MAX_CONC_X, CONC_STEP);

            int count = lowerBound.Length;
            float[] imp = new float[count];
            for (int i = 0; i < count - 1; i++)
            {
                float a = Math.Abs(coords[i + 1] - coords[i]);
                float b = 1 + a*100;
                imp[i] = b*(upperBound[i] - lowerBound[i]);
                imp[i] = (float)Math.Sqrt(imp[i]);
            }
            // The last point copies its neighbour, so this needs at least two points.
            imp[count - 1] = imp[count - 2];
            return imp;
        }
        
        /// <summary>
        /// Starts from plain widths. It finds where the flat runs at each end stop, sets both tails
        /// to their mean and sets the whole middle to its largest value.
        /// </summary>
        public static float[] ComputeImportanceLibraRect(float[] lowerBound, float[] upperBound)
        {
            float[] imp = ComputeImportance(lowerBound, upperBound);
            int count = imp.Length;
            int s = 0, e = count - 1;
            double eps = 0.000001;
            float sum = 0;
            // s is the first index whose step to the next exceeds eps. sum collects the values 0
            // through s; the loop from the right adds e through count-1 in the same way.
            for (int i = 0; i < count - 1; i++)
            {
                sum += imp[i];
                float k = Math.Abs(imp[i + 1] - imp[i]);
                if (k > eps)
                {
                    s = i;
                    break;
                }
            }
            for (int i = count - 1; i > 0; i--)
            {
                sum += imp[i];
                float k = Math.Abs(imp[i] - imp[i - 1]);
                if (k > eps)
                {
                    e = i;
                    break;
                }
            }
            // When neither end has a flat run, or the widths never change, the widths are returned
            // unchanged.
            if (s == 0 && e == (count - 1))
            {
                return imp;
            }
            // The divisor (s + 1) + (count - e) counts exactly the summed points. For example,
            // count 10, s = 2 and e = 7 give 2 + 10 - 7 + 1 = 6.
            float quant = sum / (s + count - e + 1);
            for (int i = 0; i <= s; i++)
            {
                imp[i] = quant;
            }
            for (int i = count - 1; i >= e; i--)
            {
                imp[i] = quant;
            }
            float max = 0;
            for (int i = s + 1; i < e; i++)
            {
                if (max < imp[i])
                {
                    max = imp[i];
                }
            }
            for (int i = s + 1; i < e; i++)
            {
                imp[i] = max;
            }
            return imp;
        }
        
        /// <summary>
        /// Finds the flat end runs and sets them to their mean as ComputeImportanceLibra Rect does.
        /// It then rescales the rising part just after the left run and the falling part just
        /// before the right run so they join the tails at that mean.
        /// </summary>
        public static float[] ComputeImportanceLibra(float[] lowerBound, float[] upperBound)
        {
            float[] imp = ComputeImportance(lowerBound, upperBound);
            int count = imp.Length;
            int s = 0, e = count - 1;
            double eps = 0.000001;
            float sum = 0;
            for (int i = 0; i < count - 1; i++)
            {
                sum += imp[i];
                float k = Math.Abs(imp[i + 1] - imp[i]);
                if (k > eps)
                {
                    s = i;
                    break;
                }
            }
            for (int i = count - 1; i > 0; i--)
            {
                sum += imp[i];
                float k = Math.Abs(imp[i] - imp[i - 1]);
                if (k > eps)
                {
                    e = i;
                    break;
                }
            }
            if (s == 0 && e == (count - 1))
            {
                return imp;
            }
            float quant = sum / (s + count - e + 1);
            
            for (int i = 0; i <= s; i++)
            {
                imp[i] = quant;
            }
            for (int i = count - 1; i >= e; i--)
            {
                imp[i] = quant;
            }
            // left walks right from s + 1 while values still rise, and right walks left from e - 1
            // while values still fall toward the right run.
            int left = s + 1;
            int right = e - 1;
            for (; left <= right; left++)
            {
                float k = imp[left + 1] - imp[left];
                if (k == 0 || k < 0)
                {
                    break;
                }
            }
            for (; right >= left; right--)
            {
                float k = imp[right] - imp[right - 1];
                if (k == 0 || k > 0)
                {
                    break;
                }
            }
            // d and c are the coefficients of d·x + c that send imp[s+1] to quant and keep
            // imp[left] unchanged. Check: c + d·imp[left] = quant + (imp[left] - quant). Equal
            // endpoints give d = 1 and c = 0.
            float d = imp[left] != imp[s + 1] ? (imp[left] - quant) / (imp[left] - imp[s + 1]) : 1;
            float c = imp[left] != imp[s + 1] ? quant - d * imp[s + 1] : 0;
            imp = NumericUtils.TranslateScale(imp, s + 1, left, c, d);
            // The same mapping is used on the right side: imp[e-1] goes to quant and imp[right]
            // stays fixed.
            d = imp[right] != imp[e - 1] ? (imp[right] - quant) / (imp[right] - imp[e - 1]) : 1;
            c = imp[right] != imp[e - 1] ? quant - d * imp[e - 1] : 0;
            imp = NumericUtils.TranslateScale(imp, right, e - 1, c, d);
            return imp;
        }

        /// <summary>
        /// Splits the total weight into concCount - 1 equal quanta by walking the grid. Each inner
        /// result is the centre of mass of one quant, and the two ends are pinned to the first and
        /// last grid index. The results are grid indices, not coordinates.
        /// </summary>
        public static float[] ComputeConcentrations(float[] imp, int concCount)
        {
            float[] concentrations = new float[concCount];
            float sum = NumericUtils.Sum(imp);
            // Example: a total of 100 with concCount 6 gives quanta of 20.
            float quantSize = sum / (concCount - 1);
            int prevInter = 0;
            float prevCOM = 0;
            concentrations[0] = 0;
            concentrations[concCount - 1] = imp.Length - 1;
            // This fills slots 1 to concCount-3; slot concCount-2 takes whatever weight remains
            // after the loop.
            for (int i = 1; i < concCount - 2; i++)
            {
                int ci = prevInter;
                int cic;
                float sumt = prevCOM;
                for (cic = ci;
                    (cic < imp.Length) &&
                    (sumt < quantSize); cic++)
                {
                    sumt += imp[cic];
                }
                prevInter = cic;
                // prevCOM is the amount by which the last cell overshot the quantum. It carries
                // into the next quant as its starting weight, and nextCOM is the share of that
                // cell kept by this quant.
                prevCOM = sumt - quantSize;
                float nextCOM = imp[cic - 1] - prevCOM;
                concentrations[i] = Statistics.CenterOfMasses(imp, ci, cic - 1,
                        prevCOM, nextCOM);
            }
            concentrations[concCount - 2] = Statistics.CenterOfMasses(imp, prevInter, imp.Length - 1, prevCOM, 0);
            return concentrations;
        }

        /// <summary>
        /// Works like ComputeConcentrations but divides by concCount. It first trims half a quantum
        /// of weight from each end, so the inner points start at sic and the last quant stops at
        /// eic.
        /// </summary>
        public static float[] ComputeConcentrationsSpan(float[] imp, int concCount) 
        {
            float[] concentrations = new float[concCount];
            float sum = NumericUtils.Sum(imp);
            float quantSize = sum / (concCount);
            float halfQuantSizze = quantSize / 2;
            int sic, eic;
            float ssum = 0;
            // sic is the first index where the running sum from the left exceeds half a quantum.
            // For example, a total of 100 and concCount 5 give quanta of 20, so the threshold is
            // 10.
            for (sic = 0; sic < imp.Length; sic++)
            {
                ssum += imp[sic];
                if (ssum > halfQuantSizze)
                {
                    break;
                }
            }
            ssum = 0;
            for (eic = imp.Length - 1; eic >= 0; eic--)
            {
                ssum += imp[eic];
                if (ssum > halfQuantSizze)
                {
                    break;
                }
            }
            int prevInter = sic;
            float prevCOM = 0;
            concentrations[0] = 0;
            concentrations[concCount - 1] = imp.Length - 1;
            for (int i = 1; i < concCount - 2; i++)
            {
                int ci = prevInter;
                int cic;
                float sumt = prevCOM;
                for (cic = ci;
                    (cic < imp.Length) &&
                    (sumt < quantSize); cic++)
                {
                    sumt += imp[cic];
                }
                prevInter = cic;
                prevCOM = sumt - quantSize;
                float nextCOM = imp[cic - 1] - prevCOM;
                concentrations[i] = Statistics.CenterOfMasses(imp, ci, cic - 1,
                        prevCOM, nextCOM);
            }
            concentrations[concCount - 2] = Statistics.CenterOfMasses(imp, prevInter, eic, prevCOM, 0); 
            return concentrations;
        }

        /// <summary>
        /// Places concCount - 2 quanta with the BLEIC optimizer instead of a greedy walk. Each
        /// quant is at most maxQuantSize grid steps wide, and the weight shares of the quanta are
        /// made as even as the constraints allow.
        /// </summary>
        public static float[] ComputeConcentrationsQuantConstr(float[] imp, int concCount, float maxQuantSize)
        {
            // The weights are copied before L1 normalisation, so the caller's imp array stays
            // unchanged.
            float[] qImp = (float[])imp.Clone();
            NumericUtils.NormalizeL1(ref qImp);
            int qCount = concCount - 2;
            double[] conc = new double[qCount + 1];
            conc[0] = 0;
            conc[qCount] = imp.Length - 1;
            // Start point: evenly spaced bounds imp.Length / qCount apart, with the last bound
            // already fixed at imp.Length - 1.
            float quant = (float)imp.Length / qCount;
            int i;
            for (i = 0; i < qCount - 1; i++)
            {
                conc[i + 1] = conc[i] + quant;
            }
            // Each row follows alglib's linear constraint layout: qCount + 1 coefficients, then
            // the right-hand side in the last column, with mask -1 for ≤ and 0 for equality. Rows
            // 0 to qCount-1 read x[i+1] - x[i] ≤ maxQuantSize.
            double[,] constr = new double[qCount + 2, qCount + 2];
            int[] mask = new int[qCount + 2];
            for (i = 0; i < qCount; i++)
            {
                constr[i, i] = -1;
                constr[i, i + 1] = 1;
                constr[i, qCount + 1] = maxQuantSize;
                mask[i] = -1;
            }
            // The last two rows pin the first bound to 0 and the last bound to imp.Length - 1.
            constr[qCount, 0] = 1;
            mask[qCount] = 0;
            constr[qCount + 1, qCount] = 1;
            constr[qCount + 1, qCount + 1] = imp.Length - 1;
            mask[qCount + 1] = 0;
            // The box bounds keep every bound inside the index range 0 to imp.Length - 1.
            double[] minb = new double[conc.Length];
            double[] maxb = new double[conc.Length];
            for (i = 0; i < maxb.Length; i++)
            {
                maxb[i] = imp.Length - 1;
            }
            alglib.minbleicstate state;
            alglib.minbleicreport rep;
            double epsg = 0.0;
            double epsf = 0;
            double epsx = 0;
            int maxits = 1000;
            // minbleiccreatef uses numerical differentiation with step 0.001, so
            // EntropyObjFunction only needs to return a value. With all tolerances at 0, the stop
            // is driven by the 1000-iteration cap.
            alglib.minbleiccreatef(conc, 0.001, out state);
            alglib.minbleicsetlc(state, constr, mask);
            alglib.minbleicsetbc(state, minb, maxb);
            alglib.minbleicsetcond(state, epsg, epsf, epsx, maxits);
            alglib.minbleicoptimize(state, EntropyObjFunction, null, qImp);
            alglib.minbleicresults(state, out conc, out rep);
            QuantBounds = Conversion.ToFloats(conc);
            // One centre of mass per quant goes into slots 1 to qCount. Slot 0 keeps the array
            // default of 0, and the last slot is the final grid index.
            float[] qConc = QuantsToConcentrations(conc, imp);
            float[] qCnc = new float[concCount];
            for (i = 0; i < qCount; i++)
            {
                qCnc[i + 1] = qConc[i];
            }
            qCnc[concCount - 1] = imp.Length - 1;
            return qCnc;
        }


        //evaluate entropy
        public static void EntropyObjFunction(double[] arg, ref double func, object obj) 
        {
            // For each pair of neighbouring bounds, it sums the weight from the integer part of
            // the start to the integer part of the end. It removes the fractional part of the
            // start cell and adds the fractional part of the end cell. For example, a start of 3.4
            // subtracts 0.4·imp[3].
            float[] imp = (float[])obj;
            float[] qFreq = new float[arg.Length - 1];
            float cnt = 0;
            for (int i = 0; i < qFreq.Length; i++)
            {
                float s = (float)Math.Max(0, arg[i]);
                float queue = NumericUtils.Sum(imp, (int)s, (int)arg[i + 1]);
                float di = s - (int)s;
                float z = (imp[(int)s] * di);
                queue -= z;
                float l = (float)(arg[i + 1] - (int)arg[i + 1]);
                float p = l * imp[(int)arg[i + 1]];
                queue +=  p;
                // Negative masses are stored as 0, but cnt adds them as they are before the shares
                // are normalised.
                qFreq[i] = Math.Max(queue, 0);
                cnt += queue;
            }
            NumericUtils.Mul(ref qFreq, 1 / cnt);
            // func is the sum of q·ln q, which is the negative of the entropy. Minimising it
            // pushes the quanta toward equal shares, and zero shares are skipped to avoid ln 0.
            func = 0;
            for (int i = 0; i < qFreq.Length; i++)
            {
                float q = qFreq[i];
                if (q != 0)
                {
                    func += q * Math.Log(q);
                }
            }
        }

        public static float[] QuantsToConcentrations(double[] qBounds, float[] imp)
        {

            // The bounds are truncated to int before the centre of mass is taken, so fractional
            // bound positions are dropped here.
            float[] qConcs = new float[qBounds.Length - 1];
            for (int i = 0; i < qConcs.Length; i++)
            {
                qConcs[i] = Statistics.CenterOfMasses(imp, (int)qBounds[i], (int)qBounds[i + 1]);
            }
            return qConcs;
        }

        /// <summary>
        /// Raises 10 to each coordinate and subtracts 1e-9. For example, -6 gives 1e-6 - 1e-9.
        /// </summary>
        public static float[] ComputeConcentrationsFromIndices(float[] idx)
        {
            float[] cs = new float[idx.Length];
            double eps = 0.000000001;
            for (int i = 0; i < idx.Length; i++)
            {
                cs[i] = (float)(Math.Pow(10, idx[i]) - eps);
            }
            return cs;
        }

        /// <summary>
        /// The importance is chosen by cType as in ComputeImportance. The constrained types use the
        /// optimizer with a 100-step quant limit, and all the others use ComputeConcentrationsSpan.
        /// Index results are then mapped onto the grid.
        /// </summary>
        public static float[] ComputeConcentrations(float[] min, float[] max, int concCount, ConcentrationsType cType)
        {
            ParamRange floor = new ParamRange { LowerBorder = min[DEFAULT_FLOOR_IDX], UpperBorder = max[DEFAULT_FLOOR_IDX] };
            ParamRange top = new ParamRange { LowerBorder = min[DEFAULT_TOP_IDX], UpperBorder = max[DEFAULT_TOP_IDX] };
            ParamRange shift = new ParamRange { LowerBorder = min[DEFAULT_SHIFT_IDX], UpperBorder = max[DEFAULT_SHIFT_IDX] };
            ParamRange slope = new ParamRange { LowerBorder = min[DEFAULT_SLOPE_IDX], UpperBorder = max[DEFAULT_SLOPE_IDX] };
            
            float[] imp = ComputeImportance(min, max, cType);

            float[] conc;
            if (cType == ConcentrationsType.Standard || cType == ConcentrationsType.WeightedImp || cType == ConcentrationsType.WeightedJoinImp 
                || cType == ConcentrationsType.WeightedImp2 || cType == ConcentrationsType.ImpLibra || cType == ConcentrationsType.ImpLibraRect)
            {
                conc = ComputeConcentrationsSpan(imp, concCount);
            }
            else if (cType == ConcentrationsType.ConstrainedQuantization || cType == ConcentrationsType.ConstrainedWeighted || 
                cType == ConcentrationsType.ConstrainedWeighted2 )
            {
                float lim = DEFAULT_QUANT_SIZE_LIMIT / CONC_STEP;
                conc = ComputeConcentrationsQuantConstr(imp, concCount, lim);
            }
            else
            {
                throw new NotImplementedException("[ComputeConcentrations]:\tUnknown method for computing concentrations (" + cType + ")");
            }
            conc = NumericUtils.TranslateScale(conc, MIN_CONC_X, CONC_STEP);
            return conc;
        }

        /// <summary>
        /// Builds the borders over the fixed grid and weights them by derivative unless wImportance
        /// is false. The concentrations are then always placed by the optimizer. For example,
        /// maxQuant 0.5 becomes a limit of 50 grid steps.
        /// </summary>
        public static float[] ComputeConcentrationsConstr(float minFloor, float maxFloor, float minTop, float maxTop, float minShift, float maxShift,
            float minSlope, float maxSlope, int concCount, float maxQuant, bool wImportance = true) 
        {
            ParamRange floor = new ParamRange { LowerBorder = minFloor, UpperBorder = maxFloor };
            ParamRange top = new ParamRange { LowerBorder = minTop, UpperBorder = maxTop };
            ParamRange shift = new ParamRange { LowerBorder = minShift, UpperBorder = maxShift };
            ParamRange slope = new ParamRange { LowerBorder = minSlope, UpperBorder = maxSlope };
            
            float[] lower, upper;
            if (slope.LowerBorder > 0)
            {
                lower = ComputeLowerBorder(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
                upper = ComputeUpperBorder(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
            }
            else
            {
                lower = ComputeLowerBorderR(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
                upper = ComputeUpperBorderR(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
            }
            float[] imp = wImportance ? ComputeImportanceDerivative(lower, upper) : ComputeImportance(lower, upper);
            float lim = maxQuant / CONC_STEP;
            float[] conc = ComputeConcentrationsQuantConstr(imp, concCount, lim);
            conc = NumericUtils.TranslateScale(conc, MIN_CONC_X, CONC_STEP);
            return conc;
        }

        public static float[] ComputeConcentrationsConstr(float[] min, float[] max, int concCount, float maxQuant, bool wImportance = true)
        {
            return ComputeConcentrationsConstr(min[DEFAULT_FLOOR_IDX], max[DEFAULT_FLOOR_IDX], min[DEFAULT_TOP_IDX], 
                max[DEFAULT_TOP_IDX], min[DEFAULT_SHIFT_IDX], max[DEFAULT_SHIFT_IDX],
                min[DEFAULT_SLOPE_IDX], max[DEFAULT_SLOPE_IDX], concCount, maxQuant, wImportance);
        }

        /// <summary>
        /// Same border and importance steps as ComputeConcentrationsConstr, but the weight is split
        /// by the greedy ComputeConcentrations walk with both ends pinned.
        /// </summary>
        public static float[] ComputeConcentrations(float minFloor, float maxFloor, float minTop, float maxTop, float minShift, float maxShift,
            float minSlope, float maxSlope, int concCount, bool weightedImportance = false)
        {
            ParamRange floor = new ParamRange { LowerBorder = minFloor, UpperBorder = maxFloor };
            ParamRange top = new ParamRange { LowerBorder = minTop, UpperBorder = maxTop };
            ParamRange shift = new ParamRange { LowerBorder = minShift, UpperBorder = maxShift };
            ParamRange slope = new ParamRange { LowerBorder = minSlope, UpperBorder = maxSlope };
            
            float[] lower, upper;
            if (slope.LowerBorder > 0)
            {
                lower = ComputeLowerBorder(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
                upper = ComputeUpperBorder(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
            }
            else
            {
                lower = ComputeLowerBorderR(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
                upper = ComputeUpperBorderR(floor, top, shift, slope, MIN_CONC_X, MAX_CONC_X, CONC_STEP);
            }
            float[] imp = weightedImportance ? ComputeImportanceDerivative(lower, upper) : ComputeImportance(lower, upper);
            float[] conc = ComputeConcentrations(imp, concCount);
            conc = NumericUtils.TranslateScale(conc, MIN_CONC_X, CONC_STEP);
            return conc;
        }

        public static float[] ComputeConcentrations(float[] min, float[] max, int concCount, bool weightedImportance = false)
        {
            return ComputeConcentrations(min[DEFAULT_FLOOR_IDX], max[DEFAULT_FLOOR_IDX], min[DEFAULT_TOP_IDX], 
                max[DEFAULT_TOP_IDX], min[DEFAULT_SHIFT_IDX], max[DEFAULT_SHIFT_IDX],
                min[DEFAULT_SLOPE_IDX], max[DEFAULT_SLOPE_IDX], concCount, weightedImportance);
        }

        /// <summary>
        /// The endpoints are set directly so they are exactly start and end. For example, concCount
        /// 5 from -9 to -5 gives -9, -8, -7, -6 and -5. concCount must be at least 2.
        /// </summary>
        public static float[] ComputeEquidistantConcentrations2Fixed(int concCount, float start, float end)
        {
            float[] conc = new float[concCount];
            conc[0] = start;
            conc[concCount - 1] = end;
            float step = (end - start) / (concCount - 1);
            for (int i = 1; i < concCount - 1; i++)
            {
                conc[i] = step * i + start;
            }
            return conc;
        }

        /// <summary>
        /// Produces count rows, one value per point in conc: the Sigmoid4 value with fixed drc
        /// parameters plus a GaussianRNG(0, sigma) draw.
        /// </summary>
        public static List<float[]> GetMeasurements(float[] drc, float[] conc, float sigma, int count)
        {
            List<float[]> values = new List<float[]>();
            int concCount = conc.Length;
            float floor = drc[0];
            float top = drc[1];
            float shift = drc[2];
            float slope = drc[3];
            for (int c = 0; c < count; c++)
            {
                float[] vs = new float[concCount];
                for (int i = 0; i < concCount; i++)
                {
                    vs[i] = NumericUtils.Sigmoid4(floor, top, shift, slope, conc[i]);
                    vs[i] += NumericUtils.GaussianRNG(0, sigma);
                }
                values.Add(vs);
            }
            return values;
        }

        /// <summary>
        /// No measurement noise here; instead, all four parameters get fresh GaussianRNG draws for
        /// every single point, scaled by drcSigma.
        /// </summary>
        public static List<float[]> GetMeasurements(float[] drc, float[] drcSigma, float[] conc, int count)
        {
            List<float[]> values = new List<float[]>();
            
            int concCount = conc.Length;
            for (int c = 0; c < count; c++)
            {
                float[] vals = new float[concCount];
                for (int i = 0; i < concCount; i++)
                {
                    float floor = drc[0] + NumericUtils.GaussianRNG(0, drcSigma[0]);
                    float top = drc[1] + NumericUtils.GaussianRNG(0, drcSigma[1]);
                    float shift = drc[2] + NumericUtils.GaussianRNG(0, drcSigma[2]);
                    float slope = drc[3] + NumericUtils.GaussianRNG(0, drcSigma[3]);
                    vals[i] = NumericUtils.Sigmoid4(floor, top, shift, slope, conc[i]);
                }
                values.Add(vals);
            }
            return values;
        }

        /// <summary>
        /// Combines both noise sources: parameters are perturbed for each point, then
        /// GaussianRNG(0, sigma) is added to the value.
        /// </summary>
        public static List<float[]> GetMeasurements(float[] drc, float[] drcSigma, float[] conc, float sigma, int count)
        {
            List<float[]> values = new List<float[]>();

            int concCount = conc.Length;
            for (int c = 0; c < count; c++)
            {
                float[] vals = new float[concCount];
                for (int i = 0; i < concCount; i++)
                {
                    float floor = drc[0] + NumericUtils.GaussianRNG(0, drcSigma[0]);
                    float top = drc[1] + NumericUtils.GaussianRNG(0, drcSigma[1]);
                    float shift = drc[2] + NumericUtils.GaussianRNG(0, drcSigma[2]);
                    float slope = drc[3] + NumericUtils.GaussianRNG(0, drcSigma[3]);
                    vals[i] = NumericUtils.Sigmoid4(floor, top, shift, slope, conc[i]);
                    vals[i] += NumericUtils.GaussianRNG(0, sigma);
                }
                values.Add(vals);
            }
            return values;
        }

        /// <summary>
        /// Each point gets the mean of nplicats noise draws, for example four draws averaged.
        /// nplicats of 0 gives 0/0, which is NaN.
        /// </summary>
        public static List<float[]> GetMeasurementsNplicats(float[] drc, float[] conc, float sigma, int count, int nplicats)
        {
            List<float[]> values = new List<float[]>();
            int concCount = conc.Length;
            float floor = drc[0];
            float top = drc[1];
            float shift = drc[2];
            float slope = drc[3];
            for (int c = 0; c < count; c++)
            {
                float[] vs = new float[concCount];
                for (int i = 0; i < concCount; i++)
                {
                    vs[i] = NumericUtils.Sigmoid4(floor, top, shift, slope, conc[i]);
                    float noises = 0;
                    for (int k = 0; k < nplicats; k++)
                    {
                        noises += NumericUtils.GaussianRNG(0, sigma);
                    }
                    noises /= nplicats;
                    vs[i] += noises;
                }
                values.Add(vs);
            }
            return values;
        }

        /// <summary>
        /// For each point it averages nplicats curve values, each with freshly perturbed
        /// parameters, and adds the mean of nplicats noise draws.
        /// </summary>
        public static List<float[]> GetMeasurementsNplicats(float[] drc, float[] drcSigma, float[] conc, float sigma, int count, int nplicats)
        {
            List<float[]> values = new List<float[]>();

            int concCount = conc.Length;
            for (int c = 0; c < count; c++)
            {
                float[] vals = new float[concCount];
                for (int i = 0; i < concCount; i++)
                {
                    float noises = 0;
                    float sigm = 0;
                    for (int k = 0; k < nplicats; k++)
                    {
                        float floor = drc[0] + NumericUtils.GaussianRNG(0, drcSigma[0]);
                        float top = drc[1] + NumericUtils.GaussianRNG(0, drcSigma[1]);
                        float shift = drc[2] + NumericUtils.GaussianRNG(0, drcSigma[2]);
                        float slope = drc[3] + NumericUtils.GaussianRNG(0, drcSigma[3]);
                        sigm += NumericUtils.Sigmoid4(floor, top, shift, slope, conc[i]);
                        noises += NumericUtils.GaussianRNG(0, sigma);
                    }
                    noises /= nplicats;
                    sigm /= nplicats;
                    vals[i] = sigm + noises;
                }
                values.Add(vals);
            }
            return values;
        }
    }
}
