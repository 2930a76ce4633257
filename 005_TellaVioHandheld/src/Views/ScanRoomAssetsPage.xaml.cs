/*
 * Runs a room inventory scan on a handheld. While the page is visible, RFID and barcode reads from
 * the device scanner are passed to the view model on the main thread, and the room's assets are
 * shown in a colored, filterable data grid. Tapping a row opens an action sheet whose choices
 * depend on the asset's sort order, and the chosen action either calls the view model or pushes
 * another page. A PubSub subscription refreshes rows that were edited elsewhere, and it is dropped
 * on back, Done, or removal from the navigation stack.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using Ninject;
using PubSub;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TellaVio.Entities;

namespace TellaVio.Handheld.Views
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanRoomAssetsPage : ContentPage
	{
		private readonly ScanRoomAssetsViewModel viewModel;

		private readonly Location location;

		private readonly DataCache dataCache;

		const string ACTIONMARKASMISSING = "Mark As Missing";
		const string ACTIONMOVEALLUNEXPECTED = "Move All Unexpected";
		const string ACTIONMARKASINVENTORIED = "Mark As Inventoried";
		const string ACTIONASSOCIATERFID = "Associate RFID";
		const string ACTIONMAINTENANCEHISTORIES = "Maintenance Histories";
		const string ACTIONEDIT = "Edit";
		const string ACTIONLOCATE = "Locate";
		const string ACTIONADD = "Add";
		const string ACTIONIGNORE = "Ignore";
		const string ACTIONMOVE = "Move";

		public ScanRoomAssetsPage(Location location, DataCache dataCache, ScanRoomAssetsViewModel viewModel)
		{
			InitializeComponent();

			// Names longer than 10 characters are cut to their first 9, so "Conference Room"
			// becomes "Conferenc", while a name of exactly 10 characters is kept whole.
			String locationName = location.Name.Length > 10 ? location.Name.Substring(0, 9) : location.Name;
			this.Title = locationName;
			this.location = location;
			this.dataCache = dataCache;
			pckScanMode.SelectedIndex = 0;
			

			// PubSub: updates due to tag edits from away from the scanner
			Hub.Default.Subscribe<AssetUpdatedMessage>(async msg =>
					await viewModel.RefreshAsset(msg.Asset.ID));

			// The assignment chain sets the field before BindingContext, which matters because
			// OnBindingContextChanged reads the viewModel field.
			this.BindingContext = this.viewModel = viewModel;
		}

		/// <summary>
		/// The orange default is always replaced: rows that are not HandheldAsset get red, and
		/// asset rows get their own DisplayColor. Setting Handled makes the grid use this style.
		/// </summary>
		void DataGrid_QueryRowStyle(object sender, QueryRowStyleEventArgs e)
		{
			var fontColor = Color.Black;
			var bgColor = Color.Orange;
			var data = e.RowData as HandheldAsset;
			if (data == null)
			{
				bgColor = Color.Red;
			}
			else
			{
				bgColor = data.DisplayColor;
			}

			e.Style.ForegroundColor = fontColor;
			e.Style.BackgroundColor = bgColor;
			e.Handled = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The handlers are attached on every appearance and detached in OnDisappearing, so
			// reads are not sent here while a pushed page such as FindPage is on top.
			App.Scanner.RfidScanned += Scanner_RfidScanned;
			App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
			App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
		}

		protected override async void OnDisappearing()
		{
			base.OnDisappearing();
			App.Scanner.RfidScanned -= Scanner_RfidScanned;
			App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;

			// Stop local subscription once the page has been removed from the navigation stack
			if (!Navigation.NavigationStack.Contains(this))
			{
				Hub.Default.Unsubscribe<AssetUpdatedMessage>();
			}

			// This runs on every disappearance, including pushes of child pages, whenever at least
			// one scan was counted.
			if (viewModel.ScannedCount > 0)
			{
				await viewModel.SetLocationInventoried();
			}
		}

		private void Scanner_BarcodeScanned(string barcode)
		{
			// The read is posted to the main thread and not awaited, so the scanner callback
			// returns immediately.
			Device.BeginInvokeOnMainThread(async () =>
			{
				await viewModel.ProcessBarcodeScan(barcode);
			});
		}

		private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Only tag IDs go to the view model, and repeated reads of one tag are passed
				// through as they are.
				await viewModel.ProcessRfidScans(tagReads.Select(p => p.TagID).ToArray());
			});
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var asset = args.SelectedItem as HandheldAsset;
		}

		protected override bool OnBackButtonPressed()
		{
			// Stop local subscription
			Hub.Default.Unsubscribe<AssetUpdatedMessage>();

			return base.OnBackButtonPressed();
		}

		async void DoneRoom_Clicked(object sender, EventArgs e)
		{
			// Stop local subscription
			Hub.Default.Unsubscribe<AssetUpdatedMessage>();
			await Navigation.PopToRootAsync();
		}

		public bool FilterRecords(object o)
		{
			var asset = o as HandheldAsset;
			// Rows that are not HandheldAsset never match, and matching uses the current
			// SearchText.
			return asset == null ? false : asset.Asset.Search(viewModel.SearchText);
		}

		void BtnSearch_Clicked(object sender, EventArgs e)
		{
			// Setting the filter again and calling RefreshFilter re-tests every row against the
			// search text as it stands now.
			dataGrid.View.Filter = FilterRecords;
			dataGrid.View.RefreshFilter();
		}

		protected override async void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			await viewModel.Load();

			// Devices without a physical trigger get a Scan toolbar item. A blank scan result is
			// dropped; any other result takes the same path as a hardware barcode read.
			if (!App.Scanner.HasPhysicalTrigger)
			{
				var scan = new ToolbarItem("Scan", "ic_barcode_scan_black_24dp", async () =>
				{
					string barcode = await App.Scanner.Scan();
					if (!string.IsNullOrWhiteSpace(barcode))
					{
						Scanner_BarcodeScanned(barcode);
					}
				});
				ToolbarItems.Add(scan);
			}

			await dataCache.SetAssetColumns(dataGrid, 1, "Asset.");
			// Listen here so we don't receive notification from any current locate of previous screen.
			await viewModel.StartRoomScan(location);

		}

		void dataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
		{
			var asset = dataGrid.SelectedItem;
			// The selection is cleared at once so rows never stay highlighted; row actions are
			// handled in DataGrid_GridTapped.
			dataGrid.SelectionController.ClearSelection();
		}

		async void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
		{
			var asset = e.RowData as HandheldAsset;

			if (asset == null) return;

			string action = null;
			
			// moveStr will stay ACTIONMOVE if the current location is null
			var moveStr = ACTIONMOVE;
			// A SortOrder outside 1 to 4 leaves action null, and a Cancel result matches no
			// branch, so in both cases nothing happens.
			switch(asset.SortOrder)
			{
				case 1:
					action = await DisplayActionSheet("Action", "Cancel", null, ACTIONMARKASINVENTORIED, ACTIONMARKASMISSING, ACTIONEDIT, ACTIONASSOCIATERFID, ACTIONMAINTENANCEHISTORIES);
					break;
				case 2:
					// For an asset at "Lab 2" the label is "Move from Lab 2", and the moveStr
					// comparison below must match this exact text. Other sheets never offer
					// moveStr.
					moveStr = "Move from " + asset.Asset.LocationName;
					action = await DisplayActionSheet("Action", "Cancel", null, moveStr, ACTIONMOVEALLUNEXPECTED, ACTIONEDIT, ACTIONIGNORE, ACTIONLOCATE, ACTIONMAINTENANCEHISTORIES);
					break;
				case 3:
					action = await DisplayActionSheet("Action", "Cancel", null, ACTIONEDIT, ACTIONLOCATE, ACTIONMAINTENANCEHISTORIES);
					break;
				case 4:
					action = await DisplayActionSheet("Action", "Cancel", null, ACTIONADD, ACTIONIGNORE, ACTIONLOCATE);
					break;
			}

			// Add and Edit both open the same edit page with location changes turned off.
			if (action == ACTIONADD || action == ACTIONEDIT)
			{
				var vm = App.Container.Get<EditAssetViewModel>();
				vm.Asset = asset.Asset;
				vm.AllowLocationChange = false;
				dataGrid.SelectionController.ClearSelection();
				await Navigation.PushAsync(new EditAssetPage(vm, false));
			}
			else if (action == ACTIONASSOCIATERFID)
			{
				var associateAssetVm = App.Container.Get<AssociateAssetViewModel>();
				associateAssetVm.Asset = asset.Asset;
				dataGrid.SelectionController.ClearSelection();
				await Navigation.PushAsync(new AssociateAssetPage(associateAssetVm, false));
			}
			else if (action == ACTIONMARKASMISSING)
			{
				await viewModel.MarkMissing(asset);
			}
			else if (action == ACTIONMARKASINVENTORIED)
			{
				await viewModel.MarkAsInventoried(asset);
			}
			else if (action == ACTIONLOCATE)
			{
				var findVm = App.Container.Get<FindViewModel>();
				findVm.RfidTag = asset.Asset.RfidTag;
				findVm.Name = asset.Asset.Name;
				dataGrid.SelectionController.ClearSelection();
				await Navigation.PushAsync(new FindPage(findVm));
			}
			else if (action == ACTIONIGNORE)
			{
				viewModel.IgnoreAsset(asset);
			}
			else if (action == ACTIONMAINTENANCEHISTORIES) {
				var vm = App.Container.Get<AssetMaintenanceHistoriesViewModel>();
				// Value needs the asset to have an ID, or it throws.
				vm.AssetID = asset.Asset.ID.Value;
				dataGrid.SelectionController.ClearSelection();
				await Navigation.PushAsync(new AssetMaintenanceHistoriesPage(vm));
			}
			else if (action == moveStr)
			{
				await viewModel.MoveAsset(asset);
			}
			else if (action == ACTIONMOVEALLUNEXPECTED)
			{
				// Every listed asset whose LocationID differs from the current location is moved,
				// and each move is awaited before the next.
				foreach (var item in viewModel.Assets)
				{
					if (viewModel.CurrentLocation.ID != item.Asset.LocationID)
						await viewModel.MoveAsset(item);
				}
			}
		}

		void DataGrid_GridViewCreated(object sender, Syncfusion.SfDataGrid.XForms.GridViewCreatedEventArgs e)
		{
			// Attaching the filter when the grid view is created applies the search to the first
			// display; BtnSearch_Clicked only refreshes it.
			dataGrid.View.Filter = FilterRecords;
		}
	}
}
