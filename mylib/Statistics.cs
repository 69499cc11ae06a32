/*
 * Gathers static numeric helpers over float and int arrays, jagged matrices and lists of vectors:
 * means, variances, deviations, covariance and correlation, extrema and their indices, medians and
 * percentiles, histograms and goodness-of-fit measures. A List<float[]> is read in two ways: some
 * helpers take each array as one variable's series, while others first go through Matrix.Transpose
 * so that each array is one sample and the columns are the variables. Higher-level helpers build
 * on the scalar ones; for example, the correlation matrix combines MeanList, StdDevList and
 * Correlation. Unbiased forms divide by n-1, and the Biased variants divide by n.
 */
using System;
using System.Collections.Generic;

namespace mylib
{
    public static class Statistics
    {
        /// <summary>
        /// The constant 1/sqrt(2π), about 0.3989, is the normalising factor of the standard normal
        /// density.
        /// </summary>
        public static double SQRT_2PI_1 = 1.0 / Math.Sqrt(2.0 * Math.PI);


        /// <summary>
        /// Sample variance of integer data around a caller-supplied mean, dividing the squared
        /// deviations by n-1; a single element returns 0, so the divisor is not zero there. For
        /// {1,2,3} with mean 2: (1+0+1)/2 = 1.
        /// </summary>
        public static float Variance(int[] v, float mean)
        {
            if (v.Length == 1)
                return 0;

            float sum = 0;
            int length = v.Length;

            for (int i = 0; i < length; i++)
            {
                float d = v[i] - mean;
                sum += d * d;
            }

            return sum / (length - 1);           
        }

        /// <summary>
        /// Computes the mean with Mean and divides the sum of squared deviations by n-1;
        /// VarianceList and CalculateStats reach the variance through this overload.
        /// </summary>
        public static float Variance(float[] v)
        {
            float mean = Mean(v);
            float acc = 0.0f;

            for (int i = 0; i < v.Length; i++)
            {
                float d = mean - v[i];
                acc += d * d;
            }

            return acc / (v.Length - 1);
        }

        // unbiased
        public static float Variance(float[] v, float mean)
        {
            // One value gives 0 instead of dividing by length-1 = 0.
            if (v.Length == 1)
                return 0;

            float sum = 0;
            int length = v.Length;

            for (int i = 0; i < length; i++)
            {
                float d = v[i] - mean;
                sum += d * d;
            }

            return sum / (length - 1);      
        }

        /// <summary>
        /// Population variance: the same sum of squared deviations as Variance, but divided by n,
        /// so {1,2,3} gives 2/3 rather than 1; ComputeCovarianceMatrixBiased uses it for the
        /// diagonal.
        /// </summary>
        public static float VarianceBiased(float[] v)
        {
            float mean = Mean(v);
            float acc = 0.0f;

            for (int i = 0; i < v.Length; i++)
            {
                float d = mean - v[i];
                acc += d * d;
            }

            return acc / v.Length;
        }

        /// <summary>
        /// Treats each array in the list as its own series and returns one unbiased variance per
        /// array, not one per column.
        /// </summary>
        public static float[] VarianceList(List<float[]> v)
        {
            int vsize = v.Count;

            float[] ret = new float[vsize];

            for (int i = 0; i < vsize; i++)
                ret[i] = Variance(v[i]);

            return ret;
        }

        /// <summary>
        /// Square root of the integer-data variance, so a single element yields 0.
        /// </summary>
        public static float StdDev(int[] v, float mean)
        {
            float variance = Variance(v, mean);
            return (float)Math.Sqrt(variance);
        }

        /// <summary>
        /// One deviation per list entry: the VarianceList results are passed to NumericUtils.Sqrt,
        /// and ComputeCorrelationMatrix pairs these with MeanList.
        /// </summary>
        public static float[] StdDevList(List<float[]> v)
        {
            float[] variance = VarianceList(v);

            return NumericUtils.Sqrt(variance);
        }

