namespace CYNOVIK.Core.IO.Database
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// DiseaseModel is typed as Project, not as the DiseaseModel entity. CompoundIncubation is a
    /// float here while PlateAcquisition uses a double, so copying a value from there loses
    /// precision. Plates pairs with Plate.Screens into a many-to-many link, and the virtual lists
    /// let Entity Framework load them lazily. Dyes is a separate link from
    /// PlateAcquisition.Staining.
    /// </summary>
    public class Screen
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the disease model.
        /// </summary>
        /// <value>
        /// The disease model.
        /// </value>
        public Project DiseaseModel { get; set; }

        /// <summary>
        /// Gets or sets the experimenter.
        /// </summary>
        /// <value>
        /// The experimenter.
        /// </value>
        public User Experimenter { get; set; }

        /// <summary>
        /// Gets or sets the plate format.
        /// </summary>
        /// <value>
        /// The plate format.
        /// </value>
        public int PlateFormat { get; set; }

        /// <summary>
        /// Gets or sets the cellular model.
        /// </summary>
        /// <value>
        /// The cellular model.
        /// </value>
        public CellularModel CellularModel { get; set; }

        /// <summary>
        /// Gets or sets the cells ceded per well.
        /// </summary>
        /// <value>
        /// The cells ceded per well.
        /// </value>
        public int CellCeededPerWell { get; set; }

        /// <summary>
        /// Gets or sets the infectious strain.
        /// </summary>
        /// <value>
        /// The infectious strain.
        /// </value>
        public InfectiousStrain InfectiousStrain { get; set; }

        /// <summary>
        /// Gets or sets the compound incubation.
        /// </summary>
        /// <value>
        /// The compound incubation.
        /// </value>
        
        public float CompoundIncubation { get; set; }

        /// <summary>
        /// Gets or sets the dyes.
        /// </summary>
        /// <value>
        /// The dyes.
        /// </value>
        public virtual List<StainingMethod> Dyes { get; set; }

        /// <summary>
        /// Gets or sets the plates.
        /// </summary>
        /// <value>
        /// The plates.
        /// </value>
        public virtual List<Plate> Plates { get; set; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public Protocol Protocol { get; set; }

    }
}
