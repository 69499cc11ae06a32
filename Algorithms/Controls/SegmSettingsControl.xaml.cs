/*
 * Settings control for segmentation: text boxes hold the segmentation parameters, a combo box
 * picks which image of a FRET data set is segmented (SDT data, YFP or CFP image), and a checkbox
 * and size box drive manual seed labelling through two delegate fields. Reading Settings re-parses
 * every box into one shared SegmSettings object, which the process methods then adjust and pass to
 * FlimAlgorithms.Segment. Labels from the YFP or CFP images are shrunk by the width ratio to the
 * SDT block grid.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Drawing;
using Point = System.Drawing.Point;
using im3light;
using mylib;

using Datamodels;
using Algorithms;
using Algorithms.Interfaces;

namespace Algorithms.Controls
{
    public partial class SegmSettingsControl : UserControl, ISegmentationControl
    {
        /* PUBLIC */
        public delegate void ToggleManualLabellingMode(bool status);
		public delegate void ManualLabelSizeChanged(int radius);

        public SegmSettings Settings
        {
            get
            {
                // int.Parse and float.Parse throw on empty or non-numeric text, so reading
                // Settings fails until every box holds a valid number; the parsed values overwrite
                // the stored object, which is itself returned.
                settings.ClassCount = int.Parse(ClassesBox.Text);
                settings.GaussWindow = float.Parse(WindowBox.Text);
                settings.MinSegmentSize = int.Parse(MinSegmSizeBox.Text);
                settings.MorphRadius = int.Parse(MorphRadiusBox.Text);
                settings.OverlapThr = float.Parse(OverlapThrBox.Text);
                settings.SegmentationThr = float.Parse(SegmThrBox.Text);
				// SeedRadius comes from LabelRadius, which falls back to DEFAULT_SEED_RADIUS
				// instead of throwing.
				settings.SeedRadius = LabelRadius;
                return settings;
            }
            set
            {
                // Fills every parameter box except ManualLabelSizeBox, so the assigned SeedRadius
                // is not shown and is replaced by that box's value on the next read.
                settings = value;
                ClassesBox.Text = settings.ClassCount.ToString();
                MinSegmSizeBox.Text = settings.MinSegmentSize.ToString();
                MorphRadiusBox.Text = settings.MorphRadius.ToString();
                OverlapThrBox.Text = settings.OverlapThr.ToString();
                SegmThrBox.Text = settings.SegmentationThr.ToString();
                WindowBox.Text = settings.GaussWindow.ToString();
            }
        }

        public int LabelRadius
        {
            get
            {
                // TryParse resets retval to 0 on failure, so callers get the default from the else
                // branch for bad text.
                int retval = DEFAULT_SEED_RADIUS;
                if (int.TryParse(ManualLabelSizeBox.Text, out retval))
                    return retval;
                else
                    return DEFAULT_SEED_RADIUS;
            }
            set
            {
                ManualLabelSizeBox.Text = "" + value;
            }
        }
        public int ClassCount
        {
            get
            {
                // Unlike LabelRadius, this throws on text that is not an integer.
                return int.Parse(ClassesBox.Text);
            }
            set
            {
                ClassesBox.Text = "" + value;
            }
        }
        public const float DEFAULT_OVERLAP_THR = 0.4f;
        public const float DEFAULT_SEGM_THR = 100;
        public const float DEFAULT_WINDOW_SIZE = 1.5f;
        public const int DEFAULT_CLASS_COUNT = 10;
        public const int DEFAULT_MORPH_RADIUS = 6;
        public const int DEFAULT_MIN_SEGMENT_SIZE = 200;
        public const int DEFAULT_SEED_RADIUS = 5;

        /* PROTECTED */
        protected SegmSettings settings = new SegmSettings();
        /// <summary>
        /// ProcessOneSet selects by combo index, not by these strings, so the add order in the
        /// constructor fixes the mapping 0 = SDT, 1 = YFP, 2 = CFP.
        /// </summary>
        protected const string SEGMENTATION_SOURCE_SDT = "SDT";
        protected const string SEGMENTATION_SOURCE_YFP = "YFP";
        protected const string SEGMENTATION_SOURCE_CFP = "CFP";

        /// <summary>
        /// When true, segmentation writes intermediate PNG images under relative file names, so
        /// they land in the process's current directory.
        /// </summary>
        public bool Verbose = false;
        /// <summary>
        /// Public delegate fields rather than events; the handlers below call them only when one is
        /// assigned.
        /// </summary>
        public ToggleManualLabellingMode OnToggleManualLabellingMode;
		public ManualLabelSizeChanged OnManualLabelSizeChanged;


        /* CODE */
        public SegmSettingsControl()
        {
            this.InitializeComponent();
            // Assigning a fresh SegmSettings through the setter fills the boxes with the default
            // values.
            Settings = new SegmSettings();
            SrcBandCombo.Items.Add(SEGMENTATION_SOURCE_SDT);
            SrcBandCombo.Items.Add(SEGMENTATION_SOURCE_YFP);
            SrcBandCombo.Items.Add(SEGMENTATION_SOURCE_CFP);
            SrcBandCombo.SelectedIndex = 0;
        }
        #region ISegmentationControl members
        public UIElement GetControl()
        {
            return this;
        }
        public SegmentationData ProcessOneSet(FretDataSet fretDataset)
        {
            // Computed before the switch, so CFPImage and SDTData must be non-null even for the
            // SDT source. Integer division: a 512-wide CFP image over a 128-wide block gives 4 and
            // labels are scaled by 0.25; a CFP image narrower than the block gives 0 and no
            // scaling.
            int sizeRatio = fretDataset.CFPImage.Width / fretDataset.SDTData.Data.BlockWidth;
            SegmentationData segData;
            switch (SrcBandCombo.SelectedIndex)
            {
                case 0: //SDT
                    segData = ProcessOneSet(fretDataset.SDTData);
                    break;
                case 1: //YFP
                    segData = ProcessOneSet(fretDataset.YFPImage);
                    if (sizeRatio != 0)
                    {
                        // The labelled image is turned into rows, shrunk, and relabelled as
                        // eight-connected components over the full value range, replacing the set
                        // made at image resolution.
                        float[][] origImg = Conversion.ToMatrix(segData.Ccs.LabeledImage.Data, segData.Ccs.LabeledImage.Height);
                        float[][] scaledImage = ImageUtils.Scale(origImg, 1.0f / sizeRatio);
                        segData.Ccs = new ConnectedComponentSet(new Image3DStub(scaledImage), Connectivity.EIGHT, 0.0f, float.MaxValue);
                    }
                    break;
                case 2: //CFP
                    segData = ProcessOneSet(fretDataset.CFPImage);
                    if (sizeRatio != 0)
                    {
                        float[][] origImg = Conversion.ToMatrix(segData.Ccs.LabeledImage.Data, segData.Ccs.LabeledImage.Height);
                        float[][] scaledImage = ImageUtils.Scale(origImg, 1.0f / sizeRatio);
                        segData.Ccs = new ConnectedComponentSet(new Image3DStub(scaledImage), Connectivity.EIGHT, 0.0f, float.MaxValue);

                    }
                    break;
                default:
                    // Reached when nothing is selected (index -1) or the index lies beyond the
                    // three added items.
                    throw new System.NotImplementedException("Undefined segmentation source.");
            }
            return segData;
        }

        public SegmentationData ProcessOneSet(FretDataSet fretDataset, List<Point> seeds)
        {
            // Same dispatch and rescaling as the overload above, with the seed points passed on to
            // each source.
            int sizeRatio = fretDataset.CFPImage.Width / fretDataset.SDTData.Data.BlockWidth;
            SegmentationData segData;
            switch (SrcBandCombo.SelectedIndex)
            {
                case 0: //SDT
                    segData = ProcessOneSet(fretDataset.SDTData, seeds);
                    break;
                case 1: //YFP
                    segData = ProcessOneSet(fretDataset.YFPImage, seeds);
                    if (sizeRatio != 0)
                    {
                        float[][] origImg = Conversion.ToMatrix(segData.Ccs.LabeledImage.Data, segData.Ccs.LabeledImage.Height);
                        float[][] scaledImage = ImageUtils.Scale(origImg, 1.0f / sizeRatio);
                        segData.Ccs = new ConnectedComponentSet(new Image3DStub(scaledImage), Connectivity.EIGHT, 0.0f, float.MaxValue);
                    }
                    break;
                case 2: //CFP
                    segData = ProcessOneSet(fretDataset.CFPImage, seeds);
                    if (sizeRatio != 0)
                    {
                        float[][] origImg = Conversion.ToMatrix(segData.Ccs.LabeledImage.Data, segData.Ccs.LabeledImage.Height);
                        float[][] scaledImage = ImageUtils.Scale(origImg, 1.0f / sizeRatio);
                        segData.Ccs = new ConnectedComponentSet(new Image3DStub(scaledImage), Connectivity.EIGHT, 0.0f, float.MaxValue);
                    }
                    break;
                default:
                    throw new System.NotImplementedException("Undefined segmentation source.");
            }
            return segData;
        }
        #endregion ISegmentationControl members
        #region processMembers

        internal SegmentationData ProcessOneSet(SDTData sdtdata, List<Point> seeds = null)
        {
            if (sdtdata == null)
                return null;
            // Collapses the SDT block into a 2D float image with Utils.ComputeZSumFloat; that
            // image is what gets segmented.
            float[][] zSum = Utils.ComputeZSumFloat(sdtdata.Data.Block);
            if (Verbose)
                ImageUtils.SaveToPngNormalize(zSum, "flim_zsum.png");
            SegmentationData ret = new SegmentationData();
            // Settings returns the control's own object, so the seed list and threshold scaling
            // below change it; the scaling does not build up across calls because each read of
            // Settings re-parses SegmThrBox first.
            SegmSettings workingsettings = Settings;
            workingsettings.Seeds = seeds;
            // The threshold is multiplied by the data's PhotonsPerCount: a box value of 100 with
            // PhotonsPerCount 2 segments at 200.
            workingsettings.SegmentationThr *= sdtdata.Data.PhotonsPerCount;
            ret.Ccs = FlimAlgorithms.Segment(zSum, workingsettings, Verbose);
            if (Verbose)
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(ret.Ccs.LabeledImage.Data, ret.Ccs.LabeledImage.Height), "labelledimg.png");
            return ret;
        }

        /// <summary>
        /// Segments a single intensity image.
        /// </summary>
        protected SegmentationData ProcessOneSet(ImageData image, List<Point> seeds = null)
        {
            // Intensity images use the threshold as typed, without the PhotonsPerCount scaling
            // applied to SDT data; image must be non-null.
            SegmentationData ret = new SegmentationData();
            SegmSettings workingsettings = Settings;
            workingsettings.Seeds = seeds;
            ret.Ccs = FlimAlgorithms.Segment(Conversion.ToMatrix(image.Data, image.Height), workingsettings, Verbose);
            if (Verbose)
                ImageUtils.SaveToPngNormalize(Conversion.ToMatrix(ret.Ccs.LabeledImage.Data, ret.Ccs.LabeledImage.Height), "labelledimg.png");
            return ret;

        }

        #endregion processMembers
        #region event handlers

        private void ManualLabelCheck_Click(object sender, RoutedEventArgs e)
        {
            // The clear button and size box are usable only while manual labelling is checked; the
            // cast expects IsChecked to be true or false.
            ClearManualLabelBtn.IsEnabled = (bool)ManualLabelCheck.IsChecked;
            ManualLabelSizeBox.IsEnabled = (bool)ManualLabelCheck.IsChecked;
            if (OnToggleManualLabellingMode != null)
                OnToggleManualLabellingMode((bool)ManualLabelCheck.IsChecked);
        }

        private void ClearManualLabelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clearing is signalled as switching manual labelling off and then on again, in that
            // order, so a subscriber sees a reset and the mode ends up on.
            if (OnToggleManualLabellingMode != null)
            {
                OnToggleManualLabellingMode(false);
                OnToggleManualLabellingMode(true);
            }
        }

        private void ManualLabelSize_Changed(object sender, RoutedEventArgs e)
        {
            // The radius comes through LabelRadius, so bad text reports DEFAULT_SEED_RADIUS.
            if(OnManualLabelSizeChanged!=null)
                OnManualLabelSizeChanged(LabelRadius);

        }
        #endregion event handlers
    }
    /// <summary>
    /// Parameter set passed to FlimAlgorithms.Segment, with defaults taken from the control's
    /// constants; Seeds stays null unless a process method assigns a list.
    /// </summary>
    public class SegmSettings
    {
        /* DATA */
        public List<Point> Seeds = null;
        public float GaussWindow = SegmSettingsControl.DEFAULT_WINDOW_SIZE;
        public int ClassCount = SegmSettingsControl.DEFAULT_CLASS_COUNT;
        public int MorphRadius = SegmSettingsControl.DEFAULT_MORPH_RADIUS;
        public int MinSegmentSize = SegmSettingsControl.DEFAULT_MIN_SEGMENT_SIZE;
        public float OverlapThr = SegmSettingsControl.DEFAULT_OVERLAP_THR;
        public float SegmentationThr = SegmSettingsControl.DEFAULT_SEGM_THR;
        public int SeedRadius = SegmSettingsControl.DEFAULT_SEED_RADIUS;
    }

}
