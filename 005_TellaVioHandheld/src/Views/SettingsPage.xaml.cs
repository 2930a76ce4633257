/*
 * Settings screen bound to a view model; when Save succeeds it returns to the navigation root,
 * then broadcasts a notification through the PubSub hub.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TellaVio.Handheld.ViewModels;
using PubSub;
using TellaVio.Handheld.Libs.Messages;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsViewModel ViewModel { get; }

        public SettingsPage(SettingsViewModel viewModel)
        {
            InitializeComponent();

            // XAML bindings and Save_Clicked share one view model instance.
            BindingContext = ViewModel = viewModel;
            Title = "App Settings";
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // A false result keeps the page open and publishes nothing.
            if (ViewModel.Save())
            {
                await Navigation.PopToRootAsync();
                Hub.Default.Publish(new NotifyMessage("Settings updated", false, null, 7000));
            }
        }
    }
}