        public static float StdDev(float[] v)
        {
            float mean = Mean(v);
            float variance = Variance(v, mean);
            return (float)Math.Sqrt(variance);
        }

        public static float StdDev(float[] v, float mean)
        {
            float variance = Variance(v, mean);
            return (float)Math.Sqrt(variance);
        }

        // standard deviation by parametr: stddev of one parameter in a space of many parameters.  
        public static float[] StdDev(List<float[]> rows, float[] means)
        {
            // Rows are samples and columns are parameters, so the data is transposed first, and
            // each column's deviation uses the matching entry of means; means.Length sets how many
            // columns are read.
            List<float[]> cols = Matrix.Transpose(rows);
            float[] deviations = new float[means.Length];

            for (int i = 0; i < means.Length; i++)
                deviations[i] = StdDev(cols[i], means[i]);

            return deviations;
        }

        /// <summary>
        /// Frequency-weighted deviation: each squared deviation is multiplied by freq[i], and the
        /// sum is not divided by anything, so it is a standard deviation only when freq sums to 1.
        /// </summary>
        public static float StdDev(float[] x, float[] freq, float mean)
        {
            float acc = 0.0f;

            for (int i = 0; i < x.Length; i++)
            {
                float d = x[i] - mean;
                acc += freq[i] * d * d;
            }

            return (float)Math.Sqrt(acc);
        }            

        /// <summary>
        /// Sums the cross products of deviations and divides by size times both deviations. When
        /// one deviation is zero, only the other one divides; when both are zero, the raw sum is
        /// returned. The deviations come from the caller, so their n or n-1 convention carries into
        /// the result.
        /// </summary>
        public static float Correlation(float[] v1, float mean1, float dev1, float[] v2, float mean2, float dev2)
        {
            int size = v1.Length;
            float product = 0;

            for (int t = 0; t < size; t++)
            {
                product += (v1[t] - mean1) * (v2[t] - mean2);
            }

            if (dev1 != 0 && dev2 != 0)
                product /= size * dev1 * dev2;
            else if (dev2 != 0)
                product /= size * dev2;
            else if (dev1 != 0)
                product /= size * dev1;

            return product;
        }

        /// <summary>
        /// Each list entry is one variable's series, so the matrix is vs.Count square with 1 on the
        /// diagonal; the entries for j &gt; i come from Correlation, using the per-series means and
        /// deviations computed here.
        /// </summary>
        public static float[][] ComputeCorrelationMatrix(List<float[]> vs)
        {
            int size = vs.Count;

            // compute means and stddevs for further usage
            float[] means = MeanList(vs);       
            float[] stddevs = StdDevList(vs);   

            float[][] corrMatrix = new float[size][];

            for (int i = 0; i < size; i++)
            {
                corrMatrix[i] = new float[size];
                corrMatrix[i][i] = 1;

                for (int j = i + 1; j < size; j++)
                {
                    corrMatrix[i][j] 
                        = corrMatrix[j][i] 
                        = Correlation(vs[i], means[i], stddevs[i], vs[j], means[j], stddevs[j]);
                }
            }

            return corrMatrix;
        }

        /// <summary>
        /// Unbiased sample covariance: for {1,2,3} (mean 2) and {2,4,6} (mean 4), the products sum
        /// to 2+0+2 = 4, and dividing by n-1 = 2 gives 2. The length is taken from v1, so v2 must
        /// be at least as long.
        /// </summary>
        public static float Covariance(float[] v1, float mean1, float[] v2, float mean2)
        {
            int size = v1.Length;
            float product = 0;

            for (int t = 0; t < size; t++)
            {
                product += (v1[t] - mean1) * (v2[t] - mean2);
            }

            product /= (size - 1); // to obtain unbiased estimates divide by n-1, otherwise just n (biased)


            return product;
        }

