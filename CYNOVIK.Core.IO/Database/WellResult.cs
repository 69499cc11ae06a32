namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Utils.CopyResults picks the result with the latest CreationDate for a well and reads Data as
    /// comma-separated lines with CsvFileReader.Read(byte[]).
    /// </summary>
    public class WellResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WellResult"/> class.
        /// </summary>
        public WellResult()
        {
            // The key is a new Guid from construction, so results can be attached to a well before
            // saving.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the result identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the dataset identifier.
        /// </summary>
        /// <value>
        /// The dataset identifier.
        /// </value>
        public Dataset DatasetId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WellResult"/> is validated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if validated; otherwise, <c>false</c>.
        /// </value>
        public bool Validated { get; set; }

        /// <summary>
        /// Gets or sets the validation date.
        /// </summary>
        /// <value>
        /// The validation date.
        /// </value>
        public DateTime ValidationDate { get; set; }

        /// <summary>
        /// Gets or sets the validation user.
        /// </summary>
        /// <value>
        /// The validation user.
        /// </value>
        public User ValidationUser { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the manual results.
        /// </summary>
        /// <value>
        /// The manual results.
        /// </value>
        public virtual List<ManualResult> ManualResults { get; set; }
    }
}
