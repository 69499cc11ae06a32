// Stand-in for Microsoft.Research.DynamicDataDisplay's ChartPlotter, Plotter2DExtensions.AddLineGraph and
// PenDescription: a plot area that draws each added graph as a polyline with markers, and a legend.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : ContentControl
    {
        private readonly Canvas _canvas = new Canvas { ClipToBounds = true };
        private readonly StackPanel _legend = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        private readonly TextBlock _range = new TextBlock { VerticalAlignment = VerticalAlignment.Bottom };
        private readonly List<LineGraph> _graphs = new List<LineGraph>();
        private Rect _visible = Rect.Empty;

        public ChartPlotter()
        {
            var grid = new Grid();
            grid.Children.Add(_canvas);
            grid.Children.Add(_legend);
            grid.Children.Add(_range);
            Content = grid;
            _canvas.SizeChanged += (s, e) => Redraw();
        }

        internal void AddGraph(LineGraph graph)
        {
            _graphs.Add(graph);
            _legend.Children.Add(graph.Description.LegendItem);
            if (_visible.IsEmpty)
                FitToView();
            else
                Redraw();
        }

        /// <summary>Makes the visible area the bounds of all graphs' points.</summary>
        public void FitToView()
        {
            _visible = Rect.Empty;
            foreach (var graph in _graphs)
                foreach (var point in graph.GetPoints())
                    _visible.Union(point);
            Redraw();
        }

        /// <summary>Removes all added graphs and their legend entries.</summary>
        public void RemoveUserElements()
        {
            _graphs.Clear();
            _legend.Children.Clear();
            Redraw();
        }

        private void Redraw()
        {
            _canvas.Children.Clear();
            if (_visible.IsEmpty)
            {
                _range.Text = "";
                return;
            }
            double width = _visible.Width > 0 ? _visible.Width : 1, height = _visible.Height > 0 ? _visible.Height : 1;
            foreach (var graph in _graphs)
                graph.Draw(_canvas, p => new Point((p.X - _visible.X) / width * _canvas.ActualWidth,
                    (1 - (p.Y - _visible.Y) / height) * _canvas.ActualHeight));
            _range.Text = string.Format("x: {0:G4} .. {1:G4}   y: {2:G4} .. {3:G4}", _visible.Left, _visible.Right, _visible.Top, _visible.Bottom);
        }
    }

    public static class Plotter2DExtensions
    {
        /// <summary>Adds a line through the source's points, a marker on each point, and a legend entry.</summary>
        public static LineGraph AddLineGraph(this ChartPlotter plotter, IPointDataSource pointSource, Pen linePen,
            ShapeElementPointMarker marker, PenDescription description)
        {
            var graph = new LineGraph(pointSource, linePen, marker, description);
            plotter.AddGraph(graph);
            return graph;
        }
    }

    public class PenDescription
    {
        public PenDescription(string description)
        {
            LegendItem = new Label { Content = description };
        }

        public Control LegendItem { get; }
    }
}
