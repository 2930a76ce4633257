/*
 * Scans for Bluetooth LE devices, keeps only those carrying an advertisement record that matches
 * the view model's AdvRecordHex, and lets the user confirm a connection to one. On appearing it
 * subscribes to permission responses and then publishes a location permission request; a scan
 * starts only after that permission is granted, the Bluetooth state check passes and no scan is
 * already running. The outcome leaves through Hub as a BleDeviceConnectedMessage, carrying the
 * device on success or null on cancel. OnDisappearing removes the subscription and discovery
 * handler that OnAppearing added.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.BLE.Abstractions;
using TellaVio.Handheld.ViewModels;
using PubSub;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Constants;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectBlePage : ContentPage
    {
        /// <summary>
        /// Serves as the binding context and holds the Devices list, DeviceType, AdvRecordHex and
        /// IsBusy that the page's handlers read and change.
        /// </summary>
        private readonly ConnectBleViewModel viewModel;
        private readonly ILocationServicesManager locationServicesManager;

        /// <summary>
        /// Reads the adapter's live scanning flag; TryStartScanning checks it so a second scan is
        /// not started while one runs.
        /// </summary>
        public bool IsRefreshing => App.Adapter.IsScanning;
        public bool IsStateOn => App.BluetoothLE.IsOn;

        public ConnectBlePage(ConnectBleViewModel viewModel, ILocationServicesManager locationServicesManager)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;

            Title = "Choose BLE";

            this.locationServicesManager = locationServicesManager;
        }

        /// <summary>
        /// Set this before scanning, because the discovery filter compares every record against
        /// AdvRecordHex; while it is null, no device can match.
        /// </summary>
        public void SetDeviceParameters(string deviceType, string advRecordHex)
        {
            Title = $"{deviceType} Connect";

            viewModel.DeviceType = deviceType;
            viewModel.AdvRecordHex = advRecordHex;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The subscription is made before the request is published, so a response is received
            // even if it arrives immediately.
            Hub.Default.Subscribe<RequestPermissionResponseMessage>(async msg => await RequestPermissionResponse(msg));
            Hub.Default.Publish(new RequestPermissionMessage("Need BLE to connect to scanner.", Constants.PERMISSION_LOCATION_REQUEST));

            // Paired with the removal in OnDisappearing; without it, each reappearance would
            // attach another handler and add matching devices more than once.
            App.Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;

            // Only warns; scanning still depends on the permission response, not on this check.
            if (!locationServicesManager.LocationServicesEnabled())
                Hub.Default.Publish(new NotifyMessage("Please enable Location Services on your device to use Bluetooth.", true, delayMs: 15000));
        }

        private async Task RequestPermissionResponse(RequestPermissionResponseMessage message)
        {
            if (message.Granted)
            {
                // Only the location request code starts a scan; other granted codes are ignored.
                switch (message.Code)
                {
                    case Constants.PERMISSION_LOCATION_REQUEST: await TryStartScanning(); break;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            Hub.Default.Unsubscribe<RequestPermissionResponseMessage>();
        }

        private void Adapter_DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs args)
        {
            bool match = false;
            // Devices that advertise no records can never match, so they are skipped early.
            if (args.Device.AdvertisementRecords.Count < 1)
                return;

			foreach (var record in args.Device.AdvertisementRecords)
			{
                // BitConverter.ToString turns bytes {0x02, 0x01, 0x06} into "02-01-06", which
                // becomes "020106" here; the comparison is case-sensitive, so AdvRecordHex must be
                // uppercase hex with no separators.
                if(BitConverter.ToString(record.Data).Replace("-", "") == viewModel.AdvRecordHex)
				{
                    match = true;
				}
			}

            if (!match)
                return;

            // Devices is bound to the list view, so the add is sent to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                string name = args.Device.Id.ToString();
                viewModel.Devices.Add(args.Device);
            });
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var device = args.SelectedItem as Plugin.BLE.Abstractions.Contracts.IDevice;
            if (device == null)
                return;

            // Clearing the selection re-raises this handler with a null item, which the null check
            // above ignores, and lets the same row be tapped again.
            ItemsListView.SelectedItem = null;

            var action = await DisplayAlert("Confirm Connect", "Do you want to connect to this Bluetooth device?", "Yes", "No");
            if(action)
			{
                try
				{
                    viewModel.IsBusy = true;
                    // If the connection throws, no BleDeviceConnectedMessage is published; the
                    // error only goes out as a notification.
                    await App.Adapter.ConnectToDeviceAsync(device);
                    Hub.Default.Publish(new BleDeviceConnectedMessage(device));
                }
                catch (Exception ex)
				{
                    Hub.Default.Publish(new NotifyMessage("Disconnect Error:" + ex.Message));
                }
                finally
				{
                    viewModel.IsBusy = false;
				}
                return;
			}
        }

        private async Task TryStartScanning()
		{
            // CheckBleState runs first and may show an alert even when a scan is already in
            // progress.
            if (await CheckBleState() && ! IsRefreshing)
            {
                // Each new scan starts from an empty list, so devices from an earlier scan do not
                // remain listed.
                viewModel.Devices.Clear();

                try
                {
                    viewModel.IsBusy = true;
                    // The scan is awaited until it ends, so IsBusy stays true for the whole scan.
                    await App.Adapter.StartScanningForDevicesAsync();
                }
                catch (Exception ex)
                {
                    Hub.Default.Publish(new NotifyMessage("Got error in BLE scan:" + ex.Message));
                }
                finally
                {
                    viewModel.IsBusy = false;
                }
            }
        }

        private async void Refresh_Clicked(object sender, EventArgs e)
        {
            await TryStartScanning();
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            var action = await DisplayAlert("Confirm Cancel", $"Device {viewModel.DeviceType} requires a Bluetooth connection to work. Manual reconnect can be done under Settings. Cancel?", "Yes", "No");
            if(action)
			{
                // A null device tells subscribers that the user gave up on connecting.
                Hub.Default.Publish(new BleDeviceConnectedMessage(null));
            }
        }

        /// <summary>
        /// Returns true only when the state is On and the adapter reports IsOn; every other state
        /// shows an alert and returns false.
        /// </summary>
        private async Task<bool> CheckBleState()
		{
            // survivable sleep to give BT cycle times to report state
            await Task.Delay(500);

            string alertMsg = null;
            switch (App.BluetoothLE.State)
            {
                case BluetoothState.Unknown:
                    alertMsg = "Unknown BLE state.";
                    break;
                case BluetoothState.Unavailable:
                    alertMsg =  "BLE is not available on this device.";
                    break;
                case BluetoothState.Unauthorized:
                    alertMsg = "You are not allowed to use BLE.";
                    break;
                case BluetoothState.TurningOn:
                    alertMsg = "BLE is warming up, please wait.";
                    break;
                case BluetoothState.On:
                    alertMsg = null; // all is well!
                    break;
                case BluetoothState.TurningOff:
                    alertMsg = "BLE is turning off. That's sad!";
                    break;
                case BluetoothState.Off:
                    alertMsg = "BLE is off. Turn it on!";
                    break;
                default:
                    alertMsg = "Unknown BLE state.";
                    break;
            }

            if(alertMsg != null)
			{
                await DisplayAlert("Bluetooth Problem", alertMsg, "OK");
                return false;
			}

            return App.BluetoothLE.IsOn;
        }
    }
}
