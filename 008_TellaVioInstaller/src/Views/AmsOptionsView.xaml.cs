using System.Windows;
using System.Windows.Controls;
using TellaVio.Installer.ViewModels;

namespace TellaVio.Installer.Views
{
    /// <summary>
    /// The view of AmsOptionsViewModel, which MainWindow shows as its DataContext.
    /// </summary>
    public partial class AmsOptionsView : UserControl
    {
        public AmsOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox's password cannot be bound, so it is copied into the install information.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((AmsOptionsViewModel)DataContext).InstallInformation.DatabasePassword = ((PasswordBox)sender).Password;
        }
    }
}
