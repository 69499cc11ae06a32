/*
 * Plain container for jagged lifetime and A arrays, an IRF array and a value-to-count dictionary.
 */
using System.Collections.Generic;

namespace Datamodels
{
    public class LifetimeData
    {
        public float[] IRF;
        public float[][] Lifetime;
        public float[][] A;
        public Dictionary<float, int> LifetimeHistogram;
    }
}
