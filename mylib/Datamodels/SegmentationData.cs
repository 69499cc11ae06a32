/*
 * Holds one connected-component set and has no behaviour of its own.
 */
using im3light;

namespace Datamodels
{
    public class SegmentationData
    {
        public ConnectedComponentSet Ccs;
    }
}
