/*
 * Hosts the segmentation, lifetime-fitting and FRET-analysis controls supplied by
 * AlgorithmControlFactory and shows the selected data set's images, overlay canvases, graphs and
 * result table. It keeps no data of its own: each step reads and writes
 * UIGlobalData.UI.SelectedFretDataSet, so the three steps must run in order. Segmentation fills
 * UISegmentationData, lifetime fitting needs it and fills UILifetimeData, and analysis needs both.
 * Switching the selected set swaps every image, canvas, plotter and the table to that set's
 * objects. Clicks on the SDT image either add manual labels or fit and plot the lifetime curve of
 * the clicked pixel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Algorithms;
using DataIO;
using Algorithms.Interfaces;
using Datamodels;

using im3light;


using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace Frontend
{
    /// <summary>
    /// Interaction logic for MainControls.xaml
    /// </summary>
    /// 
    public partial class MainControls : UserControl
    {
        /// <summary>
        /// Each algorithm control comes from the factory, and its WPF view is placed in a stack
        /// panel in the constructor.
        /// </summary>
        private IFretAnalysisControl _fretAnalysisControl = AlgorithmControlFactory.GetAFretAnalysisControl();
        private ISegmentationControl _segmentationControl = AlgorithmControlFactory.GetASegmentationControl();
        private ILifetimeControl _lifetimeControl = AlgorithmControlFactory.GetALifetimeControl();

        //needed for process of full collection 
        private List<FretDataSet> _currentLoadedFretCollection = new List<FretDataSet>();

        public MainControls()
        {
            //the InitializeComponent method lies in a separate .cs file.
            //make sure to make the partial class of the .xaml file (MainControls.Xaml) partial class of this class!
            InitializeComponent();

            //add the control that is defined in the algorithm
            spFretAnalysis.Children.Add(_fretAnalysisControl.GetControl());
            // The panels come from InitializeComponent, so these adds must follow it.
            spSegmentation.Children.Add(_segmentationControl.GetControl());
            spLifetime.Children.Add(_lifetimeControl.GetControl());

            //register on events
            UIGlobalData.UI.SelectedFretDataSetChanged += UIGlobalData_SelectedFretDataSetChanged;
            UIGlobalData.UI.CurrentLoadedFretCollectionDataChanged += UIGlobalData_CurrentLoadedFretCollectionDataChanged;

            //register on manual labelling events of segmentation control
            if (_segmentationControl is Algorithms.Controls.SegmSettingsControl)
            {
                // These events exist only on the concrete SegmSettingsControl type, so they are
                // wired only when the factory returned that type.
                Algorithms.Controls.SegmSettingsControl segmControl = (Algorithms.Controls.SegmSettingsControl)_segmentationControl;
                segmControl.OnToggleManualLabellingMode += ToggleManualLabellingModeHandler;
                segmControl.OnManualLabelSizeChanged += ManualLabelSizeChangedHandler;
            }

            //register on lifetime curve plotting event
            if (_lifetimeControl is Algorithms.Controls.LifetimeSettingsControl)
            {
                // Bin size changes are wired only when the factory returned
                // LifetimeSettingsControl, so that the plot of the last clicked pixel can be
                // refitted.
                Algorithms.Controls.LifetimeSettingsControl lifetimeControl = (Algorithms.Controls.LifetimeSettingsControl)_lifetimeControl;
                lifetimeControl.OnBinSizeChanged += BinSizeChangedHandler;
            }

            //gets triggered after the color scale control was reloaded (in order to change the user controls for lifetime results)
            lifetimeColorScale.ColorScaleUpdated += lifetimeColorScale_ColorScaleUpdated;
        }

        /// <summary>
        /// Re-renders the lifetime image of the selected set after the color scale changes; nothing
        /// happens when no set or no lifetime result exists.
        /// </summary>
        private void lifetimeColorScale_ColorScaleUpdated()
        {
            //update the visible lifetime result
            if (UIGlobalData.UI.SelectedFretDataSet != null && UIGlobalData.UI.SelectedFretDataSet.UILifetimeData != null)
            {
                setImageAndSize(lifetimeImage, UIGlobalData.UI.SelectedFretDataSet.UILifetimeData.AsImageSource());
            }
        }

        /// <summary>
        /// A newly loaded collection empties the views and selects its first set, which in turn
        /// refills the views; an empty list leaves them empty.
        /// </summary>
        private void UIGlobalData_CurrentLoadedFretCollectionDataChanged(List<UIFretDataSet> list)
        {
            clearImages();
            if (list.Count() > 0)
            {
                //load the first fret data set from a given list
                UIGlobalData.UI.SelectedFretDataSet = list[0];
            }
        }

        /// <summary>
        /// Rebinds every view to the newly selected set; a null set only clears the images and
        /// returns.
        /// </summary>
        private void UIGlobalData_SelectedFretDataSetChanged(UIFretDataSet uifretDataSet)
        {
            lifetimeImage.Source = null;
            if (uifretDataSet == null)
            {
                clearImages();
                return;
            }
            //means that the user switched from one tab item to the other in the left hand side control (for example F2)
            //the new item has to overtake the datacontext of the tab control!
            mainTabcontrol.DataContext = UIGlobalData.UI.SelectedFretDataSet;
            //in rendering, current fret data set is available
            setImageAndSize(sdtImage, uifretDataSet.UISDTData.AsImageSource());
            // setImageAndSize also sizes the Image to the source, so these sets need all three
            // images.
            setImageAndSize(cfpImage, uifretDataSet.UICFPImage.AsImageSource());
            setImageAndSize(yfpImage, uifretDataSet.UIYFPImage.AsImageSource());

            //set the tab item to the first one
            if (((TabItem)mainTabcontrol.SelectedItem).Visibility == Visibility.Hidden)
                mainTabcontrol.SelectedIndex = 0;


            //segm and lifetime images
            if (uifretDataSet.UISegmentationData != null)
            {
                // The segmentation tab shows the SDT image, with the segments drawn on the canvas
                // above it.
                segmImage.Source = uifretDataSet.UISDTData.AsImageSource();
            }
            else
                segmImage.Source = null;

            if (uifretDataSet.UILifetimeData != null)
            {
                setImageAndSize(lifetimeImage, uifretDataSet.UILifetimeData.AsImageSource());
            }
            else
                lifetimeImage.Source = null;

            //canvases
            yfpImageBorder.Child = UIGlobalData.UI.SelectedFretDataSet.YFPCanvas;
            // Each canvas belongs to its data set, so switching sets brings back that set's
            // markers rather than redrawing them.
            segmImageBorder.Child = UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas;
            lifetimeBorder.Child = UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas;

            //the plotter is a grid (in order to be able to display multiple charts in one window)
            plotterBorder.Content = UIGlobalData.UI.SelectedFretDataSet.ResultGraph;
            lifetimeHistogramBorder.Content = UIGlobalData.UI.SelectedFretDataSet.LifetimeHistogram;

            // The table binds to the stored results, so a set that has not been analysed shows
            // whatever FretResults holds.
            resultTable.ItemsSource = UIGlobalData.UI.SelectedFretDataSet.FretResults;
        }

        #region manual labelling

        /// <summary>
        /// Turns manual labelling on or off for clicks on the SDT image; when turned off, the drawn
        /// markers are removed but the points stored in ManualLabels are not.
        /// </summary>
        private void ToggleManualLabellingModeHandler(bool status)
        {
            UIGlobalData.UI.ManualLabelling = status;
            //if manual labelling is de-activated, delete all markers but keep the image (first child)
            if (!status)
            {
                // Child 0 of sdtCanvas is the image; everything from index 1 on is a marker.
                sdtCanvas.Children.RemoveRange(1, sdtCanvas.Children.Count - 1);
            }
        }

        /// <summary>
        /// Resizes the existing markers to the new radius; a radius r gives a square of side 2r +
        /// 1, so r = 3 gives 7 px.
        /// </summary>
        private void ManualLabelSizeChangedHandler(int radius)
        {
            bool status = UIGlobalData.UI.ManualLabelling;
            //if manual labelling is activated, change all existing labelling markers
            if (status)
            {
                //dont care for first (image)
                for (int i = 1; i < sdtCanvas.Children.Count; i++)
                {
                    // Only Rectangle children are markers; any other child is skipped.
                    if (sdtCanvas.Children[i] is Rectangle)
                        ((Rectangle)sdtCanvas.Children[i]).Width = ((Rectangle)sdtCanvas.Children[i]).Height = radius * 2 + 1;
                        
                }
            }
        }

        #endregion

        #region helper

        /// <summary>
        /// Sizes the Image to the pixel size of its source, which lines it up with the overlay
        /// canvases drawn in source coordinates.
        /// </summary>
        private void setImageAndSize(Image image, ImageSource imageSource)
        {
            image.Source = imageSource;
            image.Height = imageSource.Height;
            image.Width = imageSource.Width;
        }

        /// <summary>
        /// Clears the four fixed images and the table; the lifetime image, canvases and graphs are
        /// left alone.
        /// </summary>
        private void clearImages()
        {
            sdtImage.Source = null;
            cfpImage.Source = null;
            yfpImage.Source = null;
            segmImage.Source = null;

            resultTable.ItemsSource = null;
        }

        /// <summary>
        /// Draws one analysis result: it replots the result graph, fills the table, stores the
        /// results on the set and redraws segment markers on the YFP, segmentation and lifetime
        /// canvases. It reads the pixel sizes of the YFP, segmentation and lifetime image sources,
        /// so those images must already be set.
        /// </summary>
        private void setResultTableItemsSource(FretAnalysisResult result)
        {
            //Delete Old Entries:
            PlotterHelper.ClearGraph(ref UIGlobalData.UI.SelectedFretDataSet.ResultGraph);

            //Draw a chart with lifetime values (x=time, y=lifetimevalue (calced for connected component))
            PlotterHelper.AddToPlotter(ref UIGlobalData.UI.SelectedFretDataSet.ResultGraph, result.FretResults, Brushes.Red, "Lifetime values");
            // Adds the fitted line next to the scatter; its legend reads "Y = A X + B" with the
            // fitted numbers filled in.
            PlotterHelper.AddLineToPlotter(ref UIGlobalData.UI.SelectedFretDataSet.ResultGraph, result.FretResults, result.LinearFitA, result.LinearFitB, Brushes.Purple, "Y = " + result.LinearFitA + "X + " + result.LinearFitB);

            resultTable.ItemsSource = result.FretResults;

            //Remember the results in UIGlobale 
            UIGlobalData.UI.SelectedFretDataSet.FretResults = result.FretResults;

            // Only the YFP canvas is cleared here, so its rectangles are rebuilt from scratch.
            UIGlobalData.UI.SelectedFretDataSet.YFPCanvas.Children.Clear();

            // Shared click callback for every marker: it selects and scrolls to the first table
            // row whose Segment == the clicked component.
            Action<ConnectedComponent> selection = (cc) =>
            {
                foreach (SegmentFretData sf in resultTable.ItemsSource)
                {
                    if (sf.Segment == cc)
                    {
                        resultTable.SelectedItem = sf;
                        resultTable.ScrollIntoView(sf);
                        break;
                    }
                }
            };
            // One rectangle on the YFP canvas and one polygon on each of the other two canvases
            // per analysed segment, all using the same callback.
            foreach (SegmentFretData sfd in result.FretResults)
            {
                //YFP Rectangular marking
                Results.SegmentationRectangleHelper.AddSegmentationRectangle(sfd.Segment, UIGlobalData.UI.SelectedFretDataSet.YFPCanvas, yfpImage.Source.Width, yfpImage.Source.Height, Brushes.Green, 0.3, selection);
                //Segmentation Marking
                Results.SegmentationRectangleHelper.AddSegmentationPolygons(sfd.Segment, UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas, segmImage.Source.Width,segmImage.Source.Height, Brushes.Transparent,selection);
                //Lifetime Marking
                Results.SegmentationRectangleHelper.AddSegmentationPolygons(sfd.Segment, UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas, lifetimeImage.Source.Width, lifetimeImage.Source.Height, Brushes.Transparent, selection);
                
            }
        }

        #endregion

        #region buttons

        /// <summary>
        /// Shows the wait cursor during the synchronous run and resets it afterwards.
        /// </summary>
        private void runSegmentation_click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            runSegmentationProcess();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Segments the selected set, using ManualLabels as extra input, stores the result on the
        /// set, switches to the segmentation tab (index 3) and draws each connected component in
        /// red. Dispatcher.Invoke runs the work on the control's thread and waits until it
        /// finishes, so this internal method can also be called off the UI thread.
        /// </summary>
        internal void runSegmentationProcess()
        {
            if (UIGlobalData.UI.SelectedFretDataSet == null)
                return;

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    //Create a UI Segmentation and call the segm control with the relevant data + save segmentation result into UI
                    UIGlobalData.UI.SelectedFretDataSet.UISegmentationData = new UISegmentationData(
                        _segmentationControl.ProcessOneSet(UIGlobalData.UI.SelectedFretDataSet.FretDataSet,
                        UIGlobalData.UI.ManualLabels
                        )
                        );

                    //set tab item to the segmentation tab to be able to see results of segmentation
                    mainTabcontrol.SelectedIndex = 3;
                    //in rendering, if everything was successful current fret set should contain the correct image URI previously rendered
                    setImageAndSize(segmImage, UIGlobalData.UI.SelectedFretDataSet.UISDTData.AsImageSource());

                    // Old polygons are removed before the new components are drawn.
                    UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas.Children.Clear();
                    if (UIGlobalData.UI.SelectedFretDataSet.UISegmentationData.SegmentationData.Ccs.Count > 0)
                    {
                        foreach (ConnectedComponent cc in UIGlobalData.UI.SelectedFretDataSet.UISegmentationData.SegmentationData.Ccs)
                            Results.SegmentationRectangleHelper.AddSegmentationPolygons(cc, UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas, segmImage.Source.Width, segmImage.Source.Height, Brushes.Red, null);
                    }
                }
                ));
        }

        /// <summary>
        /// Wait cursor around the synchronous lifetime run.
        /// </summary>
        private void runLifetimeProcess_click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            runLifetimeProcess();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Fits lifetimes for the selected set and limits the map to the area around the segments.
        /// The stored Lifetime matrix is replaced by the masked one, so later analysis uses the
        /// masked values. Without a selected set it does nothing, and without segmentation it tells
        /// the user and returns.
        /// </summary>
        internal void runLifetimeProcess()
        {
            if (UIGlobalData.UI.SelectedFretDataSet == null)
                return;

            if (UIGlobalData.UI.SelectedFretDataSet.UISegmentationData == null)
            {
                MessageBox.Show("Do Segmentation process first");
                return;
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {

                    // Fitting runs on the raw SDT data of the set.
                    UIGlobalData.UI.SelectedFretDataSet.UILifetimeData = new UILifetimeData(_lifetimeControl.ProcessOneSet(UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData));

                    // The labelled image from segmentation is turned into a matrix and binarized
                    // with 1.
                    Image3DStub mask = UIGlobalData.UI.SelectedFretDataSet.UISegmentationData.SegmentationData.Ccs.LabeledImage;

                    // Turns the flat data into a float matrix, using Height as the row count.
                    float[][] matrixMask = Utils.ToMatrix(mask.Data, mask.Height);

                    Utils.Binarize(ref matrixMask, 1);

                    //widen the mask around the segments
                    matrixMask = Utils.Dilate(matrixMask, 5);

                    //keep only the lifetime values inside the mask
                    matrixMask = Utils.MaskMul(UIGlobalData.UI.SelectedFretDataSet.UILifetimeData.LifetimeData.Lifetime, matrixMask);

                    // The masked map is rendered with the lifetime palette.
                    System.Drawing.Image bmp = Utils.ToBitmapWithPalette(matrixMask, UIColorScale.LifetimePalette);

                    ImageSource myImageSource = UIImageConverting.ToImageSource(bmp);

                    // Replaces the full map with the masked one.
                    UIGlobalData.UI.SelectedFretDataSet.UILifetimeData.LifetimeData.Lifetime = matrixMask;

                    //show the tau map
                    mainTabcontrol.SelectedIndex = 4;
                    setImageAndSize(lifetimeImage, myImageSource);

                    // White outlines of every component go over the tau map, replacing earlier
                    // ones.
                    UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas.Children.Clear();
                    foreach (ConnectedComponent cc in UIGlobalData.UI.SelectedFretDataSet.UISegmentationData.SegmentationData.Ccs)
                        Results.SegmentationRectangleHelper.AddSegmentationPolygons(cc, UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas, lifetimeImage.Source.Width, lifetimeImage.Source.Height, Brushes.White, null);

                    // The histogram plotter is cleared and redrawn from the histogram of the new
                    // lifetime data.
                    PlotterHelper.ClearGraph(ref UIGlobalData.UI.SelectedFretDataSet.LifetimeHistogram);
                    PlotterHelper.AddGraphToPlotter(UIGlobalData.UI.SelectedFretDataSet.LifetimeHistogram, UIGlobalData.UI.SelectedFretDataSet.UILifetimeData.LifetimeData.LifetimeHistogram, Brushes.Black, "Lifetime histogram", 2);
                }
                ));
        }

        #endregion

        #region context menu

        /// <summary>
        /// Wait cursor around the synchronous analysis.
        /// </summary>
        private void runAnalysisProcess_click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            runAnalysisProcess();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Starts the analysis for currently selected data set
        /// </summary>
        /// <returns>Returns a FretAnalysis Result</returns>
        internal FretAnalysisResult runAnalysisProcess()
        {
            // Analysis needs both segmentation and a lifetime map; if either is missing, the user
            // sees a message and null is returned.
            if (UIGlobalData.UI.SelectedFretDataSet == null || UIGlobalData.UI.SelectedFretDataSet.UISegmentationData == null)
            {
                MessageBox.Show("No Segmentation made yet");
                return null;
            }
            if (UIGlobalData.UI.SelectedFretDataSet.UILifetimeData == null)
            {
                MessageBox.Show("No Lifetime map made yet");
                return null;
            }
                

            //Start analysis process(Saves results in object FretAnalysisResult in order to be able to create a .csv file if necessary)
            FretAnalysisResult result = _fretAnalysisControl.ProcessOneSet(UIGlobalData.UI.SelectedFretDataSet.FretDataSet);
            // The UI update runs through the dispatcher and then shows the results tab (index 5).
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        setResultTableItemsSource(result);
                        mainTabcontrol.SelectedIndex = 5;
                    })
                );
            return result;
        }

        /// <summary>
        /// Marks the selected row's segment with a green border on the segmentation and lifetime
        /// canvases and highlights its existing YFP rectangle; if nothing is selected, it returns.
        /// </summary>
        private void resultTable_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            SegmentFretData sfd = resultTable.SelectedItem as SegmentFretData;
            if (sfd == null)
                return;

            Results.SegmentationRectangleHelper.AddUniqueBorderForMarking(sfd.Segment, UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas,
                segmImage, Brushes.Green, "shiftedSegmentationRectangle");
            Results.SegmentationRectangleHelper.AddUniqueBorderForMarking(sfd.Segment, UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas,
                lifetimeImage, Brushes.Green, "shiftedSegmentationRectangle");

            Results.SegmentationRectangleHelper.HighlightExistingSegmentation(sfd.Segment, UIGlobalData.UI.SelectedFretDataSet.YFPCanvas);
        }

        /// <summary>
        /// Runs the three steps for the selected set in order. Each step still checks its own
        /// preconditions, so a missing earlier result ends in a message rather than a crash.
        /// </summary>
        private void runAllSteps(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            //run specified fretDataSet
            runSegmentationProcess();
            runLifetimeProcess();
            runAnalysisProcess();

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// ProcessWindow gets this control so it can call the internal run methods for the whole
        /// collection; ShowDialog blocks until it closes.
        /// </summary>
        private void RunAllStepsForWholeCollection(object sender, RoutedEventArgs e)
        {
            Results.ProcessWindow pw = new Results.ProcessWindow(this);
            pw.ShowDialog();
        }

        #endregion

        #region image click handling


        /// <summary>
        /// The click position is taken relative to the clicked Image, so it is in image pixels
        /// because setImageAndSize sizes images to their source.
        /// </summary>
        private void imageMouseClickDown(object sender, MouseButtonEventArgs e)
        {
            Point clickPos = e.GetPosition(sender as Image);

            //get canvas
            Canvas canvas = sdtCanvas;


            #region manual labelling
            // In labelling mode a click adds a green marker and a label point; otherwise the
            // clicked pixel is fitted.
            if (UIGlobalData.UI.ManualLabelling)
            {
                //create marker
                Rectangle r = new Rectangle();
                // Marker side is 2 × LabelRadius + 1, the same formula as
                // ManualLabelSizeChangedHandler.
                r.Width = r.Height = ((Algorithms.Controls.SegmSettingsControl)_segmentationControl).LabelRadius * 2 + 1;
                r.Stroke = new SolidColorBrush(Colors.Green);
                r.Fill = new SolidColorBrush(Colors.Green);
                Canvas.SetLeft(r, clickPos.X - 1);
                Canvas.SetTop(r, clickPos.Y - 1);

                canvas.Children.Add(r);

                //add point
                UIGlobalData.UI.ManualLabels.Add(new System.Drawing.Point((int)clickPos.X, (int)clickPos.Y));
            }
            #endregion
            else
                UpdateLifetime(clickPos);
           
        }

        /// <summary>
        /// Fits the decay at pixel (x, y) of the SDT data and plots residuals, decay trace, IRF and
        /// fitted curve on the curve tab (index 2). The coordinate is saved as " x, y" in
        /// lifetimeMouseClickedPos, which BinSizeChangedHandler parses again.
        /// </summary>
        private void UpdateLifetime(Point pos)
        {
            graphTabControl.SelectedIndex = 2;

            LifetimeCurve curve = _lifetimeControl.ComputeLifetimeCurve(
                    UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData, (int)pos.X, (int)pos.Y);
            lifetimeFormula.Text = string.Format("A: {0}, tau: {1}", curve.A, curve.Lifetime);

            PlotterHelper.ClearGraph(ref lifetimeCurvePlotter);

            //signal trace of the clicked pixel
            int[] trace = UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData.Data.Block[(int)pos.Y][(int)pos.X];
            float[] floatTrace = new float[trace.Length];
            for (int i = 0; i < floatTrace.Length; i++)
                floatTrace[i] = trace[i];


            // The last argument of each AddGraphToPlotter call differs by series: 1 for the
            // residuals, 0 for the decay trace and 2 for the IRF and fitted curve.
            PlotterHelper.AddGraphToPlotter(ref lifetimeCurvePlotter, curve.ChiSquareResiduals, Brushes.Gray, "Residuals", 1);

            PlotterHelper.AddGraphToPlotter(ref lifetimeCurvePlotter, curve.DecayTrace, Brushes.Red, "Lifetime", 0);
            PlotterHelper.AddGraphToPlotter(ref lifetimeCurvePlotter, curve.IRF, Brushes.Blue, "IRF", 2);
            PlotterHelper.AddGraphToPlotter(ref lifetimeCurvePlotter, curve.Curve, Brushes.Green, "Curve (Chi^2: " + curve.ChiSquareValue + ")", 2);

            lifetimeMouseClickedPos.Text = " " + (int)pos.X + ", " + (int)pos.Y;
        }

        /// <summary>
        /// Shows the pointer's position over the image as whole pixels.
        /// </summary>
        private void imageMouseMove(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(sender as Image);

            

            //mouse over
            lifetimeMouseOverPos.Text = " " + (int)pos.X + ", " + (int)pos.Y;
        }

        /// <summary>
        /// Refits the last clicked pixel after a bin-size change, unless labelling mode is on or no
        /// pixel was clicked yet.
        /// </summary>
        private void BinSizeChangedHandler(int binCount)
        {
            bool manualLabelling = UIGlobalData.UI.ManualLabelling;

            if (manualLabelling)
                return;

            if (lifetimeMouseClickedPos.Text != null && lifetimeMouseClickedPos.Text.Trim().Length > 0)
            {
                // " 12, 34" trims to "12, 34" and splits to "12" and " 34"; int.Parse accepts the
                // leading space, giving x = 12, y = 34.
                string[] split = lifetimeMouseClickedPos.Text.Trim().Split(',');
                int x = int.Parse(split[0]), y = int.Parse(split[1]);

                UpdateLifetime(new Point(x, y));
            }
        }

        private void EstimateLifetime()
        {
        }

        #endregion
    }
}
