/*
 * Draws segmentation overlays on a canvas that lies over an image. Each connected component's
 * block coordinates are scaled to the image's rendered size. Rectangles are bordered boxes that
 * can carry a click handler. Polygons are small dots at the surface points plus an invisible
 * clickable rectangle. A named border can be kept unique per canvas for marking, and invisible
 * rectangles can be highlighted by matching their Tag to a segment. All scaling reads the block
 * size of the currently selected data set from global UI state, so a data set must be selected and
 * the image laid out before these calls.
 */
using Frontend.DataContainers;
using im3light;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Input;

namespace Frontend.Results
{
    class SegmentationRectangleHelper
    {
        /// <summary>
        /// NORMALBRUSH is the fallback colour whenever a caller passes no brush.
        /// </summary>
        static SolidColorBrush NORMALBRUSH = Brushes.Green;
        static double NORMALOPACITY = 0.3;
        static SolidColorBrush SELECTEDBRUSH = Brushes.Red;
        static double SELECTEDOPACITY = 0.8;

        internal static Border AddSegmentationRectangle(ConnectedComponent Segment, Canvas canvas
            , Image image, SolidColorBrush color = null, Action<ConnectedComponent> clickOnRectangleHandler = null)
        {
            if (color == null)
                color = NORMALBRUSH;

            // The fill is Transparent rather than null, so the whole interior receives mouse
            // clicks and not just the outline.
            Rectangle rect = new Rectangle { Fill = Brushes.Transparent };
            if (clickOnRectangleHandler != null)
            {
                rect.Tag = Segment;
                rect.Cursor = Cursors.Hand;
                rect.MouseDown += (object o, MouseButtonEventArgs e) =>
                {
                    clickOnRectangleHandler.Invoke(rect.Tag as ConnectedComponent);
                };
            }
            rect.ToolTip = "x: " + Segment.MinX + ", y: " + Segment.MinY;

            var border = new Border
            {
                Child = rect,
                BorderBrush = color,
                BorderThickness = new Thickness(2),
                Opacity = SELECTEDOPACITY
            };

            // This converts block pixels to rendered pixels. For example, a 512-wide image over a
            // 256-wide block gives a factor of 2, so a segment with MinX 10 is placed at Left 20.
            // An image that is not yet laid out has ActualWidth 0, which shrinks every overlay to
            // zero size.
            double xConst = image.ActualWidth / UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockWidth;
            double yConst = image.ActualHeight / UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockHeight;

            border.Width = Segment.Width * xConst;
            border.Height = Segment.Height * yConst;

            border.SetValue(Canvas.TopProperty, Segment.MinY * yConst);
            border.SetValue(Canvas.LeftProperty, Segment.MinX * xConst);
            border.Tag = Segment;

            canvas.Children.Add(border);
            return border;
        }

        /// <summary>
        /// Hides the first visible rectangle it finds, then shows the first rectangle whose Tag is
        /// the same segment object at opacity 0.2. The match is by reference. Only rectangles
        /// placed directly on the canvas are checked, such as those from AddSegmentationPolygons;
        /// rectangles wrapped in borders are not found.
        /// </summary>
        internal static void HighlightExistingSegmentation(ConnectedComponent segment, Canvas canvas)
        {
            //Unhighlight
            foreach (var child in canvas.Children)
            {
                if (child is Rectangle)
                {
                    Rectangle rect = child as Rectangle;
                    if (rect.Opacity > 0)
                    {
                        rect.Opacity = 0;
                        break;
                    }
                }
            }

            //Highlight
            foreach (var child in canvas.Children)
            {
                if (child is Rectangle)
                {
                    Rectangle rect = (Rectangle)child;
                    if (rect.Tag == segment)
                    {
                        rect.Opacity = .2;
                        break;
                    }
                }
            }
        }


        
        /// <summary>
        /// Adds a rectangle around a segmentation object.
        /// Makes sure that two different segmentation objects cannot be marked at once
        /// What is marked depends on the specified name
        /// 
        /// Use this for increased visibility in the segmentation adjustment process
        /// </summary>
        internal static void AddUniqueBorderForMarking(ConnectedComponent segment, Canvas canvas
            , Image image, SolidColorBrush solidColorBrush, String name)
        {
            //Remove previous segmentation rect
            for (int i = 0; i < canvas.Children.Count; i++)
            {
                // Only the first border with this name is removed. Breaking right after RemoveAt
                // also avoids stepping over the element that shifts into index i.
                if (canvas.Children[i] is Border && ((Border)canvas.Children[i]).Name == name)
                {
                    canvas.Children.RemoveAt(i);
                    break;
                }
            }

            //Add new
            Border border = AddSegmentationRectangle(segment, canvas, image, solidColorBrush);
            // The name is set after the border is added, so the next call with the same name finds
            // and removes this border.
            border.Name = name;
        }


        internal static void AddSegmentationPolygons(ConnectedComponent segment, Canvas canvas, Image image,
            SolidColorBrush color = null, Action<ConnectedComponent> clickOnRectangleHandler = null)
        {

            if (color == null)
                color = NORMALBRUSH;

            double xConst = image.ActualWidth / UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockWidth;
            double yConst = image.ActualHeight / UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockHeight;

            // The rectangle starts at opacity 0 so the dots show through.
            // HighlightExistingSegmentation later raises it to 0.2.
            Rectangle rect = new Rectangle
            {
                Fill = Brushes.Yellow,
                Width = segment.Width * xConst,
                Height = segment.Height * yConst,
                Opacity = 0
            };

            if (clickOnRectangleHandler != null)
            {
                rect.Tag = segment;
                rect.Cursor = Cursors.Hand;
                rect.MouseDown += (object o, MouseButtonEventArgs e) =>
                {
                    clickOnRectangleHandler.Invoke(rect.Tag as ConnectedComponent);
                };
            }

            rect.SetValue(Canvas.TopProperty, segment.MinY * yConst);
            rect.SetValue(Canvas.LeftProperty, segment.MinX * xConst);

            foreach (var point in segment.SurfacePoints)
            {
                Ellipse ellipse = new Ellipse { Fill = color, Width = 4, Height = 4 };
                // Surface points are stored as [x, y], so index 1 sets Top and index 0 sets Left.
                // Each 4-unit dot is anchored at its top-left corner.
                ellipse.SetValue(Canvas.TopProperty, point[1] * yConst);
                ellipse.SetValue(Canvas.LeftProperty, point[0] * xConst);
                canvas.Children.Add(ellipse);
            }

            // The Tag is set here even when there is no click handler, so highlighting can match
            // this rectangle to its segment.
            rect.Tag = segment;
            canvas.Children.Add(rect);
        }
    }
}
