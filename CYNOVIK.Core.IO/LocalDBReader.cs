/*
 * Loads a plate from a local XML settings file and a folder of image files beside it. LoadPlate
 * works out the image folder from the settings file path. It then calls loadPlateSettings, which
 * collects the grid size, band count, resolutions and sampled well coordinates into a
 * PlateSettings object, and builds the Plate from those values. For every sampled coordinate it
 * lists the matching image files and turns each file into one WellSample whose bands all refer to
 * that same file. The shared static Image2D.Loader is set only after a plate has been built, and
 * only if nothing assigned it earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CYNOVIK.Core;
using System.Xml;
using System.Drawing;

namespace CYNOVIK.Core.IO
{
    public class LocalDBReader : PlatformReader
    {
        /// <summary>
        /// Holds the values read from the settings XML. ZStackDepth and TimeStackDepth are never
        /// set by loadPlateSettings, so they stay 1 and each WellSample gets a single plane and a
        /// single timepoint.
        /// </summary>
        protected class PlateSettings 
        {
            public Int32 Rows;
            public Int32 Columns;
            public string Name;
            public string GID;
            public string LastWriteTime;
            public Int32 BandsCount;
            public double Magnification;
            public string Barcode;
            public Int32 WellSamplesCount;
            /// <summary>
            /// Well positions as 1-based X (column) and Y (row) pairs, kept free of duplicates by
            /// loadPlateSettings.
            /// </summary>
            public List<Point> WellSampleCoords = new List<Point>();
            public List<string> Dyes = new List<string>();
            public double ResolutionX;
            public double ResolutionY;
            public double ResolutionZ;
            public double ResolutionT; 
            public int ZStackDepth = 1;
            public int TimeStackDepth = 1;
        }

        public override Plate LoadPlate(PlateLocationInfo argInfo)
        {
            // Any other PlateLocationInfo subtype, or null, makes this return null rather than
            // throw.
            LocalPlateLocationInfo info = argInfo as LocalPlateLocationInfo;
            if (info == null) return null;
            string filepath = info.Filename;
            string plateName = Path.GetFileNameWithoutExtension(filepath);
            // Images sit in a folder named after the settings file: for C:\data\P7.xml the folder
            // is C:\data\P7.
            string imagesPath = Path.Combine(Path.GetDirectoryName(filepath), plateName);
            PlateSettings plateSettings = loadPlateSettings(filepath);

            Plate plate = new Plate(plateSettings.Rows, plateSettings.Columns, plateSettings.Name);
            plate.ResolutionX = plateSettings.ResolutionX;
            plate.ResolutionY = plateSettings.ResolutionY;
            plate.ResolutionZ = plateSettings.ResolutionZ;
            plate.ResolutionT = plateSettings.ResolutionT;

            foreach (Point wellSample in plateSettings.WellSampleCoords)
            {
                // Coordinates in the XML are 1-based while the plate indexer is 0-based, so X=3,
                // Y=2 selects plate[1, 2] and searches for files matching Y2X3*.
                int row = wellSample.Y - 1;
                int col = wellSample.X - 1;
                Well well = plate[row, col];
                string searchImg = String.Format("Y{0}X{1}*", wellSample.Y, wellSample.X);             
                string[] images = Directory.GetFiles(imagesPath, searchImg);
                foreach (string imgpath in images)
                {

                    // Each matching file becomes its own WellSample. Its band i is an Image2D over
                    // that same file, with i passed for both index arguments, at Z = 0 and T = 0.
                    WellSample ws = new WellSample(plateSettings.BandsCount, plateSettings.ZStackDepth, plateSettings.TimeStackDepth);
                    String fileNoEx = Path.GetFileNameWithoutExtension(imgpath);
                    int Z = 0;
                    int T = 0;
                    int index = fileNoEx.IndexOf('P');
                    if (index >= 0) {
                        Int32.Parse(fileNoEx.Substring(index+1, 1));
                    }
                    for (int i = 0; i < plateSettings.BandsCount; i++)
                    {
                        Image2D image = new Image2D(imgpath, i, i, Z, T);
                        ws[i, Z, T] = image;
                    }
                    
                    well.WellSamples.Add(ws);
                }
            }
            // Installs the default image loader only when none has been assigned, so a loader set
            // elsewhere is kept.
            if (Image2D.Loader == null) Image2D.Loader = ImageFileReader.ReadImage2D;
            return plate;
        }

        /// <summary>
        /// Scans the XML node by node, switching on the local name. Because Read runs before the
        /// first match, the root element itself is never inspected. Int32.Parse and Double.Parse
        /// throw on missing or malformed values. For repeated elements the last value wins, except
        /// Experiment and Wavelength, which accumulate.
        /// </summary>
        private PlateSettings loadPlateSettings(string file)
        {
            PlateSettings ret = new PlateSettings();
            XmlTextReader reader = new XmlTextReader(file) { XmlResolver = null };
     
            reader.MoveToContent();
            while (reader.Read())
            {
                switch (reader.LocalName)
                {
                    case "PlateSetting":
                        ret.Name = reader["Name"];
                        ret.Rows = Int32.Parse(reader["YWells"]);
                        ret.Columns = Int32.Parse(reader["XWells"]); 
                        ret.GID = reader["GID"];
                        ret.LastWriteTime = reader["LastWriteTime"];
                        break;
                    case "Wavelengths":
                        ret.BandsCount = Int32.Parse(reader["Value"]);
                        break;
                    case "Magnification":
                        ret.Magnification = Double.Parse(reader["Value"]);
                        break;
                    case "Barcode":
                        ret.Barcode = reader["Value"];
                        break;
                    case "Parts":
                        ret.WellSamplesCount = Int32.Parse(reader["Value"]);
                        break;
                    case "Experiment":
                        // Experiment elements can repeat a position. Point compares by its X and Y
                        // values, so Contains stores each well coordinate only once.
                        Point p = new Point(Int32.Parse(reader["XPosition"].ToString()), Int32.Parse(reader["YPosition"].ToString()));
                        if (!ret.WellSampleCoords.Contains(p))
                            ret.WellSampleCoords.Add(p);
                        break;
                    case "Wavelength":
                        ret.Dyes.Add(reader["Value"]); 
                        break;
                    case "XResolution":
                        ret.ResolutionX = Double.Parse(reader["Value"]);
                        break;
                    case "YResolution":
                        ret.ResolutionY = Double.Parse(reader["Value"]);
                        break;
                    case "ZResolution":
                        ret.ResolutionZ = Double.Parse(reader["Value"]);
                        break;
                    case "TResolution":
                        ret.ResolutionT = Double.Parse(reader["Value"]);
                        break;
                    default:
                        break;
                }
            }

            return ret;


        }
    }
}
