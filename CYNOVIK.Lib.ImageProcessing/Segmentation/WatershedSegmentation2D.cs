/*
 * Wraps the flood methods as a SegmentationAlgorithm. The constructor picks either thresholded,
 * h-limited flooding or seed-grown flooding. Segment runs the chosen flood with 8-connectivity,
 * keeps the label map as the labeled object image, and groups it into one object set.
 */
using System.Collections.Generic;
using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics.Statistics;
using CYNOVIK.Lib.Mathematics.Graph;

namespace CYNOVIK.Lib.ImageProcessing.Segmentation
{
    public class WatershedSegmentation2D : SegmentationAlgorithm
    {
        /// <summary>
        /// Background threshold and h used when only the source image is given.
        /// </summary>
        public const int DEFAULT_BG_THRESHOLD = 10;
        public const int DEFAULT_FLOODED_THRESHOLD = 15;

        private int _backgroundThreshold;
        private int _floodedThreshold;
        private Image _seedImg;
        private string _mode;
        public WatershedSegmentation2D(Image srcImg)
            : this(srcImg, WatershedSegmentation2D.DEFAULT_BG_THRESHOLD,
                          WatershedSegmentation2D.DEFAULT_FLOODED_THRESHOLD)
        {
            ;
        }

        public WatershedSegmentation2D(Image srcImg, int backgroundThreshold, int floodedThreshold)
            : base(srcImg)
        {
            _backgroundThreshold = backgroundThreshold;
            _floodedThreshold = floodedThreshold;
            _mode = "h-max";
        }

        /// <summary>
        /// Seeded mode never sets the flooded threshold, so it keeps its default of 0, which the
        /// seeded path does not read.
        /// </summary>
        public WatershedSegmentation2D(Image srcImg, int backgroundThreshold, Image seedImg)
            : base(srcImg)
        {
            _backgroundThreshold = backgroundThreshold;
            _seedImg = seedImg;
            _mode = "seeded";
        }

        public override List<SegmentedObjectSet> Segment()
        {
            float[] ws = this.WatershedSegmentation();
            _labeledObjImg = new Image(_srcImg.Width, _srcImg.Height, ws);
            // Objects are grouped with 4-connectivity, although flooding used 8-connectivity.
            SegmentedObjectSet objSet = Lib.Mathematics.Graph.SegmentedObjectMaker.Make(ws, _srcImg.Height, Connectivity2D.C4);
            return new List<SegmentedObjectSet>() { objSet };
        }

        private float[] WatershedSegmentation()
        {
            Watershed ws = new Watershed();
            Connectivity2D conn = Connectivity2D.C8;
            // Any mode other than "seeded" takes the h-limited path, passing the flooded threshold
            // as h.
            switch (_mode)
            {
                case "seeded":
                    return ws.WatershedIFTSeeded(_srcImg, _seedImg, _backgroundThreshold, conn);
                default:
                    return ws.WatershedIFT(_srcImg, _backgroundThreshold, _floodedThreshold, conn);
            }
        }
    }
}
