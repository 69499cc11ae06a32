/*
 * Hosts the collection-creation wizard. Once the window has loaded, it replaces its own content
 * with the first page.
 */
using DataIO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Frontend.CreateNewFretCollection
{
    /// <summary>
    /// Interaction logic for CreateFretCollectionWindow.xaml
    /// </summary>
    public partial class CreateFretCollectionWindow : Window
    {
        public CreateFretCollectionWindow()
        {
            InitializeComponent();
        }

        private void Create(object sender, RoutedEventArgs e)
        {
            // Setting a true dialog result ends the modal dialog and returns true to the code that
            // opened it.
            this.DialogResult = true;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            Content = new PageOne();
        }
    }
}
