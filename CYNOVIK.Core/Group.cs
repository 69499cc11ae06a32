/*
 * Group record with an ID, a required name and a description. It links to its member users,
 * bookmarked plates and screen projects, and its constants give the name and description of a
 * default guest group.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace CYNOVIK.Core
{
    public class Group
    {
        public const string DEFAULT_GROUP_NAME = "Guest group";
        public const string DEFAULT_GROUP_DESCRIPTION = "Default group for everybody";

        public int ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public virtual System.Collections.Generic.ICollection<User> Members { get; set; }

        public virtual System.Collections.Generic.ICollection<Plate> PlateBookmarks { get; set; }

        public virtual System.Collections.Generic.ICollection<Screen> ScreenProjects { get; set; }
    }
}
