/*
 * Renders the labeled image of a segmentation result as a cached WPF image, returning null while
 * no segmentation is set.
 */
using Algorithms;
using Datamodels;
using System.Windows.Media;

namespace Frontend
{
    public class UISegmentationData
    {
        public SegmentationData SegmentationData { get; set; }

        private ImageSource _imageSource;

        public UISegmentationData(SegmentationData segmentationData)
        {
            SegmentationData = segmentationData;
        }

        internal ImageSource AsImageSource()
        {
            // The cache is not rebuilt if SegmentationData is replaced after the first render.
            if (_imageSource == null && SegmentationData != null)
            {
                float[] images = new float[SegmentationData.Ccs.LabeledImage.Data.Length];
                for (int i = 0; i < images.Length; i++)
                    images[i] = SegmentationData.Ccs.LabeledImage.Data[i] * 250.0f;
                
                System.Drawing.Image b = Utils.ToBitmap(images, SegmentationData.Ccs.LabeledImage.Width);
                _imageSource = UIImageConverting.ToImageSource(b);
            }
            return _imageSource;
        }
    }
}
