/*
 * Adds FRET results to a DynamicDataDisplay chart: each segment becomes a point with its Y/C value
 * on the x axis and its lifetime on the y axis, and a fitted line can be drawn across the observed
 * Y/C range. Both helpers pair separate x and y data sources through a CompositeDataSource, and
 * points are drawn by SampleMarker, which places a filled circle of a given size on the screen
 * point.
 */
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.Windows.Shapes;
using System.Windows;
using DataIO.MaskIO;
using System.Windows.Controls;
using Datamodels;

namespace Frontend {
  class PlotterHelper {
    /// <summary>
    /// Draws one series with a zero-width pen, so it shows as coloured 6-pixel markers, then
    /// rescales the chart to fit every graph added so far.
    /// </summary>
    internal static void AddToPlotter(ref ChartPlotter plotter, List<SegmentFretData> list, SolidColorBrush solidColorBrush, string name = "Values") {
      float[] yc = new float[list.Count];
      float[] lifetimefloat = new float[list.Count];
      for (int j = 0; j < list.Count; j++) {
        SegmentFretData elem = list[j];
        yc[j] = elem.YCValue;
        lifetimefloat[j] = elem.Lifetime;
      }
      EnumerableDataSource<float> yDataSource = new EnumerableDataSource<float>(lifetimefloat);
      yDataSource.SetYMapping(Y => Y);

      EnumerableDataSource<float> xDataSource = new EnumerableDataSource<float>(yc);
      xDataSource.SetXMapping(X => X);

      yDataSource.AddMapping(ShapeElementPointMarker.ToolTipTextProperty,
                     X => string.Format("Y/C value is {0}", X));



      CompositeDataSource composite = new CompositeDataSource(xDataSource, yDataSource);

      PenDescription penDesc = new PenDescription(name);
      penDesc.LegendItem.Foreground = solidColorBrush;
      plotter.AddLineGraph(composite,
        new Pen(Brushes.Goldenrod, 0),
        new SampleMarker(solidColorBrush,6),
        penDesc);

      plotter.FitToView();

    }

    /// <summary>
    /// Draws y = cofficient·x + constant between the smallest and largest Y/C value in the list;
    /// for example, coefficient 2, constant 1 and Y/C values from 0.5 to 3 give the segment from
    /// (0.5, 2) to (3, 7). An empty list leaves min at float.MaxValue and max at float.MinValue.
    /// </summary>
    internal static void AddLineToPlotter(ref ChartPlotter plotter, List<SegmentFretData> list, 
      float cofficient, float constant, SolidColorBrush solidColorBrush, string name = "Fit") {
      float min = float.MaxValue;
      float max = float.MinValue;
      foreach (SegmentFretData elm in list) {
        if (elm.YCValue > max) {
          max = elm.YCValue;
        }
        if (elm.YCValue < min) {
          min = elm.YCValue;
        }
      }
      EnumerableDataSource<float> yDataSource = new EnumerableDataSource<float>(new float[] { cofficient * min + constant,cofficient*max + constant });
      yDataSource.SetYMapping(Y => Y);

      EnumerableDataSource<float> xDataSource = new EnumerableDataSource<float>(new float[] {min,max });
      xDataSource.SetXMapping(X => X);

      yDataSource.AddMapping(ShapeElementPointMarker.ToolTipTextProperty,
                     X => string.Format("Y/C value is {0}", X));



      CompositeDataSource composite = new CompositeDataSource(xDataSource, yDataSource);


      plotter.AddLineGraph(composite,
        new Pen(solidColorBrush, 2),
        new SampleMarker(solidColorBrush, 1),
        new PenDescription(name));

    }


  }

  class SampleMarker : ShapeElementPointMarker {
    int _size;

    public SampleMarker (SolidColorBrush solidColorBrush, int size) {
      _size = size;
      this.Brush = solidColorBrush;
    }

    public override UIElement CreateMarker () {
      return new Ellipse {
        Width = _size,
        Height = _size,
        Fill = this.Brush,
        ToolTip = this.ToolTipText
      };
    }

    public override void SetPosition (UIElement marker, Point screenPoint) {
      // Shifts the ellipse left and up by half of Size so its centre, not its top-left corner,
      // sits on the data point.
      Canvas.SetLeft(marker, screenPoint.X - Size / 2);
      Canvas.SetTop(marker, screenPoint.Y - Size / 2);
    }
  }

}
