/*
 * Page titled "Assets" that binds to its view model and asks it to refresh its data whenever the
 * binding context is set.
 */
using TellaVio.Handheld.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetLocationHistoriesPage : ContentPage
    {
        private AssetLocationHistoriesViewModel viewModel;
        private ToolbarItem scanToolbar;

        public AssetLocationHistoriesPage(AssetLocationHistoriesViewModel viewModel)
        {
            InitializeComponent();
            Title = "Assets";
            // The field is assigned before BindingContext, so when the setter triggers
            // OnBindingContextChanged the override already has a view model to refresh.
            BindingContext = this.viewModel = viewModel;           
        }

        public bool IsTabActive { get; set; }
        public bool IsActivated { get; set; }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            await this.viewModel.RefreshData();
        }
    }
}
