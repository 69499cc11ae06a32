/*
 * Shared constants: a code prefix string and a default code length.
 */
namespace CYNOVIK.Core.IO.ChemistryDB
{
    public class Const
    {
        public const string IPKCODE_PREFIX = "EVROTEC";
        public const int IPKCODE_DEFAULT_LENGTH = 11;
    }    
}
