/*
 * Shows tags read by the shared scanner while the page is visible, passing each RFID or barcode
 * read to the view model that is also the page's binding context. Handlers are attached when the
 * page appears and removed when it disappears, so reads made while it is hidden do not reach this
 * page.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using Ninject;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadTagsPage : ContentPage
    {
        ReadTagsViewModel viewModel;
		 
        public ReadTagsPage()
        {
            InitializeComponent();
            // The view model is kept in a field so the scan handlers can reach it without casting
            // BindingContext.
            BindingContext = viewModel = App.Container.Get<ReadTagsViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Scanner.RfidScanned += new RfidScannedHandler(Scanner_RfidScanned);
            App.Scanner.BarcodeScanned += new BarcodeScannedHandler(Scanner_BarcodeScanned);
            // The inventory power level from settings is applied each time the page appears.
            App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
        }

        private void Scanner_BarcodeScanned(string barcode)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Barcodes carry no signal strength, so 0 is passed as the RSSI.
                viewModel.AddTag(barcode, 0);
            });
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {

            foreach (ScannerTagRead tagRead in tagReads)
            {
                // Each read is posted to the main thread on its own, because the bound view model
                // must be updated on the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.AddTag(tagRead.TagID, tagRead.RSSI);
                });
            }
        }

        void Clear_Clicked(object sender, EventArgs e)
        {
            // Clearing zeroes the count and swaps in a new empty collection, not clearing the
            // existing one.
            viewModel.TotalCount = 0;
            viewModel.ScannedTags = new System.Collections.ObjectModel.ObservableCollection<TellaVio.Handheld.Libs.ScannedTag>();
        }
    }
}
