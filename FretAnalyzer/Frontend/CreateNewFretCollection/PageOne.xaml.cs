/*
 * First page of the wizard. The user picks TIF and SDT files, and each pick fills in a filename
 * pattern from the first chosen file. Create checks the file counts and the pattern markers, asks
 * the second page to build the filename sets, and then replaces the host window's content with
 * that page. The second page is created once, in the constructor, and keeps a reference back to
 * this page, so going back shows the earlier selections unchanged.
 */
using DataIO;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Frontend.CreateNewFretCollection
{
    /// <summary>
    /// Interaction logic for PageOne.xaml
    /// </summary>
    public partial class PageOne : UserControl
    {
        /// <summary>
        /// Both arrays start empty. With no files picked, the count check in Create compares 0 with
        /// 0 and passes.
        /// </summary>
        String[] _tiffiles = new String[0];
        String[] _sdtfiles = new String[0];

        private PageTwo _pageTwo;

        public PageOne()
        {
            InitializeComponent();
            this._pageTwo = new PageTwo(this);
        }

        private void Create(object sender, RoutedEventArgs e)
        {
            // Each SDT file pairs with two TIF files, one per channel. For example, 3 SDT files
            // need exactly 6 TIF files, and 5 TIF files are rejected.
            if (_tiffiles.Length != _sdtfiles.Length * 2)
            {
                MessageBox.Show("Nr of tif images should be twice as many as sdt images. This application assumes that you have " +
                    "two tif images for one set, one for each of the two channels. Meaning you should have twice as many tif images as sdt images."
                    , "Error", MessageBoxButton.OK);
                return;
            }

            // Both patterns need # to mark the ID position. Only the TIF pattern also needs $ to
            // mark the channel.
            if (!tbTifFilePattern.Text.Contains('#'))
            {
                MessageBox.Show("TIF filename pattern needs a # to specify ID", "Error", MessageBoxButton.OK);
                return;
            }
            if (!tbSdtFilePattern.Text.Contains('#'))
            {
                MessageBox.Show("SDT filename pattern needs a # to specify ID", "Error", MessageBoxButton.OK);
                return;
            }
            if(!tbTifFilePattern.Text.Contains('$'))
            {
                MessageBox.Show("TIF filename pattern needs a $ to specify channel", "Error", MessageBoxButton.OK);
                return;
            }

            try
            {
                // A non-numeric value throws FormatException, which the first handler below
                // catches. Because the throw happens before the second page is filled, the second
                // page is not shown. A number too large for an int is caught by the general
                // handler instead.
                int cfpchannel = Convert.ToInt32(this.tbCfpChannel.Text);

                _pageTwo.GenereateCollection(_tiffiles, _sdtfiles, tbTifFilePattern.Text, tbSdtFilePattern.Text, cfpchannel);
                ((Window)Parent).Content = _pageTwo; //change content
            }
            catch (FormatException)
            {
                MessageBox.Show("Invalid channel value. Input a number.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to create collection. Make sure that you've set the correct file pattern.\n\n" + ex.Message);
            }
        }
        
        private void selectTIFFiles(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Select TIF images for this collection";
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                _tiffiles = dialog.FileNames;

                listTIF.ItemsSource = _tiffiles;

                //Get filename to automate that part
                tbTifFilePattern.Text = FretCollectionIOManager.GetFilename(dialog.FileNames[0]);
            }
        }

        private void selectSDTFiles(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Select SDT images for this collection";
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                _sdtfiles = dialog.FileNames;

                listSDT.ItemsSource = _sdtfiles;

                //Get filename to automate that part
                tbSdtFilePattern.Text = FretCollectionIOManager.GetFilename(dialog.FileNames[0]);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            HowtoMakeFilepatterns html = new HowtoMakeFilepatterns();
            html.ShowDialog();
        }
    }
}
