/*
 * Checks the repair and CSV-header conversion of a small biology sheet, and that a sheet without
 * compound data is refused.
 */
using System.Collections.Generic;
using CYNOVIK.Core.IO.ChemistryDB;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests.Cynovik
{
    [TestClass]
    public class ChemistryUtilsTests
    {
        [TestMethod]
        public void BioSheetIsRepairedAndGetsOneCsvHeader()
        {
            // The header spans two rows, the last columns are blank, and the cells hold comparison
            // signs, a micro sign, a plus-minus sign, a middle dot, a registered sign and a
            // newline.
            List<string[]> sheet = new List<string[]>
            {
                new[] { "Compound", "IC50 (µM)", "Selectivity", "", " " },
                new[] { "", "mean", "± SD", "", "" },
                new[] { "EVROTEC00123", "> 25", "3·5", ">", "" },
                new[] { "EVROTEC00456", "<0.1", "Drug®\nX", "", "" }
            };
            List<List<string[]>> sheets = new List<List<string[]>> { sheet };

            Utils.RepairBioExcelInplace(sheet);
            Assert.IsTrue(Utils.CanConvertToCsv(sheets, "bio.xlsx"));
            // Data rows are found at indices 2 and 3, below the two header rows.
            CollectionAssert.AreEqual(new List<int> { 2, 3 }, Utils.GetCompoundDataRowsIndices(sheet));
            // The two header rows merge into one, joined by "_", and blank columns go, which
            // leaves 3 rows.
            Utils.ConvertHeadersToCsvInplace(sheets, "bio.xlsx");

            Assert.AreEqual(3, sheet.Count);
            CollectionAssert.AreEqual(new[] { "Compound", "IC50 (uM)_mean", "Selectivity_+/- SD" }, sheet[0]);
            CollectionAssert.AreEqual(new[] { "EVROTEC00123", "25", "3-5" }, sheet[1]);
            // The registered sign becomes "(R)" and the newline a space, as the µ to u and ± to
            // +/- in the header show for other symbols.
            CollectionAssert.AreEqual(new[] { "EVROTEC00456", "0.1", "Drug(R) X" }, sheet[2]);
            // A sheet holding only a title cell cannot be converted.
            Assert.IsFalse(Utils.CanConvertToCsv(new List<List<string[]>> { new List<string[]> { new[] { "Pharmacokinetics study PK14-51" } } }, "pk.xlsx"));
        }
    }
}
