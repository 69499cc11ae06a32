/*
 * Base type for descriptors that turn an image into named float feature values.
 */
using System.Collections.Generic;
using CYNOVIK.Core;

namespace CYNOVIK.Lib.ImageProcessing.Descriptors
{
    public abstract class FeatureCalculator
    {
        public abstract Dictionary<string, float> CalcFeatureValues(Image fullImg);
    }
}
