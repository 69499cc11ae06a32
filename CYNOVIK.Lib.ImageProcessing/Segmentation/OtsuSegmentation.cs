/*
 * Segments an image with an Otsu threshold and labels the regions above it. The instance Segment
 * forwards the stored image and size limits. The static overload filters objects by size, rebuilds
 * the label image from what remains and returns it through an out parameter.
 */
using System.Collections.Generic;
using CYNOVIK.Core;
using CYNOVIK.Lib;
using CYNOVIK.Lib.Mathematics.Graph;


namespace CYNOVIK.Lib.ImageProcessing.Segmentation
{
    public class OtsuSegmentation : SegmentationAlgorithm
    {
        #region Member variables
        protected int _minCellSize;
        protected int _maxCellSize;

        #endregion

        #region Constructors

        public OtsuSegmentation(Image srcImg, int minCellSize, int maxCellSize) : base(srcImg)
        {
            _minCellSize = minCellSize;
            _maxCellSize = maxCellSize;
        }

        #endregion


        public override List<SegmentedObjectSet> Segment()
        {
            float[] img = _srcImg.Data;
            // The out argument is the base class field, so ResultImg is set once this returns.
            return Segment(img, _srcImg.Width, _srcImg.Height, _minCellSize, _maxCellSize, out _labeledObjImg);
        }

        public static List<SegmentedObjectSet> Segment(float[] img, int width, int height, int minCellSize, int maxCellSize, out Image labImg)
        {
            SegmentedObjectSet objects = Segment(img, width, height);
            objects = SegmentedObjectUtils.FilterBySize(objects, minCellSize, maxCellSize);
            // The label image is built only from components that passed the size filter.
            float[] objIds = ImageUtils.FromSegmentedObjects(objects.Components, width, height).Data;
            labImg = new Image(width, height, objIds);

            return new List<SegmentedObjectSet>() { objects };
        }


        public static SegmentedObjectSet Segment(float[] img, int width, int height)
        {
            // The thresholded image goes straight to SegmentedObjectMaker, with no extra
            // smoothing.
            float[] thresholdedImg = im3light.Thresholder.ApplyOtsuThreshold(img, width, height, 1, true);
            SegmentedObjectSet objects = SegmentedObjectMaker.Make(thresholdedImg, height);
            return objects;
        }
    }
}
