using System.Windows;

namespace TellaVio.RADS
{
    /// <summary>
    /// The program's start: App.xaml opens MainWindow, which builds the configuration and services.
    /// </summary>
    public partial class App : Application
    {
    }
}
