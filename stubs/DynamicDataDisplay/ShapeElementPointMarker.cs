// Stand-in for Microsoft.Research.DynamicDataDisplay.PointMarkers.ShapeElementPointMarker: the base of a marker
// that makes one UIElement per point; a graph sets the point's mapped properties (ToolTipText) on it first.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public abstract class ShapeElementPointMarker : DependencyObject
    {
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            "ToolTipText", typeof(string), typeof(ShapeElementPointMarker), new PropertyMetadata(string.Empty));

        public Brush Brush { get; set; }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
        }

        public abstract UIElement CreateMarker();

        public abstract void SetPosition(UIElement marker, Point screenPoint);
    }
}
