/*
 * Fixed defaults for a 384-well plate, 24 columns by 16 rows, and for a guest account, plus a list
 * of staining method names.
 */
namespace CYNOVIK.Core
{
    public class Constants
    {
        public const int DEFAULT_384PLATE_WIDTH = 24;
        public const int DEFAULT_384PLATE_HEIGHT = 16;
        public const string DEFAULT_USER_NAME = "Guest";
        public const string DEFAULT_USER_FULLNAME = "Guest";
        public const string DEFAULT_USER_DESCRIPTION = "Default account for everybody";
        public const string DEFAULT_PASSWORD = "password";

        /// <summary>
        /// This is a readonly instance field, not a const, so reading it needs a Constants object.
        /// </summary>
        public readonly string[] StainingMethods = new string[] { "Alexa488", "DAPI", "DRAQ5", "ECFP", "GFP", "Hoechst", "mCherry" };
    }
}
