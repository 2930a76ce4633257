/*
 * Backs the "More" page: it binds the injected MoreViewModel, and its button handlers either
 * resolve a view model from App.Container and push the matching page, publish a sync request, or
 * ask App.Scanner to connect. It also listens on the PubSub hub, where scanner connect, disconnect
 * and update messages refresh whether the connect button is enabled, and connection-mode changes
 * refresh the view model's batch-mode flag. InitializeComponent runs first so the named controls
 * exist before any handler touches them.
 */
using System;

using Xamarin.Forms;
using Ninject;
using TellaVio.Handheld.ViewModels;
using TellaVio.Handheld.Libs;
using PubSub;
using TellaVio.Handheld.Libs.Messages;

using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MorePage : ContentPage
	{
        readonly MoreViewModel moreViewModel;

        /// <summary>
        /// Each constructed page adds its own four handlers to Hub.Default, so messages published
        /// anywhere in the app reach this instance.
        /// </summary>
        public MorePage (MoreViewModel moreViewModel)
		{
			InitializeComponent ();
			BindingContext = this.moreViewModel = moreViewModel;
            Hub.Default.Subscribe<ScannerConnectedMessage>(msg => UpdateConnect());
            Hub.Default.Subscribe<ScannerDisconnectedMessage>(msg => UpdateConnect());
            Hub.Default.Subscribe<ScannerUpdatedMessage>(msg => UpdateConnect());
            Hub.Default.Subscribe<ConnectionModeChangeMessage>(msg => UpdateConnectionMode());
            Title = "More";
            this.moreViewModel = moreViewModel;

        }

        private void UpdateConnectionMode()
        {

            // The flag is true only for an exact, case-sensitive match of the stored setting with
            // "Batch Mode"; any other value turns it off.
            moreViewModel.UsingBatchMode = Libs.Settings.ConnectionMode == "Batch Mode";


        }

        void UpdateConnect()
        {
            // Any exception while reading App.Scanner is swallowed, leaving the button's enabled
            // state as it was.
            try
            {
                // Connect is enabled only while the scanner reports it is not connected.
                ScannerConnect.IsEnabled = !App.Scanner.IsConnected;
            }
            catch (Exception)
            {
            }
        }

        async void ScannerConnect_Clicked(object sender, EventArgs e)
        {
            // This handler does not touch the button; UpdateConnect adjusts it when a scanner
            // message arrives.
            await App.Scanner.Connect();

        }


        async void ConfigureScanner_Clicked(object sender, EventArgs e)
        {
            var vm = App.Container.Get<ConfigureScannerDeviceViewModel>();
            await Navigation.PushAsync(new ConfigureScannerDevicePage(vm));

        }

        async void About_Clicked(object sender, EventArgs e)
        {
            var vm = App.Container.Get<AboutViewModel>();
            await Navigation.PushAsync(new AboutPage(vm));

        }

        async void Settings_Clicked(object sender, EventArgs e)
        {
            var vm = App.Container.Get<SettingsViewModel>();
            await Navigation.PushAsync(new SettingsPage(vm));

        }

        async void FixedVTags_Clicked(object sender, EventArgs e)
        {
            var vm     = App.Container.Get<FixedVTagsViewModel>();
            await Navigation.PushAsync(new FixedVTagsPage(vm));

        }

        async void SoftwareConnectivity_Clicked(object sender, EventArgs e)
        {
            var vm      = App.Container.Get<SoftwareConnectivityViewModel>();
            // The page needs both the view model and a LoginHelper, each taken from the container.
            var helper  = App.Container.Get<LoginHelper>();

            await Navigation.PushAsync(new SoftwareConnectivityPage(vm, helper));
        }

        void SyncApp_Clicked(object sender, EventArgs e)
        {
            // Sync is requested by publishing on the hub instead of navigating, so whichever
            // subscribers handle PerformSyncMessage do the work.
            Hub.Default.Publish(new PerformSyncMessage(true));
        }

        async void ScanTags_Clicked(object sender, EventArgs e)
        {
            // ReadTagsPage is built without a container-resolved view model, unlike most other
            // handlers here.
            await Navigation.PushAsync(new ReadTagsPage());
        }

        async void ScheduledMaintenance_Clicked(object sender, EventArgs e)
        {
            var vm     = App.Container.Get<ScheduledMaintenanceHistoriesViewModel>();
            var cache  = App.Container.Get<DataCache>();

            await Navigation.PushAsync(new ScheduledMaintenancHistoriesPage(cache, vm));
        }

        async void SetupGateway_Clicked(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new AddGatewayDiscoverPage());
        }
    }
}
