/*
 * Shows the about screen, binds it to an injected view model and asks that model to load each time
 * the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TellaVio.Handheld.ViewModels;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage(AboutViewModel viewModel)
        {
            InitializeComponent();

            this.BindingContext = ViewModel = viewModel;
            Title = "About";
        }

        public AboutViewModel ViewModel { get; }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            await ViewModel.Load();
        }
    }
}
