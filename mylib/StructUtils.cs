/*
 * Merges integer count dictionaries: each value in arg is added to d under its key, and keys
 * absent from d are inserted.
 */
using System.Collections.Generic;

namespace mylib
{
    public class StructUtils
    {
        public static void Accumulate(ref Dictionary<int, int> d, Dictionary<int, int> arg)
        {
            foreach (KeyValuePair<int, int> kv in arg)
            {
                if (d.ContainsKey(kv.Key))
                    d[kv.Key] += kv.Value;
                else
                    d.Add(kv.Key, kv.Value);
            }
        }
    }
}
