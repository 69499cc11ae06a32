using System.Windows;

namespace Frontend
{
    public partial class App : Application
    {
    }
}
