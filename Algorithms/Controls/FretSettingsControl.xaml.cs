/*
 * Wraps FRET analysis as a user control: each data set is passed, with the current value of the
 * Settings property, to FlimAlgorithms.FretAnalysisFast, and a collection is handled one set at a
 * time in enumeration order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using mylib;

using Algorithms.Interfaces;
using Datamodels;

namespace Algorithms.Controls
{
    public partial class FretSettingsControl : UserControl, IFretAnalysisControl
    {
        /* PUBLIC */
        public FretSettings Settings { get; set; }

        /* PROTECTED */
        protected FretSettings settings = new FretSettings();

        /* CODE */
        public FretSettingsControl()
        {
            this.InitializeComponent();
        }
        #region IFretAnalysisControl Members

        public UIElement GetControl()
        {
            return this;
        }

        public FretAnalysisResult ProcessOneSet(FretDataSet fretDataSet)
        {
            // A null data set yields a null result rather than an exception.
            if (fretDataSet == null)
                return null;
            FretAnalysisResult result = FlimAlgorithms.FretAnalysisFast(fretDataSet, Settings, false);
            return result;
        }

        public ICollection<FretAnalysisResult> ProcessCollection(ICollection<FretDataSet> fretDataSets)
        {
            if (fretDataSets == null)
                return null;
            // The result list has one entry per input, in the same order; a null element produces
            // a null entry.
            List<FretAnalysisResult> results = new List<FretAnalysisResult>();
            foreach (FretDataSet fretDataSet in fretDataSets)
            {
                results.Add(ProcessOneSet(fretDataSet));
            }
            return results;
        }
        #endregion IFretAnalysisControl Members
    }
    public class FretSettings
    {
    }
}
