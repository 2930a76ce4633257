/*
 * Lists gateways found by a scan, which runs only after a location permission request sent through
 * the PubSub hub is granted. On appearing, the page subscribes to permission responses and
 * publishes a request. A granted response with the matching code sets the granted flag and starts
 * a scan, and the scan result sets the status label. Tapping a gateway row stops scanning, stores
 * the gateway in the container's AddGatewayOptions and opens the system options page.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Libs.Constants;
using TellaVio.Handheld.ViewModels;
using GatewayConfigShared;
using GatewayConfigShared.Entities;
using Ninject;
using Plugin.BLE.Abstractions.Contracts;
using PubSub;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGatewayDiscoverPage : ContentPage {
        /// <summary>
        /// Resolved from the container and also set as the BindingContext, so the view model's
        /// Gateways list is what the page displays.
        /// </summary>
        private AddGatewaysDiscoverViewModel viewModel;
        
        /// <summary>
        /// Set only by a granted response carrying the matching request code and never cleared, so
        /// once it is set, every Refresh click scans directly.
        /// </summary>
        private bool granted;

        public AddGatewayDiscoverPage() {
            InitializeComponent();
            BindingContext = viewModel = App.Container.Get<AddGatewaysDiscoverViewModel>();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // The subscription is made before the request is published, so a response delivered
            // during that publish already has a handler.
            Hub.Default.Subscribe<RequestPermissionResponseMessage>(async msg => await RequestPermissionResponse(msg));
            Hub.Default.Publish(new RequestPermissionMessage("Need BLE to configure V-Tag Gateway.", Constants.PERMISSION_LOCATION_REQUEST));
        }

        private async Task RequestPermissionResponse(RequestPermissionResponseMessage message) {
            // Responses that were denied, or that answer a different request code, are ignored and
            // leave the flag unchanged.
            if (message.Granted && message.Code == Constants.PERMISSION_LOCATION_REQUEST) {
                granted = true;
                await RefreshGateways();
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Pairs with the subscription made in OnAppearing, so each appearance registers the
            // handler afresh.
            Hub.Default.Unsubscribe<RequestPermissionResponseMessage>();
        }

        private async Task RefreshGateways() {
            var manager = Manager.instance();
            lblDiscoveryStatus.Text = "Looking for Gateways.";
            await viewModel.ScanGateways(manager);
            // After the scan, an empty list shows "No Gateways Found." and any result clears the
            // label.
            if (viewModel.Gateways.Count == 0) {
                lblDiscoveryStatus.Text = "No Gateways Found.";
            } else {
                lblDiscoveryStatus.Text = "";
            }
        }

        private async void Refresh_Clicked(object sender, EventArgs e) {
            if (!granted) {
                Hub.Default.Publish(new RequestPermissionMessage("Need BLE to configure V-Tag Gateway.", Constants.PERMISSION_LOCATION_REQUEST));
            } else {
                await RefreshGateways();
            }
        }

        private async void dataGrid_GridTapped(object sender, GridTappedEventArgs e) {
            // Taps whose row data is not an AdvertizedGateway, including null, do nothing.
            var gateway = e.RowData as AdvertizedGateway;
            if (gateway == null) {
                return;
            }
            dataGrid.SelectionController.ClearSelection();
            viewModel.StopScanning();
            // The gateway is kept in the shared options and is also passed to the next page's
            // constructor.
            App.Container.Get<AddGatewayOptions>().AdvertizedGateway = gateway;
            await Navigation.PushAsync(new AddGatewaySystemOptionsPage(gateway));
        }

        private async Task<bool> CheckBleState() {
            // Waits 1.5 seconds, then refreshes the Bluetooth state before reading it.
            await Task.Delay(1500);
            string problem = null;
            await App.CheckBluetooth();
            // Every state except On sets a message to show.
            switch (App.BluetoothLE.State) {
                case BluetoothState.Unknown:
                    problem = "Unknown BLE state.";
                    break;
                case BluetoothState.Unavailable:
                    problem = "BLE is not available on this device.";
                    break;
                case BluetoothState.Unauthorized:
                    problem = "You are not allowed to use BLE.";
                    break;
                case BluetoothState.TurningOn:
                    problem = "BLE is warming up, please wait.";
                    break;
                case BluetoothState.On:
                    problem = null;
                    break;
                case BluetoothState.TurningOff:
                    problem = "BLE is turning off. That's sad!";
                    break;
                case BluetoothState.Off:
                    problem = "BLE is off. Turn it on!";
                    break;
                default:
                    problem = "Unknown BLE state.";
                    break;
            }
            // Any problem shows an alert and returns false; with no problem, the result is IsOn.
            if (problem != null) {
                await DisplayAlert("Bluetooth Problem", problem, "OK");
                return false;
            }
            return App.BluetoothLE.IsOn;
        }
    }
}
