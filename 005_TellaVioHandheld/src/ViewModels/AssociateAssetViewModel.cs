/*
 * Moves an RFID tag onto a chosen asset, first taking it off any asset that already holds it. The
 * page sets Asset, which also fills CurrentRfidTag for display, and NewRfidTag with the new value.
 * Associate then looks up the tag's present owner through GetCurrentRfidAssociation, clears and
 * saves that owner, and finally assigns and saves the tag on Asset. It returns true when every
 * repository call succeeds; otherwise it hands the error to HandleException and returns false.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using Plugin.BluetoothLE;
using PubSub;
using System.Threading.Tasks;
using System;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// For Page: <see cref="AssociateAssetPage"/>
    /// </summary>
    public class AssociateAssetViewModel : ScannableViewModel
    {
        private readonly IAssetRepository assetRepository;
        private Asset asset;
        private string currentRfidTag;
        private string newRfidTag;
        private string rfidPrefix;

        public Asset Asset
        {
            get => asset;
            set
            {
                SetProperty(ref asset, value);
                // Runs after SetProperty, so assigning null stores it and then throws a
                // NullReferenceException on value.RfidTag; the setter needs a non-null asset. A
                // null, empty or whitespace tag shows the placeholder text instead.
                CurrentRfidTag = string.IsNullOrWhiteSpace(value.RfidTag) ? "No RFID Tag Value Assigned" : value.RfidTag;
            }
        }

        public string CurrentRfidTag
        {
            get => currentRfidTag;
            set => SetProperty(ref currentRfidTag, value);
        }

        public string NewRfidTag
        {
            get => newRfidTag;
            set => SetProperty(ref newRfidTag, value);
        }

        public string RfidPrefix
        {
            get => rfidPrefix;
            set => SetProperty(ref rfidPrefix, value);
        }

        public ISystemSound SystemSound { get; }

        public AssociateAssetViewModel(ScanModesViewModel scanModesViewModel, IAssetRepository assetRepository, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.assetRepository = assetRepository;
            SystemSound = systemSound;
        }

        public async Task<Asset> GetCurrentRfidAssociation()
        {
            // Not wrapped in try, so repository errors reach the caller. Associate catches them,
            // but any other caller must handle them itself.
            var asset = await assetRepository.GetByRfidTag(NewRfidTag);
            return asset;
        }

        public async Task<bool> Associate()
        {
            try
            {
                // Example: tag X is on asset A and Asset is B. A is saved with no tag, then B is
                // saved with X. If the tag already belongs to Asset itself, it is cleared and
                // saved here, then set again below.
                var currentAsset = await GetCurrentRfidAssociation();
                if (currentAsset != null)
                {
                    currentAsset.RfidTag = null;
                    await assetRepository.Update(currentAsset, Settings.TokenUsername);
                }

                // Changes the object in memory before saving, and CurrentRfidTag is not refreshed
                // because the Asset setter is not called. If this update throws after the one
                // above succeeded, the earlier owner stays cleared and false is returned.
                Asset.RfidTag = NewRfidTag;
                await assetRepository.Update(Asset, Settings.TokenUsername);
                return true;
            }
            catch(Exception ex)
            {
                HandleException("Got error in associating", ex);
                return false;
            }
        }
    }
}
