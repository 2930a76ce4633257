using System.Windows;

namespace TellaVio.Installer
{
    /// <summary>
    /// Modal warning that WindowMediator shows: Caption is the title, Warning the text; OK closes it.
    /// </summary>
    public partial class WarningDialog : Window
    {
        public WarningDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        public string Caption { get; set; }

        public string Warning { get; set; }
    }
}
