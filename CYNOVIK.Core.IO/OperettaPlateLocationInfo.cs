/*
 * Identifies an Operetta plate by its database, metadata and image root directories, and plate id.
 */
namespace CYNOVIK.Core.IO
{
    public class OperettaPlateLocationInfo : PlateLocationInfo
    {
        public string DatabaseConnectionString { get; set; }

        public string MetadataRootDirectory { get; set; }

        public string ImageRootDirectory { get; set; }

        public int PlateId { get; set; }
    }
}
