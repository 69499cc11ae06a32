namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents an acquisition field
    /// </summary>
    public class WellSample
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WellSample"/> class.
        /// </summary>
        public WellSample()
        {
            // The key is a new Guid from construction. Timepoint stays DateTime.MinValue until
            // assigned. Index, PositionX and PositionY are stored as given, with no range check
            // here.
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
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the position x.
        /// </summary>
        /// <value>
        /// The position x.
        /// </value>
        public float PositionX { get; set; }

        /// <summary>
        /// Gets or sets the position y.
        /// </summary>
        /// <value>
        /// The position y.
        /// </value>
        public float PositionY { get; set; }

        /// <summary>
        /// Gets or sets the timepoint.
        /// </summary>
        /// <value>
        /// The timepoint.
        /// </value>
        public DateTime Timepoint { get; set; }

        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        /// <value>
        /// The results.
        /// </value>
        public virtual List<WellSampleResult> Results { get; set; }
    }
}
