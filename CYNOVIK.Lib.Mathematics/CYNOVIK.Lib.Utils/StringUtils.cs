using System;
using System.Collections.Generic;
using System.Linq;

namespace CYNOVIK.Lib.Utils
{
    /// <summary>
    /// 字符串工具类
    /// </summary>
    public class StringUtils
    {
        /// <summary>
        /// 转变为大写字母
        /// </summary>
        /// <param name="strs">目标字符串列表</param>
        public static void ToUpper(ref string[] strs)
        {
            for (int i = 0; i < strs.Length; i++)
            {
                // The caller's array is overwritten in place. ToUpper() uses the current culture,
                // and a null element throws.
                strs[i] = strs[i].ToUpper();
            }
        }

        /// <summary>
        /// 转变为大写字母
        /// </summary>
        /// <param name="strs">目标字符串列表</param>
        /// <returns>转化结果</returns>
        public static string[] ToUpper(string[] strs)
        {
            // Writing into a new array leaves the input unchanged.
            string[] strings = new string[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                strings[i] = strs[i].ToUpper();
            }
            return strings;
        }

        /// <summary>
        /// 转变为小写字母
        /// </summary>
        /// <param name="strs">目标字符串列表</param>
        public static void ToLower(ref string[] strs)
        {
            for (int i = 0; i < strs.Length; i++)
            {
                // The caller's array is overwritten in place with current-culture casing.
                strs[i] = strs[i].ToLower();
            }
        }

        /// <summary>
        /// 转变为小写字母
        /// </summary>
        /// <param name="strs">目标字符串列表</param>
        /// <returns>结果字符串列表</returns>
        public static string[] ToLower(string[] strs)
        {
            string[] strings = new string[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                strings[i] = strs[i].ToLower();
            }
            return strings;
        }

        /// <summary>
        /// 字符串分割，保留分隔符
        /// </summary>
        /// <param name="line">目标字符串</param>
        /// <param name="seps">分割符列表</param>
        /// <returns>分割结果</returns>
        public static string[] SplitWithSeparators(string line, char[] seps)
        {
            // Hold the return value
            List<string> Result = new List<string>();
            // Tracks the next character to process
            int Index = 0;
            // Loop until no more text is left
            do
            {
                // Locate the next-occurring separator character - this
                //   separator could be anywhere within the string.
                int Position = line.IndexOfAny(seps, Index);
                // If a separator was found...
                if (Position >= 0)
                {
                    //  Add any text...
                    if (Position != Index)
                        Result.Add(line.Substring(Index, Position - Index));
                    //  ...followed by a string version of the separator
                    Result.Add(line[Position].ToString());
                    //  Advance the tracking index to the next character
                    //   to process.
                    Index = Position + 1;
                }
                else
                {
                    // No separators were found, so return the text.
                    Result.Add(line.Substring(Index));
                    // An empty line reaches here on the first pass, so it yields one empty string
                    // rather than an empty array.
                    break;
                }
            } while (Index < line.Length);
            // For example, "a,,b" split on ',' gives "a", ",", ",", "b". Each separator becomes
            // its own one-character entry, adjacent separators produce no empty entry between
            // them, and a trailing separator adds nothing after it.
            return Result.ToArray();
        }

        /// <summary>
        /// 删除空字符串
        /// </summary>
        /// <param name="array">目标字符串列表</param>
        /// <returns>结果字符串列表</returns>
        public static string[] RemoveEmptyStrings(string[] array)
        {
            List<string> temp = new List<string>();
            foreach (string str in array)
            {
                // A null element throws here rather than being skipped.
                if (str.Length != 0)
                    temp.Add(str);
            }
            return temp.ToArray();
        }
    }
}
