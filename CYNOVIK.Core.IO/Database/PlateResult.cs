namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a result computed for a whole plate
    /// </summary>
    public class PlateResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlateResult"/> class.
        /// </summary>
        public PlateResult()
        {
            // The key is a new Guid from construction. DatasetId holds a Dataset object, not an
            // identifier value, and Data is stored as raw bytes with no format enforced here.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the dataset identifier.
        /// </summary>
        public Dataset DatasetId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PlateResult"/> is validated.
        /// </summary>
        public bool Validated { get; set; }

        /// <summary>
        /// Gets or sets the validation date.
        /// </summary>
        public DateTime ValidationDate { get; set; }

        /// <summary>
        /// Gets or sets the validation user.
        /// </summary>
        public User ValidationUser { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the manual results.
        /// </summary>
        public virtual List<ManualResult> ManualResults { get; set; }
    }
}
