/*
 * Shows an asset screen built from XAML, whose bindings resolve against the view model given to
 * the constructor.
 */
using Xamarin.Forms;
using TellaVio.Handheld.ViewModels;

namespace TellaVio.Handheld.Views
{
    public partial class AssetPage : ContentPage
    {
        readonly AssetViewModel viewModel;
        public AssetPage(AssetViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
        }
    }
}
