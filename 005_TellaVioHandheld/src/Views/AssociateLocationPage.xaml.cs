/*
 * Lets the user link an RFID tag to a location, taking the tag from an RFID read or from a barcode
 * turned into a tag ID. Scanner handlers and the associate/edit power level are active only while
 * the page is visible, and the inventory power level is restored on leaving. Save looks up which
 * location already holds the tag, asks before moving it, then associates and returns to the root
 * page.
 */
using System;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using PubSub;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssociateLocationPage : ContentPage
    {
        readonly AssociateLocationViewModel viewModel;

        public AssociateLocationPage(AssociateLocationViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = this.viewModel = viewModel;
            Title = "Associate Location";
            // The barcode handler prepends this prefix to build tag IDs.
            viewModel.RfidPrefix = Settings.RfidPrefix;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Handlers attach here and detach in OnDisappearing, so scans reach this page only
            // while it is shown.
            App.Scanner.RfidScanned += Scanner_RfidScanned;
            App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Settings.AssociateAndEditPowerLevel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
            App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
        }

        void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            // Empty reads are ignored; with several tags, only the first is used.
            if (tagReads.Length == 0)
            {
                return;
            }
            viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
            viewModel.NewRfidTag = tagReads[0].TagID;
        }

        void Scanner_BarcodeScanned(string barcode)
        {
            // For example, prefix "AB" and barcode "123" give tag "AB123".
            var tag = $"{viewModel.RfidPrefix}{barcode}";
            viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
            viewModel.NewRfidTag = tag;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                var locationToDeassociate = await viewModel.GetCurrentRfidAssociation();
                // If the tag already belongs to this same location, only a notice is shown and
                // nothing is saved.
                if (locationToDeassociate?.ID == viewModel.Location.ID)
                {
                    Hub.Default.Publish(new NotifyMessage("This location is already associated with this RFID tag."));
                }
                else
                {
                    // With no existing holder the dialog is skipped; answering "No" leaves
                    // everything unchanged.
                    if (locationToDeassociate == null || await DisplayAlert("Already Associated", $"Location '{locationToDeassociate.Name}' is already associate with this RFID tag. Remove association?", "Yes", "No"))
                    {
                        await viewModel.Associate();
                        Hub.Default.Publish(new NotifyMessage($"Association saved."));
                        await Navigation.PopToRootAsync();
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures in the lookup, the save or the navigation all end up here as a notice.
                Hub.Default.Publish(new NotifyMessage("Got error in associating:" + ex.Message, true));
            }
        }
    }
}
