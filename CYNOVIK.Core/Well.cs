using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel.DataAnnotations;

namespace CYNOVIK.Core
{
    /// <summary>
    /// The well object
    /// </summary>
    public class Well
    {
        public int ID { get; set; }

        [Required]
        public int Row { get; set; }

        [Required]
        public int Column { get; set; }

        [Required]
        public virtual IList<WellSample> WellSamples { get; set; }

        public virtual Reagent Reagent { get; set; }

        public virtual WellClass Status { get; set; }

        public virtual List<Tag> Tags { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// If the well is empty
        /// </summary>
        public bool IsEmpty { get; set; }

        /// <summary>
        /// The constructor for a new well object
        /// </summary>
        public Well()
        {
            WellSamples = new List<WellSample>();
            // Each well gets its own empty Reagent, not a shared instance.
            Reagent = new Reagent();
            // A well counts as empty until the sample-count constructor marks it otherwise.
            IsEmpty = true;
            Tags = new List<Tag>();
            // Every well starts with the same shared Default class instance.
            Status = WellClasses.Default;
        }

        /// <summary>
        /// The constructor for a well at specified row and column
        /// </summary>
        public Well(int row, int column)
            : this()
        {
            Row = row;
            Column = column;
        }

        /// <summary>
        /// The implementation for a well holding multiple fields
        /// </summary>
        public Well(int row, int column, int nrSamples)
            : this(row, column)
        {
            // Replaces the list with a fixed-size array of nulls. Its slots must be assigned by
            // index, because Add on an array throws.
            WellSamples = new WellSample[nrSamples];
            IsEmpty = false;
        }
    }
}
