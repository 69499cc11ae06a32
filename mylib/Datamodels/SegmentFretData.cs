/*
 * Holds one segment's two channel intensities, lifetime, index and source file name, and formats
 * them as a tab-separated row.
 */
namespace Datamodels
{
    public class SegmentFretData
    {
        public im3light.ConnectedComponent Segment;
        public float CFPIntensity { get; set; }
        public float YFPIntensity { get; set; }

        public float YCValue
        {
            get { return CFPIntensity != 0 ? YFPIntensity / CFPIntensity : 0; }
        }
        public float Lifetime { get; set; }
        public int SegmentIdx { get; set; }
        public string SdtFileName { get; set; }

        /// <summary>
        /// The column order matches ToString.
        /// </summary>
        public static string Header()
        {
            return "SegmentIdx\tYFPIntensity\tCFPIntensity\tYFPIntensity / CFPIntensity\tLifetime";
        }

        public override string ToString()
        {
            // Divides directly, unlike YCValue, so a CFPIntensity of 0 gives an infinite ratio, or
            // NaN when YFPIntensity is also 0.
            return SegmentIdx + "\t" + YFPIntensity + "\t" + CFPIntensity + "\t" + (YFPIntensity / CFPIntensity) + "\t" + Lifetime;
        }
    }
}
