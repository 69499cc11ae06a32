/*
 * Singleton vector factory that caches derived values for each array it creates. Create registers
 * a new array with an empty cache keyed by the array reference. Max computes the maximum on its
 * first call and returns the stored value after that, until Reset clears the cache, so callers
 * must call Reset after changing an array's contents. Dispose drops the entry. Arrays not created
 * here are recomputed on every call.
 */
using System.Collections.Generic;
using CYNOVIK.Lib.Mathematics.Statistics;

namespace CYNOVIK.Lib.Mathematics
{
    public class PropertyCalculator : IVectorFactory
    {
        protected static PropertyCalculator _instance;

        /// <summary>
        /// Array keys are compared by reference, so an equal copy of an array does not hit the
        /// cache.
        /// </summary>
        protected Dictionary<float[], Dictionary<string, float>> _objects = new Dictionary<float[], Dictionary<string, float>>();

        public static PropertyCalculator Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PropertyCalculator();
                return _instance;
            }
        }

        protected PropertyCalculator()
        {
        }
        public float[] Create(int size)
        {
            var val = new float[size];
            _objects.Add(val, new Dictionary<string, float>());
            return val;
        }

        public void Dispose(float[] obj)
        {
            if (_objects.ContainsKey(obj))
            {
                _objects[obj].Clear();
                _objects.Remove(obj);
                obj = null;
            }
        }

        public float Max(float[] v)
        {
            if (!_objects.ContainsKey(v))
                return Basic.Max(v);

            var dict = _objects[v];

            if (!dict.ContainsKey(Properties.Max))
                dict.Add(Properties.Max, Basic.Max(v));

            return dict[Properties.Max];
        }

        public void Reset(float[] v)
        {
            if (!_objects.ContainsKey(v))
                return;

            _objects[v].Clear();
        }

        public class Properties
        {
            public const string Max = "Max";
        }
    }
}
