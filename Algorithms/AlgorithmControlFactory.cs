/*
 * Static factory methods that each return a new settings control, typed only by the interface it
 * implements, so callers never name the concrete control class.
 */
using Algorithms.Controls;
using Algorithms.Interfaces;
namespace Algorithms
{
    public class AlgorithmControlFactory
    {
        public static IFretAnalysisControl GetAFretAnalysisControl()
        {
            return new FretSettingsControl();
        }

        public static ILifetimeControl GetALifetimeControl()
        {
            return new LifetimeSettingsControl();
        }

        public static ISegmentationControl GetASegmentationControl()
        {
            return new SegmSettingsControl();
        }
    }
}
