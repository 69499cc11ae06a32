/*
 * Main window: it loads a FRET collection file into UIGlobalData.UI, opens the create-collection
 * and about dialogs, and maps F1 to F5 to the tabs of the hosted MainControls.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using Datamodels;
using DataIO;
using Frontend.CreateNewFretCollection;

namespace Frontend
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    ///
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The collection list binds to the shared global UI state.
            lbLoadedCollection.DataContext = UIGlobalData.UI;
        }

        /// <summary>
        /// Builds one UIFretDataSet per filename set read from the chosen .fcol file and publishes
        /// the list as the current collection; cancelling the dialog changes nothing.
        /// </summary>
        private void openFretCol(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Fret collection files (*.fcol)|*.fcol|All files (*.*)|*.*";

            List<UIFretDataSet> uiSetCollection = new List<UIFretDataSet>();
            List<FilenameSet> collection;
            if (dialog.ShowDialog() == true)
            {
                collection = FretCollectionIOManager.LoadFilenameSetsFromFile(dialog.FileName);
                foreach (FilenameSet fSet in collection)
                {
                    uiSetCollection.Add(new UIFretDataSet(fSet));
                }

                UIGlobalData.UI.CurrentLoadedFretCollectionData = uiSetCollection;
            }
        }

        private void createFretCol(object sender, RoutedEventArgs e)
        {
            CreateFretCollectionWindow cfc = new CreateFretCollectionWindow();
            cfc.ShowDialog();
        }

        private void about(object sender, RoutedEventArgs e)
        {
            AboutWindow window = new AboutWindow();
            window.ShowDialog();
        }

        private void lbLoadedCollection_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// F1 to F5 choose tab indices 0 to 4; all other keys are ignored.
        /// </summary>
        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                MainControl.mainTabcontrol.SelectedIndex = 0;
            }
            if (e.Key == Key.F2)
            {
                MainControl.mainTabcontrol.SelectedIndex = 1;
            }
            if (e.Key == Key.F3)
            {
                MainControl.mainTabcontrol.SelectedIndex = 2;
            }
            if (e.Key == Key.F4)
            {
                MainControl.mainTabcontrol.SelectedIndex = 3;
            }
            if (e.Key == Key.F5)
            {
                MainControl.mainTabcontrol.SelectedIndex = 4;
            }

        }
    }
}
