namespace CYNOVIK.Core.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides functionality to read and write the whole file into memory and then split it into lines and columns.
    /// Each object is of type 'string', you need to convert the object to actual data type.
    /// It is not efficient for large file. It will read the whole file into memory. If the file is too large, it will
    /// throw out of memory exception.
    /// </summary>
    public class CsvFileReader
    {
        /// <summary>
        /// Reads the whole file and splits the content into lines. Should be used on the not-so-big file.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns></returns>
        public static List<string[]> Read(string filename)
        {
            // Read whole file; lines that are empty or only whitespace are skipped, so a row's
            // index in the result can differ from its line number in the file.
            var lines = File.ReadAllLines(filename);
            List<string[]> res = new List<string[]>();
            int count = 0;
            foreach (var line in lines)
            {
                // The length test runs first so an empty line is skipped without Trim allocating a
                // new string.
                if (line.Length == 0) continue;
                if (line.Trim().Length == 0) continue;

                // Fields are cut at every comma and quotes get no special meaning, so "a,,b" gives
                // three fields with an empty middle one.
                res.Add(line.Split(','));
                count++;
            }
            return res;
        }

        /// <summary>
        /// Read a file in parallel. This method does not preserve the order.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns></returns>
        public static List<string[]> ReadParallel(string filename)
        {
            var lines = File.ReadAllLines(filename);
            // One slot per input line, each written by a single iteration, so the writes never
            // overlap and the output keeps file order once the null slots are removed.
            var res = new string[lines.Length][];
            Parallel.For(0, lines.Length , (i) =>
            {
                var line = lines[i];
                if (line.Length == 0) return;
                if (line.Trim().Length == 0) return;
                // Split gives the same fields as String.Split(',') for the same line.
                res[i] = CsvFileReader.Split(line);
            });
            var res2 = new List<string[]>();
            // Blank lines left their slot null; only filled slots are kept.
            foreach (var item in res)
            {
                if (item != null) res2.Add(item);
            }
            return res2;
        }

        /// <summary>
        /// Read the data from the binary array
        /// </summary>
        /// <param name="str">Byte array.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public static List<string[]> Read(byte[] str)
        {
            List<string[]> res = new List<string[]>();
            using (var ms = new MemoryStream(str))
            {
                // Unlike the file overload, blank lines are kept here and each becomes a
                // one-element array holding an empty string.
                var rd = new StreamReader(ms);
                while (rd.EndOfStream == false)
                {
                    var line = rd.ReadLine();
                    res.Add(line.Split(','));
                }
            }
            return res;
        }

        /// <summary>
        /// Writes data into a file with specified name
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="filename">Name of the file.</param>
        public static void Write(List<string[]> data, string filename)
        {
            List<string> lines = new List<string>();
            string str;
            foreach (var dat in data)
            {
                // A null or empty row is written as an empty line, which Read(string) skips, so
                // such rows do not come back on reading.
                if (dat == null || dat.Length == 0)
                {
                    lines.Add("");
                    continue;
                }
                str = dat[0];
                for (int i = 1; i < dat.Length; i++)
                {
                    // Values are joined as they are; a value that itself contains a comma reads
                    // back as extra columns.
                    str += "," + dat[i];
                }                
                lines.Add(str);
            }
            File.WriteAllLines(filename, lines.ToArray());
        }

        /// <summary>
        /// Splits the string at char ','
        /// </summary>
        /// <param name="str">The string to split.</param>
        /// <returns></returns>
        public static string[] Split(string str)
        {
            const char delimiter = ',';
            var res = new List<string>();
            var current = new StringBuilder(10);
            for (int i = 0; i < str.Length; i++)
            {
                // Consecutive or trailing delimiters give empty fields: "a,,b," becomes ["a", "",
                // "b", ""]. An empty string gives one empty field.
                if (str[i] == delimiter)
                {
                    res.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(str[i]);
                }
            }
            // The last field has no delimiter after it, so it is added once the loop ends.
            res.Add(current.ToString());
            return res.ToArray();
        }

    }
}
