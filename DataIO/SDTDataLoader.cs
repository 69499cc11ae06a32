using Datamodels;

namespace DataIO
{
    /// <summary>
    /// The Loader which shall be used to load SDT-Data
    /// </summary>
    /// <example>
    /// <i>Declares a new object'data' as an Instance of the SDTData Class.
    /// SDT-Data from the file located at@"c:\A01Mc.sdt" will be loaded into data.</i>
    /// <code>
    /// SDTData data = SDTDataLoader.GetSDTData(@"c:\A01Mc.sdt");
    /// </code>
    /// </example>
    public class SDTDataLoader
    {
        /// <summary>
        /// Passes filepath on unchecked, so a null or bad path reaches SDTDataFile as is.
        /// </summary>
        public static SDTData GetSDTData(string filepath)
        {
            // Exceptions from either constructor reach the caller uncaught.
            return new SDTData(new SDTDataFile(filepath));
        }
    }
}
