/*
 * Groups the SDT data, the CFP and YFP images, and the segmentation and lifetime data of one FRET
 * measurement.
 */
namespace Datamodels
{
    public class FretDataSet
    {
        public SDTData SDTData { get; set; }
        public ImageData CFPImage { get; set; }
        public ImageData YFPImage { get; set; }
        public SegmentationData SegmentationData { get; set; }
        public LifetimeData LifetimeData { get; set; }

        public FretDataSet(SDTData sdtData, ImageData cfpImage, ImageData yfpImage)
        {
            SDTData = sdtData;
            CFPImage = cfpImage;
            YFPImage = yfpImage;
        }

        /// <summary>
        /// Wraps the two float tables in ImageData through the three-argument constructor, which
        /// leaves SegmentationData and LifetimeData null, and then sets those two.
        /// </summary>
        public FretDataSet(SDTData sdtData, SegmentationData segmentationData, LifetimeData lifetimeData,
            float[][] cfpImage, float[][] yfpImage)
            : this(sdtData, new ImageData(cfpImage), new ImageData(yfpImage))
        {
            SegmentationData = segmentationData;
            LifetimeData = lifetimeData;
        }
    }
}
