/*
 * Builds a Plate of wells, well samples and lazily loaded Image2D entries from Opera .flex image
 * files. The override and the two-argument LoadPlate parse a measurement XML file for Host and
 * Picture entries to collect the .flex files that exist on disk. The array overload then reads
 * plate size, field offsets, plane heights and channel count from XML stored in a property item of
 * the first image, and maps each file name to a well and field. The measurement-file path also
 * sets the plate GID from an MD5 hash of that file's first bytes, and both paths install the
 * default Image2D loader if none is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace CYNOVIK.Core.IO
{
    public class OperaReader : PlatformReader
    {
        public const string READER_NAME = "Opera";

        /// <summary>
        /// Element and attribute names matched by the XML loops below; switch compares LocalName
        /// exactly, so the match is case sensitive.
        /// </summary>
        const string HOST = "Host";
        const string PICTURE = "Picture";
        const string MEAS_STATE = "meas_state";
        const string EVAL_STATE = "eval_state";
        const string NAME = "name";
        const string PATH = "path";
        const string FIELD = "Field";
        const string IMAGE = "Image";
        const string LIGHT_SOURCE_REF = "LightSourceRef";
        const string PLANE = "Plane";
        const string PLATE = "Plate";
        const string BARCODE = "Barcode";
        const string OFFSET_X = "OffsetX";
        const string OFFSET_Y = "OffsetY";
        const string OFFSET_Z = "OffsetZ";
        const string X_SIZE = "XSize";
        const string Y_SIZE = "YSize";
        const string IMAGE_RESOLUTION_X = "ImageResolutionX";
        const string IMAGE_RESOLUTION_Y = "ImageResolutionY";

        const string OPERA_IMAGE_EXTENSION = ".flex";
        /// <summary>
        /// Property item id whose value holds the XML metadata embedded in a .flex image.
        /// </summary>
        const int OPERA_IMAGE_TAG_CODE = 65200;

        public OperaReader()
        {
            this.Name = READER_NAME;
        }

        /// <summary>
        /// Needs at least one path. All plate metadata comes from the first file; the other files
        /// are used only through their numeric names, which encode row, column and field.
        /// </summary>
        public static Plate LoadPlate(string[] operaImagePaths)
        {
            int rows = 0;
            int columns = 0;
            string plateName = null;
            int bandsCount = 0;
            double resolutionX = 0;
            double resolutionY = 0;
            List<Tuple<double, double>> wellSampleOffsetXYs = new List<Tuple<double, double>>();
            List<double> offsetZs = new List<double>();

            FileStream fstream = File.OpenRead(operaImagePaths[0]);
            System.Drawing.Image img = System.Drawing.Image.FromStream(fstream, false, false);
            PropertyItem pi = img.GetPropertyItem(OPERA_IMAGE_TAG_CODE);
            // XmlResolver is null, so no external DTD or entity is fetched while parsing the
            // embedded XML.
            using (XmlTextReader reader = new XmlTextReader(new MemoryStream(pi.Value)) { XmlResolver = null })
            {
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    // End elements are skipped so a closing tag like </Field> does not trigger its
                    // case again. After a case has read child text, the Read below moves on from
                    // wherever that left the cursor.
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.LocalName)
                        {
                            // Each Field adds one (X, Y) offset, and its position in the list
                            // becomes the well sample index used below.
                            case FIELD:
                                reader.ReadToFollowing(OFFSET_X);
                                double x = XmlConvert.ToDouble(reader.ReadString());
                                reader.ReadToNextSibling(OFFSET_Y);
                                double y = XmlConvert.ToDouble(reader.ReadString());
                                wellSampleOffsetXYs.Add(new Tuple<double, double>(x, y));
                                break;
                            // One Z offset per Plane; the count sets the stack depth of every
                            // WellSample.
                            case PLANE:
                                reader.ReadToFollowing(OFFSET_Z);
                                double z = XmlConvert.ToDouble(reader.ReadString());
                                offsetZs.Add(z);
                                break;
                            // XSize is taken as the column count, YSize as the row count and
                            // Barcode as the plate name; the three must follow as siblings in this
                            // order.
                            case PLATE:
                                reader.ReadToFollowing(X_SIZE);
                                columns = int.Parse(reader.ReadString());
                                reader.ReadToNextSibling(Y_SIZE);
                                rows = int.Parse(reader.ReadString());
                                reader.ReadToNextSibling(BARCODE);
                                plateName = reader.ReadString();
                                break;
                            case IMAGE:
                                reader.ReadToFollowing(IMAGE_RESOLUTION_X);
                                resolutionX = XmlConvert.ToDouble(reader.ReadString());
                                reader.ReadToNextSibling(IMAGE_RESOLUTION_Y);
                                resolutionY = XmlConvert.ToDouble(reader.ReadString());
                                break;
                            // Each LightSourceRef counts as one channel (band), wherever it
                            // appears in the XML.
                            case LIGHT_SOURCE_REF:
                                bandsCount++;
                                break;
                        }
                    }
                    reader.Read();
                }
            }

            Plate plate = new Plate(rows, columns, plateName) {ResolutionX = resolutionX, ResolutionY = resolutionY};
            // Z spacing is the gap between the first two plane offsets, e.g. 0.5 and 2.5 give 2.0;
            // with fewer than two planes ResolutionZ keeps its default.
            if (offsetZs.Count > 1) plate.ResolutionZ = offsetZs[1] - offsetZs[0];
            
            var imgPathDict = new Dictionary<string, string>();
            // Keyed by file name without extension, so two paths with the same name keep only the
            // later one; sorting puts the lowest name first.
            foreach (string path in operaImagePaths) imgPathDict[Path.GetFileNameWithoutExtension(path)] = path;
            var imgNames = imgPathDict.Keys.ToList();
            imgNames.Sort();

            // If the first sorted name ends in '0', each file is treated as holding every field of
            // its well in sequence; otherwise each file holds one field, numbered by the name's
            // last three digits.
            bool isVerticalImageSequence = '0' == imgNames[0].Last();
            foreach (string imgname in imgNames)
            {
                // Name "002003004" parses to 2003004, giving row 2 - 1 = 1, column 3004 / 1000 - 1
                // = 2 and field 4 - 1 = 3. int.Parse throws on a non-numeric name.
                int plateRow = int.Parse(imgname) / 1000000 - 1;
                int plateCol = int.Parse(imgname) % 1000000 / 1000 - 1;
                // The WellSamples array is sized to the field count only the first time a well is
                // seen, so later files for the same well fill other slots of that array.
                if (plate[plateRow, plateCol].IsEmpty) plate[plateRow, plateCol].WellSamples = new WellSample[wellSampleOffsetXYs.Count];
                plate[plateRow, plateCol].IsEmpty = false;
                int wellSampleCount = isVerticalImageSequence ? wellSampleOffsetXYs.Count : 1;
                int beginWellSampleId = isVerticalImageSequence ? 0 : int.Parse(imgname) % 1000 - 1;
                for (int i = 0; i < wellSampleCount; i++)
                {
                    WellSample ws = new WellSample(bandsCount, offsetZs.Count, 1) {
                        PositionX = wellSampleOffsetXYs[beginWellSampleId].Item1, 
                        PositionY = wellSampleOffsetXYs[beginWellSampleId].Item2
                    };
                    // Frame index inside the file: channels vary fastest, then planes, then
                    // fields. With 2 channels and 3 planes, field 1 starts at 6 and its plane 2,
                    // channel 1 is frame 6 + 2*2 + 1 = 11.
                    int? imageid = i * bandsCount * offsetZs.Count;
                    // A single timepoint, matching the time dimension of 1 given to the
                    // WellSample.
                    for (int t = 0; t < 1; t++)
                    {
                        for (int z = 0; z < offsetZs.Count; z++)
                        {
                            for (int c = 0; c < bandsCount; c++)
                            {
                                ws[c, z, t] = new Image2D(imgPathDict[imgname], imageid, c, z, t);
                                imageid++;
                            }
                        }
                    }
                    plate[plateRow, plateCol].WellSamples[beginWellSampleId] = ws;
                    beginWellSampleId++;
                }
            }
            // A loader installed earlier is kept; only a null one is replaced by the file-based
            // reader.
            if (Image2D.Loader == null) Image2D.Loader = ImageFileReader.ReadImage2D;
            return plate;
        }

        /// <summary>
        /// Walks the measurement XML in document order. A Host element selects the image directory
        /// for the Picture elements that follow it, until the next accepted Host.
        /// </summary>
        public static Plate LoadPlate(string meaFilePath, List<string> imageHostDirectoryPaths)
        {
            Hashtable ht = new Hashtable();
            ht.Add("LasWriteTime", File.GetLastWriteTimeUtc(meaFilePath));
            string hostDirectoryRoot = "";
            List<string> imagePaths = new List<string>();
            using (XmlReader reader = new XmlTextReader(meaFilePath) { XmlResolver = null })
            {
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    switch (reader.LocalName)
                    {
                        case HOST:
                            string hostName = reader[NAME];
                            // Only names starting with "CIA-" and a digit 1 to 9 change the root;
                            // other hosts leave the previous root in place. Pictures before any
                            // accepted Host get an empty root, so their path starts with a
                            // backslash.
                            if (string.IsNullOrEmpty(hostName) || !Regex.IsMatch(hostName, "^CIA-[1-9]")) break;
                            // The last character's digit picks the directory, e.g. "CIA-3" uses
                            // imageHostDirectoryPaths[2]; the list needs at least that many
                            // entries.
                            hostDirectoryRoot = imageHostDirectoryPaths[(int)(Char.GetNumericValue(hostName.Last()) - 1)];
                            break;
                        case PICTURE:
                            // Pictures whose file is not on disk are left out of the plate.
                            string imagePath = hostDirectoryRoot + "\\" + reader[PATH] + OPERA_IMAGE_EXTENSION;
                            if (File.Exists(imagePath)) 
                                imagePaths.Add(imagePath);
                            // Pictures not marked "+" for both states are still kept when the file
                            // exists; those with meas_state "-" are also reported on the console.
                            if (!(reader[MEAS_STATE] == "+" && reader[EVAL_STATE] == "+"))
                            {
                                if (reader[MEAS_STATE] == "-") Console.WriteLine("OperaPlateReader: adding erroneous image: " + reader[PATH]);
                            }
                            break;
                        
                    }
                    reader.Read();
                }
            }
            // If no picture file was found, the array is empty and the array overload throws when
            // it reads element 0.
            Plate plate = LoadPlate(imagePaths.ToArray());
            plate.GID = _getOperaIM3PlateGID(meaFilePath);
            return plate;
        }

        /// <summary>
        /// Hashes a fixed 65536-byte buffer filled from the start of the file; bytes Read does not
        /// fill stay zero. Files that share their first 64 KiB therefore get the same id. The
        /// result is the 16-byte MD5 as 47 characters of hyphen-separated hex pairs.
        /// </summary>
        private static string _getOperaIM3PlateGID(string path)
        {
            MD5 md5Hash = new MD5CryptoServiceProvider();
            using (Stream fsIn = File.OpenRead(path))
            {
                byte[] bytes = new byte[65536];
                fsIn.Read(bytes, 0, 65536);
                byte[] hash = md5Hash.ComputeHash(bytes);
                return BitConverter.ToString(hash);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the info is of another reader's type.
        /// </summary>
        public override Plate LoadPlate(PlateLocationInfo info)
        {
            OperaPlateLocationInfo operaInfo = info as OperaPlateLocationInfo;
            if (operaInfo == null) return null;
            return LoadPlate(operaInfo.MeaFilePath, operaInfo.ImageHostDirectoryPaths);
        }
    }
}
