namespace CYNOVIK.Core.IO.Database
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Represents a connection between EVROTECCode and concentration of each reagent
    /// </summary>
    class ReagentConcentration
    {
        /// <summary>
        /// Internal class; Id is the key by naming convention.
        /// </summary>
        public int Id { get; set; }

        public string EVROTECCode { get; set; }

        public double Concentration {get;set;}
    }
}