        /// <summary>
        /// Same cross-product sum, but divided by n, so the example {1,2,3} and {2,4,6} gives 4/3.
        /// </summary>
        public static float CovarianceBiased(float[] v1, float mean1, float[] v2, float mean2)
        {
            int size = v1.Length;
            float product = 0;

            for (int t = 0; t < size; t++)
            {
                product += (v1[t] - mean1) * (v2[t] - mean2);
            }

            product /= size; // to obtain unbiased estimates divide by n-1, otherwise just n (biased)

            return product;
        }

        // covariance matrix
        // dims used is rows (vectors)
        // means cols
        public static float[][] ComputeCovarianceMatrix(List<float[]> vs)
        {
            // Input rows are samples; transposing makes each vsT entry one variable, so the matrix
            // size is the number of columns, not the number of rows.
            List<float[]> vsT = Matrix.Transpose(vs);

            int size = vsT.Count;

            // compute means for further usage
            float[] means = MeanList(vsT);       

            // All rows are allocated before the fill loop, because the mirrored write into
            // covMatrix[j][i] reaches rows j > i, which must already exist.
            float[][] covMatrix = new float[size][];
            for (int i = 0; i < size; i++)
            {
                covMatrix[i] = new float[size];                
            }

            for (int i = 0; i < size; i++)
            {
                // Diagonal entries are the unbiased variances of each column, matching the n-1
                // divisor that Covariance uses.
                covMatrix[i][i] = Variance(vsT[i], means[i]);

                for (int j = i + 1; j < size; j++)
                {
                    covMatrix[i][j] 
                        = covMatrix[j][i] 
                        = Covariance(vsT[i], means[i], vsT[j], means[j]); 
                }
            }

            return covMatrix;
        }

        /// <summary>
        /// Unlike the unbiased version, this one does not transpose: each list entry is taken as
        /// one variable's series, and all entries share an n divisor.
        /// </summary>
        public static float[][] ComputeCovarianceMatrixBiased(List<float[]> vs)
        {            
            int size = vs.Count;

            // compute means for further usage
            float[] means = MeanList(vs);

            float[][] covMatrix = new float[size][];

            for (int i = 0; i < size; i++)
            {
                covMatrix[i] = new float[size];
                // VarianceBiased recomputes the mean from vs[i] rather than reusing means[i].
                covMatrix[i][i] = VarianceBiased(vs[i]);

                for (int j = i + 1; j < size; j++)
                {
                    covMatrix[i][j] 
                        = covMatrix[j][i] 
                        = CovarianceBiased(vs[i], means[i], vs[j], means[j]);
                }
            }

            return covMatrix;
        }

        // this gives "component-wise" minimum
        public static float[] Min(List<float[]> list)
        {
            // Component-wise minimum over vectors: the width comes from the first vector, so the
            // list needs at least one vector, and each slot starts at float.MaxValue, so any real
            // value replaces it.
            int n = list[0].Length;

            float[] minV = new float[n];

            for (int i = 0; i < n; i++)
                minV[i] = float.MaxValue;


            foreach (float[] vals in list)
            {
                for (int i = 0; i < n; i++)
                {
                    if (minV[i] > vals[i])
                        minV[i] = vals[i];
                }
            }

            return minV;
        }
        /// <summary>
        /// Linear scan seeded with v[0], so the array must be non-empty.
        /// </summary>
        public static float Min(float[] v)
        {
            float val = v[0];

            for (int i = 1; i < v.Length; i++)
                if (val > v[i])
                    val = v[i];

            return val;
        }

        public static int Min(int[] v)
        {
            int val = v[0];
            for (int i = 1; i < v.Length; i++)
                if (val > v[i])
                    val = v[i];

            return val;
        }

        /// <summary>
        /// Seeded with m[0][0] and compared against each row's own minimum, so every row must be
        /// non-empty.
        /// </summary>
        public static float Min(float[][] m)
        {
            float val = m[0][0];
            foreach (float[] v in m)
            {
                float val2 = Min(v);

                if (val > val2)
                    val = val2;
            }

            return val;
        }

