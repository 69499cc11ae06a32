/*
 * Derives intensity thresholds from pixel data in three ways: a one-dimensional k-means that
 * returns midpoints between sorted cluster centres, an Otsu search over an integer histogram that
 * also applies its threshold, and a mask-based cut of one image by another.
 */
using System;
using System.Linq;
using mylib;

namespace im3light
{
    public class Thresholder
    {
        /// <summary>
        /// Expects at least two classes. Initial means are spread evenly from min to max, each
        /// value joins its nearest mean (the lower index on ties), and the means are recomputed
        /// until their total change is at most 1e-7. Example with {0, 1, 9, 10} and 2 classes:
        /// means 0 and 10 become 0.5 and 9.5, the next pass changes nothing, and the threshold is
        /// 5.
        /// </summary>
        static public float[] GetKmeansThresholds(float[] data, int classes)
        {
            float epsilon = 0.0000001f;

            float min = Statistics.Min(data);
            float max = Statistics.Max(data);

            float diff = Single.MaxValue;
            float[] means = new float[classes];

            for (int i = 0; i < means.Length; i++)
            {
                means[i] = min + i * (max - min) / (classes - 1);
            }

            float[] prevMeans = new float[classes];
            float[] numberses = new float[classes];
            float[] total = new float[classes];
            float[] thresholds = new float[classes - 1];


            while (diff > epsilon)
            {
                diff = 0;
                float temp, diff2;
                int classIdx;

                // zero-out number and total
                Array.Clear(numberses, 0, numberses.Length);
                Array.Clear(total, 0, total.Length);

                foreach (float val in data)
                {
                    temp = Math.Abs(val - means[classIdx = 0]);

                    for (int i = 1; i < classes; i++)
                        if ((diff2 = Math.Abs(val - means[i])) < temp)
                        {
                            temp = diff2;
                            classIdx = i;
                        }

                    total[classIdx] += val;
                    numberses[classIdx]++;
                }

                for (int i = 0; i < classes; i++)
                {
                    prevMeans[i] = means[i];
                    // A class that receives no values keeps its previous mean, so a count of 0 is
                    // never a divisor.
                    if (numberses[i] > 0) means[i] = total[i] / numberses[i];

                    diff += (Math.Abs(prevMeans[i] - means[i]));
                }

            }

            // Sorting makes the thresholds ascending even if the means have crossed.
            Array.Sort(means);

            for (int i = 1; i < classes; i++)
                thresholds[i - 1] = (means[i - 1] + means[i]) / 2;


            return thresholds;
        }

        /// <summary>
        /// Runs the same k-means as the overload above, and also returns the sorted cluster centres
        /// through centers.
        /// </summary>
        static public float[] GetKmeansThresholds(float[] data, int classes, out float[] centers)
        {
            float epsilon = 0.0000001f;

            float min = Statistics.Min(data);
            float max = Statistics.Max(data);

            float diff = Single.MaxValue;
            centers = new float[classes];

            for (int i = 0; i < centers.Length; i++)
            {
                centers[i] = min + i * (max - min) / (classes - 1);
            }

            float[] prevMeans = new float[classes];
            float[] numberses = new float[classes];
            float[] total = new float[classes];
            float[] thresholds = new float[classes - 1];


            while (diff > epsilon)
            {
                diff = 0;
                float temp, diff2;
                int classIdx;

                // zero-out number and total
                Array.Clear(numberses, 0, numberses.Length);
                Array.Clear(total, 0, total.Length);

                foreach (float val in data)
                {
                    temp = Math.Abs(val - centers[classIdx = 0]);

                    for (int i = 1; i < classes; i++)
                        if ((diff2 = Math.Abs(val - centers[i])) < temp)
                        {
                            temp = diff2;
                            classIdx = i;
                        }

                    total[classIdx] += val;
                    numberses[classIdx]++;
                }

                for (int i = 0; i < classes; i++)
                {
                    prevMeans[i] = centers[i];
                    if (numberses[i] > 0) centers[i] = total[i] / numberses[i];

                    diff += (Math.Abs(prevMeans[i] - centers[i]));
                }
            }

            Array.Sort(centers);

            for (int i = 1; i < classes; i++)
                thresholds[i - 1] = (centers[i - 1] + centers[i]) / 2;


            return thresholds;
        }
        
