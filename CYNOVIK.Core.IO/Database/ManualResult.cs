namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a manual input result
    /// </summary>
    public class ManualResult
    {
        /// <summary>
        /// The key is a new Guid from construction, so a result can be linked to its parent before
        /// saving.
        /// </summary>
        public ManualResult()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Not set by the constructor; it stays DateTime.MinValue until the caller assigns it.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public User User { get; set; }

        /// <summary>
        /// Gets or sets the name of the feature.
        /// </summary>
        /// <value>
        /// The name of the feature.
        /// </value>
        public string FeatureName { get; set; }

        /// <summary>
        /// Gets or sets the feature value.
        /// </summary>
        /// <value>
        /// The feature value.
        /// </value>
        public string FeatureValue { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment { get; set; }
    }
}
