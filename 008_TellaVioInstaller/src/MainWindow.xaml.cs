/*
 * Main installer window: it builds the XAML content first, then takes its data context from the
 * dependency container, so the bindings in the markup resolve against the main view model.
 */
using System.Windows;
using TellaVio.Installer.Libs;
using TellaVio.Installer.ViewModels;
using Ninject;

namespace TellaVio.Installer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = ViewModelHandler.Kernel.Get<MainViewModel>();
        }
    }
}
