/*
 * Drives a checkout screen. Load resets the scanned list and fills the location picker. RFID and
 * barcode scans look assets up through the asset repository and add each new one once. Save marks
 * every listed asset as checked out to the chosen location, under User's username. Removed assets
 * go into a private ignore list that later scans are matched against by name or RFID tag, until
 * the next Load clears it. Repository failures in any step go to HandleException instead of
 * propagating to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Services;

namespace TellaVio.Handheld.ViewModels
{
    public class CheckoutViewModel : ScannableViewModel
    {
        readonly IAssetRepository assetRepository;
        readonly ILocationRepository locationRepository;
        readonly ISystemSound systemSound;


        public CheckoutViewModel(ScanModesViewModel scanModesViewModel, IAssetRepository assetRepository, ILocationRepository locationRepository, DataCache dataCache, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.assetRepository = assetRepository;
            this.locationRepository = locationRepository;
            this.DataCache = dataCache;
            this.systemSound = systemSound;
        }



        /// <summary>
        /// Tallies the assets added by HandleAsset since the last Load. RemoveAsset leaves it
        /// unchanged, so it can exceed Assets.Count.
        /// </summary>
        int count;
        public int Count
        {
            get => count;
            set => SetProperty(ref count, value);
        }



        Sysuser user;
        public Sysuser User
        {
            get => user;
            set => SetProperty(ref user, value);
        }



        ObservableCollection<Asset> assets = new ObservableCollection<Asset>();
        /// <summary>
        /// Holds the assets removed with RemoveAsset. Both scan handlers return null for a scan
        /// equal to any entry's Name or RfidTag, so a removed asset cannot be re-added by scanning
        /// until Load clears this list.
        /// </summary>
        List<Asset> ignoreAssets = new List<Asset>();
        public ObservableCollection<Asset> Assets
        {
            get => assets;
            set => SetProperty(ref assets, value);
        }



        Location selectedLocation;
        public Location SelectedLocation
        {
            get => selectedLocation;
            set => SetProperty(ref selectedLocation, value);
        }



        List<Location> locations = new List<Location>();
        public List<Location> Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }


        public DataCache DataCache { get; }




        /// <summary>
        /// User must be set before Save. Assets are updated one at a time, and if one update
        /// throws, the loop stops with the earlier assets already updated and the error goes to
        /// HandleException.
        /// </summary>
        public async Task Save()
        {
            try
            {
                // Null only when no location is selected; the same value is sent for every asset.
                long? locationId = SelectedLocation?.ID;

                foreach (var asset in this.Assets)
                {
                    await assetRepository.UpdateCheckin(asset.ID.Value, locationId, "Checked Out", User.Username);
                }
            }
            catch (Exception e)
            {
                HandleException("Got save error", e);
            }
        }


        public async override Task Load()
        {
            try
            {
                // Resetting the list, the ignore list and the count together starts each load from
                // an empty checkout.
                Assets.Clear();
                ignoreAssets.Clear();
                Count = 0;

                ApplicationSetting appSetting = await DataCache.GetApplicationSetting();

                // The blank entry is first in Locations and is the fallback selection, so the
                // picker always has a selected item even when no default is configured.
                Location emptyLocation = new Location { Name = "" };
                List<Location> locations = new List<Location> { emptyLocation };
                var serverLocations = await locationRepository.GetAll();
                locations.AddRange(serverLocations);
                Locations = locations;

                if (appSetting.DefaultCheckoutLocationId.HasValue)
                {
                    // Example: with a default location ID of 5 and no server location having ID 5,
                    // the lookup yields null and the blank entry is selected instead.
                    var selectedLocation = locations.FirstOrDefault(p => p.ID == appSetting.DefaultCheckoutLocationId.Value);
                    SelectedLocation = selectedLocation != null ? selectedLocation : emptyLocation;
                }else
                {
                    SelectedLocation = emptyLocation;
                }
            }
            catch (Exception e)
            {
                HandleException("Got load error", e);
            }
        }

        private void HandleAsset(Asset asset)
        {
            if (asset != null)
            {
                // Matches on ID, so scanning the same asset twice by tag or by name adds it once.
                // The count and the sound change only for a newly added asset.
                if (Assets.FirstOrDefault(p => p.ID == asset.ID) == null)
                {
                    Count++;
                    Assets.Add(asset);
                    systemSound.SystemSound(SoundType.BARCODE_SCANNED);
                }
            }
        }

        public async Task<Asset> ProcessRfidScan(string scan)
        {
            try
            {
                if (ignoreAssets.Count(p => p.Name == scan || p.RfidTag == scan) > 0)
                {
                    return null;
                }

                // A tag with no asset gives null, which HandleAsset ignores. The asset is returned
                // even when it was already listed.
                var asset = await assetRepository.GetByRfidTag(scan);
                HandleAsset(asset);

                return asset;
            }
            catch (Exception e)
            {
                HandleException("Got rfid scan error", e);
            }

            return null;
        }


        public async Task<Asset> ProcessBarcodeScan(string scan)
        {
            try
            {
                if (ignoreAssets.Count(p => p.Name == scan || p.RfidTag == scan) > 0)
                {
                    return null;
                }

                var asset = await assetRepository.GetByName(scan);
                if (asset != null)
                {
                    HandleAsset(asset);
                }
                else
                {
                    // Unlike the RFID path, a barcode with no matching name gives both audible and
                    // on-screen feedback.
                    systemSound.SystemSound(1);
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("Asset with name {0} not found in TellaVio", scan), false, null, 7000));
                }

                return asset;
            }
            catch (Exception e)
            {
                HandleException("Got barcode scan error", e);
            }

            return null;
        }
        public void RemoveAsset(Asset asset)
        {
            // Recorded in the ignore list before removal so later scans of this asset's name or
            // tag are skipped.
            ignoreAssets.Add(asset);
            Assets.Remove(asset);
        }
    }
}
