using System.Windows;

namespace TellaVio.Installer
{
    /// <summary>
    /// The installer's start: App.xaml opens MainWindow, whose view model comes from ViewModelHandler.Kernel.
    /// </summary>
    public partial class App : Application
    {
    }
}
