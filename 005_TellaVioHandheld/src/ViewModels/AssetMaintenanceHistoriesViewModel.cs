/*
 * Loads and deletes maintenance history records for one asset, identified by AssetID, for a page
 * that lists them. Refresh replaces MaintenanceHistories with the repository's records for that
 * asset and sets IsBusy for the duration of the call. It reports failures by publishing a
 * NotifyMessage on Hub.Default. DeleteMaintenanceHistory sends a single ID to the repository but
 * leaves MaintenanceHistories unchanged, so the list only matches the repository again after
 * Refresh is called. AssetID must be set before Refresh.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using Plugin.BluetoothLE;
using PubSub;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// For Page: <see cref="AssetMaintenanceHistoriesPage"/>
    /// </summary>
    public class AssetMaintenanceHistoriesViewModel : ScannableViewModel
    {
        private readonly IAssetRepository assetRepository;
        private readonly IMaintenanceHistoryRepository maintenanceHistoryRepository;
        /// <summary>
        /// Starts null. Refresh reads AssetID.Value, so calling it while this is still null throws
        /// InvalidOperationException, which Refresh catches and publishes as a notification.
        /// </summary>
        private long? assetID;

        private List<MaintenanceHistory> maintenanceHistories = new List<MaintenanceHistory>();
        public List<MaintenanceHistory> MaintenanceHistories
        {
            get => maintenanceHistories;
            set => SetProperty(ref maintenanceHistories, value);
        }

        public long? AssetID
        {
            get => assetID;
            set => SetProperty(ref assetID, value);
        }

        public ISystemSound SystemSound { get; }

        public AssetMaintenanceHistoriesViewModel(ScanModesViewModel scanModesViewModel, IAssetRepository assetRepository, IMaintenanceHistoryRepository maintenanceHistoryRepository, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.assetRepository = assetRepository;
            this.maintenanceHistoryRepository = maintenanceHistoryRepository;
            SystemSound = systemSound;
        }

        /// <summary>
        /// This removes the item's ID through the maintenance history repository, and a failure
        /// goes to HandleException instead of being thrown.
        /// </summary>
        public async Task DeleteMaintenanceHistory(MaintenanceHistory maintenanceHistory)
        {
            try
            {
                // The repository takes an array of IDs, so the single ID is wrapped in one.
                // ID.Value throws when the record has no ID, and that exception lands in the catch
                // below just like a repository error.
                await maintenanceHistoryRepository.Delete(new long[] { maintenanceHistory.ID.Value }, Settings.TokenUsername);
            }
            catch (Exception ex)
            {
                HandleException("Got error in deleting assets", ex);
            }
        }

        public virtual async Task Refresh()
        {
            IsBusy = true;
            try
            {
                // The fetched list replaces the old one through the setter. On failure the
                // previous list stays as it was.
                MaintenanceHistories = await maintenanceHistoryRepository.GetByAsset(AssetID.Value);
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got error in getting assets:{ex.Message}", false));
            }
            finally
            {
                // Runs after both success and failure, so the busy state ends once the call ends.
                IsBusy = false;
            }
        }
    }
}
