/*
 * Holds a sample value with lower and upper borders, which Create parses from the last three
 * tab-separated fields of a line; any earlier fields are ignored.
 */
using System;

namespace mylib
{
    public class ParamRange
    {
        public float SampleValue;
        public float LowerBorder;
        public float UpperBorder;

        public static ParamRange Create(string line)
        {
            ParamRange pr = new ParamRange();
            string[] values = line.Split('\t');
            int idx = values.Length - 1;
            pr.SampleValue = float.Parse(values[idx - 2]);
            pr.LowerBorder = float.Parse(values[idx - 1]);
            pr.UpperBorder = float.Parse(values[idx]);
            return pr;
        }
    }
}
