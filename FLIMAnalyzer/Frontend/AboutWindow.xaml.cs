using System.Windows;

namespace Frontend
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow : Window
	{
		public AboutWindow ()
		{
			InitializeComponent ();
		}

		private void Button_Click_1 (object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the window when it was opened with ShowDialog.
			DialogResult = true;
		}
	}
}
