/*
 * Wraps SDT data and builds a display image once by summing its block with Utils.ComputeZSum into
 * a matrix, converting that to a bitmap and caching the result.
 */
using Algorithms;
using Datamodels;
using System.Windows.Media;

namespace Frontend
{
    public class UISDTData
    {
        public SDTData SDTData;

        private ImageSource _imageSource;

        public UISDTData(SDTData sdtData)
        {
            SDTData = sdtData;
        }

        internal ImageSource AsImageSource()
        {
            if (_imageSource == null)
            {
                int[][] matrix = Utils.ComputeZSum(SDTData.Data.Block);
                System.Drawing.Image b = Utils.ToBitmap(matrix);
                _imageSource = UIImageConverting.ToImageSource(b);
            }
            return _imageSource;
        }
    }
}
