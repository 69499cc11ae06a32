/*
 * Draws segment overlays on a Canvas laid over an image, turning segment coordinates in data
 * blocks into image pixels through the ratio of image size to the selected data set's BlockWidth
 * and BlockHeight. Rectangle segments are bordered, optionally clickable areas that carry their
 * ConnectedComponent in Tag. HighlightExistingSegmentation and AddUniqueBorderForMarking find
 * overlays again by that Tag or by a Border name. The polygon variant plots each surface point as
 * a dot under a clickable area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using im3light;

namespace Frontend.Results
{
    class SegmentationRectangleHelper
    {
        internal static Border AddSegmentationRectangle(ConnectedComponent segment, Canvas canvas, double imgWidth, double imgHeight, SolidColorBrush color, double borderOpacity, System.Action<ConnectedComponent> clickOnRectangleHandler=null)
        {
            // Example: an image 512 pixels wide over a BlockWidth of 128 gives widthMult 4, so a
            // segment at MinX 10 with Width 5 is drawn at left 40 with width 20.
            var widthMult = imgWidth/UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockWidth;
            var heightMult = imgHeight/UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockHeight;
            // At opacity 0 the filled rectangle is invisible but still takes mouse clicks.
            var rect = new Rectangle
                           {
                               Fill = Brushes.Yellow,
                               Width = segment.Width*widthMult,
                               Height = segment.Height*heightMult,
                               Opacity = 0
                           };
            if (clickOnRectangleHandler != null)
            {
                rect.Tag = segment;
                rect.Cursor = Cursors.Hand;
                rect.MouseLeftButtonDown += (o, e) =>
                                                    {
                                                        clickOnRectangleHandler(rect.Tag as ConnectedComponent);
                                                    };
            }
            // The tooltip gives block coordinates, not scaled pixels.
            rect.ToolTip = "x: " + segment.MinX + ", y: " + segment.MinY;


            var border = new Border
                             {
                                 Child = rect,
                                 BorderBrush = color,
                                 BorderThickness = new Thickness(1),
                                 Opacity = borderOpacity,
                                 Width = segment.Width*widthMult,
                                 Height = segment.Height*heightMult
                             };
            // The position goes on the Border because the Border, not the rectangle, is the canvas
            // child.
            border.SetValue(Canvas.TopProperty, (segment.MinY)*heightMult);
            border.SetValue(Canvas.LeftProperty, (segment.MinX)*widthMult);

            // HighlightExistingSegmentation compares this Tag by reference to find the segment's
            // overlay.
            border.Tag = segment;

            canvas.Children.Add(border);
            return border;

        }

        /// <summary>
        /// The first pass dims the first fully opaque border to 0.3, and the second brings the
        /// border tagged with segment to 1. Each pass stops at its first match.
        /// </summary>
        internal static void HighlightExistingSegmentation(ConnectedComponent segment, Canvas canvas)
        {
            foreach (var o in canvas.Children)
            {
                var b = o as Border;
                if ((b != null) && (b.Opacity == 1))
                {
                    b.Opacity=0.3;
                    break;
                }
            }

            foreach (var o in canvas.Children)
            {
                var b = o as Border;
                if ((b != null) && (b.Tag == segment))
                {
                    b.Opacity = 1;
                    break;
                }
            }
            
        }

        internal static void AddUniqueBorderForMarking(ConnectedComponent segment, Canvas canvas, Image image, SolidColorBrush solidColorBrush, string name)
        {
            // The loop stops after one removal, so indices do not shift under it, and at most one
            // border with the name is removed.
            for (int i = 0; i < canvas.Children.Count; i++)
            {
                if ((canvas.Children[i] is Border) && ((canvas.Children[i] as Border).Name==name))
                {
                    canvas.Children.RemoveAt(i);
                    break;
                }
            }
            
            // The name is set after creation, so the next call finds and replaces this border; it
            // gets opacity 0.6 and no click handler.
            var border = AddSegmentationRectangle(segment, canvas, image.Source.Width, image.Source.Height, solidColorBrush, 0.6);
            border.Name = name;


        }


        internal static void AddSegmentationPolygons(ConnectedComponent segment, Canvas canvas, double imgWidth, double imgHeight, SolidColorBrush color, System.Action<ConnectedComponent> clickOnRectangleHandler = null)
        {
            var widthMult = imgWidth / UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockWidth;
            var heightMult = imgHeight / UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.BlockHeight;
            var rect = new Rectangle
            {
                Fill = Brushes.Yellow,
                Width = segment.Width * widthMult,
                Height = segment.Height * heightMult,
                Opacity = 0
            };
            if (clickOnRectangleHandler != null)
            {
                rect.Tag = segment;
                rect.Cursor = Cursors.Hand;
                rect.MouseLeftButtonDown += (o, e) =>
                {
                    clickOnRectangleHandler(rect.Tag as ConnectedComponent);
                };
            }
            // Here the rectangle is itself the canvas child, so it is positioned directly rather
            // than through a Border.
            rect.SetValue(Canvas.TopProperty, (segment.MinY) * heightMult);
            rect.SetValue(Canvas.LeftProperty, (segment.MinX) * widthMult);
            // p[0] is the x and p[1] the y of a surface point in blocks; only the position is
            // scaled, and each dot stays 1×1.
            foreach(int[] p in segment.SurfacePoints)
            {
                var ellipse = new Ellipse
                {
                    Fill = color,
                    Width = 1,
                    Height = 1
                };
                ellipse.SetValue(Canvas.TopProperty, p[1] * heightMult);
                ellipse.SetValue(Canvas.LeftProperty, p[0] * widthMult);
                canvas.Children.Add(ellipse);
            }
            // Tag is set whether or not a handler was given.
            rect.Tag = segment;

            // Added after the dots, the rectangle lies above them and receives the clicks.
            canvas.Children.Add(rect);

        }
    }
}
