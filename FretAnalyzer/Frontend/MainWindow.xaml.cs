/*
 * Main window: it opens or creates FRET collection files and hands the loaded data sets to the
 * shared global UI state. The embedded MainControl reacts to that state. F1–F5 switch
 * MainControl's tabs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using DataIO;
using UIAdapterElements;
using Datamodels;
using System.Windows.Threading;
using Frontend.CreateNewFretCollection;

namespace Frontend
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
        
          
            InitializeComponent();
            List<String> ls= new List<string>();

            // Binds the loaded-collection list box to the global UI state, which both this window
            // and MainControl read.
            lbLoadedCollection.DataContext = UIGlobalData.UI;

        }

        /// <summary>
        /// Each file-name set read from the chosen file is wrapped in a UIFretDataSet. Assigning
        /// the list replaces the global collection. Cancelling the dialog changes nothing.
        /// </summary>
        private void openFretCol(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = @"Fret collection files (*.fcol)|*.fcol|All files (*.*)|*.*";
            var uiFretDataSets = new List<UIFretDataSet>();
            var collection = new List<DataIO.FilenameSet>();
            if (dialog.ShowDialog() == true)
            {
                collection = DataIO.FretCollectionIOManager.LoadFilenameSetsFromFile(dialog.FileName);
                foreach (var filenameSet in collection)
                {
                    uiFretDataSets.Add(new UIFretDataSet(filenameSet));
                }
                UIGlobalData.UI.CurrentLoadedFretCollectionData = uiFretDataSets;
            }
        }


        private void createFretCol(object sender, RoutedEventArgs e)
        {
            CreateFretCollectionWindow fretCollWindow = new CreateFretCollectionWindow();
            fretCollWindow.ShowDialog();
        }


        private void about(object sender, RoutedEventArgs e)
        {
            AboutWindow w = new AboutWindow();
            w.ShowDialog();
        }

        private void lbLoadedCollection_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            
        }

        #region Key down Events

        /// <summary>
        /// F1 to F5 select tabs 0 to 4 (SDT, CFP, YFP, segmentation, lifetime). The results tab has
        /// no key, and other keys are ignored.
        /// </summary>
        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                MainControl.mainTabcontrol.SelectedIndex = 0;
                return;
            }
            if (e.Key == Key.F2)
            {
                MainControl.mainTabcontrol.SelectedIndex = 1;
                return;
            }
            if (e.Key == Key.F3)
            {
                MainControl.mainTabcontrol.SelectedIndex = 2;
                return;
            }
            if (e.Key == Key.F4)
            {
                MainControl.mainTabcontrol.SelectedIndex = 3;
                return;
            }
            if (e.Key == Key.F5)
            {
                MainControl.mainTabcontrol.SelectedIndex = 4;
                return;
            }
        }

        #endregion
    }
}
