namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// This class describes information about how a plate was acquired by an imaging system
    /// </summary>
    public class PlateAcquisition
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Name of the plate acquisition
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// How many fields were acquired
        /// </summary>
        public int MaximumFieldCount { get; set; }

        /// <summary>
        /// The start time
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The end timme
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Who did the experiment
        /// </summary>
        public User Experimenter { get; set; }
        /// <summary>
        /// How many wells in a plate
        /// </summary>
        public int PlateFormat { get; set; }

        /// <summary>
        /// How many cells seeded per well
        /// </summary>
        public int SeedingCellsNumber { get; set; }
        /// <summary>
        /// For what time the compound was incubated with the cells
        /// </summary>
        public double CompoundIncubation { get; set; }
        /// <summary>
        /// The infectious strain
        /// </summary>
        public InfectiousStrain Strain { get; set; }

        /// <summary>
        /// Dyes used
        /// </summary>
        public virtual List<StainingMethod> Staining { get; set; }
    }
}
