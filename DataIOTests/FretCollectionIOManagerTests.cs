/*
 * Checks how FretCollectionIOManager pairs TIFF channel images with SDT files, and how it writes
 * those pairs to a collection file and reads them back. Each test passes two path arrays and two
 * name patterns to GetFilenameSets. In the patterns, '#' marks the sample number and '$' the
 * channel digit. Each test then checks the SdtFile, TifFileCFP and TifFileYFP of every returned
 * set. The expected arrays are laid out so that set j matches sdt entry j and tif entries 2j and
 * 2j+1. The last test also saves the sets and loads them again, so the save has to run before the
 * load.
 */
using DataIO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests
{
    [TestClass]
    public class FretCollectionIOManagerTests
    {
        [TestMethod]
        public void TestThatFilesAreMatchedProperly()
        {
            // Six tif names give three samples, each listed as ch00 then ch01, in the same sample
            // order as the sdt list, so the expected results line up by index.
            var tifFilenames = new[]
                {
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-2_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-2_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-3_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-3_ch01.tif"
                };
            // The sdt names sit in another folder and follow another pattern than the tifs; only
            // the number at '#' links an sdt file to its tif pair.
            var sdtFilenames = new[]
                {
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-1_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-2_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-3_100s.sdt"
                };

            // In "CFP-YFP_912+72-#_ch0$.tif" the sample number (1 to 3) sits at '#' and the
            // channel digit (0 or 1) at '$'. The sdt pattern has only '#', so files are joined on
            // that number.
            var filenameSets = FretCollectionIOManager.GetFilenameSets(tifFilenames, sdtFilenames, "CFP-YFP_912+72-#_ch0$.tif", "912+72-#_100s.sdt");
            // Three sdt files, each with a matching tif pair, should give exactly three sets.
            Assert.AreEqual(3, filenameSets.Count);
            
            // i indexes the tif array and steps by two per set, because each set takes one ch00
            // file and one ch01 file.
            int i = 0;
            for (int j = 0; j < filenameSets.Count; j++)
            {
                Assert.AreEqual(filenameSets[j].SdtFile, sdtFilenames[j]);
                // The ch00 file at i is expected as the CFP image and the ch01 file at i + 1 as
                // the YFP image. For example, set 1 takes tif entries 2 and 3, the "-2_ch00" and
                // "-2_ch01" paths.
                Assert.AreEqual(filenameSets[j].TifFileCFP, tifFilenames[i]);
                Assert.AreEqual(filenameSets[j].TifFileYFP, tifFilenames[i + 1]);
                i += 2;
            }
        }
        
        [TestMethod]
        public void TestWithOtherFileNames()
        {
            // The sample numbers 1, 6 and 13 are not consecutive, and 13 has two digits. So '#'
            // must match a whole number of any length, not a single character or a place in a
            // running count.
            var tifFilenames = new[]
                {
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-6_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-6_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-13_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-13_ch01.tif"
                };
            var sdtFilenames = new[]
                {
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-1_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-6_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-13_100s.sdt"
                };

            // Same patterns as the first test; only the numbers in the file names differ.
            var filenameSets = FretCollectionIOManager.GetFilenameSets(tifFilenames, sdtFilenames, "CFP-YFP_912+72-#_ch0$.tif", "912+72-#_100s.sdt");
            // Even with gaps in the numbering, each of the three samples should still give one
            // set.
            Assert.AreEqual(3, filenameSets.Count);

            int i = 0;
            for (int j = 0; j < filenameSets.Count; j++)
            {
                Assert.AreEqual(filenameSets[j].SdtFile, sdtFilenames[j]);
                Assert.AreEqual(filenameSets[j].TifFileCFP, tifFilenames[i]);
                Assert.AreEqual(filenameSets[j].TifFileYFP, tifFilenames[i + 1]);
                i += 2;
            }
        }

        [TestMethod]
        public void TestThatACollectionCanBeSavedAndLoaded()
        {
            // Twenty tif names cover samples 1 to 10 in shuffled order, and the ch00 and ch01
            // files of a sample are not next to each other. The pairing therefore cannot depend on
            // input order.
            var tifFilenames = new[]{
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch00.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-2_ch00.tif", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-3_ch01.tif", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-2_ch01.tif", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-3_ch00.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch01.tif", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-5_ch00.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-4_ch00.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-4_ch01.tif", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-8_ch00.tif", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-5_ch01.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-6_ch00.tif", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-6_ch01.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-7_ch00.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-7_ch01.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-9_ch01.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-8_ch01.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-9_ch00.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-10_ch00.tif",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-10_ch01.tif"
            };

            // Ten sdt names, also shuffled, one for each of samples 1 to 10.
            var sdtFilenames = new[]{
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-2_100s.sdt",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-3_100s.sdt", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-1_100s.sdt", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-6_100s.sdt", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-4_100s.sdt",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-5_100s.sdt", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-7_100s.sdt",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-8_100s.sdt",
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-9_100s.sdt", 
                @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-10_100s.sdt"
            };

            var filenameSets = FretCollectionIOManager.GetFilenameSets(tifFilenames, sdtFilenames, 
                "CFP-YFP_912+72-#_ch0$.tif", "912+72-#_100s.sdt");
            // The file name is relative, so the collection file is written in the test's working
            // directory.
            FretCollectionIOManager.SaveFilenameSetsAsCollectionFile(filenameSets, "collection.fcol");
            // This only confirms that a file exists; its contents are checked through the load
            // below.
            Assert.IsTrue(System.IO.File.Exists("collection.fcol"));
            
            // Reads back the file just written. The assertions pass only if saving and loading
            // keep the CFP, YFP and SDT paths of every set together.
            var loadedFilenameSets = FretCollectionIOManager.LoadFilenameSetsFromFile("collection.fcol");
            // Expected tif order after loading: ascending sample number, with ch00 before ch01
            // within each sample.
            var loadedTifs = new[]
                {
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch00.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-1_ch01.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-2_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-2_ch01.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-3_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-3_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-4_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-4_ch01.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-5_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-5_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-6_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-6_ch01.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-7_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-7_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-8_ch00.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-8_ch01.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-9_ch00.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-9_ch01.tif", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-10_ch00.tif",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP_leica\CFP-YFP_912+72-10_ch01.tif"
                };

            // Sample 10 comes after 9 here. A plain string sort of these paths would put "-10_"
            // before "-2_", so the expected order is by numeric sample number.
            var loadedSdts = new[]
                {
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-1_100s.sdt", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-2_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-3_100s.sdt", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-4_100s.sdt", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-5_100s.sdt", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-6_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-7_100s.sdt", 
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-8_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-9_100s.sdt",
                    @"C:\Users\labuser\Desktop\FLIM\2013-05-16\CFP-YFP FLIM\912+72-10_100s.sdt"
                };

            // All ten samples have both channels and an sdt file, so none should be dropped.
            Assert.AreEqual(loadedSdts.Length, loadedFilenameSets.Count);

            int i = 0;
            for (int j = 0; j < loadedFilenameSets.Count; j++)
            {
                Assert.AreEqual(loadedFilenameSets[j].SdtFile, loadedSdts[j]);
                Assert.AreEqual(loadedFilenameSets[j].TifFileCFP, loadedTifs[i]);
                Assert.AreEqual(loadedFilenameSets[j].TifFileYFP, loadedTifs[i + 1]);
                i += 2;
            }
        }
    }
}
