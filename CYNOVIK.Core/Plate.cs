using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CYNOVIK.Core
{
    /// <summary>
    /// The implementation of a micro-titer plate
    /// </summary>
    public class Plate
    {
        public int ID { get; set; }

        /// <summary>
        /// The global unique identifier
        /// </summary>
        [Required]
        public string GID { get; set; }

        private const int _MAXIMUM_NAME_LENGTH = 50;

        private string _name;

        [Required]
        public string Name
        {
            get
            {
                // Names over 50 characters are shown as the first 45 characters, then "...", then
                // the last 5, which makes 53 characters.
                if (_name.Length > _MAXIMUM_NAME_LENGTH)
                {
                    return _name.Substring(0, 45) + "..." + _name.Substring(_name.Length - 5, 5);
                }

                return _name;
            }
            // The full name is stored; only the getter shortens it.
            set { _name = value; }
        }

        [Required]
        public int Columns { get; protected set; }

        [Required]
        public int Rows { get; protected set; }

        [Required]
        public virtual IList<Well> Wells { get; set; }

        public string Description { get; set; }

        //The resolution of X axis
        public double ResolutionX { get; set; }

        //The resolution of Y axis
        public double ResolutionY { get; set; }

        //The resolution of Z axis
        public double ResolutionZ { get; set; }

        //The resolution of T axis
        public double ResolutionT { get; set; }

        /// <summary>
        /// A list of screen that plate is used in
        /// </summary>
        public virtual System.Collections.Generic.ICollection<Screen> Screens { get; set; }

        /// <summary>
        /// The group that plate is assigned to
        /// </summary>
        public virtual System.Collections.Generic.ICollection<Group> Groups { get; set; }

        /// <summary>
        /// A list of tags of this plate
        /// </summary>
        public virtual System.Collections.Generic.ICollection<Tag> Tags { get; set; }

        /// <summary>
        /// Neither constructor sets this, so it stays null until assigned.
        /// </summary>
        public List<IMResultData> AllResultsData { get; set; }

        #region indexer

        /// <summary>
        /// Get well in row i and column j: 
        /// </summary>
        public Well this[int row, int column]
        {
            get
            {
                // Wells is row-major. On a 24-column plate, row 2, column 3 is index 2 × 24 + 3 =
                // 51.
                return Wells[row * Columns + column];
            }
            set
            {
                Wells[row * Columns + column] = value;
            }
        }

        #endregion

        /// <summary>
        /// The create a new instance
        /// </summary>
        protected Plate()
        {
            // Every collection starts empty and non-null. The public constructor relies on Wells
            // existing before it adds to it.
            Screens = new List<Screen>();
            Groups = new List<Group>();
            Tags = new List<Tag>();
            Wells = new List<Well>();
        }

        /// <summary>
        /// The constructor function
        /// </summary>
        /// <param name="rows">The number of rows</param>
        /// <param name="columns">The number of columns</param>
        /// <param name="name">The name of the plate</param>
        public Plate(int rows, int columns, string name = "Untitled")
            : this()
        {
            Name = name;
            Rows = rows;
            Columns = columns;

            // Fill in Wells

            for (int m = 0; m < rows; m++)
            {
                for (int n = 0; n < columns; n++)
                {
                    // Rows are the outer loop and columns the inner, which gives index row ×
                    // Columns + column, the order the indexer depends on.
                    Wells.Add(new Well(m, n));
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
