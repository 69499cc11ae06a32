namespace CYNOVIK.Core.IO.Database
{
    using System.Data.Entity;
    using System.Data.SqlClient;

    /// <summary>
    /// Represents IP Project database context.
    /// </summary>
    public class IPKDBContext : DbContext
    {
        /// <summary>
        /// Gets or sets the CellularModels.
        /// </summary>
        /// <value>
        /// The CellularModels.
        /// </value>
        public DbSet<CellularModel> CellularModels { get; set; }

        /// <summary>
        /// Gets or sets the plates.
        /// </summary>
        /// <value>
        /// The plates.
        /// </value>
        public DbSet<Plate> Plates { get; set; }

        /// <summary>
        /// Gets or sets the screens.
        /// </summary>
        /// <value>
        /// The screens.
        /// </value>
        public DbSet<Screen> Screens { get; set; }

        /// <summary>
        /// Gets or sets the reagents.
        /// </summary>
        /// <value>
        /// The reagents.
        /// </value>
        public DbSet<Reagent> Reagents { get; set; }

        /// <summary>
        /// Gets or sets the disease models.
        /// </summary>
        /// <value>
        /// The disease models.
        /// </value>
        public DbSet<DiseaseModel> DiseaseModels { get; set; }

        /// <summary>
        /// Gets or sets the projects.
        /// </summary>
        /// <value>
        /// The projects.
        /// </value>
        public DbSet<Project> Projects { get; set; }

        /// <summary>
        /// Gets or sets the plate acquisitions.
        /// </summary>
        /// <value>
        /// The plate acquisitions.
        /// </value>
        public DbSet<PlateAcquisition> PlateAcquisitions { get; set; }

        /// <summary>
        /// Gets or sets the dyes.
        /// </summary>
        /// <value>
        /// The dyes.
        /// </value>
        public DbSet<StainingMethod> Dyes { get; set; }

        /// <summary>
        /// Static, so one value is shared by every context in the process. When it is null or empty
        /// the constructor falls back to the local test database.
        /// </summary>
        public static string ConnectionString { get; set; }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="IPKDBContext"/> class.
        /// </summary>
        public IPKDBContext()
        {
            // The value is read when each context is built, so a change only affects contexts
            // created afterwards.
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                Database.Connection.ConnectionString = ConnectionString;
            }
            else
            {
                Database.Connection.ConnectionString = @"Database=IPKDBTest;Server=.\SQLEXPRESS;" +
                                                       "Trusted_Connection=True;Connect Timeout=300";
            }            

            // Entity Framework runs the initializer once per context type per application domain,
            // on first use. With this initializer a model that no longer matches the database
            // drops and recreates it, losing all stored rows.
            Database.SetInitializer<IPKDBContext>(new IPKDBInitializer());
        }
        
        /// <summary>
        /// Sets the database location. Called only once after the application starts.
        /// </summary>
        /// <param name="dbName">Name of the database.</param>
        /// <param name="dbServer">The database server.</param>
        /// <param name="user">The user.</param>
        /// <param name="psswd">The password.</param>
        public static void SetDbLocation(string dbName, string dbServer, string user, string psswd)
        {            
            // Replaces any earlier value for the whole process; contexts already open keep their
            // connection.
            ConnectionString = $"Database={dbName};Server={dbServer};User id={user};Password={psswd}";                
        }

        /// <summary>
        /// Left empty, so all mapping comes from conventions and attributes: properties named Id
        /// become keys, and paired collections such as Plate.Screens and Screen.Plates become
        /// many-to-many tables.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
        }
    }
}
