/*
 * Points LocalDBReader at a plate's XML settings file through Filename.
 */
using System;

namespace CYNOVIK.Core.IO
{
    public class LocalPlateLocationInfo : PlateLocationInfo 
    {
        public String Filename;
    }
}
