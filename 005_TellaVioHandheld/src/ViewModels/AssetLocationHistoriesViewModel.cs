/*
 * Loads the location history of a single asset for display. The caller sets AssetID, then calls
 * RefreshData, which fetches that asset's histories and replaces LocationHistories with the
 * result. IsBusy is set around the call, and failures are published as notifications instead of
 * thrown.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using PubSub;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Handheld.ViewModels
{
    public class AssetLocationHistoriesViewModel : ScannableViewModel
    {
        #region Fields
        private readonly IAssetRepository assetRepository;
        private readonly ILocationHistoryRepository locationHistoryRepository;
        private long? assetID;
        private List<LocationHistory> locationHistories = new List<LocationHistory>();
        #endregion

        #region Constructors
        public AssetLocationHistoriesViewModel(ScanModesViewModel scanModesViewModel, IAssetRepository assetRepository, ILocationHistoryRepository locationHistoryRepository, ISystemSound systemSound)
            : base(scanModesViewModel)
        {
            this.assetRepository = assetRepository;
            this.locationHistoryRepository = locationHistoryRepository;
            this.SystemSound = systemSound;
        }
        #endregion

        #region Properties
        public ISystemSound SystemSound { get; }
        public List<LocationHistory> LocationHistories
        {
            get { return locationHistories; }
            set { SetProperty(ref locationHistories, value); }
        }
        public long? AssetID
        {
            get { return assetID; }
            set { SetProperty(ref assetID, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Virtual, so a derived screen can change how the list is loaded. IsBusy is reset in
        /// finally whether the fetch succeeds or fails.
        /// </summary>
        public virtual async Task RefreshData()
        {
            IsBusy = true;
            try
            {
                // AssetID.Value throws when AssetID is null. That exception is caught below and
                // published like a repository error, and the list keeps its previous contents.
                var locationHistories = await this.locationHistoryRepository.GetByAsset(AssetID.Value);

                this.LocationHistories = locationHistories;

                return;
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got error in getting Location Histories:{ex.Message}", false, null, 7000));
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
