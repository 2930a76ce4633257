/*
 * Edits one maintenance history record. The MaintenanceHistory property holds the record a page
 * binds to. Save inserts the record when it has no ID yet and updates it otherwise, both under
 * Settings.TokenUsername. Save returns success as a bool, and failures go to a notification or
 * HandleException instead of propagating.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using System.Threading.Tasks;

namespace TellaVio.Handheld.ViewModels
{
    public class EditMaintenanceHistoryViewModel : ScannableViewModel
    {
        private readonly ILocationRepository locationRepository;
        private readonly IAssetRepository assetRepository;
        private readonly IMaintenanceHistoryRepository maintenanceHistoryRepository;
        /// <summary>
        /// Backing field for MaintenanceHistory; it stays null until a caller assigns a record.
        /// </summary>
        private MaintenanceHistory maintenanceHistory;
        public EditMaintenanceHistoryViewModel(ScanModesViewModel scanModesViewModel
            , ILocationRepository locationRepository
            , IAssetRepository assetRepository
            , IMaintenanceHistoryRepository maintenanceHistoryRepository
            , DataCache dataCache
            , ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.locationRepository = locationRepository;
            this.assetRepository = assetRepository;
            this.maintenanceHistoryRepository = maintenanceHistoryRepository;
            DataCache = dataCache;
            SystemSound = systemSound;
        }

        public MaintenanceHistory MaintenanceHistory
        {
            get { return maintenanceHistory; }
            set
            {
                SetProperty(ref maintenanceHistory, value);
                // IsEdit and IsNew are computed from MaintenanceHistory, so their change
                // notifications must be raised here, or bound views keep stale values.
                RaisePropertyChanged(() => IsEdit);
                RaisePropertyChanged(() => IsNew);
            }
        }

        /// <summary>
        /// True when there is no record or the record has no ID; IsNew is always its opposite.
        /// </summary>
        public bool IsEdit => (MaintenanceHistory == null) || !MaintenanceHistory.ID.HasValue;
        public bool IsNew => !IsEdit;

        public DataCache DataCache { get; }
        public ISystemSound SystemSound { get; }

        public async Task<bool> Save()
        {
            try
            {
                // A null MaintenanceHistory throws here inside the try, so Save returns false
                // through HandleException.
                if (!MaintenanceHistory.ID.HasValue)
                {
                    // The ActionPerformed check runs only on the insert path; updates reach the
                    // repository without it.
                    if (string.IsNullOrWhiteSpace(MaintenanceHistory.ActionPerformed))
                    {
                        PubSub.Hub.Default.Publish(new NotifyMessage("Action Performed is required.", false));
                        return false;
                    }

                    await maintenanceHistoryRepository.Insert(MaintenanceHistory, Settings.TokenUsername);
                    return true;
                }
                else
                {
                    await maintenanceHistoryRepository.Update(MaintenanceHistory, Settings.TokenUsername);
                    return true;
                }
            }
            catch (System.Exception e)
            {
                HandleException("Got save error", e);
                return false;
            }
        }
    }
}
