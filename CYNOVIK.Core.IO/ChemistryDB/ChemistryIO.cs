/*
 * Declares two static import entry points, one taking a file name and one taking none; both return
 * at once without doing anything.
 */
using System.Data.OleDb;
using OpenBabel;

namespace CYNOVIK.Core.IO.ChemistryDB
{
    public class ChemistryIO
    {
        public static void ImportMedChemDB(string filename)
        {
                        
        }

        public static void ImportStpDB()
        {

        }
        
    }
}
