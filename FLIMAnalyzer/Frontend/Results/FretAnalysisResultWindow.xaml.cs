/*
 * Shows FRET analysis results. Each result's segments are labelled with the matching loaded file's
 * short name, plotted as one series per file, listed in a table, and fitted with a line of
 * lifetime against YC value. Result ii is paired with entry ii of
 * UIGlobalData.UI.CurrentLoadedFretCollectionData, so both lists must share their order and the
 * loaded list must be at least as long. MockResult fills a result with random values for each
 * connected component and a fixed fit.
 */
using Microsoft.Research.DynamicDataDisplay;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Algorithms;
using Datamodels;
using System.Windows;

namespace Frontend.Results
{
	public partial class FretAnalysisResultWindow : Window
	{
		public static SolidColorBrush[] GraphBrushes = new[] { Brushes.Red, Brushes.DarkGreen, Brushes.Blue,
			Brushes.Turquoise, Brushes.DarkOrange, Brushes.DeepSkyBlue, Brushes.SaddleBrown, Brushes.BlueViolet, Brushes.Coral, Brushes.Navy, Brushes.Cyan, Brushes.Gold};
		
		public FretAnalysisResultWindow(List<FretAnalysisResult> results)
		{
			InitializeComponent();

			var segmentFretData = new List<SegmentFretData>();
			int i = 0;

			for (int ii = 0; ii < results.Count(); ii++) {
				foreach (SegmentFretData res in results[ii].FretResults) {
					res.SdtFileName = UIGlobalData.UI.CurrentLoadedFretCollectionData[ii].FileSet.ShortSdtFile;
				}

				segmentFretData.AddRange(results[ii].FretResults);

				// The brush index wraps after twelve series, so colors repeat instead of running
				// past the array.
				if (i >= GraphBrushes.Count()) i = 0;

				PlotterHelper.AddToPlotter(ref plotter, results[ii].FretResults, GraphBrushes[i], 
					UIGlobalData.UI.CurrentLoadedFretCollectionData[ii].FileSet.ShortSdtFile);

				i++;
			}

			this.resultTable.ItemsSource = segmentFretData;
			// fit[0] is used as the slope and fit[1] as the intercept, both for the drawn line and
			// for its legend.
			float[] fit = linearFitting(segmentFretData);
			PlotterHelper.AddLineToPlotter(ref plotter, segmentFretData, fit[0], fit[1], Brushes.Black, "Y = " + fit[0] + "X + " + fit[1]);
		}

		private float[] linearFitting(List<SegmentFretData> res)
		{
			var x = new float[res.Count];
			var y = new float[res.Count];
			for (int i = 0; i < res.Count; i++) {
				// X is the YC value and Y is the lifetime.
				x[i] = res[i].YCValue;
				y[i] = res[i].Lifetime;
			}
			var linearFit = Utils.LinearFit(x, y);
			return linearFit;
		}
	}

	class MockResult
	{
		internal static FretAnalysisResult GetMockAnalysisResult(im3light.ConnectedComponentSet components)
		{
			var results = new FretAnalysisResult();
			var rnd = new System.Random();

			foreach (im3light.ConnectedComponent comp in components)
			{
				results.FretResults.Add(new SegmentFretData() { 
					Lifetime = rnd.Next(2, 100),
					CFPIntensity = rnd.Next(5, 10),
					YFPIntensity = rnd.Next(1, 30),
					Segment = comp
				});
			}
			results.LinearFitA = -20;
			results.LinearFitB = 8;

			return results;
		}
	}
}
