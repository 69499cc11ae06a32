/*
 * Shows the results of a batch FRET analysis: each set's segments are plotted as a separate
 * coloured series and gathered into one table, and a single straight line fitted over all segments
 * together is drawn in black and labelled with its equation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using im3light;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Research.DynamicDataDisplay.Common.Auxiliary;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System.Windows.Media.Effects;
using Datamodels;

namespace Frontend.Results {
  /// <summary>
  /// Interaction logic for FretAnalysisResultWindow.xaml
  /// </summary>
  public partial class FretAnalysisResultWindow : Window {
    public static SolidColorBrush[] GraphBrushes = new SolidColorBrush[] {
      Brushes.Red,
      Brushes.DarkGreen,
      Brushes.Blue,
      Brushes.Turquoise,
      Brushes.DarkOrange,
      Brushes.DeepSkyBlue,
      Brushes.SaddleBrown,
      Brushes.BlueViolet,
      Brushes.Coral,
      Brushes.Navy,
      Brushes.Cyan,
      Brushes.Gold,
      };

    public FretAnalysisResultWindow (List<FretAnalysisResult> results) {
      InitializeComponent();
      List<SegmentFretData> allResults = new List<SegmentFretData>();
      var i = 0;
      foreach (FretAnalysisResult result in results) {
        allResults.AddRange(result.FretResults);
        // The same index picks the colour, cycling after twelve sets so the thirteenth is red
        // again, and looks up the loaded set's Id, so results must arrive in the order and number
        // of CurrentLoadedFretCollectionData.
        PlotterHelper.AddToPlotter(ref plotter, result.FretResults, GraphBrushes[i % GraphBrushes.Length],
          "Set " + UIGlobalData.UI.CurrentLoadedFretCollectionData[i].Id);
        i++;
      }
      this.resultTable.ItemsSource = allResults;
      float[] fit = linearFitting(allResults);
      // fit[0] is passed as the slope and fit[1] as the intercept.
      PlotterHelper.AddLineToPlotter(ref plotter, allResults, fit[0], fit[1], Brushes.Black, "Y = " +fit[0] + "X + " + fit[1]);
    }

    private float[] linearFitting(List<SegmentFretData> res) {
      float[] cvalues=new float[res.Count];
      float[] lifetime = new float[res.Count];
      for (int i = 0; i < res.Count; i++) {
        cvalues[i] = res[i].YCValue;
        lifetime[i] = res[i].Lifetime;
      }
      float[] fit = Algorithms.Utils.LinearFit(cvalues, lifetime);
      return fit;
    }

  }

  class MockResult {
    /// <summary>
    /// Builds a result with one random record per component: lifetime 2 to 99, CFP intensity 5 to 9
    /// and YFP 1 to 29, since Random.Next excludes its upper bound, plus fixed fit values.
    /// </summary>
    internal static FretAnalysisResult GetMockAnalysisResult(ConnectedComponentSet components) {
      FretAnalysisResult ret = new FretAnalysisResult();
      Random r = new Random();
      foreach (ConnectedComponent elm in components) {
        ret.FretResults.Add(
          new SegmentFretData { 
            Lifetime=r.Next(2,100),
            CFPIntensity = r.Next(5,10),
            YFPIntensity = r.Next(1,30),
            Segment = elm,
          });
      }
      ret.LinearFitA = -20;
      ret.LinearFitB = 8;

      return ret;
    }
  }
}
