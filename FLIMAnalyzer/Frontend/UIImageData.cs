/*
 * Wraps ImageData and renders it once into a cached WPF image through Utils.ToBitmap and
 * UIImageConverting; later calls return the same image even if ImageData changes.
 */
using Datamodels;
using System.Windows;
using System.Windows.Media;

namespace Frontend
{
    public class UIImageData
    {
        public ImageData ImageData;

        private ImageSource _imageSource;

        public UIImageData(ImageData imageData)
        {
            ImageData = imageData;
        }

        internal ImageSource AsImageSource()
        {
            if (_imageSource == null)
            {
                System.Drawing.Image b = Algorithms.Utils.ToBitmap(ImageData.Data, ImageData.Width);
                _imageSource = UIImageConverting.ToImageSource(b);
            }
            return _imageSource;
        }
    }
}
