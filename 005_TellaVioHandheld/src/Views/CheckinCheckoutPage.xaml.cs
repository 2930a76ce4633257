/*
 * A page for choosing a user to check in or out for. Scanned barcodes and RFID tags fill the view
 * model's search text, and a barcode also runs the search. While the tab is active, the page
 * listens to scanner events and sets the reader power to the checkout level. It puts back the
 * inventory level when the page goes away. Tapping a user row offers Checkout or Checkin and opens
 * the matching page with a view model taken from the container.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using Ninject;
using PubSub;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views {

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class CheckinCheckoutPage : ContentPage, ITabbedPageChild {

        /// <summary>
        /// Replaced when the connection mode changes; the scan handlers read this field at call
        /// time, so they follow the new view model.
        /// </summary>
        private CheckinCheckoutViewModel viewModel;
        private ToolbarItem? scanToolbar;

        private const string ACTIONCHECKOUT = "Checkout";
        private const string ACTIONCHECKIN = "Checkin";

        public bool IsTabActive { get; set; }
        public bool IsActivated { get; set; } = false;

        public CheckinCheckoutPage (CheckinCheckoutViewModel viewModel) {
            InitializeComponent ();
            Title = "Choose User";
            this.BindingContext = this.viewModel = viewModel;

            // subcribe to mode switch message and update data binding
            Hub.Default.Subscribe<ConnectionModeChangeMessage> (msg => {
                this.viewModel = App.Container.Get<CheckinCheckoutViewModel> ();
                BindingContext = this.viewModel;
            });
        }

        protected override void OnAppearing () {
            base.OnAppearing ();

            AddScanToolbar ();

            // IsActivated stops a second call, such as Activate after OnAppearing, from attaching
            // the handlers twice, which would handle each scan twice.
            if (IsTabActive && !IsActivated) {
                IsActivated = true;
                App.Scanner.RfidScanned += Scanner_RfidScanned;
                App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;

                App.Scanner.PowerLevel = Settings.CheckoutPowerLevel;
            }
        }

        private void AddScanToolbar () {
            // Only devices without a hardware trigger get an on-screen Scan button; the null check
            // stops repeated appearings from adding duplicate buttons.
            if (!App.Scanner.HasPhysicalTrigger && scanToolbar == null) {
                scanToolbar = new ToolbarItem ("Scan", "ic_barcode_scan_black_24dp", async () => {
                    var barcode = await App.Scanner.Scan ();
                    // An empty or whitespace result is ignored, so nothing is searched.
                    if (!string.IsNullOrWhiteSpace (barcode)) {
                        Scanner_BarcodeScanned (barcode);
                    }
                });
                this.ToolbarItems.Add (scanToolbar);
            }
        }

        private void RemoveToolScanToolbar () {
            if (scanToolbar != null) {
                this.ToolbarItems.Remove (scanToolbar);
                // Cleared so the next AddScanToolbar call can create the button again.
                scanToolbar = null;
            }
        }

        protected override void OnDisappearing () {
            base.OnDisappearing ();

            RemoveToolScanToolbar ();

            // Unsubscribes only when OnAppearing subscribed, keeping subscribe and unsubscribe
            // paired.
            if (IsActivated) {
                App.Scanner.RfidScanned -= Scanner_RfidScanned;
                App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
                App.Scanner.PowerLevel = Settings.InventoryPowerLevel;

                IsActivated = false;
            }
        }

        /// <summary>
        /// Lets the tab host run the same subscribe and unsubscribe logic as the page lifecycle.
        /// </summary>
        public async Task Activate () {
            OnAppearing ();
        }

        public async Task Deactivate () {
            OnDisappearing ();
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads) {
            // An empty batch gives no sound and no change; otherwise only the first tag read is
            // used.
            if (tagReads.Length == 0) {
                return;
            }

            // make some feedback sound
            viewModel.SystemSound.SystemSound (3);

            // fill in serach keyword
            Device.BeginInvokeOnMainThread (() => {
                // Unlike a barcode, an RFID read only fills the search box and does not start a
                // search.
                viewModel.SearchText = tagReads [0].TagID;
            });
        }

        private void Scanner_BarcodeScanned(string barcode) {
            // make some feedback sound
            viewModel.SystemSound.SystemSound (3);

            // fill in search keyword
            Device.BeginInvokeOnMainThread (async () => {
                // The text is set before the search is awaited, so the search uses the scanned
                // barcode.
                viewModel.SearchText = barcode;
                await viewModel.Search ();
            });
        }

        private async void Search_Clicked (object sender, EventArgs e) {
            await viewModel.Search ();
            return;
        }

        private async void DataGrid_GridTapped (object sender, GridTappedEventArgs e) {
            // get the user from the tap
            var user = e.RowData as Sysuser;
            // Taps whose row data is not a Sysuser do nothing.
            if (user == null) {
                return;
            }

            var action = await DisplayActionSheet ("Action", "Cancel", null, new [] { ACTIONCHECKOUT, ACTIONCHECKIN });
            // Cancel or dismissing the sheet matches neither action, so nothing happens.
            if (action == ACTIONCHECKOUT) {
                var checkoutViewModel = App.Container.Get<CheckoutViewModel> ();
                checkoutViewModel.User = user;

                // Clearing the selection first means no row is left highlighted when the user
                // comes back.
                dataGrid.SelectionController.ClearSelection ();

                await Navigation.PushAsync (new CheckoutPage (checkoutViewModel));

            } else if (action == ACTIONCHECKIN) {
                var checkinViewModel = App.Container.Get<CheckinViewModel> ();
                checkinViewModel.User = user;

                dataGrid.SelectionController.ClearSelection ();

                await Navigation.PushAsync (new CheckinPage (checkinViewModel));
            }
        }
    }

}
