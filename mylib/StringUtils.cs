/*
 * Converts between arrays of values and delimited text. ToStrings turns each row of a jagged array
 * or list into one tab-joined line through the single-array ToString, with an optional index
 * prefix. ToFloats parses delimited text back into float arrays with invariant culture, and Split
 * returns trimmed, non-empty pieces. Stats lists become lines through each item's own header and
 * string methods.
 */
using System;
using System.Collections.Generic;

namespace mylib
{
    public class StringUtils
    {
        public static string[] ToStrings<T>(List<T[]> v, bool enumerate = false)
        {
            System.String[] str = new System.String[v.Count];

            for (int i = 0; i < v.Count; i++)
            {
                string s = ToString(v[i]);

                // With enumerate set, row 2 holding {1, 5} becomes "2\t1\t5".
                if (enumerate)
                    s = i + "\t" + s;

                str[i] = s;
            }

            return str;
        }

        public static string[] ToStrings<T>(T[][] v, bool enumerate = false)
        {
            System.String[] str = new System.String[v.Length];

            for (int i = 0; i < v.Length; i++)
            {
                string s = ToString(v[i]);

                if (enumerate)
                    s = i + "\t" + s;

                str[i] = s;
            }

            return str;
        }

        public static string[] ToStrings(List<Stats> stats, bool useHeader)
        {
            List<string> str = new List<string>();

            // The header comes from the first element, so an empty list with useHeader set throws
            // instead of returning an empty array.
            if (useHeader)
                str.Add(stats[0].GetStatsHeader());

            foreach (Stats stat in stats)
                str.Add(stat.GetStatsString());

            return str.ToArray();
        }

        public static string ToString<T>(T[] v)
        {
            // The first element gets no leading separator, and an empty array yields "". For {1,
            // 5} the result is "1\t5".
            string str = v.Length > 0 ? "" + v[0] : "";
            for (int i = 1; i < v.Length; i++)
                str += "\t" + v[i];

            return str;
        }

        public static string ToString<T>(T[] v, string sep)
        {
            string str = v.Length > 0 ? "" + v[0] : "";
            for (int i = 1; i < v.Length; i++)
                str += sep + v[i];

            return str;
        }

        public static float[] ToFloats(string str, char sep)
        {
            List<float> vals = new List<float>();
            string[] strSplit = str.Split(sep);

            foreach (string val in strSplit)
            {
                // Empty pieces from adjacent or trailing separators are skipped, so "1,,2," gives
                // {1, 2}. Any other piece that is not a number makes float.Parse throw.
                if (val.Length > 0)
                    vals.Add(float.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
            }

            return vals.ToArray();
        }

        public static List<float[]> ToFloats(string[] str, char sep)
        {
            List<float[]> vals = new List<float[]>();

            foreach (string s in str)
                vals.Add(ToFloats(s, sep));

            return vals;
        }

        public static string[] Split(string str, char sep)
        {
            List<string> strings = new List<string>();

            string[] strSplit = str.Split(sep);

            foreach (string st in strSplit)
            {
                string trimmed = st.Trim();

                // The check runs after trimming, so pieces that hold only whitespace are dropped
                // as well.
                if (trimmed.Length > 0)
                    strings.Add(trimmed);
            }

            return strings.ToArray();
        }
    }
}