        public static int Min(int[][] m)
        {
            int val = m[0][0];
            foreach (int[] v in m)
            {
                int val2 = Min(v);

                if (val > val2)
                    val = val2;
            }

            return val;
        }

        /// <summary>
        /// Only strictly positive values qualify, so zeros and negatives are ignored, and the
        /// result stays float.MaxValue when none qualify; for example, {0,-2,3,1} gives 1.
        /// </summary>
        public static float MinNonZero(float[] v)
        {
            float val = float.MaxValue;

            for (int i = 0; i < v.Length; i++)
                if (v[i] > 0 && val > v[i])
                    val = v[i];

            return val;
        }

        /// <summary>
        /// Element-wise minimum sized by v1, so v2 must be at least as long.
        /// </summary>
        public static float[] Min(float[] v1, float[] v2)
        {
            float[] res = new float[v1.Length];

            for (int i = 0; i < res.Length; i++)
                res[i] = (v1[i] > v2[i]) ? v2[i] : v1[i];

            return res;
        }

        // this gives "component-wise" maximum
        public static float[] Max(List<float[]> list)
        {
            // Mirrors the component-wise Min: slots start at float.MinValue, the most negative
            // float, and keep the largest value seen in each position.
            int n = list[0].Length;

            float[] maxV = new float[n];

            for (int i = 0; i < n; i++)
                maxV[i] = float.MinValue;

            foreach (float[] vals in list)
            {
                for (int i = 0; i < n; i++)
                {
                    if (maxV[i] < vals[i])
                        maxV[i] = vals[i];

                }
            }
            return maxV;
        }

        public static float Max(float[] v)
        {
            float val = v[0];
            for (int i = 1; i < v.Length; i++)
                if (val < v[i])
                    val = v[i];
            return val;
        }

        /// <summary>
        /// Searches v[start..end] with end inclusive; for example, start 2 and end 4 covers three
        /// elements.
        /// </summary>
        public static float Max(float[] v, int start, int end)
        {
            float val = v[start];

            for (int i = start + 1; i <= end; i++)
                if (val < v[i])
                    val = v[i];

            return val;
        }

        public static int Max(int[] v)
        {
            int val = v[0];
            for (int i = 1; i < v.Length; i++)
                if (val < v[i])
                    val = v[i];

            return val;
        }

        public static float Max(float[][] m)
        {
            float val = m[0][0];
            float val2;
            foreach (float[] v in m)
            {
                val2 = Max(v);

                if (val < val2)
                    val = val2;
            }

            return val;
        }

        public static int Max(int[][] m)
        {
            int val = m[0][0];
            int val2;
            foreach (int[] v in m)
            {
                val2 = Max(v);

                if (val < val2)
                    val = val2;
            }

            return val;
        }

        public static float[] Max(float[] v1, float[] v2)
        {
            float[] res = new float[v1.Length];

            for (int i = 0; i < res.Length; i++)
                res[i] = (v1[i] > v2[i]) ? v1[i] : v2[i];

            return res;
        }

        /// <summary>
        /// A single pass fills both bounds per component; with vectors {1,5} and {3,2}, min is
        /// {1,2} and max is {3,5}.
        /// </summary>
        public static void FindMinMax(List<float[]> pars, out float[] min, out float[] max)
        {
            int vSize = pars[0].Length;
            min = new float[vSize];
            max = new float[vSize];

            for (int k = 0; k < vSize; k++)
            {
                min[k] = float.MaxValue;
                max[k] = float.MinValue;
            }


            for (int i = 0; i < pars.Count; i++)
            {
                for (int j = 0; j < vSize; j++)
                {
                    if (min[j] > pars[i][j])
                        min[j] = pars[i][j];

                    if (max[j] < pars[i][j])
                        max[j] = pars[i][j];
                }
            }
        }

