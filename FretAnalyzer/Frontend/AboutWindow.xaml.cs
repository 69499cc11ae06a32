/*
 * Shows the about dialog; its button sets DialogResult to true, which closes the window when it
 * was opened with ShowDialog.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;

namespace Frontend {
  /// <summary>
  /// Interaction logic for AboutWindow.xaml
  /// </summary>
  public partial class AboutWindow : Window {
    public AboutWindow () {
      InitializeComponent();
    }

    private void Button_Click_1(object sender, RoutedEventArgs e) {
      DialogResult = true;
    }
  }
}
