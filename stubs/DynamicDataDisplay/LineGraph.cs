// Stand-in for Microsoft.Research.DynamicDataDisplay's line-and-marker graph: the points of a data source
// drawn on a plotter's canvas as a polyline in the pen, with a marker at each point.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class LineGraph
    {
        private readonly IPointDataSource _source;
        private readonly Pen _pen;
        private readonly ShapeElementPointMarker _marker;

        internal LineGraph(IPointDataSource source, Pen pen, ShapeElementPointMarker marker, PenDescription description)
        {
            _source = source;
            _pen = pen;
            _marker = marker;
            Description = description;
        }

        internal PenDescription Description { get; }

        internal IEnumerable<Point> GetPoints()
        {
            for (int i = 0; i < _source.Count; i++)
            {
                var point = new Point();
                _source.GetPoint(i, ref point);
                yield return point;
            }
        }

        internal void Draw(Canvas canvas, Func<Point, Point> toScreen)
        {
            var line = new Polyline { Stroke = _pen.Brush, StrokeThickness = _pen.Thickness };
            canvas.Children.Add(line);
            int i = 0;
            foreach (var point in GetPoints())
            {
                var screenPoint = toScreen(point);
                line.Points.Add(screenPoint);
                _source.ApplyMappings(i++, _marker);
                var element = _marker.CreateMarker();
                _marker.SetPosition(element, screenPoint);
                canvas.Children.Add(element);
            }
        }
    }
}