        /// <summary>
        /// Find min-max values of parameters at provided indices
        /// </summary>
        /// <param name="pars">Params</param>
        /// <param name="sampleIdx">Indices</param>
        /// <param name="min">Min output</param>
        /// <param name="max">Max output</param>
        public static void FindMinMax(List<float[]> pars, int[] sampleIdx, out float[] min, out float[] max)
        {
            // Only the rows listed in sampleIdx are scanned, and repeated indices just revisit the
            // same row; an empty index array leaves min at float.MaxValue and max at
            // float.MinValue.
            int vSize = pars[0].Length;
            min = new float[vSize];
            max = new float[vSize];

            for (int k = 0; k < vSize; k++)
            {
                min[k] = float.MaxValue;
                max[k] = float.MinValue;
            }

            for (int i = 0; i < sampleIdx.Length; i++)
            {
                int idx = sampleIdx[i];

                for (int j = 0; j < vSize; j++)
                {
                    if (min[j] > pars[idx][j])
                        min[j] = pars[idx][j];

                    if (max[j] < pars[idx][j])
                        max[j] = pars[idx][j];
                }
            }
        }

        /// <summary>
        /// Returns index of minimum
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static int IndexOfMin(float[] m)
        {
            // The strict comparison keeps the first index among equal minima, so {4,1,1} gives 1.
            int iMin = 0;
            int vSize = m.Length;
            float min = m[0];

            for (int i = 1; i < vSize; i++)
            {
                if (min > m[i])
                {
                    min = m[i];
                    iMin = i;
                }
            }

            return iMin;
        }

        /// <summary>
        /// Returns index of maximum
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static int IndexOfMax(this float[] m)
        {
            // Declared as an extension on float[], so it can be called as values.IndexOfMax();
            // ties keep the earliest index.
            int iMax = 0;
            int vSize = m.Length;
            float max = m[0];

            for (int i = 1; i < vSize; i++)
            {
                if (max < m[i])
                {
                    max = m[i];
                    iMax = i;
                }
            }

            return iMax;
        }


        /// <summary>
        /// Returns index of maximum
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static int IndexOfMax(float[] m, int start, int end)
        {
            // Both bounds are inclusive, and the returned index is absolute in m, not relative to
            // start.
            int iMax = start;
            float max = m[start];

            for (int i = start + 1; i <= end; i++)
            {
                if (max < m[i])
                {
                    max = m[i];
                    iMax = i;
                }
            }

            return iMax;
        }

        /// <summary>
        /// Returns i, j of maximum in a matrix
        /// </summary>
        /// <param name="m"></param>
        /// <param name="iMax"></param>
        /// <param name="jMax"></param>
        public static void IndexOfMax(float[][] m, out int iMax, out int jMax)
        {
            // Uses the first row's length for every row and scans row by row, so ties keep the
            // first maximum in row-major order; iMax is the row and jMax the column.
            int nRows = m.Length;
            int nCols = m[0].Length;
            float max = m[0][0];

            iMax = jMax = 0;

            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                {
                    if (m[i][j] > max)
                    {
                        iMax = i;
                        jMax = j;
                        max = m[i][j];
                    }
                }
            }
        }

        public static void IndexOfMax(float[][] m, int startX, int startY, int endX, int endY, out int iMax, out int jMax)
        {
            // X bounds select columns and Y bounds select rows, both inclusive; m[startY][startX]
            // seeds the search, and iMax and jMax come back as row and column.
            float max = m[startY][startX];

            iMax = startY;
            jMax = startX;

            for (int i = startY; i <= endY; i++)
            {
                for (int j = startX; j <= endX; j++)
                {
                    if (m[i][j] > max)
                    {
                        iMax = i;
                        jMax = j;
                        max = m[i][j];
                    }
                }
            }
        }

        /// <summary>
        /// The sum is kept as an int and converted to float only for the division, so {1,2} gives
        /// 3/2 = 1.5; empty input returns 0.
        /// </summary>
        public static float Mean(int[] v)
        {
            int size = v.Length;

            if (size == 0)
                return 0;

            int acc = v[0];

            for (int i = 1; i < size; i++)
                acc += v[i];

            return (float)acc / size;
        }

