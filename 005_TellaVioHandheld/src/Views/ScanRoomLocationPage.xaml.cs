/*
 * Lets the user pick a room location by search, by tapping a grid row, or by a barcode or RFID
 * scan, and then opens the asset-inventory page for that location. Scanner handlers are attached
 * in OnAppearing and detached in OnDisappearing. The IsTabActive, IsActivated and
 * ShowingAssetScreen flags decide whether hardware scans are acted on. Each scan is moved to the
 * main thread, checked against processedScans, and resolved to a Location by the view model before
 * it reaches ChooseLocation. ChooseLocation lets only one asset page be pushed at a time.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.Services;
using TellaVio.Handheld.ViewModels;
using Ninject;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PubSub;
using System.Collections.Generic;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanRoomLocationPage : ContentPage, ITabbedPageChild
    {
        private ScanRoomLocationViewModel viewModel;
        private ToolbarItem scanToolbar = null;
        /// <summary>
        /// Holds barcodes and tag IDs already handled during this activation, so each is processed
        /// once. It is cleared only on deactivation, so a code that matched no location is not
        /// retried until then.
        /// </summary>
        private List<string> processedScans = new List<string>();
        private ISystemSound systemSound;
        private object lockObj = new object();

        public bool IsTabActive { get; set; } = true;
        public bool IsActivated { get; set; }

        /// <summary>
        /// ChooseLocation sets this before navigating. OnAppearing resets it when the page shows
        /// again, and it is also reset when the user declines the confirmation.
        /// </summary>
        private bool ShowingAssetScreen { get; set; } = false;

        public ScanRoomLocationPage(ScanRoomLocationViewModel viewModel)
        {
            InitializeComponent();

            Title = "Choose Location";

            BindingContext = this.viewModel = viewModel;

            Hub.Default.Subscribe<ApplicationConfiguredMessage>(async (msg) => await this.viewModel.Load());

            // Swaps in a new view model from the container. Setting BindingContext triggers
            // OnBindingContextChanged, which reactivates the page and reloads it if setup is
            // complete.
            Hub.Default.Subscribe<ConnectionModeChangeMessage>((msg) =>
            {
                this.viewModel = App.Container.Get<ScanRoomLocationViewModel>();
                BindingContext = this.viewModel;
            });

            systemSound = App.Container.Get<ISystemSound>();
        }

        private async void Search_Clicked(object sender, EventArgs e)
        {
            await viewModel.SearchLocations();
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Activate just calls OnAppearing, so any binding-context change attaches the scanner
            // handlers when the tab is active.
            await Activate();

            if (Settings.InitialSetupComplete)
            {
                await viewModel.Load();
            }
        }

        private void AddScanToolbar()
        {
            // Only devices without a physical trigger get a Scan button. The null check stops
            // repeated OnAppearing calls from adding duplicate items.
            if (!App.Scanner.HasPhysicalTrigger && scanToolbar == null)
            {
                scanToolbar = new ToolbarItem(
                    "Scan",
                    "ic_barcode_scan_black_24dp",
                    async () =>
                    {
                        var result = await App.Scanner.Scan();

                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            // Passes true to skip the activation checks, because the user pressed
                            // the button on this page.
                            ProcessBarcodeScanned(result, true);
                        }
                    },
                    ToolbarItemOrder.Primary);

                ToolbarItems.Add(scanToolbar);
            }
        }

        private void RemoveScanToolbar()
        {
            if (scanToolbar != null)
            {
                ToolbarItems.Remove(scanToolbar);
                scanToolbar = null;
            }
        }

        private void ProcessBarcodeScanned(string barcode, bool fromManualScan = false)
        {
            if (!fromManualScan)
            {
                if (!IsActivated || !IsTabActive || ShowingAssetScreen)
                {
                    return;
                }
            }

            // The duplicate check and the add run inside the main-thread callback, after the
            // activation check has already passed on the calling thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!processedScans.Contains(barcode))
                {
                    processedScans.Add(barcode);

                    var location = await viewModel.ProcessBarcodeScan(barcode);
                    if (location != null)
                    {
                        // Barcode matches play sound 2, while the RFID path plays sound 3.
                        systemSound.SystemSound(2);
                        await ChooseLocation(location);
                    }
                }
            });
        }

        private void Scanner_BarcodeScanned(string barcode)
        {
            ProcessBarcodeScanned(barcode);
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            if (!IsActivated || !IsTabActive || ShowingAssetScreen)
            {
                return;
            }

            foreach (var tagRead in tagReads)
            {
                // Queues one callback per tag. If a tag ID appears twice in the array, the first
                // callback records it and the later one skips it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!processedScans.Contains(tagRead.TagID))
                    {
                        processedScans.Add(tagRead.TagID);

                        var location = await viewModel.ProcessRfidScan(tagRead.TagID);
                        if (location != null)
                        {
                            systemSound.SystemSound(3);
                            await ChooseLocation(location);
                        }
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AddScanToolbar();

            ShowingAssetScreen = false;

            // IsActivated prevents double subscription when both Activate and the platform call
            // OnAppearing.
            if (IsTabActive && !IsActivated)
            {
                IsActivated = true;

                App.Scanner.RfidScanned += Scanner_RfidScanned;
                App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
                App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            RemoveScanToolbar();

            if (IsActivated)
            {
                IsActivated = false;
                App.Scanner.RfidScanned -= Scanner_RfidScanned;
                App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
                App.Scanner.PowerLevel = Settings.InventoryPowerLevel;

                // Clearing here lets the same codes be acted on again after the page is next
                // activated.
                processedScans.Clear();
            }
        }

        /// <summary>
        /// Neither Activate nor Deactivate awaits anything, so both finish synchronously.
        /// </summary>
        public async Task Activate()
        {
            OnAppearing();
        }

        public async Task Deactivate()
        {
            OnDisappearing();
        }

        private async Task ChooseLocation(Location location)
        {
            bool go = false;
            var viewModel = App.Container.Get<ScanRoomAssetsViewModel>();
            var dataCache = App.Container.Get<DataCache>();

            // The lock makes the check-and-set of ShowingAssetScreen atomic. If two scans resolve
            // at once, the second sees true and does nothing, so at most one asset page is pushed.
            lock (lockObj)
            {
                if (!ShowingAssetScreen)
                {
                    go = true;
                    ShowingAssetScreen = true;
                    // Copies the view model's SelectedLocation, not the location argument, into
                    // the asset view model.
                    viewModel.CurrentLocation = this.viewModel.SelectedLocation;
                }
            }

            if (go)
            {
                bool proceed = true;

                if (location.LastInventoried.HasValue)
                {
                    // TimeSpan.Days counts whole days only. For example, with
                    // InventoryDurationDays at 30, an age of 10 days 5 hours gives 10, which is
                    // below 30, so the user is asked to confirm.
                    if ((DateTimeOffset.Now - location.LastInventoried.Value).Days < Settings.InventoryDurationDays)
                    {
                        proceed = await DisplayAlert("Confirm Inventory", $"This room was inventoried less than {Settings.InventoryDurationDays} days ago. Are you sure you want to inventory again?", "Yes", "No");
                    }
                }

                if (proceed)
                {
                    await Navigation.PushAsync(new ScanRoomAssetsPage(location, dataCache, viewModel));
                }
                else
                {
                    // Resetting these lets a later scan or tap open the page. The declined code
                    // stays in processedScans, however, so rescanning it has no effect until
                    // deactivation.
                    viewModel.CurrentLocation = null;
                    ShowingAssetScreen = false;
                }
            }
        }

        private async void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            var selectedLocation = e.RowData as TellaVio.Entities.Location;
            this.viewModel.SelectedLocation = selectedLocation;

            // A tapped row whose data is not a Location gives null. The method then returns,
            // though SelectedLocation has already been cleared.
            if (this.viewModel.SelectedLocation == null) return;
            await ChooseLocation(selectedLocation);
        }
    }
}
