/*
 * Moves tabular text between Excel workbooks and lists of string arrays by driving Excel through
 * COM interop. Reading opens a workbook, copies one sheet's used range into rows of cell strings,
 * and can drop rows whose cells are all empty. Writing creates a new workbook, fills a rectangle
 * anchored at A1 and sized from the first row's length and the row count, then saves it under the
 * given name. Each public method starts its own Excel instance and calls Quit on it both after
 * normal work and in its catch block before rethrowing. GetRangeEnd turns a column count and a row
 * count into the bottom-right cell address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace CYNOVIK.Core.IO
{
    public class ExcelFileReader
    {
        /// <summary>
        /// sheetIdx is zero-based, while Excel's Sheets collection is one-based.
        /// </summary>
        public static List<string[]> ReadExcelSheet(string filename, int sheetIdx, bool removeEmptyLines = true)
        {
            Excel.Application xlApp = new Excel.Application(); //Excelアプリ用
            List<string[]> lineList = new List<string[]>();
            Excel.Workbook wb = null;

            try
            {
                //ワークブックを開く
                wb = xlApp.Workbooks.Open(filename);
                Excel.Worksheet ws = (Excel.Worksheet)wb.Sheets[sheetIdx + 1]; //シート
                Excel.Range range = ws.UsedRange; //使われている範囲
                // Reading the whole range's Value in one call returns a one-based two-dimensional
                // array, so the loops below run from 1 up to each length inclusive.
                object value = range.Value[Excel.XlRangeValueDataType.xlRangeValueDefault];
                object[,] values = value as object[,];
                if (values == null && value != null)
                {
                    //単一セルの場合は配列にならない
                    values = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                    values[1, 1] = value;
                }

                // A sheet with nothing in it leaves values null, which gives zero rows and an
                // empty result.
                int rows = values == null ? 0 : values.GetLength(0);
                int cols = values == null ? 0 : values.GetLength(1);

                for (int r = 1; r <= rows; r++)
                {
                    List<string> cells = new List<string>();
                    for (int c = 1; c <= cols; c++)
                    {
                        object o = values[r, c];
                        // Blank cells arrive as null and are stored as "" so every row has the
                        // same number of entries.
                        if(o == null)
                        {
                            cells.Add("");
                            continue;
                        }
                        cells.Add(o.ToString());
                    }
                    lineList.Add(cells.ToArray());
                }

                //Workbookオブジェクトを破棄する
                wb.Close(false, filename);
                if (Marshal.IsComObject(wb)) Marshal.ReleaseComObject(wb);
            }
            catch (Exception)
            {
                if (wb != null)
                {
                    wb.Close(false, filename);
                    if (Marshal.IsComObject(wb)) Marshal.ReleaseComObject(wb);
                }
                xlApp.Quit();
                throw;
            }
            xlApp.Quit();

            // A row is removed only when every cell is null or empty; for example {"", ""} is
            // dropped but {"", "0"} is kept.
            if(removeEmptyLines)
            {
                //空の行を削除する。
                lineList.RemoveAll(cell =>
                {
                    foreach (string s in cell)
                    {
                        if (!string.IsNullOrEmpty(s))
                            return false;
                    }
                    return true;
                });
            }

            return lineList;
        }

        public static void WriteExcelSheet(string filename, List<string[]> cells)
        {
            Excel.Application xlApp = new Excel.Application();
            xlApp.SheetsInNewWorkbook = 1;
            Excel.Workbook wb = null;

            try
            {
                wb = xlApp.Workbooks.Add();
                Excel.Worksheet ws = (Excel.Worksheet)wb.Worksheets[1];

                // The width comes from cells[0] alone; for example, 3 rows whose first row has 2
                // entries give the range A1:B3.
                Excel.Range range = ws.Range["A1", GetRangeEnd(cells[0].Length, cells.Count)];

                for (int r = 0; r < range.Rows.Count; r++)
                {
                    for (int c = 0; c < range.Columns.Count; c++)
                    {
                        // Range indexing is one-based while the list is zero-based, hence the +1
                        // offsets.
                        range[r + 1, c + 1] = cells[r][c];
                    }
                }

                wb.SaveAs(filename);
                if (Marshal.IsComObject(wb)) Marshal.ReleaseComObject(wb);
                xlApp.Quit();
            }
            catch (Exception)
            {
                //ファイルを上書きできないときにここに来る
                if (wb != null)
                {
                    wb.Close(false, filename);
                    if (Marshal.IsComObject(wb)) Marshal.ReleaseComObject(wb);
                }
                xlApp.Quit();
                throw;
            }
        }

        public static void WriteExcelSheets(string filename, List<List<string[]>> cells)
        {
            if(cells.Count == 0)
            {
                return;
            }
            Excel.Application xlApp = new Excel.Application();
            // One sheet is created per inner list, so Worksheets[i + 1] exists for every i in the
            // loop.
            xlApp.SheetsInNewWorkbook = cells.Count;
            Excel.Workbook wb = null;

            try
            {
                wb = xlApp.Workbooks.Add();
                for(int i = 0; i < cells.Count; i++)
                {
                    Excel.Worksheet ws = (Excel.Worksheet)wb.Worksheets[i + 1];
                    List<string[]> sheetCells = cells[i];
                    // An empty inner list leaves its sheet blank, but the sheet stays in the saved
                    // workbook.
                    if (sheetCells.Count == 0)
                    {
                        continue;
                    }
                    Excel.Range range = ws.Range["A1", GetRangeEnd(sheetCells[0].Length, sheetCells.Count)];

                    for (int r = 0; r < range.Rows.Count; r++)
                    {
                        for (int c = 0; c < range.Columns.Count; c++)
                        {
                            range[r + 1, c + 1] = sheetCells[r][c];
                        }
                    }
                }

                wb.SaveAs(filename);
                if (Marshal.IsComObject(wb)) Marshal.ReleaseComObject(wb);
                xlApp.SheetsInNewWorkbook = 1;
                xlApp.Quit();
            }
            catch (Exception)
            {
                //ファイルを上書きできないときにここに来る
                if (wb != null)
                {
                    wb.Close(false, filename);
                    if (Marshal.IsComObject(wb)) Marshal.ReleaseComObject(wb);
                }
                xlApp.Quit();
                throw;
            }
        }

        /// <summary>
        /// Builds an A1-style address by turning the one-based column count into one or two letters
        /// and appending the row count. For cols=3, r=0 and c=2 give "C"; for cols=28, r=(27)/26=1
        /// and c=28-26-1=1 give "AB", so rows=5 yields "AB5".
        /// </summary>
        protected static string GetRangeEnd(int cols, int rows)
        {
            int r = (cols - 1) / 26;
            int c = cols - r * 26 - 1;
            string cstr;
            if (r <= 0)
            {
                cstr = "" + (char)(65 + c);
            }
            else
            {
                cstr = ((char)(65 + r - 1)).ToString() + ((char)(65 + c)).ToString();
            }
            return cstr + rows;
        }
    }
}
