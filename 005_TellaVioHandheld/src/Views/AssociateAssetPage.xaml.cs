/*
 * Lets the user link an asset to a new RFID tag value taken from either an RFID read or a barcode
 * scan. While the page is visible it listens to the shared scanner and raises its power level, and
 * leaving the page detaches the handlers and restores the inventory power level. Each scan plays a
 * sound and writes the tag into the view model's NewRfidTag. Saving first checks which asset the
 * tag already belongs to and asks before taking it from another asset. It then calls Associate,
 * publishes a notice and an asset-updated message on the default hub, and navigates back.
 */
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using PubSub;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AssociateAssetPage : ContentPage
	{
        private readonly AssociateAssetViewModel viewModel;
        /// <summary>
        /// Chooses whether a successful save returns to the root page or only pops this page.
        /// </summary>
        private readonly bool popToRoot;
        
        public AssociateAssetPage (AssociateAssetViewModel viewModel, bool popToRoot)
		{
            this.InitializeComponent();
            this.BindingContext = this.viewModel = viewModel;
            this.Title = "Associate Asset";
            this.popToRoot = popToRoot;
            this.viewModel.RfidPrefix = TellaVio.Handheld.Libs.Settings.RfidPrefix;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These handlers must be removed in OnDisappearing, or the shared scanner keeps
            // invoking this page after it is gone.
            App.Scanner.RfidScanned += this.Scanner_RfidScanned;
            App.Scanner.BarcodeScanned += this.Scanner_BarcodeScanned;

            App.Scanner.PowerLevel = Settings.AssociateAndEditPowerLevel; //Update power level
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.Scanner.RfidScanned -= this.Scanner_RfidScanned;
            App.Scanner.BarcodeScanned -= this.Scanner_BarcodeScanned;

            App.Scanner.PowerLevel = Settings.InventoryPowerLevel;
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            // Only the first read of a batch is used, and an empty batch plays no sound.
            if (tagReads.Length == 0) return;

            this.viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
            this.viewModel.NewRfidTag = tagReads[0].TagID;
        }

        private void Scanner_BarcodeScanned(string barcode)
        {
            this.viewModel.SystemSound.SystemSound(SystemSound.PrimaryModal);
            // The barcode becomes a tag value by prefixing it, so prefix "AB" and barcode "123"
            // give "AB123".
            var c = $"{viewModel.RfidPrefix}{barcode}";
            this.viewModel.NewRfidTag = c;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                #region Check if asset is already associated
                var c = await viewModel.GetCurrentRfidAssociation();
                // When the tag is unassociated, c is null and this comparison fails, so the flow
                // falls through to the save.
                if(c?.ID == viewModel.Asset.ID) //Asset already associated
                {
                    Hub.Default.Publish(new NotifyMessage("This asset is already associated with this RFID tag."));
                    return;
                }
                else if(c != null) //Tag already associated with another asset
                {
                    // Answering "No" cancels the save.
                    if (!await DisplayAlert("Already Associated", $"Asset '{c.Name}' is already associate with this RFID tag. Remove association?", "Yes", "No")) return;
                }
                #endregion

                await viewModel.Associate();
                Hub.Default.Publish(new NotifyMessage("Association saved."));
                Hub.Default.Publish(new AssetUpdatedMessage(viewModel.Asset));

                if (popToRoot)
                    await this.Navigation.PopToRootAsync();
                else
                    await this.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Errors from the lookup, the association or navigation end up here as an error
                // notice.
                Hub.Default.Publish(new NotifyMessage($"Got error in associating:{ex.Message}", true));
            }

        }
    }
}
