/*
 * Displays a picture by binding its XAML to the ShowPictureViewModel passed to the constructor,
 * which the page also keeps in a field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowPicturePage : ContentPage
    {
        readonly ViewModels.ShowPictureViewModel viewModel;
        
        public ShowPicturePage(ViewModels.ShowPictureViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
        }
    }
}
