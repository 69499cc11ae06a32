/*
 * Base class that holds the source image and the labelled result. ResultImg stays unset until a
 * subclass's Segment writes it.
 */
using System.Collections.Generic;
using CYNOVIK.Core;


namespace CYNOVIK.Lib.ImageProcessing.Segmentation
{
    public abstract class SegmentationAlgorithm
    {
        protected Image _srcImg;
        protected Image _labeledObjImg;
        public abstract List<SegmentedObjectSet> Segment();

        protected SegmentationAlgorithm(Image srcImg)
        {
            _srcImg = srcImg;
        }

        public Image ResultImg { get { return _labeledObjImg; } }

        /// <summary>
        /// Replacing the source does not clear an earlier result in ResultImg.
        /// </summary>
        public Image SourceImg { get { return _srcImg; } set { _srcImg = value; } }
    }
}
