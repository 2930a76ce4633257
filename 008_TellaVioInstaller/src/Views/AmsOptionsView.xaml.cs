using System.Windows.Controls;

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
    }
}
