/*
 * View-model wrappers that pair each loaded data model with a WPF image built on first request and
 * then cached. A per-file-set view model loads the SDT file and both TIF channels on first access.
 * It raises change notices when segmentation, lifetime or result data are attached. Bitmaps from
 * the algorithms layer become image sources by being written as BMP into a memory stream. Each
 * wrapper builds its image only once, so changing its data object afterwards does not refresh the
 * picture. New data is attached by assigning a new wrapper.
 */
using Algorithms;
using Datamodels;
using Microsoft.Research.DynamicDataDisplay;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Frontend {
    public class UILifetimeData
    {
        public LifetimeData LifetimeData;
        private ImageSource _imageSource;

        public UILifetimeData(LifetimeData lifetimeData)
        {
            this.LifetimeData = lifetimeData;
        }

        internal ImageSource AsImageSource()
        {
            // With no lifetime data the method returns null without caching it, so the check runs
            // again on every call until data is present.
            if (_imageSource == null && this.LifetimeData != null)
            {
                var image = Utils.ToBitmap(this.LifetimeData.Lifetime);
                _imageSource = UIImageConverting.ToImageSource(image);
            }
            return _imageSource;
        }
    }

    public class UIFretDataSet : AbstractViewModel
    {
        public DataIO.FilenameSet FileSet { get; private set; }
        
        private FretDataSet _FretDataSet;
        private UISDTData _UISDTData;
        private UIImageData _UICFPImage;
        private UIImageData _UIYFPImage;
        private UISegmentationData _UISegmentationData;
        private UILifetimeData _UILifetimeData;

        private List<SegmentFretData> _FretResults;

        /// <summary>
        /// These canvases and the plotter are created per data set, so overlays drawn for one set
        /// stay attached to that set.
        /// </summary>
        public Canvas SegmentationCanvas;
        public Canvas YFPCanvas;
        public ChartPlotter Plotter;
        public Canvas LifetimeCanvas;

        public UIFretDataSet(DataIO.FilenameSet fileSet)
        {
            
            this.FileSet = fileSet;
            this.YFPCanvas = new Canvas();
            this.SegmentationCanvas = new Canvas();
            this.LifetimeCanvas = new Canvas();

            //Dynamic data display
            this.Plotter = new ChartPlotter();
            this.Plotter.Focusable = false;
        }

        /// <summary>
        /// Represents current state of this dataset
        /// 
        /// Only object that actually changes.
        /// </summary>
        public FretDataSet FretDataSet
        {
            get
            {
                // The first call forces the SDT file and both TIF images to load through their
                // lazy getters. Later calls reuse the same object but copy segmentation and
                // lifetime from the current wrappers each time. Either value is set to null when
                // its wrapper is absent.
                if (_FretDataSet == null)
                    _FretDataSet = new FretDataSet(UISDTData.SDTData, UICFPImage.ImageData, UIYFPImage.ImageData);

                _FretDataSet.SegmentationData = this.UISegmentationData != null ? this.UISegmentationData.SegmentationData : null;
                _FretDataSet.LifetimeData = this.UILifetimeData != null ? this.UILifetimeData.LifetimeData : null;

                return _FretDataSet;
            }
        }

        public int Id { get { return this.FileSet.Id; } }

        public UISDTData UISDTData {
            get {

                if (_UISDTData == null)
                    _UISDTData = new UISDTData(DataIO.SDTDataLoader.GetSDTData(this.FileSet.SdtFile));

                return _UISDTData;
            }
        }
        public UIImageData UICFPImage
        {
            get
            {
                if (_UICFPImage == null)
                    _UICFPImage = new UIImageData(new ImageData(this.FileSet.TifFileCFP));

                return _UICFPImage;
            }
        }
        public UIImageData UIYFPImage
        {
            get
            {
                if (_UIYFPImage == null)
                    _UIYFPImage = new UIImageData(new ImageData(this.FileSet.TifFileYFP));

                return _UIYFPImage;
            }
        }
        public UISegmentationData UISegmentationData {
            get { return _UISegmentationData; }
            set {
                _UISegmentationData = value;
                // The dependent Indicate property is raised too, because its value is computed
                // from this one and bindings would not otherwise refresh it.
                OnPropertyChanged("UISegmentationData");
                OnPropertyChanged("IndicateSegmentationData");
            }
        }
        public UILifetimeData UILifetimeData
        {
            get { return _UILifetimeData; }
            set
            {
                _UILifetimeData = value;
                OnPropertyChanged("UILifetimeData");
                OnPropertyChanged("IndicateLifetimeData");
            }
        }
        public List<SegmentFretData> FretResults
        {
            get { return _FretResults; }
            set
            {
                _FretResults = value;
                OnPropertyChanged("FretResults");
                OnPropertyChanged("IndicateResult");
            }
        }

        //Listbox datatriggers
        public Visibility IndicateSegmentationData
        {
            get
            {
                // Hidden, rather than Collapsed, keeps the indicator's layout space reserved, so
                // list rows keep the same width.
                if (this.UISegmentationData == null)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }
        public Visibility IndicateLifetimeData
        {
            get
            {
                if (this.UILifetimeData == null)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }
        public Visibility IndicateResult
        {
            get
            {
                if (this.FretResults == null)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

    }

    static class UIImageConverting
    {
        /// <summary>
        /// Converts a System.Drawing.Bitmap to ImageSource. 
        /// The created image source is memory based and therefore needs to be saved.
        /// </summary>
        public static ImageSource ToImageSource(System.Drawing.Image image)
        {
            var bi = new BitmapImage();
            bi.BeginInit();

            // The stream is not disposed, because the BitmapImage keeps it as its source.
            MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

            // Rewinds the stream to the start. After Save the position is at the end, and decoding
            // from there would find no data.
            ms.Seek(0, SeekOrigin.Begin);

            bi.StreamSource = ms;

            bi.EndInit();

            return bi;
        }
    }


    public class UIImageData
    {
        public ImageData ImageData;
        private ImageSource _imageSource;

        public UIImageData(ImageData imageData)
        {
            this.ImageData = imageData;
        }

        internal ImageSource AsImageSource()
        {
            if (_imageSource == null) {
                // The flat pixel array is passed together with its Width, so the values can be
                // laid out in rows.
                var image = Utils.ToBitmap(this.ImageData.Data, ImageData.Width);
                _imageSource = UIImageConverting.ToImageSource(image);
            }
            return _imageSource;
        }
    }

    public class UISDTData
    {
        public SDTData SDTData;
        private ImageSource _imageSource;

        public UISDTData(SDTData sdtData)
        {
            this.SDTData = sdtData;
        }

        internal ImageSource AsImageSource()
        {
            if (_imageSource == null)
            {
                // Sums the block along Z, giving one value per pixel for display.
                var sum = Utils.ComputeZSum(SDTData.Data.Block);
                var image = Utils.ToBitmap(sum);
                _imageSource = UIImageConverting.ToImageSource(image);
            }
            return _imageSource;
        }
    }

    public class UISegmentationData
    {
        public SegmentationData SegmentationData {
            get; set;
        }

        private ImageSource _imageSource;

        public UISegmentationData(SegmentationData segmentationData)
        {
            this.SegmentationData = segmentationData;
        }

        internal ImageSource AsImageSource()
        {
            if (_imageSource == null && SegmentationData != null)
            {
                // Each label is multiplied by 250. For example, background 0 stays 0 and label 1
                // becomes 250. How larger products are shown depends on ToBitmap.
                float[] image = new float[SegmentationData.Ccs.LabeledImage.Data.Length];

                for (int i = 0; i < image.Length; i++)
                {
                    image[i] = SegmentationData.Ccs.LabeledImage.Data[i] * 250;
                }

                System.Drawing.Image bitmap = Algorithms.Utils.ToBitmap(image, SegmentationData.Ccs.LabeledImage.Width);
                _imageSource = UIImageConverting.ToImageSource(bitmap);
            }
            return _imageSource;
        }
    }
}
