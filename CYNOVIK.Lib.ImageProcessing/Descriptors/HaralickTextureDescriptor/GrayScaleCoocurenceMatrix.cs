/*
 * Builds normalised, symmetric gray-level co-occurrence matrices for four pixel-pair offsets and
 * derives the 13 Haralick texture measures from them. HaralickFeatCalc drives the flow.
 * CoOccurrenceMatrix2D quantises the image into coSize levels and calls CoOccurrenceMatrixDxDy
 * once per offset. Haralick_feats then dispatches feature numbers to the Haralick2D_* methods,
 * each returning one value per matrix in the order the matrices were built. Haralick_FeatsAverage
 * and Haralick_FeatsRange collapse each four-value list into a mean and a max-minus-min. The only
 * data passed between these calls is the list of flat coSize by coSize matrices; the class keeps
 * no state of its own.
 */
using System.Collections.Generic;
using CYNOVIK.Lib.Mathematics.Statistics;
using CYNOVIK.Core;

namespace CYNOVIK.Lib.ImageProcessing.Descriptors.HaralickTextureDescriptor
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of images; only the matrix builders are
    /// static.
    /// </summary>
    public class GrayScaleCoocurenceMatrix
    {

        public GrayScaleCoocurenceMatrix()
        {
        }

        /// <summary>
        /// Returns two lists: element 0 holds the per-feature averages and element 1 the
        /// per-feature ranges, both in the order Haralick_feats produced them, so skipped feature
        /// numbers shift later positions relative to featList.
        /// </summary>
        public List<List<double>> HaralickFeatCalc(Image img, int coSize, int[] featList)
        {
            List<double[]> coOccur = CoOccurrenceMatrix2D(img, coSize);

            // The feature lists are computed once and reused by both summaries, so average and
            // range always cover the same features in the same order.
            List<List<double>> hFeats = Haralick_feats(coOccur, featList);
            return new List<List<double>>
            {
                Haralick_FeatsAverage(hFeats),
                Haralick_FeatsRange(hFeats)
            };
        }

        //gets coccurence matrix in all four directions
        public static List<double[]> CoOccurrenceMatrix2D(Image img, int coSize)
        {
            // The image's minimum and maximum set the quantisation range; every non-NaN value is
            // mapped to a level relative to them.
            var minMax = Basic.MinMax(img.Data);
            float minVal = minMax[0];
            float maxVal = minMax[1];

            float[] data = img.Data;
            int w = img.Width, h = img.Height;
            // snippet holds one quantised level per pixel in the same flat row-major order as
            // img.Data, so index i is x = i % w, y = i / w.
            int[] snippet = new int[w * h];
            // The divisor is min minus max, so the factor is negative and the mapping runs in
            // reverse: the maximum lands on level 0 and the minimum on coSize-1. Example with
            // coSize 5, min 0, max 100: the factor is 4 / -100 = -0.04, so 100 gives 0, 30 gives
            // (30-100)*-0.04 = 2.8, truncated to 2, and 0 gives 4.
            float rangeCoverage = (coSize - 1.0f) / (minVal - maxVal);
            for (int i = 0; i < data.Length; ++i)
            {
                float val = data[i];
                if (!float.IsNaN(val))
                {
                    snippet[i] = (int)((val - maxVal) * rangeCoverage);
                }
                else
                {
                    // NaN pixels get int.MinValue as a marker that the pair counting tests for, so
                    // they never reach a matrix cell.
                    snippet[i] = int.MinValue;
                }
            }
            // The four matrices are returned in this fixed order, and every Haralick2D_* method
            // reads indexes 0 to 3 in that same order.
            return new List<double[]> {
        CoOccurrenceMatrixDxDy(snippet, w, h, coSize, 1, 0),  // Horizontal
        CoOccurrenceMatrixDxDy(snippet, w, h, coSize, 1, 1),  // Diagonal (Right Below)
        CoOccurrenceMatrixDxDy(snippet, w, h, coSize, 0, 1),  // Vertical
        CoOccurrenceMatrixDxDy(snippet, w, h, coSize, -1, 1)  // Diagonal (Right Top)
      };
        }

        /// <summary>
        /// Counts how often level a at (x, y) occurs together with level b at (x + dx, y + dy) and
        /// stores the count at flat index a + b * coSize. It then symmetrises and normalises the
        /// counts so the matrix sums to 1 over all valid pairs. snippet must be w*h long and hold
        /// levels in 0..coSize-1 or int.MinValue.
        /// </summary>
        public static double[] CoOccurrenceMatrixDxDy(int[] snippet, int w, int h, int coSize, int dx, int dy)
        {
            double[] result = new double[coSize * coSize];
            for (var j = 0; j < coSize * coSize; ++j)
            {
                result[j] = 0;
            }
            int amountOfPixelPairs = 0;

            // The bounds keep the neighbour inside the image: for dy = 1 the last row is skipped,
            // and for dx = -1 the first column is skipped because its neighbour would lie at x -
            // 1.
            int startY = System.Math.Max(-dy, 0);
            int endY = System.Math.Min(h, h - dy);

            int startX = System.Math.Max(-dx, 0);
            int endX = System.Math.Min(w, w - dx);

            int offset1 = 0;
            // Because pixels are stored row by row, the neighbour is always a fixed distance away
            // in the flat array, e.g. w + 1 for the (1, 1) offset and w - 1 for (-1, 1).
            int offset2 = dx + w * dy;


            for (int y = startY; y < endY; ++y)
            {
                // offset1 is re-derived at every row start because the inner loop can stop before
                // the row end when dx = 1, and the skipped columns must not carry over into the
                // next row.
                offset1 = startX + y * w;
                for (int x = startX; x < endX; ++x)
                {
                    int val1, val2;
                    // A pair counts only when both levels are real, so amountOfPixelPairs excludes
                    // pairs that touch NaN pixels and becomes the normaliser below.
                    if ((val1 = snippet[offset1]) > int.MinValue)
                    {
                        //count the pair only if the neighbour is present too
                        if ((val2 = snippet[offset1 + offset2]) > int.MinValue)
                        {
                            // The first pixel's level is the fast index (i % coSize) and the
                            // neighbour's level the slow one (i / coSize); with coSize 5, levels 2
                            // then 4 increment cell 2 + 4*5 = 22.
                            result[val1 + val2 * coSize]++;
                            amountOfPixelPairs++;
                        }
                    }
                    ++offset1;
                }
            }
            // Each mirrored pair of cells (i, j) and (j, i) is replaced by their sum over twice
            // the pair count, which is the same as counting every pair in both directions.
            // Example: counts 3 and 1 with 10 pairs both become 4 / 20 = 0.2.
            for (int j = 1; j < coSize; ++j)
            {
                for (int i = 0; i < j; ++i)
                {
                    double symmVal = (result[j + i * coSize] + result[i + j * coSize]) / (2 * amountOfPixelPairs);
                    result[j + i * coSize] = symmVal;
                    result[i + j * coSize] = symmVal;
                }
            }
            // Diagonal cells are divided by the pair count alone, which equals 2c / 2N under the
            // doubling above, so the whole matrix sums to 1. With no valid pairs the count is 0
            // and every cell becomes 0/0, i.e. NaN.
            for (int j = 0; j < coSize; ++j)
            {
                result[j + j * coSize] /= amountOfPixelPairs;
            }
            return result;
        }


        //Haralick texture features f1 to f13
        public List<List<double>> Haralick_feats(List<double[]> coOccurMat, int[] featList)
        {
            List<List<double>> HFeats = new List<List<double>>();
            // Each recognised number from 1 to 13 appends one four-value list in featList order.
            // 14 and any other value add nothing, so the result may be shorter than featList, and
            // a repeated number is computed twice.
            foreach (int num in featList)
            {
                switch (num)
                {
                    case 1: HFeats.Add(Haralick2D_01_AngularSecondMoment(coOccurMat));
                        break;
                    case 2: HFeats.Add(Haralick2D_02_Contrast(coOccurMat));
                        break;
                    case 3: HFeats.Add(Haralick2D_03_Correlation(coOccurMat));
                        break;
                    case 4: HFeats.Add(Haralick2D_04_SumOfSquares(coOccurMat));
                        break;
                    case 5: HFeats.Add(Haralick2D_05_InverseDiffMoment(coOccurMat));
                        break;
                    case 6: HFeats.Add(Haralick2D_06_SumAverage(coOccurMat));
                        break;
                    case 7: HFeats.Add(Haralick2D_07_SumVariance(coOccurMat));
                        break;
                    case 8: HFeats.Add(Haralick2D_08_SumEntropy(coOccurMat));
                        break;
                    case 9: HFeats.Add(Haralick2D_09_Entropy(coOccurMat));
                        break;
                    case 10: HFeats.Add(Haralick2D_10_DifferenceVariance(coOccurMat));
                        break;
                    case 11: HFeats.Add(Haralick2D_11_DifferenceEntropy(coOccurMat));
                        break;
                    case 12: HFeats.Add(Haralick2D_12_InfoMeasuresOfCorr1(coOccurMat));
                        break;
                    case 13: HFeats.Add(Haralick2D_13_InfoMeasuresOfCorr2(coOccurMat));
                        break;
                    case 14:
                        break;
                    default:
                        break;
                }
            }
            return HFeats;
        }

        public List<double> Haralick_FeatsAverage(List<List<double>> Feats_List)
        {
            List<double> AvgFeats = new List<double>();
            // Each inner list becomes its arithmetic mean, e.g. direction values 1, 2, 3 and 6
            // give 3; an empty inner list would give 0/0, i.e. NaN.
            foreach (List<double> lst in Feats_List)
            {
                AvgFeats.Add(0);
                foreach (double val in lst)
                {
                    AvgFeats[AvgFeats.Count - 1] += val;
                }
                AvgFeats[AvgFeats.Count - 1] = AvgFeats[AvgFeats.Count - 1] / lst.Count;
            }
            return AvgFeats;
        }

        public List<double> Haralick_FeatsRange(List<List<double>> Feats_List)
        {
            double max, min;
            List<double> RangeFeats = new List<double>();
            // Reports max minus min across the directions of each feature, e.g. 1, 2, 3 and 6 give
            // 5. An empty inner list leaves max at double.MinValue and min at double.MaxValue, and
            // their difference overflows to negative infinity.
            foreach (List<double> lst in Feats_List)
            {
                max = double.MinValue;
                min = double.MaxValue;
                RangeFeats.Add(0);
                foreach (double val in lst)
                {
                    if (val < min)
                        min = val;
                    if (val > max)
                        max = val;
                }
                RangeFeats[RangeFeats.Count - 1] = max - min;
            }
            return RangeFeats;
        }

        public List<string> Haralick_featString(int[] featList)
        {
            List<string> lst = new List<string>();
            // Names come out in the same order, with the same skipping of 14 and unknown numbers,
            // as in Haralick_feats, so position i here labels position i of that method's result.
            foreach (int num in featList)
            {
                switch (num)
                {
                    case 1: lst.Add("AngularSecondMoment");
                        break;
                    case 2: lst.Add("Contrast");
                        break;
                    case 3: lst.Add("Correlation");
                        break;
                    case 4: lst.Add("SumOfSquares");
                        break;
                    case 5: lst.Add("InverseDiffMoment");
                        break;
                    case 6: lst.Add("SumAverage");
                        break;
                    case 7: lst.Add("SumVariance");
                        break;
                    case 8: lst.Add("SumEntropy");
                        break;
                    case 9: lst.Add("Entropy");
                        break;
                    case 10: lst.Add("DifferenceVariance");
                        break;
                    case 11: lst.Add("DifferenceEntropy");
                        break;
                    case 12: lst.Add("InfoMeasuresOfCorr1");
                        break;
                    case 13: lst.Add("InfoMeasuresOfCorr2");
                        break;
                    case 14:
                        break;
                    default:
                        break;
                }
            }

            return lst;
        }

        //takes the coOccurenceMatrix as input
        //returns a vector containing all four features in all directions - 0,45,90,135 degree
        public List<double> Haralick2D_01_AngularSecondMoment(List<double[]> coOccurMat)
        {

            // Every feature method derives the level count from the flat length, so each matrix
            // must hold a perfect square of entries (25 for coSize 5), and the list must contain
            // at least four matrices.
            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double asmVal0 = 0.0, asmVal45 = 0.0, asmVal90 = 0.0, asmVal135 = 0.0;
            // The angular second moment is the sum of squared probabilities: it is 1 when all
            // pairs fall into a single cell and shrinks as the mass spreads out.
            for (int i = 0; i < matLen; ++i)
            {
                asmVal0 += coOccurMat[0][i] * coOccurMat[0][i];
                asmVal45 += coOccurMat[1][i] * coOccurMat[1][i];
                asmVal90 += coOccurMat[2][i] * coOccurMat[2][i];
                asmVal135 += coOccurMat[3][i] * coOccurMat[3][i];
            }

            retFeats.Add(asmVal0);
            retFeats.Add(asmVal45);
            retFeats.Add(asmVal90);
            retFeats.Add(asmVal135);
            return retFeats;
        }

        public List<double> Haralick2D_02_Contrast(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double contrastVal0 = 0.0, contrastVal45 = 0.0, contrastVal90 = 0.0, contrastVal135 = 0.0;

            // Only cells whose first level is m and second level m + k are read, i.e. difference k
            // on one side of the diagonal; the factor 2 adds the mirrored cell, which is equal
            // after symmetrisation. k starts at 1 because difference 0 adds k² = 0. Example with
            // coSize 5 and k = 4: only m = 0 qualifies, giving cell 0 + 4*5 = 20 weighted by 16 *
            // 2.
            for (int k = 1; k < coSize; ++k)
            {
                for (int m = 0; m < coSize - k; ++m)
                {
                    contrastVal0 += k * k * (2 * coOccurMat[0][m + (m + k) * coSize]);
                    contrastVal45 += k * k * (2 * coOccurMat[1][m + (m + k) * coSize]);
                    contrastVal90 += k * k * (2 * coOccurMat[2][m + (m + k) * coSize]);
                    contrastVal135 += k * k * (2 * coOccurMat[3][m + (m + k) * coSize]);
                }
            }

            retFeats.Add(contrastVal0);
            retFeats.Add(contrastVal45);
            retFeats.Add(contrastVal90);
            retFeats.Add(contrastVal135);
            return retFeats;
        }

        public List<double> Haralick2D_03_Correlation(List<double[]> coOccurMat)
        {
            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double corrVal0 = 0.0, corrVal45 = 0.0, corrVal90 = 0.0, corrVal135 = 0.0;
            double temPXSum0, temPXSum45, temPXSum90, temPXSum135;
            double meanX0 = 0.0, meanX45 = 0.0, meanX90 = 0.0, meanX135 = 0.0;
            double stdDevX0 = 0.0, stdDevX45 = 0.0, stdDevX90 = 0.0, stdDevX135 = 0.0; //ignoring mean Y and stdDev Y (are equal)

            // The marginal mean and spread are taken over one-based levels (i + 1), and temPXSum
            // is the marginal probability of level i, summed over all cells whose first index is
            // i.
            for (int i = 0; i < coSize; ++i)
            {
                temPXSum0 = 0.0; temPXSum45 = 0.0; temPXSum90 = 0.0; temPXSum135 = 0.0;

                for (int j = 0; j < coSize; ++j)
                {
                    // px+Y is same as pxSum - for symmetric calculations
                    temPXSum0 += coOccurMat[0][i + j * coSize];
                    temPXSum45 += coOccurMat[1][i + j * coSize];
                    temPXSum90 += coOccurMat[2][i + j * coSize];
                    temPXSum135 += coOccurMat[3][i + j * coSize];
                }

                meanX0 += (i + 1) * (temPXSum0);
                meanX45 += (i + 1) * (temPXSum45);
                meanX90 += (i + 1) * (temPXSum90);
                meanX135 += (i + 1) * (temPXSum135);

                stdDevX0 += (double)(i + 1) * (i + 1) * temPXSum0;
                stdDevX45 += (double)(i + 1) * (i + 1) * temPXSum45;
                stdDevX90 += (double)(i + 1) * (i + 1) * temPXSum90;
                stdDevX135 += (double)(i + 1) * (i + 1) * temPXSum135;

            }

            // The variance is E[x²] minus the squared mean; the square root gives a standard
            // deviation that is squared again in the division below.
            stdDevX0 = System.Math.Sqrt(stdDevX0 - meanX0 * meanX0);
            stdDevX45 = System.Math.Sqrt(stdDevX45 - meanX45 * meanX45);
            stdDevX90 = System.Math.Sqrt(stdDevX90 - meanX90 * meanX90);
            stdDevX135 = System.Math.Sqrt(stdDevX135 - meanX135 * meanX135);

            // Accumulates E[x·y] with one-based levels, so subtracting the squared mean and
            // dividing by the variance below yields the correlation for each direction.
            for (int i = 0; i < matLen; ++i)
            {
                double row = (i % coSize) + 1; double col = (i / coSize) + 1;
                corrVal0 += row * col * (coOccurMat[0][i]);
                corrVal45 += row * col * (coOccurMat[1][i]);
                corrVal90 += row * col * (coOccurMat[2][i]);
                corrVal135 += row * col * (coOccurMat[3][i]);
            }

            corrVal0 = (corrVal0 - meanX0 * meanX0) / (stdDevX0 * stdDevX0);
            corrVal45 = (corrVal45 - meanX45 * meanX45) / (stdDevX45 * stdDevX45);
            corrVal90 = (corrVal90 - meanX90 * meanX90) / (stdDevX90 * stdDevX90);
            corrVal135 = (corrVal135 - meanX135 * meanX135) / (stdDevX135 * stdDevX135);

            retFeats.Add(corrVal0);
            retFeats.Add(corrVal45);
            retFeats.Add(corrVal90);
            retFeats.Add(corrVal135);
            return retFeats;
        }

        public List<double> Haralick2D_04_SumOfSquares(List<double[]> coOccurMat)
        {
            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double varVal0 = 0.0, varVal45 = 0.0, varVal90 = 0.0, varVal135 = 0.0;
            double[] partPxSum0 = new double[coSize], partPxSum45 = new double[coSize],
                     partPxSum90 = new double[coSize], partPxSum135 = new double[coSize];
            double prodSum0 = 0.0, prodSum45 = 0.0, prodSum90 = 0.0, prodSum135 = 0.0;

            // prodSum becomes the marginal mean over one-based levels, built from partPxSum, the
            // marginal probability of each first level j.
            for (int j = 0; j < coSize; ++j)
            {
                partPxSum0[j] = 0; partPxSum45[j] = 0; partPxSum90[j] = 0; partPxSum135[j] = 0;

                for (int k = 0; k < coSize; ++k)
                {
                    partPxSum0[j] += coOccurMat[0][j + k * coSize];
                    partPxSum45[j] += coOccurMat[1][j + k * coSize];
                    partPxSum90[j] += coOccurMat[2][j + k * coSize];
                    partPxSum135[j] += coOccurMat[3][j + k * coSize];
                }

                prodSum0 += (j + 1) * partPxSum0[j];
                prodSum45 += (j + 1) * partPxSum45[j];
                prodSum90 += (j + 1) * partPxSum90[j];
                prodSum135 += (j + 1) * partPxSum135[j];
            }

            // The variance uses only the first level of each cell (num % coSize + 1); since the
            // matrix is symmetric, the second level would give the same value.
            for (int num = 0; num < matLen; ++num)
            {
                double row = (num % coSize) + 1;
                varVal0 += (row - prodSum0) * (row - prodSum0) * coOccurMat[0][num];
                varVal45 += (row - prodSum45) * (row - prodSum45) * coOccurMat[1][num];
                varVal90 += (row - prodSum90) * (row - prodSum90) * coOccurMat[2][num];
                varVal135 += (row - prodSum135) * (row - prodSum135) * coOccurMat[3][num];

            }

            retFeats.Add(varVal0);
            retFeats.Add(varVal45);
            retFeats.Add(varVal90);
            retFeats.Add(varVal135);
            return retFeats;
        }

        public List<double> Haralick2D_05_InverseDiffMoment(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double idmVal0 = 0.0, idmVal45 = 0.0, idmVal90 = 0.0, idmVal135 = 0.0;

            // Each cell is weighted by 1 / (1 + d²), where d is its level difference: diagonal
            // cells count fully, and a difference of 2 counts one fifth.
            for (int i = 0; i < matLen; ++i)
            {
                double row = (i % coSize) + 1; double col = (i / coSize) + 1;
                idmVal0 += (coOccurMat[0][i]) / (1.0 + (row - col) * (row - col));
                idmVal45 += (coOccurMat[1][i]) / (1.0 + (row - col) * (row - col));
                idmVal90 += (coOccurMat[2][i]) / (1.0 + (row - col) * (row - col));
                idmVal135 += (coOccurMat[3][i]) / (1.0 + (row - col) * (row - col));
            }

            retFeats.Add(idmVal0);
            retFeats.Add(idmVal45);
            retFeats.Add(idmVal90);
            retFeats.Add(idmVal135);
            return retFeats;
        }

        public List<double> Haralick2D_06_SumAverage(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double saVal0 = 0.0, saVal45 = 0.0, saVal90 = 0.0, saVal135 = 0.0;
            int start, finish;
            // k is the zero-based level sum, running from 0 to 2*coSize-2, and k + 2 is the
            // matching one-based sum. start and finish keep both j and k - j inside 0..coSize-1.
            // Example with coSize 5 and k = 6: start = 2 and finish = 5, so cells (2,4), (3,3) and
            // (4,2) are summed, each weighted by 8.
            for (int k = 0; k < 2 * coSize - 1; ++k)
            {
                start = System.Math.Max(0, k - coSize + 1);
                finish = System.Math.Min(k + 1, coSize);
                for (int j = start; j < finish; ++j)
                {
                    saVal0 += (k + 2) * (coOccurMat[0][j + (k - j) * coSize]);
                    saVal45 += (k + 2) * (coOccurMat[1][j + (k - j) * coSize]);
                    saVal90 += (k + 2) * (coOccurMat[2][j + (k - j) * coSize]);
                    saVal135 += (k + 2) * (coOccurMat[3][j + (k - j) * coSize]);
                }
            }

            retFeats.Add(saVal0);
            retFeats.Add(saVal45);
            retFeats.Add(saVal90);
            retFeats.Add(saVal135);
            return retFeats;
        }

        public List<double> Haralick2D_07_SumVariance(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double svVal0 = 0.0, svVal45 = 0.0, svVal90 = 0.0, svVal135 = 0.0;
            // The per-direction sum average from Haralick2D_06_SumAverage is used as the centre,
            // so both methods must agree on the one-based sum k + 2 and on the direction order.
            List<double> tempList = Haralick2D_06_SumAverage(coOccurMat);
            int start, finish;
            for (int k = 0; k < 2 * coSize - 1; ++k)
            {
                start = System.Math.Max(0, k - coSize + 1);
                finish = System.Math.Min(k + 1, coSize);
                for (int j = start; j < finish; ++j)
                {
                    svVal0 += ((k + 2) - tempList[0]) * ((k + 2) - tempList[0]) * coOccurMat[0][j + (k - j) * coSize];
                    svVal45 += ((k + 2) - tempList[1]) * ((k + 2) - tempList[1]) * coOccurMat[1][j + (k - j) * coSize];
                    svVal90 += ((k + 2) - tempList[2]) * ((k + 2) - tempList[2]) * coOccurMat[2][j + (k - j) * coSize];
                    svVal135 += ((k + 2) - tempList[3]) * ((k + 2) - tempList[3]) * coOccurMat[3][j + (k - j) * coSize];
                }
            }
            retFeats.Add(svVal0);
            retFeats.Add(svVal45);
            retFeats.Add(svVal90);
            retFeats.Add(svVal135);
            return retFeats;
        }

        public List<double> Haralick2D_08_SumEntropy(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double sentVal0 = 0.0, sentVal45 = 0.0, sentVal90 = 0.0, sentVal135 = 0.0;
            double eps = 0.0000000001;
            double temp0 = 0, temp45 = 0, temp90 = 0, temp135 = 0;
            int start, finish;
            // For each level sum k, the inner loop first gathers the probability of that sum and
            // then adds -p·log10(p + eps); a sum that never occurs contributes nothing because p
            // is 0.
            for (int k = 0; k < 2 * coSize - 1; ++k)
            {
                start = System.Math.Max(0, k - coSize + 1);
                finish = System.Math.Min(k + 1, coSize);
                temp0 = 0; temp45 = 0; temp90 = 0; temp135 = 0;
                for (int j = start; j < finish; ++j)
                {
                    temp0 += coOccurMat[0][j + (k - j) * coSize];
                    temp45 += coOccurMat[1][j + (k - j) * coSize];
                    temp90 += coOccurMat[2][j + (k - j) * coSize];
                    temp135 += coOccurMat[3][j + (k - j) * coSize];
                }
                sentVal0 -= temp0 * System.Math.Log10(temp0 + eps);
                sentVal45 -= temp45 * System.Math.Log10(temp45 + eps);
                sentVal90 -= temp90 * System.Math.Log10(temp90 + eps);
                sentVal135 -= temp135 * System.Math.Log10(temp135 + eps);
            }

            retFeats.Add(sentVal0);
            retFeats.Add(sentVal45);
            retFeats.Add(sentVal90);
            retFeats.Add(sentVal135);
            return retFeats;
        }

        public List<double> Haralick2D_09_Entropy(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double entVal0 = 0.0, entVal45 = 0.0, entVal90 = 0.0, entVal135 = 0.0;

            double eps = 0.0000000001; //avoids log10(0)

            // The entropy is taken in base 10, and Haralick2D_12 and Haralick2D_13 reuse this
            // result as the joint entropy, so any change here changes those features too.
            for (int i = 0; i < matLen; ++i)
            {
                entVal0 -= (coOccurMat[0][i]) * System.Math.Log10(coOccurMat[0][i] + eps);
                entVal45 -= (coOccurMat[1][i]) * System.Math.Log10(coOccurMat[1][i] + eps);
                entVal90 -= (coOccurMat[2][i]) * System.Math.Log10(coOccurMat[2][i] + eps);
                entVal135 -= (coOccurMat[3][i]) * System.Math.Log10(coOccurMat[3][i] + eps);
            }

            retFeats.Add(entVal0);
            retFeats.Add(entVal45);
            retFeats.Add(entVal90);
            retFeats.Add(entVal135);
            return retFeats;
        }

        public List<double> Haralick2D_10_DifferenceVariance(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);
            List<double> retFeats = new List<double>();
            double dvVal0 = 0, dvVal45 = 0, dvVal90 = 0, dvVal135 = 0;
            double diffMean0 = 0, diffMean45 = 0, diffMean90 = 0, diffMean135 = 0;

            // diffMean is the mean absolute level difference: the probability of difference k is
            // the sum of cells at that offset, doubled to include the mirrored side.
            for (int k = 1; k < coSize; ++k)
            {
                for (int m = 0; m < coSize - k; ++m)
                {
                    diffMean0 += k * (2 * coOccurMat[0][m + (m + k) * coSize]);
                    diffMean45 += k * (2 * coOccurMat[1][m + (m + k) * coSize]);
                    diffMean90 += k * (2 * coOccurMat[2][m + (m + k) * coSize]);
                    diffMean135 += k * (2 * coOccurMat[3][m + (m + k) * coSize]);
                }
            }
            // Both loops start at k = 1, so diagonal cells (difference 0) take no part in either
            // the mean or the variance.
            for (int k = 1; k < coSize; ++k)
            {
                for (int m = 0; m < coSize - k; ++m)
                {
                    dvVal0 += (k - diffMean0) * (k - diffMean0) * 2.0 * (coOccurMat[0][m + (m + k) * coSize]);
                    dvVal45 += (k - diffMean45) * (k - diffMean45) * 2.0 * (coOccurMat[1][m + (m + k) * coSize]);
                    dvVal90 += (k - diffMean90) * (k - diffMean90) * 2.0 * (coOccurMat[2][m + (m + k) * coSize]);
                    dvVal135 += (k - diffMean135) * (k - diffMean135) * 2.0 * (coOccurMat[3][m + (m + k) * coSize]);
                }
            }

            retFeats.Add(dvVal0);
            retFeats.Add(dvVal45);
            retFeats.Add(dvVal90);
            retFeats.Add(dvVal135);
            return retFeats;
        }

        public List<double> Haralick2D_11_DifferenceEntropy(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double devVal0 = 0, devVal45 = 0, devVal90 = 0, devVal135 = 0;
            double diffTemp0, diffTemp45, diffTemp90, diffTemp135;
            double eps = 0.0000000001;

            // diffTemp is the probability of absolute difference k, with both sides of the
            // diagonal counted through the factor 2; as in the difference variance, difference 0
            // is not included.
            for (int k = 1; k < coSize; ++k)
            {
                diffTemp0 = 0;
                diffTemp45 = 0;
                diffTemp90 = 0;
                diffTemp135 = 0;
                for (int m = 0; m < coSize - k; ++m)
                {
                    diffTemp0 += 2.0 * coOccurMat[0][m + (m + k) * coSize];
                    diffTemp45 += 2.0 * coOccurMat[1][m + (m + k) * coSize];
                    diffTemp90 += 2.0 * coOccurMat[2][m + (m + k) * coSize];
                    diffTemp135 += 2.0 * coOccurMat[3][m + (m + k) * coSize];
                }
                devVal0 -= diffTemp0 * System.Math.Log10(diffTemp0 + eps);
                devVal45 -= diffTemp45 * System.Math.Log10(diffTemp45 + eps);
                devVal90 -= diffTemp90 * System.Math.Log10(diffTemp90 + eps);
                devVal135 -= diffTemp135 * System.Math.Log10(diffTemp135 + eps);
            }

            retFeats.Add(devVal0);
            retFeats.Add(devVal45);
            retFeats.Add(devVal90);
            retFeats.Add(devVal135);
            return retFeats;
        }

        public List<double> Haralick2D_12_InfoMeasuresOfCorr1(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double imcVal0 = 0, imcVal45 = 0, imcVal90 = 0, imcVal135 = 0;
            List<double> hfeat = new List<double>();
            double Hxy10 = 0, Hxy145 = 0, Hxy190 = 0, Hxy1135 = 0;
            double HxSum0 = 0, HxSum45 = 0, HxSum90 = 0, HxSum135 = 0;
            double[] pxLocal0 = new double[coSize];
            double[] pxLocal45 = new double[coSize];
            double[] pxLocal90 = new double[coSize];
            double[] pxLocal135 = new double[coSize];
            double eps = 0.0000000001;

            // pxLocal holds the marginal probability of each level and HxSum the marginal entropy,
            // both in base 10, with eps keeping the logarithm finite for levels that never occur.
            for (int i = 0; i < coSize; ++i)
            {
                pxLocal0[i] = 0; pxLocal45[i] = 0; pxLocal90[i] = 0; pxLocal135[i] = 0;
                for (int j = 0; j < coSize; ++j)
                {
                    pxLocal0[i] += coOccurMat[0][i + j * coSize];
                    pxLocal45[i] += coOccurMat[1][i + j * coSize];
                    pxLocal90[i] += coOccurMat[2][i + j * coSize];
                    pxLocal135[i] += coOccurMat[3][i + j * coSize];

                }

                HxSum0 -= pxLocal0[i] * System.Math.Log10(pxLocal0[i] + eps);
                HxSum45 -= pxLocal45[i] * System.Math.Log10(pxLocal45[i] + eps);
                HxSum90 -= pxLocal90[i] * System.Math.Log10(pxLocal90[i] + eps);
                HxSum135 -= pxLocal135[i] * System.Math.Log10(pxLocal135[i] + eps);

            }

            // Entropy calc for Hxy (in all directions)
            hfeat = Haralick2D_09_Entropy(coOccurMat);
            // Hxy1 weights the log of the product of the two marginals by the actual joint
            // probability. The feature is then the joint entropy minus Hxy1, divided by the
            // marginal entropy.
            for (int i = 0; i < matLen; ++i)
            {
                Hxy10 -= (coOccurMat[0][i]) * System.Math.Log10(pxLocal0[i % coSize] * pxLocal0[i / coSize] + eps);
                Hxy145 -= (coOccurMat[1][i]) * System.Math.Log10(pxLocal45[i % coSize] * pxLocal45[i / coSize] + eps);
                Hxy190 -= (coOccurMat[2][i]) * System.Math.Log10(pxLocal90[i % coSize] * pxLocal90[i / coSize] + eps);
                Hxy1135 -= (coOccurMat[3][i]) * System.Math.Log10(pxLocal135[i % coSize] * pxLocal135[i / coSize] + eps);
            }
            imcVal0 = (hfeat[0] - Hxy10) / HxSum0;
            imcVal45 = (hfeat[1] - Hxy145) / HxSum45;
            imcVal90 = (hfeat[2] - Hxy190) / HxSum90;
            imcVal135 = (hfeat[3] - Hxy1135) / HxSum135;

            retFeats.Add(imcVal0);
            retFeats.Add(imcVal45);
            retFeats.Add(imcVal90);
            retFeats.Add(imcVal135);
            return retFeats;
        }

        public List<double> Haralick2D_13_InfoMeasuresOfCorr2(List<double[]> coOccurMat)
        {

            int matLen = coOccurMat[0].Length;
            int coSize = (int)System.Math.Sqrt(matLen);

            List<double> retFeats = new List<double>();
            double imcVal0 = 0, imcVal45 = 0, imcVal90 = 0, imcVal135 = 0;
            List<double> hfeat = new List<double>();
            double Hxy20 = 0, Hxy245 = 0, Hxy290 = 0, Hxy2135 = 0;
            double[] pxLocal0 = new double[coSize];
            double[] pxLocal45 = new double[coSize];
            double[] pxLocal90 = new double[coSize];
            double[] pxLocal135 = new double[coSize];
            double eps = 0.0000000001;

            for (int i = 0; i < coSize; ++i)
            {
                pxLocal0[i] = 0; pxLocal45[i] = 0; pxLocal90[i] = 0; pxLocal135[i] = 0;
                for (int j = 0; j < coSize; ++j)
                {
                    pxLocal0[i] += coOccurMat[0][i + j * coSize];
                    pxLocal45[i] += coOccurMat[1][i + j * coSize];
                    pxLocal90[i] += coOccurMat[2][i + j * coSize];
                    pxLocal135[i] += coOccurMat[3][i + j * coSize];
                }
            }

            // Entropy calc for Hxy(in all directions)
            hfeat = Haralick2D_09_Entropy(coOccurMat);
            // Hxy2 is the entropy of the product of the marginals, i.e. the joint entropy the two
            // levels would have if they were independent.
            for (int i = 0; i < matLen; ++i)
            {
                Hxy20 -= pxLocal0[i % coSize] * pxLocal0[i / coSize] * System.Math.Log10(pxLocal0[i % coSize] * pxLocal0[i / coSize] + eps);
                Hxy245 -= pxLocal45[i % coSize] * pxLocal45[i / coSize] * System.Math.Log10(pxLocal45[i % coSize] * pxLocal45[i / coSize] + eps);
                Hxy290 -= pxLocal90[i % coSize] * pxLocal90[i / coSize] * System.Math.Log10(pxLocal90[i % coSize] * pxLocal90[i / coSize] + eps);
                Hxy2135 -= pxLocal135[i % coSize] * pxLocal135[i / coSize] * System.Math.Log10(pxLocal135[i % coSize] * pxLocal135[i / coSize] + eps);
            }


            // The feature is sqrt(1 - exp(-2·(Hxy2 - joint entropy))), with the joint entropy
            // taken from Haralick2D_09_Entropy for the same direction.
            imcVal0 = System.Math.Sqrt(1 - System.Math.Exp(-2.0 * (Hxy20 - hfeat[0])));
            imcVal45 = System.Math.Sqrt(1 - System.Math.Exp(-2.0 * (Hxy245 - hfeat[1])));
            imcVal90 = System.Math.Sqrt(1 - System.Math.Exp(-2.0 * (Hxy290 - hfeat[2])));
            imcVal135 = System.Math.Sqrt(1 - System.Math.Exp(-2.0 * (Hxy2135 - hfeat[3])));

            retFeats.Add(imcVal0);
            retFeats.Add(imcVal45);
            retFeats.Add(imcVal90);
            retFeats.Add(imcVal135);
            return retFeats;
        }
    }
}
