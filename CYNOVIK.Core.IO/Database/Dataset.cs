namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Records details of an experiment
    /// </summary>
    public class Dataset
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Dataset"/> class.
        /// </summary>
        public Dataset()
        {
            // The key is a new Guid from construction, so an instance has an identity before it is
            // saved. Date and ValidationDate stay DateTime.MinValue until assigned, which the
            // default datetime column type of SQL Server cannot hold, so they need a value before
            // saving even when Validated is false.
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
        /// Gets or sets the plate.
        /// </summary>
        /// <value>
        /// The plate.
        /// </value>
        public Plate Plate { set; get; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the experimenter.
        /// </summary>
        /// <value>
        /// The experimenter.
        /// </value>
        public User Experimenter { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Dataset" /> is verified.
        /// </summary>
        /// <value>
        ///   <c>true</c> if verified; otherwise, <c>false</c>.
        /// </value>
        public bool Validated { get; set; }

        /// <summary>
        /// Gets or sets the verification date.
        /// </summary>
        /// <value>
        /// The verification date.
        /// </value>
        public DateTime ValidationDate { get; set; }

        /// <summary>
        /// Gets or sets the verification user.
        /// </summary>
        /// <value>
        /// The verification user.
        /// </value>
        public User ValidationUser { get; set; }
    }
}
