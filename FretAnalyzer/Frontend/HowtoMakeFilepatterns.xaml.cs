using System.Windows;
using System.Windows.Controls;

namespace Frontend {
  /// <summary>
  /// Interaction logic for HowtoMakeFilepatterns.xaml
  /// </summary>
  public partial class HowtoMakeFilepatterns : Window {
    /// <summary>
    /// This window only shows its XAML content.
    /// </summary>
    public HowtoMakeFilepatterns () {
      InitializeComponent();
    }
  }
}
