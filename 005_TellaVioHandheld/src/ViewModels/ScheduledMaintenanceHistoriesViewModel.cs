/*
 * Lists assets for maintenance history screens, filtered by search text and an optional date
 * range. RefreshData passes the current text and both dates to the asset repository and replaces
 * Assets with the result, setting IsBusy around the call. Failures are not rethrown. Instead they
 * are published as a notification message through the default PubSub hub.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using PubSub;

namespace TellaVio.Handheld.ViewModels
{
    public class ScheduledMaintenanceHistoriesViewModel : ScannableViewModel
    {
        readonly IAssetRepository assetRepository;
        readonly IMaintenanceHistoryRepository maintenanceHistoryRepository;

        public ScheduledMaintenanceHistoriesViewModel(ScanModesViewModel scanModesViewModel,
                                            IAssetRepository assetRepository,
                                            IMaintenanceHistoryRepository maintenanceHistoryRepository,
                                            ISystemSound systemSound) : base (scanModesViewModel)
        {
            this.assetRepository = assetRepository;
            this.maintenanceHistoryRepository = maintenanceHistoryRepository;
            SystemSound =  systemSound;
        }

        public ISystemSound SystemSound { get; }

        List<Asset> assets = new List<Asset>();
        public List<Asset> Assets
        {
            get => assets;
            set => SetProperty(ref assets, value);
        }

        string searchText = string.Empty;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }
		
        /// <summary>
        /// Both dates start unset, and RefreshData passes them to the repository as they are, null
        /// included.
        /// </summary>
        DateTimeOffset? startDate;
        public DateTimeOffset? StartDate
        {
            get => startDate;
            set => SetProperty(ref startDate, value);
        }
		
        DateTimeOffset? endDate;
        public DateTimeOffset? EndDate
        {
            get => endDate;
            set => SetProperty(ref endDate, value);
        }

        public virtual async Task RefreshData()
        {
            IsBusy = true;
            try
            {
                Assets = await assetRepository.GetByMaintenance(SearchText, startDate, endDate);
            }
            catch (Exception ex)
            {
                // The exception message is appended to the notification text. Assets keeps its
                // previous list because the assignment never ran.
                Hub.Default.Publish(new NotifyMessage($"Got error in getting assets:{ex.Message}", false, null, 7000));
            }
            finally
            {
                // Runs on success and failure alike, so the busy flag never stays set after a
                // refresh.
                IsBusy = false;
            }
        }
    }
}