        public static float Mean(float[] v)
        {
            int size = v.Length;

            if (size == 0)
                return 0;

            float acc = v[0];

            for (int i = 1; i < size; i++)
                acc += v[i];

            return acc / size;
        }

        /// <summary>
        /// Component-wise mean vector: a zero vector sized by the first row is passed with each row
        /// to NumericUtils.Accumulate, then scaled by 1/count.
        /// </summary>
        public static float[] Mean(List<float[]> v)
        {
            float[] mean = new float[v[0].Length];

            for (int i = 0; i < v.Count; i++)
                NumericUtils.Accumulate(ref mean, v[i]);

            NumericUtils.Mul(ref mean, 1f / v.Count);

            return mean;
        }

        /// <summary>
        /// Returns the sum of x[i]*freq[i] without dividing by the frequency total, so it is the
        /// mean only when freq sums to 1; x {1,3} with freq {0.25,0.75} gives 2.5.
        /// </summary>
        public static float Mean(float[] x, float[] freq)
        {
            float val = 0;
            for (int i = 0; i < x.Length; i++)
                val += x[i] * freq[i];

            return val;
        }


        /// <summary>
        /// Starts from a clone of the first row, so the caller's array is not modified, and the
        /// loop begins at index 1, so that row is not counted twice.
        /// </summary>
        public static float[] MeanVector(List<float[]> v)
        {
            float[] mean = (float[])v[0].Clone();

            for (int i = 1; i < v.Count; i++)
                NumericUtils.Accumulate(ref mean, v[i]);

            NumericUtils.Mul(ref mean, 1f / v.Count);

            return mean;
        }

        /// <summary>
        /// Returns one scalar mean per list entry, with each array taken as a series, unlike
        /// Mean(List) which averages component-wise.
        /// </summary>
        public static float[] MeanList(List<float[]> v)
        {
            int vsize = v.Count;

            float[] ret = new float[vsize];
            for (int i = 0; i < vsize; i++)
                ret[i] = Mean(v[i]);

            return ret;
        }

        /// <summary>
        /// Mass-weighted mean position over v[start..end] inclusive, with weights v[j]/total, where
        /// total is NumericUtils.Sum over the same range; the loop also stops at the end of v.
        /// </summary>
        public static float CenterOfMasses(float[] v, int start, int end)
        {
            float total = NumericUtils.Sum(v, start, end);
            float val = 0;

            for (int j = start; j <= end && j < v.Length; j++)
                val += j * (v[j] / total);

            return val;
        }

        /// <summary>
        /// Computes the center of masses of the discrete Gaussian, cutted at start and end, with legacy and right
        /// start - 1 &lt;= x &lt; end
        /// </summary>
        /// <param name="v"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="legacy"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static float CenterOfMasses(float[] v, int start, int end, float legacy, float right)
        {
            // Mass outside the window is folded in: legacy sits at position start-1 and right at
            // position end, and both are added to the total alongside the window's sum up to
            // end-1.
            float total = NumericUtils.Sum(v, start, end - 1) + legacy + right;
            float val = (legacy == 0) ? 0 : (start - 1) * (legacy / total);

            for (int j = start; j < end && j < v.Length; j++)
                val += j * (v[j] / total);

            // When end equals v.Length, the right mass adds nothing to the position sum, though it
            // still counts in total.
            if (end != v.Length)
                val += end * right / total;

            return val;
        }      

        /// <summary>
        /// Sorts a copy, so the caller's array keeps its order; with an even count, the two middle
        /// values are averaged, so {3,1,2,4} sorts to 1,2,3,4 and gives (2+3)/2 = 2.5.
        /// </summary>
        public static float Median(float[] v)
        {
            List<float> sorted = new List<float>(v);
            sorted.Sort();

            int mid1 = sorted.Count / 2;

            if (sorted.Count % 2 == 0) //even count
                return (sorted[mid1 - 1] + sorted[mid1]) * 0.5f;

            return sorted[mid1];
        }

