using System.Linq;

namespace CYNOVIK.Core.IO
{
    /// <summary>
    /// This abstract class provides all of the necessary information for a class derived from
    /// PlatformReader to load a plate.  For instance, a plate that is loaded from a file
    /// stored on the local file system would have the name of that file.
    /// </summary>
    public abstract class PlateLocationInfo 
    {
        /// <summary>
        /// Protected so that only derived location types can be created.
        /// </summary>
        protected PlateLocationInfo()
        { }
    }
}
