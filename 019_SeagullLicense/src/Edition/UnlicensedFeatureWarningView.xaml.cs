/*
 * WPF window that passes its hyperlink clicks to the OnOpenAllFeatureHyperLink method of the view
 * model in its DataContext.
 */
using System.Windows;

namespace Seagull.License.Edition
{
    public partial class UnlicensedFeatureWarningView : Window
    {
        public UnlicensedFeatureWarningView()
        {
            this.InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as UnlicensedFeatureWarningViewModel).OnOpenAllFeatureHyperLink();
            // Marking the event handled stops the routed click from bubbling to parent elements.
            e.Handled = true;
        }
    }
}