        /// <summary>
        /// Builds a histogram with one bin per integer step above min, picks the split that
        /// maximizes the between-class spread, multiplies that level by thrFactor and keeps pixels
        /// at or above it. Values are truncated into bins, so fractional data is grouped by whole
        /// units. Pixels below the level become 0; kept pixels retain their value, or become 1 when
        /// binarize is true.
        /// </summary>
        public static float[] ApplyOtsuThreshold(float[] band, int width, int height, float thrFactor = 1, bool binarize = false)
        {
            int area = width * height;

            float min = Statistics.Min(band), max = Statistics.Max(band);

            int range = (int)(max - min) + 1;
            float[] s = new float[range];

            for (int i = 0; i < range; i++)
                s[i] = 0;

            for (int i = 0; i < area; i++)
                s[(int)(band[i] - min)]++;


            // Class 1 starts as the bin at min and class 2 holds the rest; w1 and w2 are their
            // mean values and n1 and n2 their counts.
            float n1 = s[0], n2 = area - s[0], w1 = min, w2 = 0;

            for (int i = 1; i < range; i++)
                w2 += (s[i] * (min + i));

            w2 /= n2;

            float[] val = new float[range];

            val[0] = (float)Math.Sqrt(n1 * n2 * (w1 - w2) * (w1 - w2));

            float w1_, w2_, n1_, n2_;


            // Each step moves bin i from class 2 into class 1 and updates the counts and means
            // incrementally. val[i] grows with the between-class measure n1·n2·(w1 − w2)², so its
            // maximum falls at the same split.
            for (int i = 1; i < range; i++)
            {
                n1_ = n1 + s[i];
                n2_ = n2 - s[i];
                w1_ = (w1 * n1 + s[i] * (min + i)) / n1_;
                w2_ = (w2 * n2 - s[i] * (min + i)) / n2_;
                val[i] = (float)Math.Sqrt(n1_ * n2_ * (w1_ - w2_) * (w1_ - w2_));

                // update
                n1 = n1_;
                n2 = n2_;
                w1 = w1_;
                w2 = w2_;
            }

            // max inter-class varience gives the optimal thresholding value
            float opt = 0;
            float max2 = float.MinValue;


            for (int i = 0; i < range; i++)
            {
                if (max2 < val[i])
                {
                    max2 = val[i];
                    // The strict comparison keeps the first of several equal maxima. opt lies one
                    // past the last bin of class 1, so with min 0 and the best split at bin 119,
                    // the level is 120 and a pixel of 119.5 falls below it.
                    opt = i + 1;
                }
            }

            // Adds the integer part of min to return to data values, then scales by thrFactor; 120
            // with factor 0.5 gives 60.
            opt += (int)min;
            opt *= thrFactor;



            // apply the optimal threshold

            float[] output = new float[area];
            if (!binarize)
            {
                for (int i = 0; i < area; i++)
                {
                    if (band[i] >= opt)
                    {
                        output[i] = band[i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < area; i++)
                {
                    if (band[i] >= opt)
                    {
                        output[i] = 1;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Copies srcImg where referenceImg is at least thresholdValue and writes 0 elsewhere; all
        /// three images must hold at least as many pixels as srcImg.
        /// </summary>
        public static void ThresholdCut(Image3DStub srcImg, Image3DStub desImg, Image3DStub referenceImg, float thresholdValue)
        {
            int area = srcImg.Width * srcImg.Height;
            for (int i = 0; i < area; i++)
            {
                desImg.Data[i] = (referenceImg.Data[i] >= thresholdValue) ? srcImg.Data[i] : 0;
            }
        }
    }
}
