namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a reagent, usually small compound or dna
    /// </summary>
    public class Reagent
    {
        /// <summary>
        /// EVROTECCode is required: validation on SaveChanges rejects null and empty strings.
        /// Projects is required too, but that check only rejects null, so an empty list passes.
        /// </summary>
        public Reagent()
        {
            // The [Key] attribute marks this Guid as the key; it is set at construction so a
            // reagent can be referenced before it is saved.
            Id = Guid.NewGuid();
        }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the EVROTEC code. This is read from the FDB.         
        /// </summary>
        /// <value>
        /// The EVROTEC code. This is read from the FDB.
        /// </value>
        [Required]
        public string EVROTECCode { get; set; }

        /// <summary>
        /// Gets or sets the name of the compound
        /// </summary>
        /// <value>
        /// The name of the compound.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        /// <value>
        /// The formula.
        /// </value>
        public string Formula { get; set; }

        /// <summary>
        /// Gets or sets the projects under which the compound was added to the database             
        /// </summary>
        /// <value>
        /// The projects.
        /// </value>
        [Required]
        public virtual List<Project> Projects { get; set; }

        /// <summary>
        /// Gets or sets the scaffold.
        /// </summary>
        /// <value>
        /// The scaffold.
        /// </value>
        public string Scaffold { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the structure.
        /// </summary>
        /// <value>
        /// The structure.
        /// </value>
        public byte[] Structure { get; set; }

        /// <summary>
        /// Octanol-water parition coefficient
        /// </summary>
        public double LogP { get; set; }

        /// <summary>
        /// Melting point
        /// </summary>
        /// <value>
        /// The melting point.
        /// </value>
        public string MeltingPoint { get; set; }

        /// <summary>
        /// Gets or sets the molecular weight.
        /// </summary>
        /// <value>
        /// The molecular weight.
        /// </value>
        public double MolecularWeight { get; set; }

        /// <summary>
        /// Gets or sets the exact mass.
        /// </summary>
        /// <value>
        /// The exact mass.
        /// </value>
        public double ExactMass { get; set; }

        /// <summary>
        /// Gets or sets the solubility21.
        /// </summary>
        /// <value>
        /// The solubility21.
        /// </value>
        public double Solubility21 { get; set; }

        /// <summary>
        /// Gets or sets the solubility40.
        /// </summary>
        /// <value>
        /// The solubility40.
        /// </value>
        public double Solubility40 { get; set; }

        /// <summary>
        /// Gets or sets the solubility74.
        /// </summary>
        /// <value>
        /// The solubility74.
        /// </value>
        public double Solubility74 { get; set; }

        /// <summary>
        /// Gets the batches.
        /// </summary>
        /// <value>
        /// The batches.
        /// </value>
        public virtual List<Batch> Batches { get; set; }
    }
}
