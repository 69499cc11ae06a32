/*
 * Hosts the FRET workflow panel: it embeds the segmentation, lifetime and FRET analysis controls,
 * shows the images of the selected data set in a tab control and draws segment overlays on
 * per-data-set canvases. The global UI state drives it through two events, one for a newly loaded
 * collection and one for a changed selection. The run methods must go in order: segmentation and a
 * lifetime map both have to exist before analysis will run. Analysis results then fill the plot
 * and the table, and they link table rows to clickable segment polygons in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algorithms;
using Algorithms.Interfaces;
using Datamodels;
using Frontend.Results;
using im3light;
using Microsoft.Research.DynamicDataDisplay;
using System.Windows;
using UIAdapterElements;
using System.Windows.Controls;
using SDT_tools;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

namespace Frontend
{
    /// <summary>
    /// Interaction logic for MainControls.xaml
    /// </summary>
    public partial class MainControls : UserControl
    {
        /// <summary>
        /// Each algorithm control comes from the factory, and its own UI is placed into a panel in
        /// the constructor.
        /// </summary>
        private IFretAnalysisControl _fretAnalysisControl = AlgorithmControlFactory.GetAFretAnalysisControl(); 
        private ISegmentationControl _segmentationControl = AlgorithmControlFactory.GetASegmentationControl();
        private ILifetimeControl _lifetimeControl = AlgorithmControlFactory.GetALifetimeControl();
        private List<FretDataSet> _currentLoadedFretCollection = new List<FretDataSet>();


        public MainControls()
        {
            InitializeComponent();
            spFretAnalysis.Children.Add(_fretAnalysisControl.GetControl());
            spSegmentation.Children.Add(_segmentationControl.GetControl());
            spLifetime.Children.Add(_lifetimeControl.GetControl());
            // These handlers attach to the shared global UI object, so every change of selection
            // or loaded collection reaches this control.
            UIGlobalData.UI.SelectedFretDataSetChanged += UIGlobalData_SelectedFretDataSetChanged;
            UIGlobalData.UI.CurrentLoadedFretCollectionDataChanged +=
                UIGlobalData_CurrentLoadedFretCollectionDataChanged;
        }

        /// <summary>
        /// Clears the displayed images, then selects the first data set of the new collection. An
        /// empty list leaves the previous selection unchanged.
        /// </summary>
        private void UIGlobalData_CurrentLoadedFretCollectionDataChanged(List<UIFretDataSet> list)
        {
            clearImages();
            if (list.Count() > 0)
            {
                UIGlobalData.UI.SelectedFretDataSet = list[0];
            }
        }

        /// <summary>
        /// Rebuilds the whole view for the newly selected data set. A null selection just blanks
        /// the images.
        /// </summary>
        private void UIGlobalData_SelectedFretDataSetChanged(UIFretDataSet uifretDataSet)
        {
            lifetimeImage.Source = null;
            if (uifretDataSet == null)
            {
                clearImages();
                return;
            }
            mainTabcontrol.DataContext = UIGlobalData.UI.SelectedFretDataSet;

            //The following lines are super ugly wirth 3 times dispatcher Invoking
            int mainTabVisible = mainTabcontrol.SelectedIndex;
            sdtImage.Source = uifretDataSet.UISDTData.AsImageSource();
            mainTabcontrol.SelectedIndex = 0;
            mainTabcontrol.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));

            cfpImage.Source = uifretDataSet.UICFPImage.AsImageSource();
            mainTabcontrol.SelectedIndex = 1;
            mainTabcontrol.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));

            yfpImage.Source = uifretDataSet.UIYFPImage.AsImageSource();
            mainTabcontrol.SelectedIndex = 2;
            mainTabcontrol.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));

            mainTabcontrol.SelectedIndex = mainTabVisible;
            if (uifretDataSet.UISegmentationData != null)
            {
                segmImage.Source = uifretDataSet.UISegmentationData.AsImageSource();
            }
            else
            {
                segmImage.Source = null;
            }
            if (uifretDataSet.UILifetimeData != null)
            {
                lifetimeImage.Source = uifretDataSet.UILifetimeData.AsImageSource();
            }
            else
            {
                lifetimeImage.Source = null;
            }

            // The overlay canvases, plotter and results belong to the data set, not to this
            // control, so overlays drawn earlier reappear when the user switches back to a set.
            yfpImageBorder.Child = UIGlobalData.UI.SelectedFretDataSet.YFPCanvas;
            segmImageBorder.Child = UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas;
            lifetimeBorder.Child = UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas;
            plotterBorder.Content = UIGlobalData.UI.SelectedFretDataSet.Plotter;
            resultTable.ItemsSource = UIGlobalData.UI.SelectedFretDataSet.FretResults;
            
        
        
        }

        #region Algorithm Executions

        /// <summary>
        /// Shows an analysis result. It replaces the plotter's user elements with the per-segment
        /// values and the fitted line, whose legend is built from the fit coefficients, e.g. A=0.5,
        /// B=2 gives "Y = 0.5X + 2". It stores the results on the data set and redraws clickable
        /// segment polygons.
        /// </summary>
        private void setResultTableItemsSource(FretAnalysisResult result)
        {
            UIGlobalData.UI.SelectedFretDataSet.Plotter.RemoveUserElements();
            // The plotter is passed by ref, so the helper may replace the data set's plotter
            // instance.
            PlotterHelper.AddToPlotter(ref UIGlobalData.UI.SelectedFretDataSet.Plotter, result.FretResults, Brushes.Blue, "Values");
            PlotterHelper.AddLineToPlotter(ref UIGlobalData.UI.SelectedFretDataSet.Plotter, result.FretResults, result.LinearFitA, result.LinearFitB, Brushes.Purple, "Y = " + result.LinearFitA + "X + " + result.LinearFitB);
            resultTable.ItemsSource = result.FretResults;
            UIGlobalData.UI.SelectedFretDataSet.FretResults = result.FretResults;
            // Only the YFP canvas is cleared here. The transparent click polygons are added on top
            // of whatever the segmentation and lifetime canvases already hold.
            UIGlobalData.UI.SelectedFretDataSet.YFPCanvas.Children.Clear();
            // Clicking a polygon finds the table row whose Segment equals the clicked component,
            // selects it and scrolls to it. Selecting the row in turn raises
            // resultTable_SelectionChanged_1.
            Action<ConnectedComponent> onClickAction = (ConnectedComponent cc) =>
            {
                foreach (SegmentFretData data in (resultTable.ItemsSource))
                {
                    if (data.Segment == cc)
                    {
                        resultTable.SelectedItem = data;
                        resultTable.ScrollIntoView(data);
                        break;
                    }
                }
            };
            foreach (SegmentFretData f in result.FretResults)
            {
                SegmentationRectangleHelper.AddSegmentationPolygons(f.Segment, UIGlobalData.UI.SelectedFretDataSet.YFPCanvas, yfpImage, null, onClickAction);
                SegmentationRectangleHelper.AddSegmentationPolygons(f.Segment, UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas, segmImage, Brushes.Transparent, onClickAction);
                SegmentationRectangleHelper.AddSegmentationPolygons(f.Segment, UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas, lifetimeImage, Brushes.Transparent, onClickAction);
            }
        }

        /// <summary>
        /// The wait cursor is shown for the duration of the synchronous run.
        /// </summary>
        private void runSegmentation_click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            runSegmentationProcess();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Segments the selected set's SDT data and draws a red polygon for each connected
        /// component on tab 3. Dispatcher.Invoke runs the body on the control's UI thread and
        /// blocks the caller until it finishes, so the method can also be called from another
        /// thread, as by ProcessWindow.
        /// </summary>
        internal void runSegmentationProcess()
        {
            if (UIGlobalData.UI.SelectedFretDataSet == null)
            {
                return;
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                UIGlobalData.UI.SelectedFretDataSet.UISegmentationData = new UISegmentationData( this._segmentationControl.ProcessOneSet(UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData));
                mainTabcontrol.SelectedIndex = 3;
                segmImage.Source = UIGlobalData.UI.SelectedFretDataSet.UISegmentationData.AsImageSource();
                // The image is rendered before polygons are added, so the helper can place them
                // relative to the displayed image.
                segmImage.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
                UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas.Children.Clear();
                foreach (ConnectedComponent cc in UIGlobalData.UI.SelectedFretDataSet.UISegmentationData.SegmentationData.Ccs)
                {
                    SegmentationRectangleHelper.AddSegmentationPolygons(cc, UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas, segmImage, Brushes.Red);
                }
            }));



        }

        private void runLifetimeProcess_click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            runLifetimeProcess();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Computes the lifetime map from the SDT data and shows it on tab 4. It outlines segments
        /// only if segmentation already exists, so running segmentation first gives the lifetime
        /// tab its overlays.
        /// </summary>
        internal void runLifetimeProcess()
        {
            if (UIGlobalData.UI.SelectedFretDataSet == null)
            {
                return;
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                UIGlobalData.UI.SelectedFretDataSet.UILifetimeData = new UILifetimeData(_lifetimeControl.ProcessOneSet(UIGlobalData.UI.SelectedFretDataSet.UISDTData.SDTData));
                mainTabcontrol.SelectedIndex = 4;
                lifetimeImage.Source = UIGlobalData.UI.SelectedFretDataSet.UILifetimeData.AsImageSource();
                mainTabcontrol.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
                UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas.Children.Clear();
                if (UIGlobalData.UI.SelectedFretDataSet.UISegmentationData == null)
                {
                    // This return leaves only the lambda: the lifetime map stays set, just without
                    // outlines.
                    return;
                }
                foreach (ConnectedComponent cc in UIGlobalData.UI.SelectedFretDataSet.UISegmentationData.SegmentationData.Ccs)
                {
                    SegmentationRectangleHelper.AddSegmentationPolygons(cc, UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas, lifetimeImage, Brushes.Red);
                }
            }));




        }

        private void runAnalysisProcess_click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            runAnalysisProcess();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Returns null after a message box when there is no selection, segmentation or lifetime
        /// map. Otherwise the analysis runs on the calling thread, and only the display update on
        /// tab 5 is marshalled to the UI thread.
        /// </summary>
        internal FretAnalysisResult runAnalysisProcess()
        {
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


            var result = _fretAnalysisControl.ProcessOneSet(UIGlobalData.UI.SelectedFretDataSet.FretDataSet);
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                setResultTableItemsSource(result);
                mainTabcontrol.SelectedIndex = 5;
            }));

            return result;
        }

        #endregion

        /// <summary>
        /// Blanks the source images and the results table, but leaves the overlay canvases alone.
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
        /// Runs the three steps in their required order for the selected set only.
        /// </summary>
        private void runAllSteps(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            this.runSegmentationProcess();
            this.runLifetimeProcess();
            this.runAnalysisProcess();

            Mouse.OverrideCursor = null;
        }

        private void RunAllStepsForWholeCollection(object sender, RoutedEventArgs e)
        {
            // The process window gets this control so it can call the internal run methods for
            // each set of the collection.
            ProcessWindow pw = new ProcessWindow(this);
            pw.ShowDialog();
        }

        /// <summary>
        /// Null when the selection is cleared or the item isn't a SegmentFretData. Otherwise it
        /// marks the chosen segment green on the segmentation and lifetime canvases and highlights
        /// its existing polygon on the YFP canvas.
        /// </summary>
        private void resultTable_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            var newFretData = resultTable.SelectedItem as SegmentFretData;
            if (newFretData == null)
            {
                return;
            }
            SegmentationRectangleHelper.AddUniqueBorderForMarking(newFretData.Segment, UIGlobalData.UI.SelectedFretDataSet.SegmentationCanvas, segmImage, Brushes.Green, "shiftedSegmentationRectangle");
            SegmentationRectangleHelper.AddUniqueBorderForMarking(newFretData.Segment, UIGlobalData.UI.SelectedFretDataSet.LifetimeCanvas, lifetimeImage, Brushes.Green, "shiftedSegmentationRectangle");
            SegmentationRectangleHelper.HighlightExistingSegmentation(newFretData.Segment, UIGlobalData.UI.SelectedFretDataSet.YFPCanvas);
        }
    }
}
