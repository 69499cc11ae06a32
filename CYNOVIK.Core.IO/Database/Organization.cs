namespace CYNOVIK.Core.IO.Database
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a list of projects on which a given user works             
    /// </summary>
    public class Organization
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the code.
        /// </summary>
        /// <value>
        /// The name of the code.
        /// </value>
        public string CodeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the true.
        /// </summary>
        /// <value>
        /// The name of the true.
        /// </value>
        public string TrueName { get; set; }

        /// <summary>
        /// Gets or sets the users.
        /// </summary>
        /// <value>
        /// The users.
        /// </value>
        public virtual List<User> Users { get; set; }
    }
}
