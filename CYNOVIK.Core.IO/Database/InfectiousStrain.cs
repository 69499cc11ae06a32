namespace CYNOVIK.Core.IO.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Disease refers to a Project, not a DiseaseModel, so the foreign key points at the Project
    /// table.
    /// </summary>
    public class InfectiousStrain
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
        /// Gets or sets the disease.
        /// </summary>
        /// <value>
        /// The disease.
        /// </value>
        public Project Disease { get; set; }
    }
}
