/*
 * Writes a two-sheet and a one-sheet workbook to a temporary folder and reads them back, checking
 * sheet order and the handling of empty rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYNOVIK.Core.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests.Cynovik
{
    [TestClass]
    public class ExcelFileReaderTests
    {
        [TestMethod]
        public void SheetsAreWrittenAndReadBack()
        {
            List<string[]> browser = new List<string[]> { new[] { "Plate", "Barcode" }, new[] { "P1", "BC-7" } };
            // The second row has only empty cells, which the readers drop unless told otherwise.
            List<string[]> layout = new List<string[]>
            {
                new[] { "Plate", "Well", "Row", "Col" },
                new[] { "", "", "", "" },
                new[] { "P1", "A1", "1", "1" },
                new[] { "P1", "B12", "2", "12" }
            };
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                string two = Path.Combine(dir, "two.xlsx"), one = Path.Combine(dir, "one.xlsx");
                // The list order sets the sheet order, so browser becomes sheet 0 and layout sheet
                // 1.
                ExcelFileReader.WriteExcelSheets(two, new List<List<string[]>> { browser, layout });
                ExcelFileReader.WriteExcelSheet(one, layout);

                // Sheet indices are zero-based.
                List<string[]> first = ExcelFileReader.ReadExcelSheet(two, 0);
                List<string[]> second = ExcelFileReader.ReadExcelSheet(two, 1);
                // Passing false keeps the empty row, so all four rows return unchanged.
                List<string[]> withEmpty = ExcelFileReader.ReadExcelSheet(one, 0, false);

                Assert.AreEqual(2, first.Count);
                CollectionAssert.AreEqual(browser[1], first[1]);
                // With the default, the empty row is dropped, so layout's last row lands at index
                // 2.
                Assert.AreEqual(3, second.Count);
                CollectionAssert.AreEqual(layout[0], second[0]);
                CollectionAssert.AreEqual(layout[3], second[2]);
                Assert.AreEqual(4, withEmpty.Count);
                for (int r = 0; r < 4; r++)
                    CollectionAssert.AreEqual(layout[r], withEmpty[r]);
            }
            finally
            {
                // The recursive delete removes both workbooks with the folder.
                Directory.Delete(dir, true);
            }
        }
    }
}
