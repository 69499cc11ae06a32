/*
 * Carries an Opera measurement file path and the per-host image directories for OperaReader.
 */
using System.Collections.Generic;

namespace CYNOVIK.Core.IO
{
    public class OperaPlateLocationInfo : PlateLocationInfo
    {
        public string MeaFilePath { get; set; }
        public List<string> ImageHostDirectoryPaths { get; set; }
    }
}
