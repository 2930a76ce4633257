using System.Windows;

namespace Seagull.License.Edition
{
    /// <summary>The window of EditionRequirementsViewModel, found by name by the window manager.</summary>
    public partial class EditionRequirementsView : Window
    {
        public EditionRequirementsView()
        {
            InitializeComponent();
        }
    }
}
