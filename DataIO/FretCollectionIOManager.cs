/*
 * Groups each SDT file with two TIF files whose names carry the same id, then writes those groups
 * to an XML file and reads them back. GetFilenameSets works only on the part of each path after
 * the last backslash (GetFilename), reading the id at the position of the first '#' in the naming
 * pattern. Saving keeps the order of the list it is given. Loading returns the sets sorted by Id
 * in ascending order.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using DataIO;

namespace DataIO
{
    /// <summary>
    /// This class saves filepaths to a certain XML file so you dont need the find sdt/tif files again after restarting the program..
    /// </summary>
    public class FretCollectionIOManager
    {
        public static List<FilenameSet> GetFilenameSets(string[] tiffiles, string[] sdtfiles, string tifpattern, string sdtpattern,int cpfChannel = 0)
        {
            // Each SDT file must have exactly two TIF files, and the patterns must contain the
            // markers. If any of these checks fails, a plain Exception is thrown before any work
            // is done.
            if(!(
                    tiffiles.Length == sdtfiles.Length * 2 &&
                    tifpattern.Contains('#') &&
                    tifpattern.Contains('$') &&
                    sdtpattern.Contains('#')
                 )) throw new Exception("error");

            //List to store each url lists
            List<FilenameSet> filenamesets = new List<FilenameSet>();

            //####_$CFP.tif -> detect the character directly behind the #
            int i = sdtpattern.IndexOf('#');
            // The id starts at the position of the first '#' and ends at the character that
            // follows the '#' run. For "####_x.sdt", i is 0 and '_' ends the id.
            char sdtPatternCharacter = sdtpattern[i+1];

            int tifId = tifpattern.IndexOf('#');
            char tifPatternCharacter = tifpattern[tifId+1];

            // The channel character is the one just before this suffix in each TIF name. For the
            // pattern "####_$CFP.tif" and the name "0012_1CFP.tif", the suffix is found at 6, so
            // the character at 5, '1', is the channel.
            string beforeend = tifpattern.Substring(tifpattern.IndexOf('$')+1);

            //loop through each sdt url
            for (int l = 0; l < sdtfiles.Length; l++)
            {

                FilenameSet tmp = new FilenameSet() { SdtFile = sdtfiles[l] };

                // get the id of this current sdt file as string
                string identifier = "";
                int m;
                // At most five characters are read, stopping at the end character. The text is
                // later parsed with Convert.ToInt32, so any non-digit characters in it throw a
                // FormatException.
                for (m = 0; m < 5; m++)
                {
                    char temp = GetFilename(sdtfiles[l])[i + m];
                    if (temp != sdtPatternCharacter) identifier += temp; else break;
                }

                // assign each sdt a tif, fitting by id
                foreach (string file in tiffiles)
                {
                    string fileid = "";

                    string shortifile = GetFilename(file);

                    int k;
                    int j;
                    // The TIF id is read the same way, starting at the '#' position of the TIF
                    // pattern.
                    for (j = tifId, k = 0; k < 5; j++, k++)
                    {
                        char temp = shortifile[j];
                        if (temp != tifPatternCharacter) fileid += temp; else break;
                    }

                    // If the suffix is not in the name, IndexOf gives -1, y becomes -2, and
                    // indexing with it throws.
                    int y = shortifile.IndexOf(beforeend) - 1;
                    char cfpyfp = GetFilename(file)[y];

                    // Ids are compared as text, so "0012" and "12" do not match.
                    if (fileid == identifier)
                    {
                        // A channel character equal to the digit of cpfChannel makes the file the
                        // CFP file. Any other character makes it the YFP file, and a later match
                        // overwrites an earlier one.
                        if (cfpyfp.ToString() == cpfChannel.ToString()) tmp.TifFileCFP = file;
                        else tmp.TifFileYFP = file;

                    }
                }
                // once all tif files are processed, set id 
                tmp.Id = Convert.ToInt32( identifier );
                filenamesets.Add(tmp);
            }

            return filenamesets;
        }

        /// <summary>
        /// Only backslashes split the path. A path with none is returned unchanged.
        /// </summary>
        public static string GetFilename(string fullfilepath)
        {
            string[] splitted = fullfilepath.Split('\\');
            return splitted[splitted.Length - 1];
        }

        /// <summary>
        /// Saves sets of filenames to an XML collection file
        /// </summary>
        /// <param name="sets">a storage of URl sets. each set contains: SDT, tif cfp and tif yfp</param>
        /// <param name="destfilepath">path of the XML file to write</param>
        public static void SaveFilenameSetsAsCollectionFile(List<FilenameSet> sets, string destfilepath)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("RootFolder"));
            // The loader reads only the child elements, so these root attributes are never read
            // back.
            root.SetAttribute("Count", sets.Count.ToString());
            root.SetAttribute("OriginalSavePath", destfilepath);

            foreach (FilenameSet set in sets)
            {
                XmlElement child = doc.CreateElement("FilenameSet");
                child.SetAttribute("Id", set.Id.ToString());
                child.SetAttribute("SdtFile", set.SdtFile);
                child.SetAttribute("TifFileCFP", set.TifFileCFP);
                child.SetAttribute("TifFileYFP", set.TifFileYFP);

                root.AppendChild(child);
            }

            // The whole document is written in one step, replacing any existing file at
            // destfilepath.
            doc.Save(destfilepath);
        }

        public static List<FilenameSet> LoadFilenameSetsFromFile(string filepath)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources that the file refers to are not fetched while
            // loading.
            doc.XmlResolver = null;

            doc.Load(filepath);

            List<FilenameSet> sets = new List<FilenameSet>();

            // Every child node of the root is read as a set, and each of the four attributes must
            // be present. A missing attribute makes the attribute lookup return null, and reading
            // its Value then throws.
            foreach (XmlNode child in doc.DocumentElement.ChildNodes)
            {
                sets.Add(new FilenameSet()
                {
                    Id = Convert.ToInt32(child.Attributes["Id"].Value),
                    SdtFile = child.Attributes["SdtFile"].Value.ToString(),
                    TifFileCFP = child.Attributes["TifFileCFP"].Value.ToString(),
                    TifFileYFP = child.Attributes["TifFileYFP"].Value.ToString()
                });
            }

            // Sorting makes the returned order independent of the order in the file.
            sets.Sort(new Sorter());

            return sets;
        }

        private class Sorter : IComparer<FilenameSet>
        {
            /// <summary>
            /// Orders the sets by Id, smallest first.
            /// </summary>
            public int Compare(FilenameSet x, FilenameSet y)
            {
                return x.Id.CompareTo(y.Id);
            }
        }
    }

    /// <summary>
    /// object that stores tifFilecfp, tifFileyfp and sdtfile directory
    /// </summary>
    public class FilenameSet
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _tifFileCFP;
        public string TifFileCFP
        {
            get { return _tifFileCFP; }
            set { _tifFileCFP = value; }
        }

        private string _tifFileYFP;
        public string TifFileYFP
        {
            get { return _tifFileYFP; }
            set { _tifFileYFP = value; }
        }

        private string _sdtFile;
        public string SdtFile
        {
            get { return _sdtFile; }
            set { _sdtFile = value; }
        }

        /// <summary>
        /// These give only the file name after the last backslash.
        /// </summary>
        public string ShortSdtFile
        {
            get
            {
                return FretCollectionIOManager.GetFilename(this.SdtFile);
            }
        }
        public string ShortTifFileCFP
        {
            get
            {
                return FretCollectionIOManager.GetFilename(this.TifFileCFP);
            }
        }
        public string ShortTifFileYFP
        {
            get
            {
                return FretCollectionIOManager.GetFilename(this.TifFileYFP);
            }
        }
    }
}
