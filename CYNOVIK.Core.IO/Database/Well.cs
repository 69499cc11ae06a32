namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a well in a plate. A well is essentially a container of cells
    /// </summary>
    public class Well
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Well" /> class.
        /// </summary>
        protected Well()
        {
            // Used by Entity Framework when loading; Id is left as Guid.Empty here and is filled
            // from the row.
            Column = 0;
            Row = 0;
            Concentration1 = 0.0f;
            Concentration2 = 0.0f;
        }

        /// <summary>
        /// Reagent2 and Concentration2 are not copied and stay null and 0.
        /// </summary>
        public Well(Core.Well well)
        {
            Id = Guid.NewGuid();
            Column = well.Column;
            Row = well.Row;
            // Status keeps only the class name; Utils.CopyLayout turns it back with
            // WellClasses.GetWellClassByName.
            Status = well.Status.Name;
            Reagent1 = well.Reagent.Name;
            Concentration1 = well.Reagent.Concentration;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>
        /// The column.
        /// </value>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public int Row { get; set; }
        
        /// <summary>
        /// Gets or sets the reagent1.
        /// </summary>
        /// <value>
        /// The reagent1.
        /// </value>
        public string Reagent1 { get; set; }

        /// <summary>
        /// Gets or sets the concentration1.
        /// </summary>
        /// <value>
        /// The concentration1.
        /// </value>
        public double Concentration1 { get; set; }

        /// <summary>
        /// Gets or sets the reagent2.
        /// </summary>
        /// <value>
        /// The reagent2.
        /// </value>
        public string Reagent2 { get; set; }

        /// <summary>
        /// Gets or sets the concentration2.
        /// </summary>
        /// <value>
        /// The concentration2.
        /// </value>

        public double Concentration2 { get; set; }

        /// <summary>
        /// Gets or sets the well samples.
        /// </summary>
        /// <value>
        /// The well samples.
        /// </value>
        public virtual List<WellSample> WellSamples { get; set; }

        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        /// <value>
        /// The results.
        /// </value>
        public virtual List<WellResult> Results { get; set; }
    }
}
