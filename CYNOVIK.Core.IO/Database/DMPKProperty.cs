/*
 * Plain entity holding an integer key, a report date and a double hERGAssay value.
 */
namespace CYNOVIK.Core.IO.Database
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class DMPKProperty
    {
        public int Id { get; set; }
        public DateTime DateOfReport { get; set; }
        public double hERGAssay { get; set; }
    }
}
