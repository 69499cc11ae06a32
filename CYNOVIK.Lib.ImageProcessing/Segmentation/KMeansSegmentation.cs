/*
 * Segments an image by splitting intensities at a k-means threshold and labelling the resulting
 * regions. The instance Segment passes the stored image and size limits to the static overload.
 * That overload filters the objects by size and writes the labelled image into the base class
 * field.
 */
using System.Collections.Generic;
using CYNOVIK.Core;
using CYNOVIK.Lib;
using CYNOVIK.Lib.Mathematics.Graph;
using CYNOVIK.Lib.Mathematics.Statistics;
using static mylib.Conversion;


namespace CYNOVIK.Lib.ImageProcessing.Segmentation
{
    public class KMeansSegmentation : SegmentationAlgorithm
    {
        #region Member variables
        protected int _classCount;
        protected int _minCellSize;
        protected int _maxCellSize;
        #endregion

        #region Constructors
        // constructors
        public KMeansSegmentation(Image srcImg, int classCount, int minCellSize = 0, int maxCellSize = int.MaxValue) : base(srcImg)
        {
            _classCount = classCount;
            _minCellSize = minCellSize;
            _maxCellSize = maxCellSize;
        }
        #endregion


        public override List<SegmentedObjectSet> Segment()
        {
            float[] img = _srcImg.Data;

            // Passing out _labeledObjImg fills the base field that ResultImg returns.
            return Segment(img, _classCount, _srcImg.Width, _srcImg.Height, _minCellSize, _maxCellSize, out _labeledObjImg);
        }

        public static List<SegmentedObjectSet> Segment(float[] img, int classCount, int width, int height, int minCellSize, int maxCellSize, out Image labImg)
        {
            SegmentedObjectSet objects = Segment(img, width, height,classCount);
            objects = SegmentedObjectUtils.FilterBySize(objects, minCellSize, maxCellSize);
            List<SegmentedObjectSet> components = new List<SegmentedObjectSet>();
            components.Add(objects);
            // The label image is rebuilt from the filtered components, so removed objects do not
            // appear in it.
            float[] objIds = ImageUtils.FromSegmentedObjects(objects.Components, width, height).Data;
            labImg = new Image(width, height, objIds);

            return components;
        }


        public static SegmentedObjectSet Segment(float[] img, int width, int height, int classCount)
        {
            // classCount sets how many k-means thresholds are computed, but only the first is
            // applied below, which gives a two-level image.
            float[] thresholds = im3light.Thresholder.GetKmeansThresholds(img, classCount);
            // The flat array is reshaped into rows of height before thresholding and flattened
            // again afterwards.
            float[] thresholdedImg = mylib.ImageUtils.ApplyThresholds(img.ToMatrix(height), new float[] { thresholds[0] }).ToVector();
            SegmentedObjectSet objects = SegmentedObjectMaker.Make(thresholdedImg, height);
            return objects;
        }
    }
}
