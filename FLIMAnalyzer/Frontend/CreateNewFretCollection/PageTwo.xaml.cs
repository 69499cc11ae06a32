/*
 * Second wizard step: shows the filename sets built from PageOne's input in a grid, and lets the
 * user go back to the same PageOne instance, save the sets to a collection file, or cancel.
 */
using Datamodels;
using DataIO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Frontend.CreateNewFretCollection
{
    /// <summary>
    /// Interaction logic for PageTwo.xaml
    /// </summary>
    public partial class PageTwo : UserControl
    {
        private UserControl _pageOne;
        private List<FilenameSet> _collection;

        public PageTwo(UserControl pageOne)
        {
            InitializeComponent();
            _pageOne = pageOne;
        }

        private void goBack(object sender, RoutedEventArgs e)
        {
            ((Window)this.Parent).Content = _pageOne;
        }

        /// <summary>
        /// Rebuilds the set list on every call, so going back and pressing Create again replaces
        /// the earlier result in the grid.
        /// </summary>
        internal void GenereateCollection(string[] tiffiles, string[] sdtfiles, string tifpattern, string sdtpattern, int cfpchannel)
        {
            _collection = FretCollectionIOManager.GetFilenameSets(tiffiles, sdtfiles, tifpattern, sdtpattern, cfpchannel);
            dgCollection.ItemsSource = _collection;
        }

        private void saveAs(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog window = new Microsoft.Win32.SaveFileDialog();
            window.Filter = "Fret collection files (*.fcol)|*.fcol|All files (*.*)|*.*";
            var result = window.ShowDialog();

            if (result == true)
            {
                // Saving closes the window without setting DialogResult, unlike the window's own
                // Create handler.
                FretCollectionIOManager.SaveFilenameSetsAsCollectionFile(_collection, window.FileName);
                MessageBox.Show("Saved Fret collection to " + window.FileName);
                ((Window)this.Parent).Close();
            }
        }

        private void cancel(object sender, RoutedEventArgs e)
        {
            ((Window)this.Parent).Close();
        }
    }
}
