namespace CYNOVIK.Core.IO.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// The three flags are independent and all default to false, so a new UserType grants no rights
    /// until they are set.
    /// </summary>
    public class UserType
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can write.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can write; otherwise, <c>false</c>.
        /// </value>
        public bool CanWrite { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [can acces ip projects].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [can acces ip projects]; otherwise, <c>false</c>.
        /// </value>
        public bool CanAcessEvrotecProjects { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [can acess external projects].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [can acess external projects]; otherwise, <c>false</c>.
        /// </value>
        public bool CanAcessExternalProjects { get; set; }
    }
}
