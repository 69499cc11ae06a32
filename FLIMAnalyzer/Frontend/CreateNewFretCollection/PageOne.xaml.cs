/*
 * First wizard step: the user picks TIF and SDT files through open-file dialogs, which also fill
 * the two filename-pattern boxes from the first selected file. Create checks the file counts and
 * patterns and parses the CFP channel number. It then hands everything to the PageTwo built in the
 * constructor, which turns it into a collection and replaces this page as the window's content.
 * That PageTwo keeps a reference back to this page, so returning to it shows the same selections.
 */
using DataIO;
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
        private PageTwo _pageTwo;
        /// <summary>
        /// These start empty rather than null so the count check in Create works before any files
        /// are chosen; with none chosen, 0 equals 2 × 0 and the check passes.
        /// </summary>
        string[] _tiffiles = new string[0];
        string[] _sdtfiles = new string[0];

        public PageOne()
        {
            InitializeComponent();
            _pageTwo = new PageTwo(this);
        }

        private void Create(object sender, RoutedEventArgs e)
        {
            // Each SDT file pairs with two TIF files, one per channel, so 3 SDT files need exactly
            // 6 TIF files.
            if (_tiffiles.Length != _sdtfiles.Length * 2)
            {
                MessageBox.Show("Nr of tif images should be twice as many as sdt images. " +
                    "This application assumes that you have two tif images for one set, one for each of the two channels. Meaning you " +
                    "should have twice as many tif images as sdt images.", "Error", MessageBoxButton.OK);
                return;
            }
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
            // Only the TIF pattern must contain $ to mark the channel; the SDT pattern needs just
            // #.
            if (!tbTifFilePattern.Text.Contains('$'))
            {
                MessageBox.Show("TIF filename pattern needs a $ to specify channel", "Error", MessageBoxButton.OK);
                return;
            }

            try
            {
                int channel = Convert.ToInt32(tbCfpChannel.Text);
                // The page is swapped only after generation succeeds, so on any exception the user
                // stays on this page; the cast assumes this page is the window's direct content.
                _pageTwo.GenereateCollection(_tiffiles, _sdtfiles, tbTifFilePattern.Text, tbSdtFilePattern.Text, channel);
                ((Window)this.Parent).Content = _pageTwo;
            }
            catch (FormatException)
            {
                MessageBox.Show("Invalid channel value. Input a number.");
            }
            catch (Exception x)
            {
                MessageBox.Show("Failed to create collection. Make sure that you've set the correct file pattern.\n\n" + x.Message);
            }

        }

        private void selectTIFFiles(object sender, RoutedEventArgs e)
        {
            var window = new Microsoft.Win32.OpenFileDialog();
            window.Title = "Select TIF images for this collection";
            window.Multiselect = true;
            var result = window.ShowDialog();
            
            if (result == true)
            {
                _tiffiles = window.FileNames;
                listTIF.ItemsSource = _tiffiles;
                tbTifFilePattern.Text = FretCollectionIOManager.GetFilename(window.FileNames[0]);
            }
        }
        
        private void selectSDTFiles(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog window = new Microsoft.Win32.OpenFileDialog();
            window.Title = "Select SDT images for this collection";
            window.Multiselect = true;
            var result = window.ShowDialog();

            if (result == true)
            {
                _sdtfiles = window.FileNames;
                listSDT.ItemsSource = _sdtfiles;
                tbSdtFilePattern.Text = FretCollectionIOManager.GetFilename(window.FileNames[0]);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var window = new HowtoMakeFilepatterns();
            window.ShowDialog();
        }
    }
}
