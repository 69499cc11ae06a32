/*
 * Builds Dynamic Data Display line graphs on a ChartPlotter from segment FRET data, from fitted
 * line coefficients, from plain value arrays and from value-count dictionaries. Each method fills
 * one X and one Y data source, pairs them in a CompositeDataSource and adds the result through
 * AddLineGraph with a SampleMarker and a legend entry. Most of the methods then call FitToView so
 * the axes take in the new series. ClearGraph removes everything users added and waits for a
 * render pass.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Frontend
{
	internal class PlotterHelper
	{
		internal static void AddToPlotter(ref ChartPlotter plotter, List<Datamodels.SegmentFretData> list,
			SolidColorBrush solidColorBrush, string name)
		{
			// The two arrays share an index, so point i is (YCValue, Lifetime) of list item i.
			var xData = new float[list.Count];
			var yData = new float[list.Count];


			for (var i = 0; i < list.Count; i++)
			{
				var item = list[i];
				xData[i] = item.YCValue;
				yData[i] = item.Lifetime;
			}

			var ds1 = new EnumerableDataSource<float>(yData);
			ds1.SetYMapping(Y => Y);

			var ds2 = new EnumerableDataSource<float>(xData);
			ds2.SetXMapping(X => X);

			// The tooltip mapping sits on the lifetime source, so each point's tooltip shows its
			// lifetime value.
			ds1.AddMapping(ShapeElementPointMarker.ToolTipTextProperty,
				X => String.Format("Y/C value is {0}", X));

			var pps = new CompositeDataSource(ds2, ds1);

			var pd = new PenDescription(name);
			pd.LegendItem.Foreground = solidColorBrush;

			// A zero-thickness pen draws no connecting line, so the points show only as 6-pixel
			// markers.
			plotter.AddLineGraph(pps, new Pen(Brushes.Goldenrod, 0),
				new SampleMarker(solidColorBrush, 6), pd);

			plotter.FitToView();
		}

			  
		internal static void AddLineToPlotter(ref ChartPlotter plotter, List<Datamodels.SegmentFretData> list, float cofficient, float constant,
			SolidColorBrush solidColorBrush, string name="Fit")
		{
			// Starting from the opposite extremes lets the first item set both bounds.
			float min = float.MaxValue;
			float max = float.MinValue;

			foreach (Datamodels.SegmentFretData item in list)
			{
				if (item.YCValue>max)
					max = item.YCValue;
				if(item.YCValue<min)
					min = item.YCValue;
			}
			

			// Two endpoints are enough for a straight line y = cofficient·x + constant over the
			// data's YC range; for example, cofficient 2, constant 1 and a range of 0.5 to 3 give
			// (0.5, 2) and (3, 7).
			var yData = new float[2];
			var xData = new float[2];


			
				yData[0] = cofficient*min + constant;
				xData[0] = min;
			
				yData[1] = cofficient*max + constant;
				xData[1] = max;
			
			var ds1 = new EnumerableDataSource<float>(yData);
			ds1.SetYMapping(Y => Y);

			var ds2 = new EnumerableDataSource<float>(xData);
			ds2.SetXMapping(X => X);

			ds1.AddMapping(ShapeElementPointMarker.ToolTipTextProperty,
				X => String.Format("Y/C value is {0}", X));

			var pps = new CompositeDataSource(ds2, ds1);

			// No FitToView is called here, so the line is drawn inside the view left by the
			// earlier scatter call.
			plotter.AddLineGraph(pps, new Pen(solidColorBrush, 2),
				new SampleMarker(solidColorBrush,1), new PenDescription(name));
		}

		internal static void AddGraphToPlotter(ref ChartPlotter plotter, float[] y, SolidColorBrush color, string name, int lineThickness)
		{
			// X is the sample index, so y of length 3 is plotted at x = 0, 1, 2.
			var x = new float[y.Length];
			for (var i = 0; i < x.Length; i++)
				x[i] = i;

			var ds2 = new EnumerableDataSource<float>(y);
			ds2.SetYMapping(Y => Y);
			ds2.AddMapping(ShapeElementPointMarker.ToolTipTextProperty,
				Y => String.Format("Value is {0}", Y));
			var ds1 = new EnumerableDataSource<float>(x);
			ds1.SetXMapping(X => X);

			var pps = new CompositeDataSource(ds1, ds2);

			var pd = new PenDescription(name);
			pd.LegendItem.Foreground = color;

			plotter.AddLineGraph(pps, new Pen(color, lineThickness),
				new SampleMarker(color, 4), pd);
			plotter.FitToView();
		}

		internal static void AddGraphToPlotter(ChartPlotter plotter, Dictionary<float, int> dictionary, SolidColorBrush color, string name, int lineThickness)
		{
			// Keys and Values of one Dictionary enumerate in matching order, so each key stays
			// paired with its own count.
			var ds2 = dictionary.Values.AsYDataSource();
			ds2.SetYMapping(Y => Y);
			ds2.AddMapping(ShapeElementPointMarker.ToolTipTextProperty,
				Y => String.Format("Value is {0}", Y));
			var ds1 = dictionary.Keys.AsXDataSource();
			ds1.SetXMapping(X => X);

			var pps = new CompositeDataSource(ds1, ds2);

			var pd = new PenDescription(name);
			pd.LegendItem.Foreground = color;

			plotter.AddLineGraph(pps, new Pen(color, lineThickness),
				new SampleMarker(color, 4), pd);
			plotter.FitToView();
		}

		internal static void ClearGraph(ref ChartPlotter plotter)
		{
			plotter.RemoveUserElements();
			// A synchronous empty Invoke at Render priority returns only after the dispatcher has
			// handled pending work at that priority, so the removal is on screen before the method
			// returns.
			plotter.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new System.Action(() => { }));
		}
	}
}
