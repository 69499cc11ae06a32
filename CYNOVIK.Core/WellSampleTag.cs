namespace CYNOVIK.Core
{
    /// <summary>
    /// Internal class with no members, holding no data or behavior.
    /// </summary>
    internal class WellSampleTag
    {
    }
}
