/*
 * Second page of the wizard. It shows the filename sets built from the first page's selections in
 * a grid. From here the user can save them to a collection file and close the host window, go back
 * to the stored first page, or close without saving.
 */
using DataIO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Frontend.CreateNewFretCollection
{
    /// <summary>
    /// Interaction logic for PageTwo.xaml
    /// </summary>
    public partial class PageTwo : UserControl
    {
        UserControl _pageOne;
        List<FilenameSet> _collection;

        public PageTwo(UserControl pageOne)
        {
            InitializeComponent();
            _pageOne = pageOne;

        }

        /// <summary>
        /// This reuses the same first-page instance, so its file lists and patterns stay as the
        /// user left them.
        /// </summary>
        private void goBack(object sender, RoutedEventArgs e)
        {
            ((Window)Parent).Content = _pageOne; //change content
        }

        /// <summary>
        /// This must run before saveAs, which writes whatever list is stored here. Any exception
        /// from grouping the files passes up to the first page, which reports it and stays visible.
        /// </summary>
        internal void GenereateCollection(String[] tiffiles, string[] sdtfiles, string tifpattern, string sdtpattern
            , int cfpchannel)
        {
            this._collection = FretCollectionIOManager.GetFilenameSets(tiffiles, sdtfiles, tifpattern, sdtpattern, cfpchannel);            
            this.dgCollection.ItemsSource = _collection;
        }


        private void saveAs(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Fret collection files (*.fcol)|*.fcol|All files (*.*)|*.*";

            if (dialog.ShowDialog() == true)
            {
                FretCollectionIOManager.SaveFilenameSetsAsCollectionFile(_collection, dialog.FileName);
                MessageBox.Show("Saved Fret collection to " + dialog.FileName);
                ((Window)Parent).Close(); //Closes the collection-creating page                
            }
        }

        private void cancel(object sender, RoutedEventArgs e)
        {
            ((Window)Parent).Close(); //Closes the collection-creating page          
        }
    }
}
