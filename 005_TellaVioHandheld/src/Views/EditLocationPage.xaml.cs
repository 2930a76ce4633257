/*
 * Edits a location on a page that, while visible, listens to the shared scanner and writes each
 * RFID tag or barcode into whichever Entry in slMain has focus. Appearing raises the scanner power
 * to the associate-and-edit level and subscribes the handlers; disappearing unsubscribes them and
 * restores the inventory level. Saving goes through the view model, and only a successful save
 * publishes a LocationUpdatedMessage and returns to the root page. Scan buttons find their target
 * Entry by name and fill it from an on-demand scan.
 */
using TellaVio.Handheld.Libs.Extensions;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLocationPage : ContentPage
    {
        private readonly EditLocationViewModel viewModel;
        /// <summary>
        /// Blocks repeated Save taps from starting overlapping saves while one is still awaited.
        /// </summary>
        private bool saving = false;

        public EditLocationPage(EditLocationViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;

            Title = "Edit Location";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Pairing these subscriptions with removal in OnDisappearing stops handlers from
            // stacking each time the page reappears.
            App.Scanner.RfidScanned += Scanner_RfidScanned;
            App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Libs.Settings.AssociateAndEditPowerLevel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Libs.Settings.InventoryPowerLevel;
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
                if (await viewModel.Save())
                {
                    PubSub.Hub.Default.Publish(new LocationUpdatedMessage(viewModel.Location));

                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // Reset in finally so a failed or thrown save still lets the user try again.
                saving = false;
            }
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);

            // Every tag is written to the same focused Entry, so the last tag in the array is the
            // one left showing.
            foreach (var tagRead in tagReads)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var view = slMain.GetViewWithFocus();

                    if (view != null && view is Entry)
                    {
                        (view as Entry).Text = tagRead.TagID;
                    }
                });
            }
        }

        private void Scanner_BarcodeScanned(string barcode)
        {
            viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);

            Device.BeginInvokeOnMainThread(() =>
            {
                var view = slMain.GetViewWithFocus();

                if (view != null && view is Entry)
                {
                    (view as Entry).Text = barcode;
                }
            });
        }

        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            // Maps the button to its Entry by name, e.g. "btnTag" becomes "entryTag"; every "btn"
            // in the id is replaced.
            var target = ((sender as Button).AutomationId as string).Replace("btn", "entry");
            var view = slMain.GetViewWithName(target);

            if (view != null && view is Entry entry)
            {
                var barcode = await App.Scanner.Scan();

                // A blank or whitespace scan result leaves the Entry unchanged and plays no sound.
                if (!string.IsNullOrWhiteSpace(barcode))
                {
                    entry.Text = barcode;

                    viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
                }
            }
        }
    }
}
