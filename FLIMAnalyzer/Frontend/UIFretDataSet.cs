/*
 * Wraps one filename set for the UI, loading its SDT data and its CFP and YFP images from disk
 * only on first access and caching the wrappers. FretDataSet combines those three into one model.
 * Segmentation data, lifetime data and FRET results are assigned from outside and announced
 * through property-change notifications, together with matching visibility properties for bound
 * indicators. Dispose drops all cached data so the next access reloads from the files.
 */
using Algorithms;
using DataIO;
using Datamodels;
using Microsoft.Research.DynamicDataDisplay;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Frontend
{
    public class UIFretDataSet : AbstractViewModel
    {
        private FretDataSet _FretDataSet;
        private UISDTData _UISDTData;
        private UIImageData _UICFPImage;
        private UIImageData _UIYFPImage;
        private UISegmentationData _UISegmentationData;
        private UILifetimeData _UILifetimeData;
        private List<SegmentFretData> _FretResults;

        /// <summary>
        /// The drawing surfaces and plotters are created once per data set in the constructor and
        /// kept across Dispose.
        /// </summary>
        public Canvas SegmentationCanvas;
        public Canvas YFPCanvas;
        public ChartPlotter ResultGraph;
        public ChartPlotter LifetimeHistogram;
        public Canvas LifetimeCanvas;

        public FilenameSet FileSet { get; private set; }

        public UIFretDataSet(FilenameSet fileSet)
        {
            FileSet = fileSet;
            YFPCanvas = new Canvas();
            SegmentationCanvas = new Canvas();
            LifetimeCanvas = new Canvas();
            ResultGraph = new ChartPlotter();
            LifetimeHistogram = new ChartPlotter();
        }

        public FretDataSet FretDataSet
        {
            get
            {
                // The model is built once from the three lazily loaded parts; reading this
                // property is what triggers loading the SDT file and both TIFs.
                if (_FretDataSet == null)
                    _FretDataSet = new FretDataSet(UISDTData.SDTData, UICFPImage.ImageData, UIYFPImage.ImageData);

                // These are copied on every read so the model follows the latest segmentation and
                // lifetime assignments, including null when they are cleared.
                _FretDataSet.SegmentationData = (UISegmentationData == null) ? null : UISegmentationData.SegmentationData;
                _FretDataSet.LifetimeData = (UILifetimeData == null) ? null : UILifetimeData.LifetimeData;
                
                return _FretDataSet;
            }
        }

        public int Id
        {
            get { return FileSet.Id; }
        }

        public UISDTData UISDTData
        {
            get
            {
                // The SDT file is read only here; later reads reuse the wrapper until Dispose.
                if (_UISDTData == null)
                    _UISDTData = new UISDTData(SDTDataLoader.GetSDTData(FileSet.SdtFile));

                return _UISDTData;
            }
        }

        public UIImageData UICFPImage
        {
            get
            {
                if (_UICFPImage == null)
                    _UICFPImage = new UIImageData(new ImageData(FileSet.TifFileCFP));
                
                return _UICFPImage;
            }
        }

        public UIImageData UIYFPImage
        {
            get
            {
                if (_UIYFPImage == null)
                    _UIYFPImage = new UIImageData(new ImageData(FileSet.TifFileYFP));

                return _UIYFPImage;
            }
        }

        public UISegmentationData UISegmentationData
        {
            get { return _UISegmentationData; }
            // This also notifies IndicateSegmentationData, since that value derives from this
            // property and no other code here refreshes bindings to it.
            set
            {
                _UISegmentationData = value;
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
            get
            {
                return _FretResults;
            }
            set
            {
                _FretResults = value;
                OnPropertyChanged("FretResults");
                OnPropertyChanged("IndicateResult");
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the indicator keeps its layout space while the data is
        /// absent.
        /// </summary>
        public System.Windows.Visibility IndicateSegmentationData
        {
            get
            {
                if (UISegmentationData == null)
                    return System.Windows.Visibility.Hidden;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility IndicateLifetimeData
        {
            get
            {
                if (UILifetimeData == null)
                    return System.Windows.Visibility.Hidden;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility IndicateResult
        {
            get
            {
                if (FretResults == null)
                    return System.Windows.Visibility.Hidden;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears caches only and raises no change notifications; FileSet and the canvases stay, so
        /// the object can reload on the next property access.
        /// </summary>
        internal void Dispose()
        {
            _FretDataSet = null;
            _FretResults = null;
            _UICFPImage = null;
            _UILifetimeData = null;
            _UISDTData = null;
            _UISegmentationData = null;
            _UIYFPImage = null;
        }
    }
}
