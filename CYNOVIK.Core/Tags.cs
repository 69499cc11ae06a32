/*
 * String constants that name measurements, grouped as image intensity statistics, cell intensity,
 * count and area values, and a few other scores.
 */
namespace CYNOVIK.Core
{
    public class Tags
    {
        // Image
        public const string MeanImageIntensity = "Mean Image Intensity";
        public const string MedianImageIntensity = "Median Image Intensity";
        public const string StdDevImageIntensity = "StdDev Image Intensity";

        // Cell
        public const string SumCellIntensity = "Sum Cell Intensity";
        public const string MeanCellIntensity = "Mean Cell Intensity";
        public const string MedianCellIntensity = "Median Cell Intensity";
        public const string StdDevCellIntensity = "StdDev Cell Intensity";
        /// <summary>
        /// The stored text is "Cells Number", which differs from the constant's name.
        /// </summary>
        public const string CellNumber = "Cells Number";
        public const string CellArea = "Cell Area";

        // Misc
        public const string ZFactor = "Z-Factor";
        public const string PLLS = "PLLS";
        public const string OutlierProbability = "Outlier prob";
    }
}
