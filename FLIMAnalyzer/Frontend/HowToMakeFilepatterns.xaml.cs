using System.Windows;

namespace Frontend
{
	/// <summary>
	/// Interaction logic for HowToMakeFilepatterns.xaml
	/// </summary>
	public partial class HowtoMakeFilepatterns : Window
	{
		public HowtoMakeFilepatterns ()
		{
			InitializeComponent ();
		}
	}
}
