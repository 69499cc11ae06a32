namespace CYNOVIK.Core.IO.Database
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a plate, a container of wells
    /// </summary>
    public class Plate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Plate" /> class.
        /// </summary>
        protected Plate()
        {
            // Entity Framework needs a parameterless constructor to load rows; it can be
            // protected. Wells starts empty so wells can be added without a null check.
            Wells = new List<Well>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plate" /> class from a plate in memory.
        /// </summary>
        /// <param name="plate">The plate.</param>
        public Plate(Core.Plate plate)
        {
            // GID is the value DatabaseIO uses to find an existing plate, so it must be set for a
            // plate to be found again.
            GID = plate.GID;
            Columns = plate.Columns;
            Rows = plate.Rows;
            Name = plate.Name;
            // Description, ExternalIdentifier, Status and the well origin are not copied and stay
            // null or zero.
            ResolutionX = plate.ResolutionX;
            ResolutionY = plate.ResolutionY;
            ResolutionZ = plate.ResolutionZ;
            Wells = new List<Well>();
            // Wells are added in the same order as the source plate, which Utils.CopyLayout relies
            // on because it matches wells by index.
            foreach (Core.Well well in plate.Wells)
            {
                Wells.Add(new Well(well));
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the global identifier of the plate.
        /// </summary>
        public string GID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the number of columns.
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// Gets or sets the number of rows.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// Gets or sets the external identifier.
        /// </summary>
        public string ExternalIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the x position of the well origin.
        /// </summary>
        public double WellOriginX { get; set; }

        /// <summary>
        /// Gets or sets the y position of the well origin.
        /// </summary>
        public double WellOriginY { get; set; }

        /// <summary>
        /// Gets or sets the resolution along x.
        /// </summary>
        public double ResolutionX { get; set; }

        /// <summary>
        /// Gets or sets the resolution along y.
        /// </summary>
        public double ResolutionY { get; set; }

        /// <summary>
        /// Gets or sets the resolution along z.
        /// </summary>
        public double ResolutionZ { get; set; }

        /// <summary>
        /// Gets or sets the wells.
        /// </summary>
        public virtual List<Well> Wells { get; set; }

        /// <summary>
        /// Gets or sets the screens.
        /// </summary>
        public virtual List<Screen> Screens { get; set; }

        /// <summary>
        /// Gets or sets the plate acquisition.
        /// </summary>
        public PlateAcquisition PlateAcquisition { get; set; }

        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        public virtual List<PlateResult> Results { get; set; }
    }
}
