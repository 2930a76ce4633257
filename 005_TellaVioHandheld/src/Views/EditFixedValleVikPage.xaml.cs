/*
 * Lets the user edit one fixed tag record by filling its text entries from the handheld scanner or
 * by typing, then saving it through the view model. The view model loads its data when it is set
 * as the binding context. Scanner events and a raised power level are active only while the page
 * is visible. RFID reads and barcodes go into whichever Entry has focus, and scan buttons fill
 * their paired Entry. After a successful save, an update message is published and the page pops
 * itself.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Extensions;
using TellaVio.Handheld.ViewModels;
using TellaVio.Handheld.Scanners;
using PubSub;
using TellaVio.Handheld.Libs.Messages;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFixedValleVikPage : ContentPage
    {
        #region Fields
        private readonly EditFixedValleVikViewModel viewModel;
        private bool isSaving;
        #endregion

        #region Constructors
        public EditFixedValleVikPage(EditFixedValleVikViewModel viewModel)
        {
            InitializeComponent();

            // The handler is attached before BindingContext is assigned so that the assignment on
            // the next line fires it and runs Load. Swapping the two lines would skip the initial
            // load.
            this.BindingContextChanged += EditFixedValleVikPage_BindingContextChanged;
            BindingContext = this.viewModel = viewModel;

            Title = "Edit Fixed V-Tag";
        }
        #endregion

        #region Events and Handlers
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Scanner.RfidScanned += Scanner_RfidScanned;
            App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
            // Raises scanner power only while this page is shown. OnDisappearing puts back the
            // inventory level.
            App.Scanner.PowerLevel = Settings.AssociateAndEditPowerLevel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching is required. Otherwise a popped page would keep receiving scans meant for
            // other pages.
            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
        }

        private async void EditFixedValleVikPage_BindingContextChanged(object sender, EventArgs e)
        {
            await viewModel.Load();
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // Blocks double taps while Save is awaited, so at most one save and one PopAsync run.
            // The finally block resets the flag even if Save throws.
            if (isSaving) return;
            isSaving = true;
            try
            {
                if (await viewModel.Save())
                {
                    Hub.Default.Publish(new FixedValleVikUpdatedMessage(viewModel.FixedValleVik));
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isSaving = false;
            }
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
            // Each read is queued to the main thread on its own. In one batch, the last tag wins:
            // reads A then B leave B in the focused Entry.
            foreach (ScannerTagRead tagRead in tagReads)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var currentControl = slMain.GetViewWithFocus();
                    if (currentControl != null && currentControl is Entry)
                        (currentControl as Entry).Text = tagRead.TagID;
                });
            }
        }

        private void Scanner_BarcodeScanned(String barcode)
        {
            viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
            Device.BeginInvokeOnMainThread(() =>
            {
                var currentControl = slMain.GetViewWithFocus();
                if (currentControl != null && currentControl is Entry)
                    (currentControl as Entry).Text = barcode;
            });
        }

        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            // A button with AutomationId "btnSerial" targets the view named "entrySerial". Replace
            // swaps every "btn" in the id.
            var fieldName = (sender as Button).AutomationId.Replace("btn", "entry");

            var view = slMain.GetViewWithName(fieldName);
            if (view == null) return;

            var entry = view as Entry;
            if (entry == null) return;

            var barcode = await App.Scanner.Scan();
            // A blank scan result leaves the entry unchanged and plays no sound.
            if (string.IsNullOrWhiteSpace(barcode)) return;

            entry.Text = barcode;
            viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
        }

        private void pckLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            var location = pckLocation.SelectedItem as Location;
            viewModel.SelectedLocation = location;
            // A null selection clears SelectedLocation but keeps the previous LocationID.
            if (location != null)
                viewModel.FixedValleVik.LocationID = location.ID;
        }

        #endregion
    }
}
