/*
 * Window that passes its hyperlink clicks to the ReprintEditionRequirementViewModel set as its
 * data context.
 */
using System.Windows;

namespace Seagull.License.Edition
{
    /// <summary>
    /// ReprintEditionRequirementView.xaml の相互作用ロジック
    /// </summary>
    public partial class ReprintEditionRequirementView : Window
    {
        public ReprintEditionRequirementView()
        {
            InitializeComponent();
        }

        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ReprintEditionRequirementViewModel).OnOpenAllFeatureHyperLink();

            // Marking the routed event handled stops it from bubbling up to parent elements once
            // the view model has handled the click.
            e.Handled = true;
        }
    }
}