        public static float[] Median(List<float[]> rows)
        {
            // Rows are samples; transposing yields one median per column.
            List<float[]> cols = Matrix.Transpose(rows);

            int vSize = cols.Count;
            float[] ret = new float[vSize];

            for (int i = 0; i < vSize; i++)            
                ret[i] = Median(cols[i]);

            return ret;
        }

        /// <summary>
        /// Extension method taking percentiles as fractions in [0,1]; each p maps to the position h
        /// = (n-1)*p in a sorted copy and interpolates linearly between the neighbouring elements.
        /// </summary>
        public static float[] Percentiles(this float[] v, float[] perc) 
        {
            int n = perc.Length;
            float[] percValues = new float[n];

            float[] sorted = (float[])v.Clone();
            Array.Sort(sorted);

            int nValues = v.Length;
            float propPerc = 1.0f / (nValues);

            int i = 0;
            foreach (float p in perc)
            {
                float h = (nValues - 1) * p;
                int lowerBound = (int)h;
                // Exact positions read a single element; this also covers p = 1, where h = n-1 and
                // lowerBound+1 would be past the end.
                if (h - lowerBound == 0)
                {
                    percValues[i] = sorted[(int)h];
                    i++;
                }
                else
                {
                    // The weights are the distances to the two neighbours: n = 5 and p = 0.3 give
                    // h = 1.2, so the result is 0.8*sorted[1] + 0.2*sorted[2].
                    float wx = lowerBound + 1 - h;
                    float wy = h - lowerBound;

                    percValues[i] = sorted[lowerBound] * wx + sorted[lowerBound + 1] * wy;

                    i++;
                }
            }

            return percValues;
        }

        // 1. transpose the list
        // 2. for each row of input, for each row of output -> store percentile values
        public static void Percentiles(List<float[]> v, float[] perc, out List<float[]> percValues)
        {
            // Input rows are samples; each transposed column gets its own array of percentile
            // values, added in column order.
            float[][] cols = Matrix.Transpose(v.ToArray());

            percValues = new List<float[]>(); // simple and inefficient, but not in the hot code area

            foreach (float[] c in cols)
                percValues.Add(Percentiles(c, perc)); // same
        }

        /// <summary>
        /// Cumulative frequency up to val: bins are taken in order, each starting at histStart +
        /// k*histStep, and summing stops at the first bin that starts above val; with start 0, step
        /// 1 and val 1.5, the bins starting at 0 and 1 are counted.
        /// </summary>
        public static float Score(float[] hist, float val, float histStart, float histEnd, float histStep)
        {
            float acc = 0;
            float cand = histStart;

            foreach (float freq in hist)
            {
                if (cand > val)
                    break;

                acc += freq;
                cand += histStep;
            }

            return acc;
        }

        /// <summary>
        /// Standardises x as z = (x-mean)/sd and returns NumericUtils.Phi(z); mean 10, sd 2 and x
        /// 13 give z = 1.5.
        /// </summary>
        public static float PValue(float mean, float sd, float x)
        {
            float z = (x - mean) / sd;
            return (float)NumericUtils.Phi(z);
        }

        public static Stats CalculateStats(float[] data)
        {
            Stats stats = new Stats();

            // Min, Max and Median read v[0] or index a sorted list, so for empty data they are
            // skipped and set to 0.
            stats.Min = (data.Length > 0) ? Min(data) : 0;
            stats.Max = (data.Length > 0) ? Max(data) : 0;
            stats.Total = NumericUtils.Sum(data);
            stats.Mean = stats.Total / data.Length;
            stats.Variance = Variance(data);
            stats.Median = (data.Length > 0) ? Median(data): 0;

            return stats;
        }

