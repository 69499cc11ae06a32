/*
 * Round-trips rows through a temporary CSV file and compares the path reader, the parallel path
 * reader and the byte-array reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYNOVIK.Core.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests.Cynovik
{
    [TestClass]
    public class CsvFileReaderTests
    {
        [TestMethod]
        public void CsvIsWrittenAndReadBack()
        {
            // The null row writes an empty line, which separates how the readers treat blank
            // lines.
            List<string[]> rows = new List<string[]>
            {
                new[] { "well", "value", "name" },
                null,
                new[] { "B3", "1.5", "" },
                new[] { "C12", "-2", "DAPI" }
            };
            // A random file name keeps concurrent test runs apart.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                CsvFileReader.Write(rows, path);

                List<string[]> read = CsvFileReader.Read(path);
                List<string[]> parallel = CsvFileReader.ReadParallel(path);
                List<string[]> fromBytes = CsvFileReader.Read(File.ReadAllBytes(path));

                foreach (List<string[]> r in new[] { read, parallel })
                {
                    // Both path readers skip the empty line, so three rows remain in the original
                    // order.
                    Assert.AreEqual(3, r.Count);
                    CollectionAssert.AreEqual(rows[0], r[0]);
                    CollectionAssert.AreEqual(rows[2], r[1]);
                    CollectionAssert.AreEqual(rows[3], r[2]);
                }
                // The byte-array reader keeps the empty line as a row with one empty field, giving
                // four rows.
                Assert.AreEqual(4, fromBytes.Count);
                CollectionAssert.AreEqual(new[] { "" }, fromBytes[1]);
                CollectionAssert.AreEqual(rows[3], fromBytes[3]);
            }
            finally
            {
                // The finally block removes the file even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
