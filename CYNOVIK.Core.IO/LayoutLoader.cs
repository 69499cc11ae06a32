/*
 * Fills a Plate's layout in one of two ways: from the database through DatabaseIO, or from the
 * second sheet of an .xlsx workbook. The workbook path checks a nine-column header and builds a
 * default 384-well plate. It then writes each data row's well class, reagent name and
 * concentration into the well given by that row's 1-based row and column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 

namespace CYNOVIK.Core.IO
{
    public class LayoutLoader
    {
        /// <summary>
        /// The given plate is filled in place by DatabaseIO, which is created with the requested
        /// mode.
        /// </summary>
        public static void ReadLayoutFromDatabase(Plate plate, DatabaseIO.Mode mode = DatabaseIO.Mode.Local)
        {
            DatabaseIO dbIO = new DatabaseIO(mode);
            dbIO.LoadPlateLayout(plate);
        }

        public static Plate ReadLayoutXlsxFile(string filename)
        {
            List<string[]> browserList = ExcelFileReader.ReadExcelSheet(filename, 0, true);
            List<string[]> layoutList = ExcelFileReader.ReadExcelSheet(filename, 1, true);

            // Returns null when the layout sheet is missing or empty. A header row with fewer than
            // nine cells instead throws IndexOutOfRangeException in the check below.
            if (layoutList == null || layoutList.Count == 0)
                return null;

            //check layout
            int plateNameIndex = 0;
            int wellNumIndex = 1;
            int rowIndex = 2;
            int colIndex = 3;
            int classIndex = 4;
            int reduIndex = 5;
            int geneIndex = 6;
            int repliIndex = 7;
            int concIndex = 8;
            // Header cells are matched by lower-case substring. Columns 5 and 6 must both contain
            // "name", and columns 7 and 8 must both contain "concentration".
            if (!(layoutList[0][plateNameIndex].ToLower().Contains("plate")
                && layoutList[0][wellNumIndex].ToLower().Contains("well")
                && layoutList[0][rowIndex].ToLower().Contains("row")
                && layoutList[0][colIndex].ToLower().Contains("col")
                && layoutList[0][classIndex].ToLower().Contains("class")
                && layoutList[0][reduIndex].ToLower().Contains("name")
                && layoutList[0][geneIndex].ToLower().Contains("name")
                && layoutList[0][repliIndex].ToLower().Contains("concentration")
                && layoutList[0][concIndex].ToLower().Contains("concentration")))
                return null;

            Plate p = new Plate(Constants.DEFAULT_384PLATE_HEIGHT, Constants.DEFAULT_384PLATE_WIDTH, "Untitled");
            try
            {
                // The plate name comes from column 0 of the first data row. If there is no such
                // row, the name stays "Untitled".
                p.Name = layoutList[1][plateNameIndex];
            }
            catch { }

            for (int i = 1; i < layoutList.Count; i++)
            {
                // A parse failure or an out-of-range well ends only the current row, and the loop
                // goes on to the next one. Values set before the failure stay in the plate, and an
                // empty cell leaves that property at its default.
                try
                {
                    // Sheet rows and columns are 1-based, so row "3" with column "12" addresses
                    // p[2, 11].
                    int r = int.Parse(layoutList[i][rowIndex]) - 1;
                    int c = int.Parse(layoutList[i][colIndex]) - 1;
                    if (!String.IsNullOrEmpty(layoutList[i][classIndex]))
                        p[r, c].Status = WellClasses.GetWellClassByID(int.Parse(layoutList[i][classIndex]));
                    if (!String.IsNullOrEmpty(layoutList[i][reduIndex]))
                        p[r, c].Reagent.Name = layoutList[i][reduIndex];
                    // The concentration is taken from column 7, the first of the two
                    // "concentration" columns.
                    if (!String.IsNullOrEmpty(layoutList[i][repliIndex]))
                        p[r, c].Reagent.Concentration = double.Parse(layoutList[i][repliIndex]);
                }
                catch { }
            }

            return p;
        }
    }
}
