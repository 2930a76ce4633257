using System.Windows.Controls;

namespace TellaVio.Installer.Views
{
    /// <summary>
    /// The view of IISOptionsViewModel, which MainWindow shows as its DataContext.
    /// </summary>
    public partial class IISOptionsView : UserControl
    {
        public IISOptionsView()
        {
            InitializeComponent();
        }
    }
}
