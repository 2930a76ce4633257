/*
 * Runs the checkout screen. Setting BindingContext in the constructor sets up grid columns from
 * the cache, loads the view model and, on devices without a physical trigger, adds a Scan toolbar
 * button. While the page is visible it listens for RFID and barcode scans and uses the checkout
 * power level. Scans go to the view model on the main thread, grid taps offer removal, and Save
 * persists and returns to the root page.
 */
using System;

using PubSub;

using Xamarin.Forms;

using Syncfusion.SfDataGrid.XForms;

using TellaVio.Entities;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;

using Settings = TellaVio.Handheld.Libs.Settings;
using TellaVio.Handheld.Scanners;

namespace TellaVio.Handheld.Views
{
    public partial class CheckoutPage : ContentPage
    {
        CheckoutViewModel viewModel;
        const string ACTIONREMOVE = "Remove";
    
        public CheckoutPage(CheckoutViewModel viewModel)
        {
            InitializeComponent();

            // The handler is attached before BindingContext is set on the next line, so that
            // assignment raises the event and starts loading; setting the context first would skip
            // it.
            this.BindingContextChanged += CheckoutPage_BindingContextChanged;
            BindingContext = this.viewModel = viewModel;
            Title = "Checkout";
        }

        async void CheckoutPage_BindingContextChanged(object sender, EventArgs e)
        {
            // set culumns from cache
            await viewModel.DataCache.SetAssetColumns(dataGrid, 0, "");
            await viewModel.Load();

            // add scan toolbar for non barcode scanner device.
            if (!(App.Scanner.HasPhysicalTrigger))
            {
                // A blank or whitespace scan result is dropped; any other value takes the same
                // path as a hardware barcode event.
                System.Action scanTappedAction = async() => {
                    var barcode = await App.Scanner.Scan();
                    if (!string.IsNullOrWhiteSpace(barcode)) Scanner_BarcodeScanned(barcode);
                };
                var scanItem = new ToolbarItem("Scan", "ic_barcode_scan_black_24dp", scanTappedAction);
                ToolbarItems.Add(scanItem);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Scanner.RfidScanned += Scanner_RfidScanned;
            App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
            // The checkout power level applies only while this page is shown; OnDisappearing puts
            // the inventory level back.
            App.Scanner.PowerLevel = Settings.CheckoutPowerLevel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
        }


        void dataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            var rowdata = (dataGrid.SelectedItem as Asset);
            // Selection is cleared straight away so rows never stay highlighted; removal is
            // offered through GridTapped instead.
            dataGrid.SelectionController.ClearSelection();
        }

        async void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            
            var asset = (e as GridTappedEventArgs).RowData as TellaVio.Entities.Asset;
            
            // A tap whose row data is not an Asset is ignored.
            if (asset == null) return;

            var action = await DisplayActionSheet("Action", "Cancel", null, ACTIONREMOVE);
            if (action == ACTIONREMOVE)
            {
                this.viewModel.RemoveAsset(asset);
            }
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
        
            try
            {
                await viewModel.Save();
                // Navigation and the success message happen only if Save completes; any exception
                // publishes the error text with the flag set to true instead.
                await this.Navigation.PopToRootAsync();
                Hub.Default.Publish(new NotifyMessage("Assets Checked Out.", false, null, 7000));
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage(string.Format("Got Checkout Error:{0}", ex.Message), true, null, 7000));
            }
            
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            foreach (var tagRead in tagReads)
                Device.BeginInvokeOnMainThread(async () => {
                    await viewModel.ProcessRfidScan(tagRead.TagID);
                });
        }

        private void Scanner_BarcodeScanned(string barcode)
        {
            Device.BeginInvokeOnMainThread(async () => {
                await viewModel.ProcessBarcodeScan(barcode);
            });
        }

    }
}
