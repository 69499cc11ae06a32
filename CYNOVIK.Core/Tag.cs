/*
 * A named numeric value with its group, creation time, a manual-input flag, the producing plugin's
 * name and that plugin's parameters stored as XML text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace CYNOVIK.Core
{
    public class Tag
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public double Value { get; set; }
        public string Description { get; set; }

        public Group Group { get; set; }
        public DateTime? Created { get; set; }
        public bool IsManualInput { get; set; }

        //The data processing plugin name
        public string Plugin { get; set; }

        /// <summary>
        /// Parameter is the stored column and is typed as xml. ParsedParameters is not mapped and
        /// only converts to and from it.
        /// </summary>
        [Column(TypeName = "xml")]
        public string Parameter { get; set; }

        [NotMapped]
        public XElement ParsedParameters
        {
            get
            {
                // Parses on every read, so a null or empty Parameter throws.
                return XElement.Parse(Parameter);
            }
            set
            {
                // Stores the element's text form. Setting null throws.
                this.Parameter = value.ToString();
            }
        }

        public Tag()
        {
            // Set to the local time when the tag is constructed.
            Created = DateTime.Now;
        }
    }
}
