namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Links users with projects           
    /// </summary>
    public class UserProjectAssignment
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public User User { get; set; }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>
        /// The project.
        /// </value>
        public Project Project { get; set; }

        /// <summary>
        /// Gets or sets the expiration date. If the user belongs to the project indefinitely, this should be set to DateTime.MaxValue         
        /// </summary>
        /// <value>
        /// The expiration date. If the user belongs to the project indefinitely, this should be set to DateTime.MaxValue.
        /// </value>
        public DateTime ExpirationDate { get; set; }
    }
}
