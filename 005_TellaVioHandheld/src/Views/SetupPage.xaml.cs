/*
 * Serves as the first setup screen. The Get Started button resolves a connectivity view model and
 * a login helper from the container and opens the software connectivity page. A hub subscription
 * moves on to scanner configuration whenever a connection mode change is announced while initial
 * setup is still incomplete.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using Ninject;
using PubSub;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupPage : ContentPage
    {
        public SetupPage()
        {
            InitializeComponent();
            Hub.Default.Subscribe<ConnectionModeChangeMessage>(async (message) => await ConnectionModeChanged(message));
            Title = "App Setup";
        }

        async Task ConnectionModeChanged(ConnectionModeChangeMessage message)
        {
            // Navigation is marshalled onto the main thread because the hub can deliver the
            // message from whichever thread published it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!Settings.InitialSetupComplete)
                {
                    ConfigureScannerDeviceViewModel viewModel = App.Container.Get<ConfigureScannerDeviceViewModel>();
                    await Navigation.PushAsync(new ConfigureScannerDevicePage(viewModel));
                }
            });
        }
        async void GetStarted_Clicked(object sender, EventArgs e)
        {
            SoftwareConnectivityViewModel viewModel = App.Container.Get<SoftwareConnectivityViewModel>();
            LoginHelper loginHelper = App.Container.Get<LoginHelper>();
            await Navigation.PushAsync(new SoftwareConnectivityPage(viewModel, loginHelper));
        }
    }
}
