/*
 * Wraps the gray-level co-occurrence texture computation as a feature calculator and always
 * requests all 13 Haralick features, flattening the result into 26 named values. The parameterless
 * overload quantises the image into 5 levels, and the two-argument overload passes the caller's
 * level count through. Each value is either the mean or the spread of one feature across four
 * pixel-pair directions.
 */
using System.Collections.Generic;
using CYNOVIK.Lib.ImageProcessing.Descriptors.HaralickTextureDescriptor;
using CYNOVIK.Core;

namespace CYNOVIK.Lib.ImageProcessing.Descriptors
{
    public class HaralickFeature : FeatureCalculator
    {
        public enum Type { Haralick_avg = 1, Haralick_range }

        public const int DEFAULT_COOCCURENCE_MATRIX_SIZE = 5;


        public HaralickFeature() { }

        public override Dictionary<string, float> CalcFeatureValues(Image img)
        {
            return Calc(img, DEFAULT_COOCCURENCE_MATRIX_SIZE);
        }

        public Dictionary<string, float> CalcFeatureValues(Image fullImg, int coSize)
        {
            return Calc(fullImg, coSize);
        }

        public override string ToString()
        {
            return "Haralick Feature";
        }

        public static Dictionary<string, float> Calc(Image img, int coSize)
        {
            GrayScaleCoocurenceMatrix haralick = new GrayScaleCoocurenceMatrix();
            var retFeats = new Dictionary<string, float>();

            int[] featList = new int[13];
            for (int i = 0; i < featList.Length; ++i)
            {
                featList[i] = i + 1;
            }

            List<List<double>> averageAndRange = haralick.HaralickFeatCalc(img, coSize, featList);
            for (int i = 0; i < featList.Length; ++i)
            {
                // Keys are the enum member name plus a one-based feature number, e.g.
                // Haralick_avg_1 to Haralick_avg_13. Row 0 of the result holds averages and row 1
                // ranges, both indexed in featList order.
                retFeats.Add(Type.Haralick_avg.ToString() + "_" + (i + 1), (float)averageAndRange[0][i]);
            }
            for (int i = 0; i < featList.Length; ++i)
            {
                retFeats.Add(Type.Haralick_range.ToString() + "_" + (i + 1), (float)averageAndRange[1][i]);
            }

            return retFeats;
        }
    }
}
