namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Data keeps the labels as raw bytes with no format enforced here. CreationDate is not set by
    /// the constructor and stays DateTime.MinValue until assigned.
    /// </summary>
    public class SegmentLabelSet
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public User User { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentLabelSet"/> class.
        /// </summary>
        public SegmentLabelSet()
        {
            // Each new instance gets its own key, so two sets never share one unless the caller
            // assigns Id.
            Id = Guid.NewGuid();
        }
    }
}
