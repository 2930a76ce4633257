/*
 * Lets a handheld user edit one asset held by an EditAssetViewModel. The constructor builds extra
 * controls for custom fields from the data cache and sets the binding context, which refreshes
 * data and selects the asset's location. While the page is shown it listens to the shared scanner
 * and writes any scanned RFID tag or barcode into the focused Entry; when hidden it stops
 * listening and restores the inventory power level. Date pickers and the location picker write
 * straight into viewModel.Asset. Save persists through the view model, publishes an
 * AssetUpdatedMessage and navigates back.
 */
using TellaVio.Entities;
using TellaVio.Handheld.Libs.Extensions;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using PubSub;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAssetPage : ContentPage    
    {
        private readonly EditAssetViewModel viewModel;
        /// <summary>
        /// Chosen by the caller: true sends a successful save back to the navigation root, false
        /// pops only this page.
        /// </summary>
        private readonly bool popToRoot;
        /// <summary>
        /// Blocks repeated Save taps while a save is running; Save_Clicked clears it in finally, so
        /// a failed save or an exception lets the user try again.
        /// </summary>
        private bool saving = false;

        public EditAssetPage(EditAssetViewModel viewModel, bool popToRoot)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            this.popToRoot = popToRoot;
            // CreateFields is async and not awaited, so the custom-field controls are added to
            // slCustom only after the cache lookup completes, which may be after the constructor
            // has returned.
            CreateFields();            

            Title = "Edit Asset";
            // The generated bindings use paths such as "Asset.Text1" and "Asset.ListValue2", which
            // resolve against this view model. Setting the context also raises
            // OnBindingContextChanged.
            BindingContext = this.viewModel = viewModel;            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.Scanner.RfidScanned += Scanner_RfidScanned;
            App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
            // Edit scans use their own power setting; OnDisappearing puts the inventory level
            // back.
            App.Scanner.PowerLevel = Libs.Settings.AssociateAndEditPowerLevel;

            // Maintenance pickers are pre-filled only when the asset has a value; otherwise they
            // keep their own default.
            if(viewModel.Asset.MaintenanceSingleDate.HasValue)
            {
                datePickerMaintenanceSingleDate.NullableDate = viewModel.Asset.MaintenanceSingleDate.Value.DateTime;
            }

            if(viewModel.Asset.MaintenanceStartDate.HasValue)
            {
                datePickMaintenanceStartDate.NullableDate = viewModel.Asset.MaintenanceStartDate.Value.DateTime;
            }

            datePickerMaintenanceSingleDate.DateSelected += DatePickerMaintenanceSingleDate_DateSelected;
            datePickMaintenanceStartDate.DateSelected += DatePickMaintenanceStartDate_DateSelected;
        }
         
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Unhooking keeps a hidden page from writing scans into its fields.
            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Libs.Settings.InventoryPowerLevel;
        }

        /// <summary>
        /// Only fields flagged HandheldDisplay are shown, ordered by HandheldDisplayIndex. Each
        /// gets a bold label, then a control chosen by a substring of its Name, checked in the
        /// order "date", "listvalue", "text". A name matching more than one takes the first. A name
        /// matching none gets only the label.
        /// </summary>
        private async void CreateFields()
        {
            var customs = await viewModel.DataCache.GetCustomFields();
            var fields = customs.Where(p => p.HandheldDisplay).OrderBy(p => p.HandheldDisplayIndex);

            foreach (var field in fields)
            {
                var label = new Label { Text = field.HandheldValue, FontAttributes = Xamarin.Forms.FontAttributes.Bold };
                slCustom.Children.Add(label);
                                
                if (field.Name.Contains("date"))
                {
                    // For example "asset.date3" becomes "Asset.Date3". DPicker_DateSelected uses
                    // that AutomationId to decide which asset date to update.
                    var automationId = field.Name.Replace("asset.date", "Asset.Date");
                    var pick = new Libs.NullableDatePicker { AutomationId = automationId, HorizontalOptions = LayoutOptions.Fill };

                    pick.DateSelected += DPicker_DateSelected;

                    // Only Date1 to Date5 are recognised. Any other date field starts empty.
                    if(automationId == "Asset.Date1" && viewModel.Asset.Date1.HasValue)
                    {
                        pick.NullableDate = viewModel.Asset.Date1.Value.DateTime;
                    }
                    else if(automationId == "Asset.Date2" && viewModel.Asset.Date2.HasValue)
                    {
                        pick.NullableDate = viewModel.Asset.Date2.Value.DateTime;
                    }
                    else if(automationId == "Asset.Date3" && viewModel.Asset.Date3.HasValue)
                    {
                        pick.NullableDate = viewModel.Asset.Date3.Value.DateTime;
                    }
                    else if(automationId == "Asset.Date4" && viewModel.Asset.Date4.HasValue)
                    {
                        pick.NullableDate = viewModel.Asset.Date4.Value.DateTime;
                    }
                    else if(automationId == "Asset.Date5" && viewModel.Asset.Date5.HasValue)
                    {
                        pick.NullableDate = viewModel.Asset.Date5.Value.DateTime;
                    }

                    slCustom.Children.Add(pick);
                }
                else if (field.Name.Contains("listvalue"))
                {
                    // For example "asset.listvalue2" becomes the binding path "Asset.ListValue2".
                    var automationId = field.Name.Replace("asset.listvalue", "Asset.ListValue");

                    var pick = new Picker { HorizontalOptions = LayoutOptions.Fill };

                    // A null CustomFieldValues collection gives a picker with no items instead of
                    // throwing.
                    foreach (var value in field.CustomFieldValues?
                        .OrderBy(p => p.DisplayIndex)
                        .Select(p => p.Value) ?? Enumerable.Empty<string>())
                    {
                        pick.Items.Add(value);
                    }

                    pick.SetBinding(Picker.SelectedItemProperty, new Binding(automationId));
                    slCustom.Children.Add(pick);
                }
                else if (field.Name.Contains("text"))
                {
                    var stackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Fill, Orientation = StackOrientation.Horizontal };

                    // For example "asset.text4" gives bindId "Asset.Text4", automationid "Text4",
                    // the Entry id "entryText4" and the button id "btnText4". ScanButton_Clicked
                    // relies on that btn/entry pairing to find the Entry.
                    var bindId = field.Name.Replace("asset.text", "Asset.Text");
                    var automationid = bindId.Replace("Asset.", "");
                    var entryAsset = new Entry { AutomationId = "entry" + automationid, HorizontalOptions = LayoutOptions.FillAndExpand };
                    entryAsset.SetBinding(Entry.TextProperty, new Binding(bindId));
                    var resourceImageButton = Application.Current.Resources["ImageButton"] as Style;
                    stackLayout.Children.Add(entryAsset);

                    // A per-field scan button appears only when the view model reports a manual
                    // scanner.
                    if (viewModel.ManualScanner)
                    {
                        var barcodeButton = new Button { Image = "ic_barcode_scan_black_24dp", Style = resourceImageButton, AutomationId = "btn" + automationid, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                        barcodeButton.Clicked += ScanButton_Clicked;
                        stackLayout.Children.Add(barcodeButton);
                    }
                    
                    slCustom.Children.Add(stackLayout);
                }
            }            
        }

        /// <summary>
        /// Date fields are not bound, so this handler copies the picker's NullableDate into the
        /// matching DateN property. An unrecognised AutomationId is ignored.
        /// </summary>
        private void DPicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            var datepicker = sender as Libs.NullableDatePicker;

            switch (datepicker.AutomationId)
            {
                case "Asset.Date1":
                    viewModel.Asset.Date1 = datepicker.NullableDate;
                    break;
                case "Asset.Date2":
                    viewModel.Asset.Date2 = datepicker.NullableDate;
                    break;
                case "Asset.Date3":
                    viewModel.Asset.Date3 = datepicker.NullableDate;
                    break;
                case "Asset.Date4":
                    viewModel.Asset.Date4 = datepicker.NullableDate;
                    break;
                case "Asset.Date5":
                    viewModel.Asset.Date5 = datepicker.NullableDate;
                    break;
            }
        }
        
        /// <summary>
        /// After the data refresh, the location whose ID equals Asset.LocationID is selected. If
        /// none matches, SelectedLocation becomes null.
        /// </summary>
        protected async override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            await viewModel.RefreshData();

            var loc = viewModel.Locations.FirstOrDefault(p => p.ID == viewModel.Asset.LocationID);

            viewModel.SelectedLocation = loc;
        }

        /// <summary>
        /// The chosen date is stored, then the next maintenance date is recomputed from it.
        /// </summary>
        private void DatePickMaintenanceStartDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            viewModel.Asset.MaintenanceStartDate = e.NewDate;

            viewModel.SetNextMaintenance(e.NewDate);
        }

        /// <summary>
        /// Same as the periodic start date: store the value, then recompute the next maintenance
        /// date.
        /// </summary>
        private void DatePickerMaintenanceSingleDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            viewModel.Asset.MaintenanceSingleDate = e.NewDate;

            viewModel.SetNextMaintenance(e.NewDate);
        }

        /// <summary>
        /// An empty read is ignored. Otherwise only the first tag's TagID is used, and only when an
        /// Entry inside slMain has focus.
        /// </summary>
        private void Scanner_RfidScanned(Scanners.ScannerTagRead[] tagReads)
        {
            if (tagReads.Length == 0)
            {
                return;
            }

            viewModel.SystemSound.SystemSound(3);

            // The focused-view lookup and the Text update run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
               {
                   var view = slMain.GetViewWithFocus();

                   if (view != null && view is Entry)
                   {
                       (view as Entry).Text = tagReads[0].TagID;
                   }
               });
        }
        
        /// <summary>
        /// Scan_Clicked also feeds this handler. The text goes to whichever Entry in slMain has
        /// focus; if nothing focusable has focus, the barcode is dropped after the sound plays.
        /// </summary>
        private void Scanner_BarcodeScanned(string barcode)
        {
           viewModel.SystemSound.SystemSound(3);

            Device.BeginInvokeOnMainThread(() =>
            {
                var view = slMain.GetViewWithFocus();

                if (view != null && view is Entry)
                {
                    (view as Entry).Text = barcode;
                }
            });
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (saving)
            {
                return;
            }

            saving = true;

            try
            {
                // Publishing and navigation happen only when Save reports success. A false result
                // leaves the user on the page with their edits.
                if (await viewModel.Save())
                {
                    // Subscribers to AssetUpdatedMessage receive the edited asset before the page
                    // is popped.
                    Hub.Default.Publish(new AssetUpdatedMessage(viewModel.Asset));

                    if (popToRoot)
                    {
                        await Navigation.PopToRootAsync();
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
            finally
            {
                saving = false;
            }        
        }

        /// <summary>
        /// A null or non-Location selection is ignored, so the asset keeps its previous LocationID.
        /// </summary>
        private void pckLocation_SelectedIndexChanged(object sender, EventArgs e)
        {

            var location = pckLocation.SelectedItem as Location;
            if (location == null)
            {
                return;
            }
            viewModel.Asset.LocationID = location.ID;
        }

        private async void Scan_Clicked(object sender, EventArgs e)
        {
            Scanner_BarcodeScanned(await App.Scanner.Scan());
        }

        /// <summary>
        /// Swaps the "btn" prefix for "entry" to find the paired Entry, for example "btnText4" to
        /// "entryText4". The Entry is filled only when the scan returns non-blank text, and the
        /// sound plays only then.
        /// </summary>
        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            var automationId = (sender as Button).AutomationId.Replace("btn", "entry");
            var view = slMain.GetViewWithName(automationId);

            if (view != null)
            {
                var entry = view as Entry;

                if (entry != null)
                {
                    var barcode = await App.Scanner.Scan();

                    if (!string.IsNullOrWhiteSpace(barcode))
                    {
                        entry.Text = barcode;
                        viewModel.SystemSound.SystemSound(3);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the controls for the selected schedule. "Periodic" shows the every-months entry
        /// and the start date. "Single Event" shows the single date. "No Maintenance" hides them
        /// all. Any other value leaves visibility unchanged.
        /// </summary>
        private void maintenanceSchedule_SelectedIndexChanged(object sender, EventArgs e)
        {
            var schedule = maintenanceSchedule.SelectedItem as string;

            if(schedule == "No Maintenance")
            {
                entryEveryMonths.IsVisible = false;
                datePickerMaintenanceSingleDate.IsVisible = false;
                datePickMaintenanceStartDate.IsVisible = false;
                lblEvery.IsVisible = false;
                lblNextMaintDue.IsVisible = false;
                lblOnlyOnceOn.IsVisible = false;
                lblStarting.IsVisible = false;

            }
            else if(schedule == "Periodic")
            {
                entryEveryMonths.IsVisible = true;
                datePickMaintenanceStartDate.IsVisible = true;
                datePickerMaintenanceSingleDate.IsVisible = false;
                lblEvery.IsVisible = true;
                lblNextMaintDue.IsVisible = true;
                lblOnlyOnceOn.IsVisible = false;
                lblStarting.IsVisible = true;

            }
            else if(schedule == "Single Event")
            {
                entryEveryMonths.IsVisible = false;
                datePickerMaintenanceSingleDate.IsVisible = true;
                datePickMaintenanceStartDate.IsVisible = false;
                lblEvery.IsVisible = false;
                lblNextMaintDue.IsVisible = true;
                lblOnlyOnceOn.IsVisible = true;
                lblStarting.IsVisible = false;
            }
        }
    }
}
