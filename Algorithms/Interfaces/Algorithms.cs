using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Datamodels;


namespace Algorithms.Interfaces
{
    /// <summary>
    /// Interface for algorithm with user interface control 
    /// </summary>
    public interface IAlgorithmControl
    {
        /// <summary>
        /// Generate UIElement containing the user interface control. Invoker need to add the control to the visual tree
        /// </summary>
        /// <returns>UIElement containing the user interface control</returns>
        UIElement GetControl();
    }
        
    /// <summary>
    /// FRET analysis control
    /// </summary>
    public interface IFretAnalysisControl : IAlgorithmControl
    {
        /// <summary>
        /// Process one data set for FRET analysis
        /// </summary>
        /// <param name="fretDataSet">Data input required for analysis</param>
        /// <returns>The result of fret analysis containing all metrics</returns>
        FretAnalysisResult ProcessOneSet(FretDataSet fretDataSet);
        /// <summary>
        /// Process a collection of data sets for FRET analysis
        /// </summary>
        /// <param name="fretDataSets">Collection of data sets</param>
        /// <returns>Collection of analysis results</returns>
        ICollection<FretAnalysisResult> ProcessCollection(ICollection<FretDataSet> fretDataSets);
    }

    /// <summary>
    /// Live time analysis control
    /// </summary>
    public interface ILifetimeControl : IAlgorithmControl
    {
        /// <summary>
        /// Process one data set for live time analysis
        /// </summary>
        /// <param name="sdtdata">Data input required for analysis</param>
        /// <returns>The result of live time analysis containing all metrics</returns>
        LifetimeData ProcessOneSet(SDTData sdtdata);
        /// <summary>
        /// Process a collection of data sets for live time analysis
        /// </summary>
        /// <param name="sdtdatas">Collection of data sets</param>
        /// <returns>Collection of analysis results</returns>
        ICollection<LifetimeData> ProcessCollection(ICollection<SDTData> sdtdatas);

        /// <summary>
        /// Returns the decay curve for the single pixel at (x, y) of the given SDT data. It is not
        /// a whole-set analysis like ProcessOneSet, so callers can inspect one pixel on its own.
        /// </summary>
        LifetimeCurve ComputeLifetimeCurve(SDTData sdtdata, int x, int y);
    }
    
    /// <summary>
    /// Segmentation of FRET image
    /// </summary>
    public interface ISegmentationControl : IAlgorithmControl
    {
        /// <summary>
        /// Process one set
        /// </summary>
        /// <param name="fretData">Data input required for segmentation</param>
        /// <returns>The result of the segmentation</returns>
        SegmentationData ProcessOneSet(FretDataSet fretData);

        /// <summary>
        /// Overload that takes seed points for the segmentation. The name is fully qualified
        /// because this file imports both System.Drawing and System.Windows, and each defines a
        /// Point type; plain Point would not compile.
        /// </summary>
        SegmentationData ProcessOneSet(FretDataSet fretData, List<System.Drawing.Point> seeds);
    }
}
