// The first start of the app on this host, as its user goes through it: set-up (server and connection
// mode, then the scanner), the scanner's BLE connection, sign-in and, in batch mode, the first sync.
using System;
using System.Linq;
using System.Threading.Tasks;
using Ninject;
using PubSub;
using TellaVio.Client.Interface;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using TellaVio.Handheld.Views;
using Xamarin.Forms;

namespace TellaVio.Handheld.Example
{
    public static class FirstStart
    {
        /// <summary>The CS108 reader (its stand-in), advertising as the app looks for it.</summary>
        public static readonly SimulatedDevice Cs108 = new SimulatedDevice(Guid.NewGuid(), "CS108ReaderStandIn", -50,
            new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[] { 0x98, 0x00 }));

        public static async Task<string> Run(string server, string mode)
        {
            var synced = new TaskCompletionSource<string>();
            Hub.Default.Subscribe<NotifyMessage>(synced, m => { if (m.NotifyText.Contains("Sync") || m.NotifyText.Contains("error")) synced.TrySetResult(m.NotifyText); });

            var setup = (NavigationPage)Application.Current.MainPage;
            Host.Click(setup.CurrentPage, "Get Started");
            var connectivity = (SoftwareConnectivityViewModel)setup.CurrentPage.BindingContext;
            connectivity.ConnectivityMode = mode;
            connectivity.BatchModeSync = "On App Startup";
            connectivity.CloudAddress = server;
            Host.Click(setup.CurrentPage, "SAVE");
            if (!await Until(() => setup.CurrentPage is ConfigureScannerDevicePage))
                return $"Error: the server {server} was not taken";

            ((ConfigureScannerDeviceViewModel)setup.CurrentPage.BindingContext).SelectedScanner = "CS108";
            ((Plugin.BLE.Adapter)CrossBluetoothLE.Current.Adapter).PutInRange(Cs108);
            Host.Click(setup.CurrentPage, "SAVE");

            // The app asks to connect the scanner: the user picks it from the BLE devices found.
            if (await Until(() => (Application.Current.MainPage as NavigationPage)?.CurrentPage is ConnectBlePage, 10))
            {
                var ble = (NavigationPage)Application.Current.MainPage;
                var devices = ((ConnectBleViewModel)ble.CurrentPage.BindingContext).Devices;
                await Until(() => devices.Count > 0);
                ble.CurrentPage.FindByName<ListView>("ItemsListView").SelectedItem = devices.First();
            }
            // With an RFID scanner connected, the app asks for the scanner's device key (its licence);
            // no key passes that check here, so the app stays on that page instead of its tabs.
            bool keyAsked() => (Application.Current.MainPage as NavigationPage)?.CurrentPage is MobileDeviceKeyPage;
            if (!await Until(() => Application.Current.MainPage is TabbedPage || keyAsked()))
                return "Error: the app did not reach its main tabs";

            string outcome = mode == "Batch Mode" ? await Task.WhenAny(synced.Task, Task.Delay(120000).ContinueWith(_ => "no sync")).Unwrap() : "Live data, no sync";
            outcome += $": {(await App.Container.Get<IAssetRepository>().GetAll()).Count} assets, {(await App.Container.Get<ILocationRepository>().GetAll()).Count} locations";
            if (string.IsNullOrEmpty(Settings.AccessToken))
                return "Error: not signed in " + outcome;
            return $"Signed in to {Settings.CloudAddress} as {Settings.TokenUsername} ({mode}). {outcome}. Scanner {Settings.ScannerDevice} connected: {App.Scanner.IsConnected}" +
                (keyAsked() ? "; the app asks for its device key (licence), which no key passes here." : "; the app shows its tabs.");
        }

        public static async Task<bool> Until(Func<bool> condition, int seconds = 60)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(100))
                if (condition()) return true;
            return condition();
        }
    }
}
