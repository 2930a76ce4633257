using System;
using System.Collections.Generic;
using TellaVio.Entities;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using TellaVio.Client.Interface;
using TellaVio.Handheld.Libs;
using PubSub;
using System.Linq;
using TellaVio.Handheld.Libs.Extensions;
using System.Collections.ObjectModel;
using TellaVio.Handheld.Services;
using TellaVio.Handheld.Libs.Messages;
using System.Diagnostics;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// Expected assets map from asset ID to whether they have been scanned yet. Assets that are not
    /// expected are added to the list with no entry in that map.
    /// </summary>
    public class CheckinViewModel : ScannableViewModel
    {
        private readonly IAssetRepository assetRepository;
        private readonly ILocationRepository locationRepository;
        private readonly ISystemSound systemSound;

        /// <summary>
        /// This counts only expected assets scanned for the first time, never unexpected ones.
        /// </summary>
        private int scannedCount = 0;
        public int ScannedCount
        {
            get => scannedCount;
            set => SetProperty(ref scannedCount, value);
        }

        private int expectedCount = 0;
        public int ExpectedCount
        {
            get => expectedCount;
            set => SetProperty(ref expectedCount, value);
        }

        private Sysuser user;
        public Sysuser User
        {
            get => user;
            set => SetProperty(ref user, value);
        }

        private List<Asset> ignoreAssets = new List<Asset>();
        private Dictionary<long, bool> expectedAssets = new Dictionary<long, bool>();
        private ObservableCollection<Asset> assets = new ObservableCollection<Asset>();
        public ObservableCollection<Asset> Assets
        {
            get => assets;
            set => SetProperty(ref assets, value);
        }

        private Location selectedLocation;
        public Location SelectedLocation
        {
            get => selectedLocation;
            set => SetProperty(ref selectedLocation, value);
        }

        private List<Location> locations = new List<Location>();
        public List<Location> Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }

        public DataCache DataCache { get; }

        public CheckinViewModel(ScanModesViewModel scanModesViewModel, IAssetRepository assetRepository, 
            ILocationRepository locationRepository, DataCache dataCache, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.assetRepository = assetRepository;
            this.locationRepository = locationRepository;
            DataCache = dataCache;
            this.systemSound = systemSound;
        }

        /// <summary>
        /// Returns true or false for an expected asset, and null for one that was scanned but not
        /// expected.
        /// </summary>
        public bool? GetExpected(Asset asset)
        {
            if(expectedAssets.ContainsKey(asset.ID.Value))
            {
                return expectedAssets[asset.ID.Value];
            }
            return null;
        }
        
        /// <summary>
        /// Save the assets. Set to checked in and also to the location..
        /// </summary>
        public async Task Save()
        {
            try
            {
                // The blank first location has no ID, so picking it checks assets in with a null
                // location.
                var locationId = SelectedLocation?.ID;

                foreach (var asset in Assets)
                {
                    var expected = GetExpected(asset);
                    // Expected assets that were not scanned are skipped, while scanned ones and
                    // unexpected extras are checked in.
                    if(expected == false)
                    {
                        continue;
                    }

                    // Each asset is updated one at a time. If one update fails, the loop stops and
                    // the earlier assets stay checked in.
                    await assetRepository.UpdateCheckin(asset.ID.Value, locationId, "Checked In", string.Empty);
                }
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got checkin error:{ex.Message}", false));
            }
        }

        /// <summary>
        /// Load the locations we have checked out to the user.
        /// </summary>
        /// <returns></returns>
        public override async Task Load()
        {
            try
            {
                var assets = await assetRepository.GetCheckedOutByUsername(User.Username);
                ExpectedCount = assets.Count;
                // This writes the field directly, so no change notification is raised and a bound
                // counter keeps its old value until the next scan.
                scannedCount = 0;

                var appSetting = await DataCache.GetApplicationSetting();
                // A blank entry comes first so the picker can show "no location" and fall back to
                // it when the default ID is missing.
                var emptyLocation = new Location() { Name = "" };
                var locations = new List<Location>() { emptyLocation };
                locations.AddRange(await locationRepository.GetAll());
                Locations = locations;

                // Select default location if we have one.
                if (appSetting.DefaultCheckinLocationId.HasValue)
                {
                    var location = locations.FirstOrDefault(p => p.ID == appSetting.DefaultCheckinLocationId.Value);
                    SelectedLocation = location ?? emptyLocation;
                }
                else
                {
                    SelectedLocation = emptyLocation;
                }

                foreach (var asset in assets)
                {
                    // Dictionary.Add throws if Load runs twice on the same instance, because the
                    // IDs are already there.
                    expectedAssets.Add(asset.ID.Value, false);
                    this.Assets.Add(asset);
                }
            }
            catch(Exception ex)
            {
                HandleException("Got load error", ex);
            }
        }

        /// <summary>
        /// Handle the asset scan and determine if it was already scanned or if its already in the list and add it..
        /// </summary>
        /// <param name="asset"></param>
        private void HandleAsset(Asset asset)
        {
            // Handle asset we havent scanned yet.
            if (asset != null)
            {
                // See if it exists in the list already.
                var index = Assets.FindIndex(p => p.ID == asset.ID);
                if (index == -1)
                {
                    // An asset that is not in the list yet is added as unexpected, and the
                    // counters do not change.
                    Assets.Add(asset);
                    systemSound.SystemSound(SoundType.BARCODE_SCANNED);
                    return;
                }
                else 
                {    
                    // Handle expected assets
                    if (expectedAssets.ContainsKey(asset.ID.Value))
                    {
                        // Make sure the asset has not already been scanned.
                        if (!expectedAssets[asset.ID.Value])
                        {
                            // Each expected asset is counted only once, so a repeat scan does
                            // nothing and makes no sound.
                            ScannedCount++;
                            expectedAssets[asset.ID.Value] = true;
                            systemSound.SystemSound(SoundType.BARCODE_SCANNED);
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Process the rfid scan and lookup if it exists and which asset its associated with.
        /// </summary>
        /// <param name="scan"></param>
        public async Task<Asset> ProcessRfidScan(string scan)
        {
            try
            {
                // Skip if the asset has been ignored.
                var asset = ignoreAssets.Count(p => p.Name == scan || p.RfidTag == scan);
                if (asset > 0) return null;

                // Determine if its an asset that exists in our system..
                var result = await assetRepository.GetByRfidTag(scan);
                // When the tag is not known, HandleAsset gets null and does nothing, with no error
                // sound, unlike a barcode scan.
                HandleAsset(result);
                return result;
            }
            catch (Exception ex)
            {
                HandleException("Got scan lookup error", ex);
                return null;
            }
        }

        /// <summary>
        /// Process the barcode scan and lookup if it exists and which asset its associated with.
        /// </summary>
        /// <param name="scan"></param>
        public async Task<Asset> ProcessBarcodeScan(string scan)
        {
            try
            {
                // Skip if the asset has been ignored.
                var asset = ignoreAssets.Count(p => p.Name == scan || p.RfidTag == scan);
                if (asset > 0) return null;

                // Determine if its an asset that exists in our system..
                var result = await assetRepository.GetByName(scan);
                if (result != null)
                {
                    HandleAsset(result);
                } 
                else
                {
                    // Play error sound.
                    systemSound.SystemSound(1);
                    Hub.Default.Publish(new NotifyMessage($"Asset with name {scan} not found in TellaVio"));
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException("Got barcode lookup error", ex);
                return null;
            }
        }

        /// <summary>
        /// Add the asset to an ignore list so barcode and rfid scans wont scan it again.
        /// </summary>
        /// <param name="asset"></param>
        public void RemoveAsset(Asset asset)
        {
            // The asset is kept on the ignore list so scanning it again does not bring it back
            // into Assets.
            ignoreAssets.Add(asset);
            Assets.Remove(asset);
        }
    }
}
