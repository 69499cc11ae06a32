/*
 * A circular Dynamic Data Display point marker with a chosen diameter and brush. Each ellipse it
 * creates carries the point's tooltip text and is centred on its screen point.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Frontend
{
    class SampleMarker : ShapeElementPointMarker
    {
        int _size;
        public SampleMarker(SolidColorBrush solidColorBrush, int size)
        {
            _size = size;
            Brush = solidColorBrush;
        }
        public override UIElement CreateMarker()
        {
            var mark = new Ellipse
            {
                Width = _size,
                Height = _size,
                Fill = Brush,
                ToolTip = ToolTipText
            };
            return mark;
        }
        public override void SetPosition(UIElement marker, Point screenPoint)
        {
            // The marker is shifted by half its size, so a 6-pixel marker moves 3 left and 3 up
            // and is centred on the point.
            Canvas.SetLeft(marker, screenPoint.X - _size / 2.0);
            Canvas.SetTop(marker, screenPoint.Y - _size / 2.0);
        }
    }
}
