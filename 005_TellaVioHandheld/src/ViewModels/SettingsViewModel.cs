/*
 * Edits app settings on a copy. Each field is seeded from the static Settings store when the view
 * model is created, and Save validates the values before writing all of them back. Validation
 * stops at the first failing rule, publishes a notification and returns false, so nothing is
 * written unless every rule passes. The option lists are rebuilt on each get and supply picker
 * choices.
 */
using System.Collections.Generic;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using PubSub;

namespace TellaVio.Handheld.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public List<string> BatchSyncDownloads
        {
            get => new List<string> { "On Server", "On Handheld" };
        }

        public List<string> DefaultScreens
        {
            get => new List<string> { "Scan Room", "Assets" };
        }

        /// <summary>
        /// Field initializers read Settings once per instance, so changes made elsewhere after
        /// construction do not show here.
        /// </summary>
        string batchSyncDownload = Settings.BatchSyncDownload;
        public string BatchSyncDownload
        {
            get => batchSyncDownload;
            set => SetProperty(ref batchSyncDownload, value);
        }

        string defaultScreen = Settings.DefaultScreen;
        public string DefaultScreen
        {
            get => defaultScreen;
            set => SetProperty(ref defaultScreen, value);
        }

        int inventoryDuration = Settings.InventoryDurationDays;
        public int InventoryDuration
        {
            get => inventoryDuration;
            set => SetProperty(ref inventoryDuration, value);
        }

        int inventoryPower = Settings.InventoryPowerLevel;
        public int InventoryPowerLevel
        {
            get => inventoryPower;
            set => SetProperty(ref inventoryPower, value);
        }

        int checkoutPower = Settings.CheckoutPowerLevel;
        public int CheckoutPowerLevel
        {
            get => checkoutPower;
            set => SetProperty(ref checkoutPower, value);
        }

        int associateAndEditPower = Settings.AssociateAndEditPowerLevel;
        public int AssociateAndEditPowerLevel
        {
            get => associateAndEditPower;
            set => SetProperty(ref associateAndEditPower, value);
        }

        string rfidPrefix = Settings.RfidPrefix;
        public string RfidPrefix
        {
            get => rfidPrefix;
            set => SetProperty(ref rfidPrefix, value);
        }

        public bool Save()
        {
            // Duration must be at least 1 and has no upper bound: 0 is rejected, while 400 is
            // accepted.
            if (InventoryDuration < 1)
            {
                Hub.Default.Publish(new NotifyMessage("Inventory duration should be greater than zero.", false, null, 7000));
                return false;
            }

            // Each power level must lie in 1 to 100 inclusive: 1 and 100 pass, 0 and 101 fail. The
            // checks run in order, so only the first invalid level is reported.
            if (InventoryPowerLevel < 1 || InventoryPowerLevel > 100)
            {
                Hub.Default.Publish(new NotifyMessage("Inventory power level should be between 1-100", false, null, 7000));
                return false;
            }

            if (CheckoutPowerLevel < 1 || CheckoutPowerLevel > 100)
            {
                Hub.Default.Publish(new NotifyMessage("Checkout power level should be between 1-100", false, null, 7000));
                return false;
            }

            if (AssociateAndEditPowerLevel < 1 || AssociateAndEditPowerLevel > 100)
            {
                Hub.Default.Publish(new NotifyMessage("Associate and edit power level should be between 1-100", false, null, 7000));
                return false;
            }

			// Reached only after all checks pass. BatchSyncDownload, DefaultScreen and RfidPrefix
			// are written back without any validation.
			Settings.BatchSyncDownload = BatchSyncDownload;
			Settings.DefaultScreen = DefaultScreen;
            Settings.InventoryDurationDays = InventoryDuration;
            Settings.InventoryPowerLevel = InventoryPowerLevel;
            Settings.CheckoutPowerLevel = CheckoutPowerLevel;
            Settings.AssociateAndEditPowerLevel = AssociateAndEditPowerLevel;
            Settings.RfidPrefix = RfidPrefix;

            return true;
        }
    }
}