        /// <summary>
        /// Each slot is an independent ContextRandom.Next(setSize) draw, so the same index can
        /// appear several times.
        /// </summary>
        public static int[] MakeSampleWithRepetitions(int setSize, int sampleSize)
        {
            int[] res = new int[sampleSize];

            for (int i = 0; i < sampleSize; i++)
                res[i] = (ContextRandom.Next(setSize));

            return res;
        }

        /// <summary>
        /// For bins at each end just counts elements.
        /// If you need true interval search, use faster methods
        /// </summary>
        /// <param name="vals"></param>
        /// <param name="borders"></param>
        /// <returns></returns>
        public static int[] MakeHistogram(float[] vals, float[] borders)
        {
            // Bins lie between consecutive borders, so n borders give n-1 bins; borders[0] and the
            // last border are never compared.
            int numBins = borders.Length - 1;
            int[] hist = new int[numBins];
            int belowLower = 0;            

            for (int j = 0; j < vals.Length; j++)
            {
                // The first bin is open below: any value under borders[1] lands in it, however
                // small.
                if (vals[j] < borders[1])
                {
                    hist[0]++;
                    belowLower++;
                }
            }

            // Inner bins are half-open [borders[i], borders[i+1]); belowLower counts every value
            // placed so far, so the top bin can be derived.
            for (int i = 1; i < numBins - 1; i++)
            {
                for (int j = 0; j < vals.Length; j++)
                {
                    if (vals[j] < borders[i + 1] && vals[j] >= borders[i])
                    {
                        hist[i]++;
                        belowLower++;
                    }
                }
            }

            // The last bin takes all remaining values, including those above the last border;
            // borders {0,1,2,3} and values {-1,0.5,1.5,5} give {2,1,1}.
            hist[numBins - 1] = vals.Length - belowLower;

            return hist;
        }      

        public static float ChiSquareReduced(float[] target, float[] y, int paramsNumber, float erVariance)
        {
            float chiSquare = ChiSquare(target, y, erVariance);
            // Degrees of freedom are n - paramsNumber - 1; with 10 points and 2 parameters, the
            // chi-square is divided by 7, and a zero df returns 0.
            int df = target.Length - paramsNumber - 1;

            if (df == 0)
                return 0;

            return chiSquare / df;
        }

        public static float ChiSquare(float[] target, float[] y, float erVariance)
        {
            // The differences target - y are squared in place, summed and divided by the error
            // variance.
            float[] tmp = NumericUtils.Sub(target, y);
            NumericUtils.Sqr(ref tmp);
            float sum = NumericUtils.Sum(tmp);
            return sum / erVariance;
        }

        public static float MeanSquareToReducedChiSquare(float mse, float variance, int paramsNumber, int dataSize)
        {
            // mse*dataSize gives back the sum of squared residuals, so this matches
            // ChiSquareReduced without needing the data; mse 0.5, n 10, variance 1 and 2
            // parameters give 5/7 ≈ 0.714.
            float val = mse * dataSize;
            val /= variance * (dataSize - paramsNumber - 1);

            return val;
        }      

        public static float CalculateRSquare(float[] v1, float mean, float[] v2)
        {
            // v1 holds the observed values with their mean, and v2 the predictions; R² = 1 -
            // SSres/SStot. For v1 {1,2,3} with mean 2 and v2 {1,2,4}, SStot is 2 and SSres is 1,
            // giving 0.5.
            float sumSqTotal = 0;
            float sumSqRes = 0;
            for (int i = 0; i < v1.Length; i++)
            {
                float diff = v1[i] - mean;
                sumSqTotal += diff * diff;

                float res = v1[i] - v2[i];
                sumSqRes += res * res;
            }

            return 1 - (sumSqRes / sumSqTotal);
        }

        // count elements equal to val
        public static int Count(float[] v, float val)
        {
            int count = 0;
            foreach (float value in v)
            {
                // Exact float equality, so values that differ only by rounding are not counted.
                if (value == val)
                    count++;
            }

            return count;
        }
    }
}
