/*
 * Displays a compiled XAML page whose bindings resolve against the LocationViewModel passed to its
 * constructor.
 */
using TellaVio.Handheld.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPage : ContentPage
    {
        private readonly LocationViewModel viewModel;
        public LocationPage(LocationViewModel viewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the controls it builds inherit this binding
            // source.
            BindingContext = this.viewModel = viewModel;
        }
    }
}
