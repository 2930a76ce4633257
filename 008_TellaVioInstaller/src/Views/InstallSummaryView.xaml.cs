using System.Windows.Controls;

namespace TellaVio.Installer.Views
{
    /// <summary>
    /// The view of InstallSummaryViewModel, which MainWindow shows as its DataContext.
    /// </summary>
    public partial class InstallSummaryView : UserControl
    {
        public InstallSummaryView()
        {
            InitializeComponent();
        }
    }
}
