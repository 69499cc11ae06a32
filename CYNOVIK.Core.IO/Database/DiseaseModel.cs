namespace CYNOVIK.Core.IO.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Synonims keeps several alternative names in one comma-separated string, e.g. "Hepatitis B
    /// Virus,Hepatitis B". InfectiousStrain here is plain text, not the InfectiousStrain entity.
    /// </summary>
    public class DiseaseModel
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
        /// Gets or sets the synonims.
        /// </summary>
        /// <value>
        /// The synonims.
        /// </value>
        public string Synonims { get; set; }
        /// <summary>
        /// Gets or sets the infectious strain.
        /// </summary>
        /// <value>
        /// The infectious strain.
        /// </value>
        public string InfectiousStrain { get; set; }
    }
}
