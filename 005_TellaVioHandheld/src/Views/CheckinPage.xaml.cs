/*
 * Runs the check-in screen, where a data grid lists assets that the user confirms by RFID or
 * barcode scans and then saves. Assigning the view model as binding context loads the grid columns
 * and data, and adds a toolbar scan button when the scanner lacks a physical trigger. While the
 * page is visible it listens to the shared scanner at the checkout power level, and on leaving it
 * unsubscribes and switches back to the inventory level. Each scan is passed to the view model on
 * the UI thread, and rows are coloured by whether the asset was expected.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using TellaVio.Entities;
using PubSub;
using Syncfusion.SfDataGrid.XForms;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckinPage : ContentPage
    {
        private readonly CheckinViewModel viewModel;

        private const string ACTIONREMOVE = "Remove";

        public CheckinPage(CheckinViewModel viewModel)
        {
            InitializeComponent();

            // The handler is attached before BindingContext is assigned, so that assignment raises
            // the event and triggers the column setup and data load.
            BindingContextChanged+= CheckinPage_BindingContextChanged;

            BindingContext = this.viewModel = viewModel;
            Title = "Checkin";

        }

        private async void CheckinPage_BindingContextChanged(object sender, EventArgs e)
        {
            // Grid columns are set up before Load fills the data.
            await viewModel.DataCache.SetAssetColumns(dataGrid, 0);

            await viewModel.Load();            

            // Without a physical trigger, the toolbar button starts the scan and sends the result
            // through the same barcode path as hardware scans.
            if (!App.Scanner.HasPhysicalTrigger)
            {
                var scanMenuItem = new ToolbarItem
                {
                    Text = "Scan",
                    Icon = "ic_barcode_scan_black_24dp",
                    Command = new Command(async () =>
                    {
                        // send scan command
                        var barcode = await App.Scanner.Scan();

                        // A blank or whitespace result is ignored.
                        if (!string.IsNullOrWhiteSpace(barcode))
                            Scanner_BarcodeScanned(barcode);
                    })
                };
                ToolbarItems.Add(scanMenuItem);
            }
        }

        private void DataGrid_QueryRowStyle(object sender, QueryRowStyleEventArgs e)
        {
            var foreColor = Color.Black;
            var backColor = Color.Orange;

            // Rows that are not assets keep the grid's default style.
            if (!(e.RowData is Asset asset))
                return;

            // GetExpected returns a nullable flag: true shows green, false shows orange, and null
            // (neither) shows light blue.
            var expected = viewModel.GetExpected(asset);
            if (expected == true)
            {
                backColor = Color.LightGreen;
            }
            else if (expected == false)
            {
                backColor = Color.Orange;
            }
            else
            {
                backColor = Color.LightBlue;
            }

            e.Style.ForegroundColor = foreColor;
            e.Style.BackgroundColor = backColor;
            // Marking the event handled makes the grid apply this style.
            e.Handled = true;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Handlers are attached only while visible, and OnDisappearing detaches them so scans
            // on other pages don't reach this grid.
            App.Scanner.RfidScanned += Scanner_RfidScanned;
            App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Settings.CheckoutPowerLevel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigation and the success notice happen only after Save completes, and an
                // exception from either step is reported as an error notice instead.
                await viewModel.Save();
                await Navigation.PopToRootAsync();
                Hub.Default.Publish(new NotifyMessage("Assets Checked In."));
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage(string.Format("Got Checkin Error:{0}", ex.Message), error: true));
            }
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            foreach (ScannerTagRead tagRead in tagReads)
            {
                // Each tag is queued to the UI thread separately, and the grid refreshes only when
                // processing returns a non-null result.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await viewModel.ProcessRfidScan(tagRead.TagID) != null)
                        dataGrid.Refresh();
                });
            }
        }

        private void Scanner_BarcodeScanned(string barcode)
        {
            // Processing runs on the UI thread because dataGrid.Refresh touches the grid.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await viewModel.ProcessBarcodeScan(barcode) != null)
                    dataGrid.Refresh();
            });

        }

        private void dataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {

        }

        private async void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            Asset asset;
            if (!(e.RowData is Asset))
                return;

            asset = e.RowData as Asset;

            // Only the Remove button removes the asset, and Cancel or any other result leaves the
            // row.
            string id = await DisplayActionSheet("Action", "Cancel", null, ACTIONREMOVE);

            if (id == ACTIONREMOVE)
                viewModel.RemoveAsset(asset);
        }
    }
}
