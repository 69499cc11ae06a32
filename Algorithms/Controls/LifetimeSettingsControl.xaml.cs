/*
 * Settings control for lifetime fitting: it keeps a LifetimeSettings object in step with its text
 * boxes and passes it, with an exponential lookup table built once in the constructor, to
 * FlimAlgorithms for whole data sets or single pixels. The bin count reaches the settings through
 * the text box handler, while the component count is re-read from its box whenever Settings is
 * read.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Datamodels;
using Lut = Algorithms.Utils.Lut;
using Algorithms;
using Algorithms.Interfaces;

namespace Algorithms.Controls
{
    public partial class LifetimeSettingsControl : UserControl, ILifetimeControl
    {
        /* PUBLIC */
        public delegate void BinSizeChanged(int binCount);

        public LifetimeSettings Settings
        {
            get
            {
                // Returns the stored object itself after refreshing ComponentsCount; text that is
                // not an integer leaves the previous count in place, and BinCount is not read
                // here.
                int compCount;
                if (int.TryParse(CompCountBox.Text, out compCount))
                    settings.ComponentsCount = compCount;
                return settings;
            }
            set
            {
                // Replaces the stored object and shows its bin and component counts; Threshold has
                // no box and is carried along unchanged.
                settings = value;
                BinBox.Text = settings.BinCount.ToString();
                CompCountBox.Text = settings.ComponentsCount.ToString();
            }
        }

        public const int DEFAULT_BIN_COUNT = 1;
        public const int DEFAULT_COMP_COUNT = 1;
        public const int DEFAULT_THRESHOLD = 2100;

        /* PROTECTED */
        protected LifetimeSettings settings = new LifetimeSettings();
        protected Lut ExpLut;

        /* Events */

        public BinSizeChanged OnBinSizeChanged;

        /* CODE */
        public LifetimeSettingsControl()
        {
            this.InitializeComponent();
            
            // The table is built once per control and reused by every lifetime computation below.
            ExpLut = Lut.CreateExpLut(-250.0f,0.1f, 0.1f);
        }

        #region ILifetimeControl Members

        public UIElement GetControl()
        {
            return this;
        }

        public LifetimeData ProcessOneSet(SDTData sdtdata)
        {
            if (sdtdata == null)
                return null;
            LifetimeData result = FlimAlgorithms.ComputeLifetimeLUT(
                sdtdata, Settings, ExpLut);
            return result;
        }

        public ICollection<LifetimeData> ProcessCollection(ICollection<SDTData> sdtdatas)
        {
            if (sdtdatas == null)
                return null;
            List<LifetimeData> results = new List<LifetimeData>();
            foreach (SDTData sdtdata in sdtdatas)
            {
                results.Add(ProcessOneSet(sdtdata));
            }
            return results;

        }
        #endregion ILifetimeControl Members
        /// <summary>
        /// Uses the same settings and lookup table as ProcessOneSet, but only for the pixel at x,
        /// y.
        /// </summary>
        public LifetimeCurve ComputeLifetimeCurve(SDTData sdtdata, int x, int y)
        {
            return FlimAlgorithms.ComputeLifetimeCurveLUT(sdtdata, Settings, x, y, ExpLut);
        }

        #region Event handlers

        private void MagicBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BinBox_Changed(object sender, RoutedEventArgs e)
        {
            int binCount = DEFAULT_BIN_COUNT;
            // TryParse overwrites binCount with 0 when the text is not an integer, so the check
            // below catches both bad text and non-positive values: "abc" and "-3" both become 1.
            int.TryParse(BinBox.Text, out binCount);
            if (binCount <= 0)
                binCount = DEFAULT_BIN_COUNT;
            settings.BinCount = binCount;
            // Subscribers receive the value actually stored, after the fallback.
            if (OnBinSizeChanged != null)
                OnBinSizeChanged(binCount);
        }

        #endregion Event handlers
    }
    public class LifetimeSettings
    {
        /* DATA */
        public int BinCount = LifetimeSettingsControl.DEFAULT_BIN_COUNT;
        public int ComponentsCount = LifetimeSettingsControl.DEFAULT_COMP_COUNT;
        public int Threshold = LifetimeSettingsControl.DEFAULT_THRESHOLD;
    }
}
