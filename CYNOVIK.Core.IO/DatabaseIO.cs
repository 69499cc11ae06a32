/*
 * Lists disease models and dyes, saves a plate's layout, and looks up stored results for a plate
 * in the IPKDBContext database. The constructor picks the target database by writing the static
 * IPKDBContext.ConnectionString, which every later context in the process reads, so another
 * DatabaseIO with a different mode redirects all later calls. Each method opens and disposes its
 * own context.
 */
namespace CYNOVIK.Core.IO
{
    using System.Collections.Generic;
    using System.Linq;
    using Core.IO.Database;

    /// <summary>
    /// Provides access to the results contained in the Central database
    /// </summary>
    public class DatabaseIO
    {
        public enum Mode
        {
            Local,
            Test,
            Production
        }

        /// <summary>
        /// These values feed the constructor's modes; Test and Production share one server and
        /// login and differ only in database name.
        /// </summary>
        private const string DB_NAME = "IPKDB";
        private const string DB_NAME_TEST = "IPKDBTest";
        private const string DB_SERVER = "db.screening.example";
        private const string DB_SERVER_LOCAL = @".\SQLEXPRESS";
        private const string USER = "sa";
        private const string PASSWORD = "<password>";

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseIO" /> class.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public DatabaseIO(DatabaseIO.Mode mode = DatabaseIO.Mode.Local)
        {
            // Local uses Windows integrated security on the local SQL Express instance with a
            // 300-second connect timeout; the other modes build a SQL-login string through
            // SetDbLocation.
            switch (mode)
            {
                case DatabaseIO.Mode.Local:
                    IPKDBContext.ConnectionString = $"Database={DB_NAME_TEST};Server={DB_SERVER_LOCAL};" +
                                                    $"Trusted_Connection=True;Connect Timeout=300";
                    break;
                case DatabaseIO.Mode.Test:
                    IPKDBContext.SetDbLocation(DB_NAME_TEST, DB_SERVER, USER, PASSWORD);
                    break;
                case DatabaseIO.Mode.Production:
                    IPKDBContext.SetDbLocation(DB_NAME, DB_SERVER, USER, PASSWORD);
                    break;
                // Leaves the static string unchanged, so contexts keep whatever was set earlier,
                // or IPKDBContext's built-in default if nothing was.
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Gets the disease models.
        /// </summary>
        /// <returns></returns>
        public string[] GetDiseaseModels()
        {
            using (IPKDBContext database = new IPKDBContext())
            {
                List<string> res = new List<string>();
                foreach (Core.IO.Database.DiseaseModel dm in database.DiseaseModels)
                {
                    // Each entry is Name, " : " and InfectiousStrain; the seeded ALZ row has no
                    // strain, so it yields "ALZ : " because concatenation treats null as empty.
                    res.Add(dm.Name + " : " + dm.InfectiousStrain);
                }
                return res.ToArray();
            }                        
        }

        /// <summary>
        /// Gets the dyes.
        /// </summary>
        /// <returns></returns>
        public string[] GetDyes()
        {
            using (IPKDBContext database = new IPKDBContext())
            {
                List<string> res = new List<string>();
                foreach (var item in database.Dyes)
                {
                    res.Add(item.Name);
                }
                return res.ToArray();
            }
        }

        /// <summary>
        /// Save plates layout. Results are not touched.
        /// </summary>
        /// <param name="plate">The plate.</param>
        public void SavePlateLayout(Core.Plate plate)
        {            
            using (IPKDBContext database = new IPKDBContext())
            {
                // Matches on GID; a new plate gets its wells from the Core.Plate, then CopyLayout
                // writes reagent, concentration and status for new and existing plates alike.
                Core.IO.Database.Plate p = database.Plates.FirstOrDefault(pl => pl.GID == plate.GID);
                if (p == null)
                {
                    p = new Core.IO.Database.Plate(plate);
                    database.Plates.Add(p);
                }

                Core.IO.Database.Utils.CopyLayout(p, plate);
                database.SaveChanges();
            }
        }

        /// <summary>
        /// Loads the plate layout.
        /// </summary>
        /// <param name="plate">The plate.</param>
        /// <returns></returns>
        public bool LoadPlateLayout(Core.Plate plate)
        {
            return false;
        }

        /// <summary>
        /// Loads the plate.
        /// </summary>
        /// <param name="plate">The plate.</param>
        /// <returns></returns>
        protected bool LoadResults(Core.Plate plate)
        {
            // Returns false without touching the database unless a connection string has been set.
            if (!string.IsNullOrEmpty(IPKDBContext.ConnectionString))
            {
                using (IPKDBContext database = new IPKDBContext())
                {
                    Core.IO.Database.Plate p = database.Plates.FirstOrDefault(pl => pl.GID == plate.GID);
                    // An unknown GID stores the plate with its current layout and reports false,
                    // since it had no stored record.
                    if (p == null)
                    {
                        p = new Core.IO.Database.Plate(plate);                        
                        database.Plates.Add(p);
                        database.SaveChanges();
                        return false;
                    }

                    // Returns true for a known plate after CopyResults; nothing is saved here.
                    Core.IO.Database.Utils.CopyResults(plate, p);
                    return true;
                }
            }
            return false;
        }
    }
}
