/*
 * Builds a Plate of wells, field samples and lazily loaded Image2D entries from Operetta data,
 * either from a set of image files or from a measurement database plus metadata and image
 * directories. Plate layout, channel names, field offsets, plane heights, timepoint count and
 * pixel sizes come from XML: for the file overload this XML sits in a property item of the first
 * image, and for the database overload it is the metadata file named by the database. Each image
 * is then placed by well, field, channel, plane and timepoint, using indices from its own embedded
 * XML or from the database image table. The override always goes through the database overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Text;
using CYNOVIK.Core;
using System.Data.SqlClient;

namespace CYNOVIK.Core.IO
{
    public class OperettaReader : PlatformReader
    {
        public const string READER_NAME = "Operetta";
        /// <summary>
        /// Property item id holding each image's XML metadata. It is read once for plate-level data
        /// and once more per image for that image's indices.
        /// </summary>
        const int OPERETTA_IMAGE_TAG_CODE = 65500;
        public OperettaReader()
        {
            this.Name = READER_NAME;
        }

        /// <summary>
        /// Needs at least one path. Plate-level metadata comes from the first image only, while
        /// each image's own tag gives its position.
        /// </summary>
        public static Plate LoadPlate(string[] operettaImagePaths)
        {
            int rows = 0;
            int columns = 0;
            int bandsCount = 0;
            int sizeX = 0;
            int sizeY = 0;
            string plateName = null;
            double resolutionX = 0;
            double resolutionY = 0;
            List<string> dyes = new List<string>();
            List<Tuple<double, double>> wellSampleOffsetXYs = new List<Tuple<double, double>>();
            List<double> offsetZs = new List<double>();
            int repetitions = 0;

            FileStream fstream = File.OpenRead(operettaImagePaths[0]);
            System.Drawing.Image img = System.Drawing.Image.FromStream(fstream, false, false);
            PropertyItem pi = img.GetPropertyItem(OPERETTA_IMAGE_TAG_CODE);
            // XmlResolver is null, so no external entity or DTD is fetched.
            using (XmlTextReader reader = new XmlTextReader(new MemoryStream(pi.Value)) { XmlResolver = null })
            {
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    // Closing tags are skipped so they do not trigger a case a second time.
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.LocalName)
                        {
                            // MeasurementID becomes both the plate name and its GID below.
                            case "MeasurementID":
                                plateName = reader.ReadString();
                                break;
                            // Row and column counts are spans between the plate type's start and
                            // end, e.g. StartCol 1 and EndCol 24 give 24 columns. The four
                            // elements must follow as siblings in this order.
                            case "PlateType":
                                reader.ReadToFollowing("StartCol");
                                sizeX = int.Parse(reader.ReadString());
                                reader.ReadToNextSibling("StartRow");
                                sizeY = int.Parse(reader.ReadString());
                                reader.ReadToNextSibling("EndCol");
                                columns = int.Parse(reader.ReadString()) - sizeX + 1;
                                reader.ReadToNextSibling("EndRow");
                                rows = int.Parse(reader.ReadString()) - sizeY + 1;
                                break;
                            // One dye per Channel, named by its first Name descendant; the count
                            // sets the channel dimension of each WellSample.
                            case "Channel":
                                reader.ReadToDescendant("Name");
                                dyes.Add(reader.ReadString());
                                break;
                            case "Field":
                                reader.ReadToDescendant("X");
                                double x = XmlConvert.ToDouble(reader.ReadString());
                                reader.ReadToNextSibling("Y");
                                double y = XmlConvert.ToDouble(reader.ReadString());
                                wellSampleOffsetXYs.Add(new Tuple<double, double>(x, y));
                                break;
                            case "Plane":
                                reader.ReadToDescendant("Z");
                                double z = XmlConvert.ToDouble(reader.ReadString());
                                offsetZs.Add(z);
                                break;
                            // NoOfSequences inside the SlowKinetic definition becomes the
                            // timepoint count; without that element, repetitions stays 0.
                            case "SlowKinetic":
                                reader.ReadToDescendant("Definition");
                                reader.ReadToDescendant("NoOfSequences");
                                repetitions = int.Parse(reader.ReadString());
                                break;
                            // Camera pixel sizes become the plate's X and Y resolution.
                            case "Camera":
                                reader.ReadToDescendant("PixelSizeX");
                                resolutionX = XmlConvert.ToDouble(reader.ReadString());
                                reader.ReadToNextSibling("PixelSizeY");
                                resolutionY = XmlConvert.ToDouble(reader.ReadString());
                                break;
                        }

                    }
                    reader.Read();
                }
            }

            // If the XML has no MeasurementID, both name and GID stay null.
            Plate plate = new Plate(rows, columns, plateName){ResolutionX = resolutionX, ResolutionY = resolutionY, GID = plateName};
            // Z spacing is the gap between the first two plane offsets; with one plane ResolutionZ
            // keeps its default.
            if (offsetZs.Count > 1) plate.ResolutionZ = offsetZs[1] - offsetZs[0];

            // Each file is opened again to read its own indices, which are 1-based in the tag and
            // shifted to 0-based here. Row 3, column 5, field 2 land in plate[2, 4] at sample slot
            // 1.
            foreach (string imagePath in operettaImagePaths)
            {
                Hashtable indexTable = ReadOperettaImageTag(imagePath);
                int row = (int)indexTable["Row"]-1;
                int column = (int)indexTable["Column"]-1;
                int wellSamplePositionIndex = (int)indexTable["FieldID"]-1;
                int stackDepthIndex = (int)indexTable["PlaneID"]-1;
                int timepointIndex = (int)indexTable["SlowKineticID"]-1;
                int dyeIndex = (int)indexTable["RecordID"]-1;
                // A well sized for the field count is created only while the slot is empty. A
                // field's WellSample is created only when its slot is null, so later images of the
                // same field add to the existing sample.
                if (plate[row, column].IsEmpty) plate[row, column] = new Well(row, column, wellSampleOffsetXYs.Count);
                var well = plate[row, column];
                if (well.IsEmpty==false && well.WellSamples[wellSamplePositionIndex]==null)
                    well.WellSamples[wellSamplePositionIndex] = new WellSample(dyes.Count, offsetZs.Count, repetitions) 
                        {PositionX=wellSampleOffsetXYs[wellSamplePositionIndex].Item1, PositionY=wellSampleOffsetXYs[wellSamplePositionIndex].Item2};
                // The image id is null because each file holds one image. RecordID gives the
                // channel index and SlowKineticID the timepoint.
                if (well.IsEmpty == false )
                    well.WellSamples[wellSamplePositionIndex][dyeIndex, stackDepthIndex, timepointIndex] 
                        = new Image2D(imagePath, null, dyeIndex, stackDepthIndex, timepointIndex);
            }
            // A loader installed earlier is kept; only a null one is replaced.
            if (Image2D.Loader == null) Image2D.Loader = ImageFileReader.ReadImage2D;
            return plate;
        }

        /// <summary>
        /// Reads only the first Image element of the embedded XML, because the loop breaks after
        /// one pass. Its children must follow as siblings in the order read, and Col is stored
        /// under the key "Column". Values are boxed ints, which is why callers cast with (int).
        /// </summary>
        private static Hashtable ReadOperettaImageTag(string filepath)
        {
            Hashtable retTable = new Hashtable();
            using (FileStream fstream = File.OpenRead(filepath))
            {
                System.Drawing.Image img = System.Drawing.Image.FromStream(fstream, false, false);
                PropertyItem pi = img.GetPropertyItem(OPERETTA_IMAGE_TAG_CODE);
                byte[] b = pi.Value;
                using (XmlTextReader reader = new XmlTextReader(new MemoryStream(b)) { XmlResolver = null })
                {
                    reader.MoveToContent();
                    while (!reader.EOF)
                    {
                        // Moves to the first Image element; its Row child is read next.
                        reader.ReadToFollowing("Image");
                        reader.ReadToDescendant("Row");
                        retTable.Add("Row", int.Parse(reader.ReadString()));
                        reader.ReadToNextSibling("Col");
                        retTable.Add("Column", int.Parse(reader.ReadString()));
                        reader.ReadToNextSibling("FieldID");
                        retTable.Add("FieldID", int.Parse(reader.ReadString()));
                        reader.ReadToNextSibling("PlaneID");
                        retTable.Add("PlaneID", int.Parse(reader.ReadString()));
                        reader.ReadToNextSibling("FastKineticID");
                        retTable.Add("FastKineticID", int.Parse(reader.ReadString()));
                        reader.ReadToNextSibling("SlowKineticID");
                        retTable.Add("SlowKineticID", int.Parse(reader.ReadString()));
                        reader.ReadToNextSibling("RecordID");
                        retTable.Add("RecordID", int.Parse(reader.ReadString()));
                        reader.ReadToNextSibling("ChannelID");
                        retTable.Add("ChannelID", int.Parse(reader.ReadString()));
                        break;
                    }
                }
            }
            return retTable;
        }

        /// <summary>
        /// Uses two queries and one XML file. The first query finds the measurement's metadata file
        /// and GID, the XML gives plate layout and dimensions, and the second query lists every
        /// image with its indices.
        /// </summary>
        public static Plate LoadPlate(string databaseConnectionString, string operettaMetadataRootDirectory, string operettaImageRootDirectory, int plateid)
        {
            // The catalog name comes from the connection string. Closing brackets are doubled so
            // it stays one bracketed identifier inside the formatted SQL, while the plate id is
            // passed as a parameter.
            string dbName = new SqlConnectionStringBuilder(databaseConnectionString).InitialCatalog;
            string sql = string.Format(@"SELECT [id]
                                ,[b].value as PlateName
                                ,[c].value as Plane
                                ,[d].value as Field
                                ,[e].value as Timepoint
                                ,[name]
                                ,[filename]
                                ,[_date]
                            FROM [{0}].[dbo].[xml_object] A, 
                            [{0}].[dbo].[KW_PLATENAME        ] B,
                            [{0}].[dbo].[KW_PLANES           ] C,
                            [{0}].[dbo].[KW_FIELDS           ] D,
                            [{0}].[dbo].[KW_TIMEPOINTS       ] E
                            where a.id = b.xml_obj_id 
                            and a.id = c.xml_obj_id
                            and a.id = d.xml_obj_id
                            and a.id = e.xml_obj_id
                            and a.id = @plateid", dbName.Replace("]", "]]"));
            Hashtable ht = new System.Collections.Hashtable();
            string file = "";
            using (SqlConnection con = new SqlConnection(databaseConnectionString))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(sql, con);
                cmd.Parameters.AddWithValue("@plateid", plateid);
                SqlDataReader reader = cmd.ExecuteReader();
                // Only the first matching row is used. If none matches, file stays empty and no
                // GID is stored, and both are needed by the XML read and the image query below.
                if (reader.Read())
                {
                    // The GID is the first 36 characters of the stored filename in upper case. It
                    // keys the measurement in the image table and names the image subdirectory.
                    ht.Add("GID", reader["filename"].ToString().Substring(0, 36).ToUpper());
                    DateTime dtime = System.Convert.ToDateTime(reader["_date"].ToString());
                    // For the ODA catalog, the year number of _date and a backslash are appended
                    // to the image root.
                    if (dbName == "ODA")
                        operettaImageRootDirectory += dtime.Year + "\\";
                    int planes = System.Convert.ToInt32(reader["Plane"]);
                    int fields = System.Convert.ToInt32(reader["Field"]);
                    int repetitions = System.Convert.ToInt32(reader["Timepoint"]);
                    // Root and filename are joined directly, so the metadata root must end with a
                    // separator.
                    file = operettaMetadataRootDirectory + reader["filename"];
                }
                reader.Close();
            }

            string plateName = "";
            int rows = 0;
            int columns = 0;
            int sizeX = 0;
            int sizeY = 0;
            double resolutionX = 0;
            double resolutionY = 0;
            List<string> dyes = new List<string>();
            List<Tuple<double, double>> wellSampleOffsetXYs = new List<Tuple<double, double>>();
            List<double> offsetZs = new List<double>();
            int repetitions2 = 0;


            using (XmlReader reader = new XmlTextReader(file) { XmlResolver = null })
            {
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.LocalName)
                        {
                            // Parsing mirrors the file overload, except that the plate name comes
                            // from PlateName and the timepoint count is the number of Repetition
                            // elements.
                            case "PlateName":
                                plateName = reader.ReadString();
                                break;
                            case "PlateType":
                                reader.ReadToFollowing("StartCol");
                                sizeX = int.Parse(reader.ReadString());
                                reader.ReadToNextSibling("StartRow");
                                sizeY = int.Parse(reader.ReadString());
                                reader.ReadToNextSibling("EndCol");
                                columns = int.Parse(reader.ReadString()) - sizeX + 1;
                                reader.ReadToNextSibling("EndRow");
                                rows = int.Parse(reader.ReadString()) - sizeY + 1;
                                break;
                            case "Channel":
                                reader.ReadToDescendant("Name");
                                dyes.Add(reader.ReadString());
                                break;
                            case "Field":
                                reader.ReadToDescendant("X");
                                double x = XmlConvert.ToDouble(reader.ReadString());
                                reader.ReadToNextSibling("Y");
                                double y = XmlConvert.ToDouble(reader.ReadString());
                                wellSampleOffsetXYs.Add(new Tuple<double, double>(x, y));
                                break;
                            case "Plane":
                                reader.ReadToDescendant("Z");
                                double z = XmlConvert.ToDouble(reader.ReadString());
                                offsetZs.Add(z);
                                break;
                            // Each Repetition start tag adds one timepoint; end tags are skipped
                            // above, so a Repetition is not counted twice.
                            case "Repetition":
                                repetitions2++;
                                break;
                            case "Camera":
                                reader.ReadToDescendant("PixelSizeX");
                                resolutionX = XmlConvert.ToDouble(reader.ReadString());
                                reader.ReadToNextSibling("PixelSizeY");
                                resolutionY = XmlConvert.ToDouble(reader.ReadString());
                                break;
                        }

                    }
                    reader.Read();
                }
            }



            // The GID comes from the database row, not the XML; ht["GID"] is null when the first
            // query returned nothing.
            Plate plate = new Plate(rows, columns, plateName) { GID = ht["GID"].ToString(), ResolutionX = resolutionX, ResolutionY = resolutionY };
            if (offsetZs.Count > 1) plate.ResolutionZ = offsetZs[1] - offsetZs[0];

            using (SqlConnection con = new SqlConnection(databaseConnectionString))
            {
                // Images come back grouped by well, then field, plane and kinetics, with record
                // descending. The measurement GID is passed as a parameter.
                string imageSql = string.Format(@"SELECT [row]
                            ,[col]
                            ,[field]
                            ,[plane]
                            ,[fastkinetic]
                            ,[slowkinetic]
                            ,[record]
                            ,[channel]
                            ,[flim]
                            ,[date]
                            ,[absoluteZ]
                            ,[temperature]
                            ,[carbondioxide]
                            ,[flags]
                            ,[filepath_id]
                            ,[filename]
                        FROM [{0}].[dbo].[image]
                        where measurement = @measurement order by row, col, field asc, plane asc, fastkinetic asc, slowkinetic asc, record desc, channel, flim", dbName.Replace("]", "]]"));
                con.Open();
                SqlCommand cmd = new SqlCommand(imageSql, con);
                cmd.Parameters.AddWithValue("@measurement", ht["GID"]);
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Database indices are 1-based: row 2, col 7, field 1 map to plate[1, 6] and
                    // sample 0.
                    int row = (int)reader["row"] - 1;
                    int column = (int)reader["col"] - 1;
                    int field = (int)reader["field"] - 1;
                    // The first image of a well grows its WellSamples list to the field count and
                    // marks the well non-empty. Each new WellSample is sized channels × planes ×
                    // repetitions. Later rows for that well find the count already reached and
                    // skip this loop.
                    while (plate[row, column].WellSamples.Count != wellSampleOffsetXYs.Count)
                    {
                        plate[row, column].IsEmpty = false;
                        plate[row, column].WellSamples.Add(new WellSample(dyes.Count, offsetZs.Count, repetitions2));
                    }

                    for (int j = 0; j < dyes.Count * offsetZs.Count * repetitions2; j++)
                    {
                        int dyeIndex = (int)reader["record"] - 1;
                        // The timepoint index is fastkinetic times slowkinetic minus one, e.g.
                        // fastkinetic 1 and slowkinetic 3 give index 2.
                        int slowkinetic = (int)reader["fastkinetic"] * (int)reader["slowkinetic"] - 1;
                        int plane = (int)reader["plane"] - 1;

                        // The image path is the image root (with the year added for ODA), then the
                        // GID as a subdirectory, then the stored filename.
                        string path = operettaImageRootDirectory + ht["GID"] + "\\" + reader["filename"];
                        plate[row, column].WellSamples[field][dyeIndex, plane, slowkinetic] = new Image2D(path, null, dyeIndex, plane, slowkinetic);
                    }
                }
            }
            // A loader installed earlier is kept; only a null one is replaced by the file-based
            // reader.
            if (Image2D.Loader == null) Image2D.Loader = ImageFileReader.ReadImage2D;
            return plate;
        }

        /// <summary>
        /// Returns null rather than throwing for info of another reader's type. Otherwise it uses
        /// the database overload, never the file-array one.
        /// </summary>
        public override Plate LoadPlate(PlateLocationInfo info)
        {
            OperettaPlateLocationInfo opInfo = info as OperettaPlateLocationInfo;
            if (opInfo == null) return null;
            return LoadPlate(opInfo.DatabaseConnectionString, opInfo.MetadataRootDirectory, opInfo.ImageRootDirectory, opInfo.PlateId);
        }
    }
}
