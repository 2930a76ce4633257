/*
 * Shows a searchable grid of assets and turns a tap on a row into an action sheet whose choices
 * open edit, locate, history or association pages, delete the asset, start a beeper or publish a
 * map message. Search text comes from the text box, from a toolbar Scan button on devices without
 * a physical trigger, or from scanner events. Because the page sits in a tab, Activate and
 * Deactivate call OnAppearing and OnDisappearing directly. OnAppearing hooks the scanner events
 * and the asset-updated subscription once, guarded by IsActivated, and OnDisappearing undoes them
 * and restores the inventory power level. A connection mode change swaps in fresh view model and
 * cache instances from the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ninject;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Constants;
using PubSub;
using Syncfusion.SfDataGrid.XForms;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using Acr.UserDialogs;
using System.ComponentModel;
using TellaVio.Handheld.ViewModels;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;

namespace TellaVio.Handheld.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetsPage : ContentPage, ITabbedPageChild {
        /// <summary>
        /// All search, delete and find calls go through this field, so after a connection mode
        /// change they use the replacement instance.
        /// </summary>
        AssetsViewModel viewModel;
        /// <summary>
        /// Sets up the grid columns in OnAppearing; it is also replaced on a connection mode
        /// change.
        /// </summary>
        DataCache dataCache;
        /// <summary>
        /// Non-null only while the Scan button is on the toolbar, which lets AddScanToolbar skip a
        /// second add and RemoveScanToolbar skip a missing one.
        /// </summary>
        ToolbarItem scanToolbar;
        /// <summary>
        /// DisplayActionSheet returns the chosen label, so the switch in DataGrid_GridTapped
        /// matches on these same strings.
        /// </summary>
        const string ACTIONDELETE = "Delete";
        const string ACTIONEDIT = "Edit";
        const string ACTIONLOCATE = "Locate";
        const string ACTIONLOCATIONHISTORIES = "Location Histories";
        const string ACTIONMAINTENANCEHISTORIES = "Maintenance Histories";
        const string ACTIONBEEP = "Start Beeper";
        const string ACTIONASSOCIATE = "Associate RFID";
        const string ACTIONMAP = "Show On Map";

        public AssetsPage(DataCache dataCache, AssetsViewModel viewModel) {
            InitializeComponent();
            Title = "Assets";
            this.dataCache = dataCache;
            // This subscription is not removed anywhere in the page; each mode change fetches new
            // instances from the container and rebinds, so the grid follows the new view model.
            Hub.Default.Subscribe<ConnectionModeChangeMessage>((msg) => {
                this.viewModel = App.Container.Get<AssetsViewModel>();
                this.dataCache = App.Container.Get<DataCache>();

                BindingContext = this.viewModel;
            });
            // The constructor's view model stays in use until the first connection mode change.
            BindingContext = this.viewModel = viewModel;
        }

        /// <summary>
        /// OnAppearing wires up handlers only when IsTabActive is true, and IsActivated records
        /// that wiring so it happens once and is undone once.
        /// </summary>
        public bool IsTabActive { get; set; }
        public bool IsActivated { get; set; }

        protected override async void OnBindingContextChanged() {
            base.OnBindingContextChanged();
        }

        async void AddAsset_Clicked(object sender, EventArgs e) {
            await AddEditAsset(new Asset());
        }

        async void btnSearch_Clicked(object sender, EventArgs e) {
            await viewModel.SearchAssets();
            // A result count equal to the request cap is taken to mean the list was cut off, so a
            // notice is shown; a true total of exactly that size also shows it.
            if (viewModel.Assets.Count == Constants.MAX_ENTITY_REQUEST_SIZE) {
                Hub.Default.Publish(new NotifyMessage(string.Format("Only grabbed first {0} records", Constants.MAX_ENTITY_REQUEST_SIZE), false, null, 7000));
            }
        }

        void AddScanToolbar() {
            // Devices with a physical trigger report scans through BarcodeScanned, so the button
            // is added only where there is none.
            if (!App.Scanner.HasPhysicalTrigger && scanToolbar == null) {
                this.scanToolbar = new ToolbarItem("Scan", "ic_barcode_scan_black_24dp", async () => {
                    var barcode = await App.Scanner.Scan();
                    // A null or blank scan leaves both the search text and the results unchanged.
                    if (!string.IsNullOrWhiteSpace(barcode)) {
                        this.txtSearchText.Text = barcode;
                        await this.viewModel.SearchAssets();
                    }
                });
                ToolbarItems.Add(scanToolbar);
            }
        }

        void RemoveScanToolbar() {
            if (scanToolbar != null) {
                ToolbarItems.Remove(scanToolbar);
                scanToolbar = null;
            }
        }

        /// <summary>
        /// Each tag ID is queued to the main thread in turn, so after several reads the box holds
        /// the last one; unlike a barcode, a tag read starts no search.
        /// </summary>
        void Scanner_RfidScanned(ScannerTagRead[] tagReads) {
            viewModel.SystemSound.SystemSound(SystemSound.SystemSound_type.Ok_Select);
            foreach (var tagRead in tagReads) {
                Device.BeginInvokeOnMainThread(async () => {
                    this.txtSearchText.Text = tagRead.TagID;
                });
            }
        }

        void Scanner_BarcodeScanned(string barcode) {
            viewModel.SystemSound.SystemSound(SystemSound.SystemSound_type.Ok_Select);
            // The text update and the search both run on the main thread, with the search reading
            // the text just set.
            Device.BeginInvokeOnMainThread(async () => {
                this.txtSearchText.Text = barcode;
                await this.viewModel.SearchAssets();
            });
        }

        /// <summary>
        /// Tab switching goes through these calls, reusing the same hook-up and tear-down as page
        /// appearance.
        /// </summary>
        public async Task Activate() {
            this.OnAppearing();
        }

        public async Task Deactivate() {
            this.OnDisappearing();
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            AddScanToolbar();

            if (IsTabActive && !IsActivated) {
                Hub.Default.Subscribe<AssetUpdatedMessage>(async (msg) => {
                    await viewModel.SearchAssets();
                });

                // IsActivated takes the result of the column setup, so the page counts as active
                // only when SetAssetColumns returns true.
                IsActivated = await dataCache.SetAssetColumns(this.dataGrid, 0, string.Empty);
                App.Scanner.RfidScanned += Scanner_RfidScanned;
                App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
                // The associate/edit power level applies only while the page is active;
                // OnDisappearing sets the inventory level back.
                App.Scanner.PowerLevel = Settings.AssociateAndEditPowerLevel;
            }            
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            RemoveScanToolbar();
            if (IsActivated) {
                Hub.Default.Unsubscribe<AssetUpdatedMessage>();
                App.Scanner.RfidScanned -= Scanner_RfidScanned;
                App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
                App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
                IsActivated = false;
            }
        }

        /// <summary>
        /// Serves both add, with a blank Asset, and edit; the selection is cleared before pushing
        /// the edit page.
        /// </summary>
        async Task AddEditAsset(Asset asset) {
            EditAssetViewModel editViewModel = App.Container.Get<EditAssetViewModel>();
            editViewModel.Asset = asset;
            dataGrid.SelectionController.ClearSelection();
            await Navigation.PushAsync(new EditAssetPage(editViewModel, true));
        }

        void Scan_Clicked(object sender, EventArgs e) {
        }

        async void DataGrid_GridTapped(object sender, GridTappedEventArgs e) {
            // A tap whose row data is not an Asset, such as on a header, does nothing.
            var asset = e.RowData as Asset;
            if (asset == null) return;

            // Locate, beep and map appear only when the asset has the data each needs: an RFID
            // tag, a ValleVik ID, or both coordinates.
            var actions = new List<string> { ACTIONEDIT, ACTIONDELETE, ACTIONASSOCIATE, ACTIONMAINTENANCEHISTORIES };
            if (!string.IsNullOrWhiteSpace(asset.RfidTag)) actions.Add(ACTIONLOCATE);
            if (!string.IsNullOrWhiteSpace(asset.ValleVikID)) actions.Add(ACTIONBEEP);
            if (asset.Latitude.HasValue && asset.Longitude.HasValue) { 
                actions.Add(ACTIONMAP);
            }

            var action = await DisplayActionSheet("Action", "Cancel", null, actions.ToArray());

            // Cancel and any label without a case fall through and do nothing.
            switch (action) {
                case ACTIONEDIT:
                    await AddEditAsset(asset);
                    break;
                case ACTIONDELETE:
                    var confirmed = await DisplayAlert("Confirm Delete", string.Format("Are you sure you want to delete asset {0}?", asset.Name), "Yes", "No");
                    if (confirmed) {
                        await viewModel.DeleteAsset(asset);
                        // Searching again refreshes the grid so the deleted asset drops out of the
                        // list.
                        await viewModel.SearchAssets();
                    }
                    break;
                case ACTIONLOCATE:
                    var findViewModel = App.Container.Get<FindViewModel>();
                    findViewModel.RfidTag = asset.RfidTag;
                    findViewModel.Name = asset.Name;
                    dataGrid.SelectionController.ClearSelection();
                    await Navigation.PushAsync(new FindPage(findViewModel));
                    break;
                case ACTIONLOCATIONHISTORIES:
                    var assetLocationHistoriesViewModel = App.Container.Get<AssetLocationHistoriesViewModel>();
                    assetLocationHistoriesViewModel.AssetID = asset.ID.Value;
                    dataGrid.SelectionController.ClearSelection();
                    await Navigation.PushAsync(new AssetLocationHistoriesPage(assetLocationHistoriesViewModel));
                    break;
                case ACTIONMAINTENANCEHISTORIES:
                    var assetMaintenanceHistoriesViewModel = App.Container.Get<AssetMaintenanceHistoriesViewModel>();
                    assetMaintenanceHistoriesViewModel.AssetID = asset.ID.Value;
                    dataGrid.SelectionController.ClearSelection();
                    await Navigation.PushAsync(new AssetMaintenanceHistoriesPage(assetMaintenanceHistoriesViewModel));
                    break;
                case ACTIONBEEP:
                    await viewModel.Find(asset);
                    break;
                case ACTIONASSOCIATE:
                    var associateAssetVM = App.Container.Get<AssociateAssetViewModel>();
                    associateAssetVM.Asset = asset;
                    dataGrid.SelectionController.ClearSelection();
                    await Navigation.PushAsync(new AssociateAssetPage(associateAssetVM, true));
                    break;
                case ACTIONMAP:
                    // The .Value reads cannot fail here, because the map action is offered only
                    // when both coordinates have values.
                    Hub.Default.Publish(new MapItemMessage(asset.ValleVikID, asset.Latitude.Value, asset.Longitude.Value));
                    break;
            }
        }
    }
}
