/*
 * Lets CollectionAssert compare numbers with an absolute tolerance: values within it count as
 * equal (0), others are ordered by their float values.
 */
namespace AlgorithmTests.Cynovik
{
    using System;
    using System.Collections;

    internal class FloatComparer : IComparer
    {
        private readonly float _tolerance;

        public FloatComparer(float tolerance)
        {
            _tolerance = tolerance;
        }

        public int Compare(object a, object b)
        {
            float x = Convert.ToSingle(a), y = Convert.ToSingle(b);
            return Math.Abs(x - y) <= _tolerance ? 0 : x.CompareTo(y);
        }
    }
}
