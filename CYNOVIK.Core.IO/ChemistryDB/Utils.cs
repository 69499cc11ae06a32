/*
 * Loads reagents from the MolTable table of a Jet OLE DB database, turning each CDX structure blob
 * into SDF bytes with OpenBabel through temporary files, and tidies spreadsheet rows before
 * collapsing multi-row headers into one header row. SaveColumns writes the table's column
 * positions and names as constant declarations, using the same FieldIndex naming pattern that
 * ReadChemDb reads from CbfDbInfo. The spreadsheet helpers change their lists of string arrays in
 * place. A header ends at the first row that holds an EVROTEC code. The second namespace holds
 * plain data classes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CYNOVIK.Core.IO.Database;
using OpenBabel;

namespace CYNOVIK.Core.IO.ChemistryDB
{
    public class Utils
    {
        /// <summary>
        /// Writes to columns.log in the working directory all index constants, then a blank line,
        /// then all name constants. Spaces become underscores, so a column "Melting Point" at
        /// position 5 gives Melting_PointFieldIndex = 5. Every exception is swallowed, so a failure
        /// leaves no log and raises no error.
        /// </summary>
        public static void SaveColumns(string filename)
        {
            OleDbConnection connection1 = null;
            OleDbDataReader reader1 = null;


            try
            {
                connection1 = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + filename);

                connection1.Open();
                OleDbCommand command1 = new OleDbCommand("Select * FROM MolTable", connection1);
                reader1 = command1.ExecuteReader();
                List<string> intColNames = new System.Collections.Generic.List<string>();
                List<string> stringColNames = new System.Collections.Generic.List<string>();
                for (int i = 0; i < reader1.VisibleFieldCount; i++)
                {
                    string colName = reader1.GetName(i);
                    string colUName = colName.Replace(" ", "_");
                    intColNames.Add(string.Format("public const int {0}FieldIndex = {1};", colUName, i));
                    stringColNames.Add(string.Format("public const string {0} = \"{1}\";", colUName, colName));
                }
                intColNames.Add("");
                intColNames.AddRange(stringColNames);
                File.WriteAllLines("columns.log", intColNames.ToArray());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Column positions come from CbfDbInfo constants, so they must match the actual table
        /// layout; otherwise the IsDBNull checks test columns other than the ones read by name.
        /// </summary>
        public static Database.Reagent[] ReadChemDb(string filename)
        {
            List<Database.Reagent> reagents1 = new List<Database.Reagent>();
            OleDbConnection connection1 = null;
            OleDbDataReader reader1 = null;
            connection1 = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + filename);            
            connection1.Open();
            OleDbCommand command1 = new OleDbCommand("Select * FROM MolTable", connection1);
            reader1 = command1.ExecuteReader();

            while (reader1.Read())
            {
                // Rows with a null at ordinal 2 produce no Reagent.
                if (!reader1.IsDBNull(2))
                {
                    Database.Reagent ag1 = new Database.Reagent();
                    ag1.EVROTECCode = (string)reader1["B01_IPKcode"];
                    ag1.Name = ((string)reader1["B01_compound_name"]).Trim();
                    // The "M_P_" column wins over "Melting Point"; when both are null,
                    // MeltingPoint keeps its default.
                    if (!reader1.IsDBNull(CbfDbInfo.M_P_FieldIndex))
                    {
                        ag1.MeltingPoint = (string)reader1["M_P_"];
                    }
                    else if (!reader1.IsDBNull(CbfDbInfo.Melting_PointFieldIndex))
                    {
                        ag1.MeltingPoint = (string)reader1["Melting Point"];
                    }
                    ag1.Scaffold = !reader1.IsDBNull(CbfDbInfo.scaffoldFieldIndex) ? (string)reader1["scaffold"] : "";
                    ag1.Formula = !reader1.IsDBNull(CbfDbInfo.MolfileNameFieldIndex) ? (string)reader1["MolfileName"] : "";

                    // Solubility text is parsed with double.Parse in the current culture. A null
                    // cell gives NaN, and text that does not parse throws, which ends the whole
                    // read.
                    ag1.Solubility21 = !reader1.IsDBNull(CbfDbInfo.solubility_manual_2_1FieldIndex) ? double.Parse((string)reader1["solubility_manual_2_1"]) : Double.NaN;
                    ag1.Solubility40 = !reader1.IsDBNull(CbfDbInfo.solubility_manual_4_0FieldIndex) ? double.Parse((string)reader1["solubility_manual_4_0"]) : Double.NaN;
                    ag1.Solubility74 = !reader1.IsDBNull(CbfDbInfo.solubility_manualFieldIndex) ? double.Parse((string)reader1["solubility_manual"]) : Double.NaN;

                    if (!reader1.IsDBNull(CbfDbInfo.StructureFieldIndex))
                    {
                        byte[] blob = (byte[])reader1["Structure"];
                        object molId = reader1["Mol_ID"];
                        // Without an IPK code the file name falls back to "cmpd" plus Mol_ID, so
                        // Mol_ID 17 gives cmpd17.sdf.
                        object evrotec = reader1.IsDBNull(CbfDbInfo.B01_IPKcodeFieldIndex) ? "cmpd" + molId : reader1["B01_IPKcode"];
                        blob = CdxToSdf((string)evrotec + ".sdf", blob);
                        ag1.Structure = blob;
                    }
                    reagents1.Add(ag1);
                }
            }
            return reagents1.ToArray();
        }

        /// <summary>
        /// Writes the blob to tmp.cdx in the working directory, has OpenBabel convert it from cdx
        /// to sdf into filename, reads those bytes back and deletes both files. Because the
        /// temporary name is fixed, calls must not overlap.
        /// </summary>
        private static byte[] CdxToSdf(string filename, byte[] bytes)
        {
            string tmpCdx = "tmp.cdx";

            File.WriteAllBytes(tmpCdx, bytes);

            OBConversion obConversion = new OBConversion();
            obConversion.SetInAndOutFormats("cdx", "sdf");
            OBMol mol = new OBMol();

            obConversion.ReadFile(mol, tmpCdx);

            obConversion.WriteFile(mol, filename);
            byte[] sdf_bytes = File.ReadAllBytes(filename);

            File.Delete(tmpCdx);
            File.Delete(filename);

            return sdf_bytes;
        }

        /// <summary>
        /// Each cell is trimmed. Empty, "&gt;" or "&lt;" cells become "", and a leading comparison
        /// sign is dropped, so "&gt; 100" becomes "100". Line breaks become spaces, and the micro,
        /// middle-dot, registered and plus-minus signs get ASCII forms.
        /// </summary>
        public static void RepairBioExcelInplace(List<string[]> lines, bool headerToCsv = false)
        {
            int MAX_WIDTH = 0;
            string molPattern = @"\b>\s\d*|\b>\d*|\b<\s\d*|\b<\d*";
            Regex regex = new Regex(molPattern);

            foreach (string[] line in lines)
            {
                for (int i = 0; i < line.Length; i++)
                {
                    string cell = line[i].Trim();
                
                    if (cell == ">" || cell == "<" || cell == "")
                    {
                        line[i] = "";
                    }
                    else
                    {
                        if (cell[0] == '>' || cell[0] == '<')
                        {
                            cell = cell.Substring(1).Trim();
                        }

                        line[i] = cell.Replace("\n", " ");
                        line[i] = line[i].Replace("µ", "u");
                        line[i] = line[i].Replace("μ", "u");
                        line[i] = line[i].Replace("·", "-");
                        line[i] = line[i].Replace("®", "(R)");
                        line[i] = line[i].Replace("±","+/-");

                        // MAX_WIDTH ends as the highest column index holding text in any row, or 0
                        // when there is none.
                        MAX_WIDTH = i > MAX_WIDTH ? i : MAX_WIDTH;
                    }
                }
            }

            // Rows are cut only when the first row is wider than that. For example, rows of 6
            // cells with text no further right than index 3 become 4 cells. Every row must then
            // have at least MAX_WIDTH + 1 cells.
            if (lines.Count > 0 && lines[0].Length > MAX_WIDTH)
                for (int j = 0; j < lines.Count; j++)
                {
                    string[] tmp = new string[MAX_WIDTH + 1];
                    Array.Copy(lines[j], tmp, MAX_WIDTH + 1);
                    lines[j] = tmp;
                }
                
        }

        public static void ConvertHeadersToCsvInplace(List<List<string[]>> sheets, string filename)
        {
            if (sheets == null || sheets.Count == 0)
                return;            

            for (int i = 0; i<sheets.Count;i++)   
            {
                ConvertHeaderToCsvInplace(sheets[i]);
            }
        }
        
        
        private enum ExcelReportType
        {
            TCruzi,
            PK14_51,
            CYP,
            PS,
            QimTB,
            MetabolicStabilityTbHcv
        }

        /// <summary>
        /// Returns false for null or empty input, or when the first sheet starts with the PK14-51
        /// title cell, and true otherwise.
        /// </summary>
        public static bool CanConvertToCsv(List<List<string[]>> sheets, string filename)
        {
            if (sheets == null || sheets.Count == 0)
                return false;

            List<string[]> sheet = sheets[0];

            if(sheet[0][0] =="Pharmacokinetics study PK14-51")
            {
                return false;
            }
                

            return true;
        }

        /// <summary>
        /// Example: header rows ["Compound","IC50",""] and ["","uM","nM"] above an EVROTEC row fill
        /// to ["Compound","IC50","IC50"]. They then join to "Compound", "IC50_uM" and "IC50_nM",
        /// and the second header row is removed. Without any EVROTEC row nothing changes.
        /// </summary>
        public static void ConvertHeaderToCsvInplace(List<string[]> lines)
        {
            List<int> datarows = GetCompoundDataRowsIndices(lines);

            if (datarows.Count == 0)
                return;

            int lastheaderrow = datarows[0];
            
            // An empty header cell copies its left neighbour, which spreads merged-cell text
            // across its span; the first cell of a row is never filled.
            for (int i =  0;i<lastheaderrow; i++)
            {
                string[] row = lines[i];

                for (int j =  1;j<row.Length; j++)
                {
                    if (row[j] == "")
                        row[j] = row[j - 1];
                }
            }

            string[] headers = lines[0];

            for (int i = 0; i < headers.Length; i++)
            {
                string colhead = headers[i].Length > 0 ? headers[i] : "";

                for (int j = 1; j < lastheaderrow; j++)
                {
                    string colheader = lines[j][i];

                    if (colhead.Length > 0)
                        colhead += colheader.Length > 0 ? "_" + colheader : "";
                    else
                        colhead += colheader.Length > 0 ? colheader : "";
                }

                if (colhead.Length > 0 && colhead[colhead.Length - 1] == '_')
                    colhead = colhead.Remove(colhead.Length - 1);

                headers[i] = colhead;
            }

            

            // Removal runs from the bottom up so the lower indices stay valid. Row 0 stays as the
            // combined header, and each header row must be at least as wide as row 0.
            for (int i = lastheaderrow - 1; i > 0; i--)
                lines.RemoveAt(i);                
        }

        /// <summary>
        /// A row is listed once per matching cell, so it can appear more than once;
        /// ConvertHeaderToCsvInplace uses only the first entry.
        /// </summary>
        public static List<int> GetCompoundDataRowsIndices(List<string[]> lines)
        {
            List<int> indices = new List<int>();
            string molPattern = @"\bEVROTEC\d{3,8}";
            Regex regex = new Regex(molPattern);

            for (int i =  0;i<lines.Count; i++)
            {
                foreach(string cell in lines[i])
                {                    
                    if(regex.IsMatch(cell))
                    {
                        indices.Add(i);
                    }
                }
            }

            return indices;
        }
    }    
}

namespace CYNOVIK.Core.IO.Database
{
    public class Batch
    {
        public int Id { get; set; }
        public string MCCode { get; set; }
        public string BatchId { get; set; }
        public string BatchIdSTP { get; set; }
        public double Quantity { get; set; }
        public DateTime ReceivedDate { get; set; }
        public string Comments { get; set; }
        public string Researcher { get; set; }
        public string NoteNumber { get; set; }
        public string Name { get; set; }

        public virtual DMPKProperty DMPKProperty { get; set; }
        public virtual List<BatchExtraProperty> ExtraProps { get; set; }
    }

    public class BatchExtraProperty
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double Value { get; set; }
    }

    public class CellSegments
    {
        public Guid Id { get; set; }

        public byte[] NucleiIndices { get; set; }
        public byte[] EntireCellIndices { get; set; }

        /// <summary>
        /// Each new instance gets a fresh random Guid as its Id.
        /// </summary>
        public CellSegments()
        {
            this.Id = Guid.NewGuid();
        }

        public virtual List<SegmentLabelSet> CellLabels
        { get; set; }

        public virtual List<SegmentLabelSet> NucleiLabels
        { get; set; }
    }

    public class CellularModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
