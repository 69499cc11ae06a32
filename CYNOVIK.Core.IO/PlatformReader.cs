using System;

namespace CYNOVIK.Core.IO
{
    /// <summary>
    /// Provides a general interface for any class that loads a plate.
    /// </summary>
    public abstract class PlatformReader
    {
        public String Name;

        /// <summary>
        /// Loads a plate based on where it is stored.
        /// </summary>
        /// <param name="info">The location of the plate in the persistant data source.</param>
        /// <returns>The loaded plate.</returns>
        public abstract Plate LoadPlate(PlateLocationInfo info);
    }
}
