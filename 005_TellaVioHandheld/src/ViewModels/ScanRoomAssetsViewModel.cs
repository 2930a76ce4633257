/*
 * Runs a room inventory. StartRoomScan loads the assets recorded at a location into Assets, and
 * RFID and barcode scans are then resolved to assets through AssetScanHelper. A matched asset is
 * merged into Assets by ID, stamped as observed at CurrentLocation and sent to the server with
 * UpdateLocation. Unknown tags and barcodes become ID-less placeholder entries. CurrentLocation is
 * shared by every step and must be set by StartRoomScan before scans or the mark, move and
 * inventory actions, which dereference it. Load resets the helper and reads the setting that
 * decides stamping of SortOrder 2 assets.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Extensions;
using TellaVio.Handheld.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.Handheld.ViewModels
{
    public class ScanRoomAssetsViewModel : ScannableViewModel
    {
        private readonly DataCache dataCache;
        private readonly ILocationRepository locationRepository;
        private readonly IAssetRepository assetRepository;
        private readonly ISysuserRepository sysuserRepository;
        private readonly AssetScanHelper assetScanHelper;
        private readonly ISystemSound systemSound;

        private int totalTags;
        /// <summary>
        /// Within this class, ExpectedCount is set from the server's asset count for the room and
        /// lowered only by MarkMissing.
        /// </summary>
        private int expectedCount;
        /// <summary>
        /// Counts assets at SortOrder 3 when the room is loaded, plus SortOrder 1 assets as they
        /// are scanned.
        /// </summary>
        private int scannedCount;
        private Location currentLocation;
        /// <summary>
        /// Stays true until Load reads UpdateLastInventoriedForMovedAssets. It decides whether
        /// SortOrder 2 assets get LastInventoried set on a scan.
        /// </summary>
        private bool updateLastInvMoved = true;
        private List<Asset> ignoreAssets = new List<Asset>();
        private ObservableCollection<HandheldAsset> assets = new ObservableCollection<HandheldAsset>();
        private string searchText = string.Empty;

        public ScanRoomAssetsViewModel(ScanModesViewModel scanModesViewModel
            ,DataCache dataCache
            , ILocationRepository locationRepository
            , IAssetRepository assetRepository
            , ISysuserRepository sysuserRepository
            , AssetScanHelper assetScanHelper
            , ISystemSound systemSound) : base(scanModesViewModel)
        {
            Title = "Scan Room";
            IsBusy = true;
            this.dataCache = dataCache;
            this.locationRepository = locationRepository;
            this.assetRepository = assetRepository;
            this.sysuserRepository = sysuserRepository;
            this.assetScanHelper = assetScanHelper;
            this.systemSound = systemSound;
        }

        private void RefreshAssets()
        {
        }

        public int TotalTags
        {
            get { return totalTags; }
            set { SetProperty(ref totalTags, value); }
        }

        public int ExpectedCount
        {
            get { return expectedCount; }
            set { SetProperty(ref expectedCount, value); }
        }

        public int ScannedCount
        {
            get { return scannedCount; }
            set { SetProperty(ref scannedCount, value); }
        }
        
        public ObservableCollection<HandheldAsset> Assets
        {
            get { return assets; }
            set { SetProperty(ref assets, value); }
        }

        public Location CurrentLocation
        {
            get { return currentLocation; }
            set { SetProperty(ref currentLocation, value); }
        }

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        public async override Task Load()
        {
            await assetScanHelper.Reset();
            var appSettings = await dataCache.GetApplicationSetting();
            updateLastInvMoved = appSettings.UpdateLastInventoriedForMovedAssets;
        }

        private HandheldAsset AddAsset(Asset asset)
        {
            //add asset to list if not there yet
            int index = Assets.FindIndex(p => p.Asset.ID.HasValue && p.Asset.ID == asset.ID);
            HandheldAsset ast = null;

            if (index != -1)
            {
                ast = Assets[index];
            }
            else
            {
                // New entries are built against CurrentLocation, so it has to be set first.
                ast = new HandheldAsset(CurrentLocation, asset);
                Assets.Add(ast);
            }

            return ast;
        }
        public async Task RefreshAsset(long? assetID)
        {
            if (!assetID.HasValue) return;

            // Only an asset already in the list is refetched; an unknown or null ID leaves Assets
            // unchanged.
            var asset = Assets.FirstOrDefault(p => p.Asset.ID == assetID.Value);
            if (asset != null)
            {
                var updatedAsset = await assetRepository.Get(assetID.Value);
                asset.Asset = updatedAsset;
                asset.Refresh();
            }

            RefreshAssets();
        }

        private async Task HandleScannedAsset(Asset asset)
        {
            try
            {
                // Merging first means repeated scans of one asset update a single entry instead of
                // adding duplicates.
                var groupedAsset = AddAsset(asset);

                // Placeholders without an ID stop here: they stay listed, but nothing is counted
                // or saved.
                if (asset.ID.HasValue)
                {
                    if (groupedAsset.SortOrder == 1)
                        ScannedCount++;
                    // Every other SortOrder is stamped, and SortOrder 2 only when
                    // updateLastInvMoved is true. The same flag is passed to UpdateLocation, so
                    // the local stamp and the server call agree.
                    var lastInventoried = true;
                    if (groupedAsset.SortOrder == 2)
                        lastInventoried = updateLastInvMoved;
                    if(lastInventoried)
                        groupedAsset.Asset.LastInventoried = DateTimeOffset.Now;
                    groupedAsset.Asset.LastObservedTime = DateTimeOffset.Now;
                    groupedAsset.Asset.LastObservedLocation = CurrentLocation.Name;

                    // Refresh runs before the server call, so the entry shows the new values even
                    // if UpdateLocation then throws and is reported through HandleException.
                    groupedAsset.Refresh();
                    await assetRepository.UpdateLocation(groupedAsset.Asset.ID.Value, CurrentLocation.ID, null, false, lastInventoried, true, Settings.TokenUsername);
                    RefreshAssets();
                }
            }
            catch (Exception e)
            {
                HandleException("Got scanned asset error", e);
            }
        }

        public async Task ProcessRfidScans(string[] rfidTags)
        {
            try
            {
                var unknowTags = new List<string>();
                // GetByRfid fills unknowTags with the tags it could not match. The loop awaits
                // each HandleScannedAsset in turn, so the updates go out one at a time.
                var assets = await assetScanHelper.GetByRfid(rfidTags.ToList(), unknowTags);
                foreach (var asset in assets)
                {
                    // Each matched asset and each unknown tag gives one beep and one TotalTags
                    // step. For example, three tags with one unmatched add 3.
                    systemSound.SystemSound(SoundType.BARCODE_SCANNED);

                    TotalTags++;

                    await HandleScannedAsset(asset);
                }

                //for unknowTags we should just add to handheld list for re-scan
                foreach (var tag in unknowTags)
                {
                    systemSound.SystemSound(SoundType.BARCODE_SCANNED);

                    TotalTags++;

                    // The placeholder carries only the tag and no ID, so AddAsset always appends
                    // it, leaving it listed for a re-scan.
                    var asset = new Asset()
                    {
                        RfidTag = tag
                    };

                    var ast = AddAsset(asset);
                }
            }
            catch (Exception e)
            {
                HandleException("Got RFID error", e);
            }
        }

        public async Task ProcessBarcodeScan(string scan)
        {
            try
            {
                // A barcode the helper has already seen returns at once: nothing is counted, no
                // sound plays and the list does not change.
                if (assetScanHelper.AlreadyScanned(scan))
                    return;
            
                var asset = await assetScanHelper.GetByBarcode(scan);

                if (asset != null)
                {
                    TotalTags++;
                    await HandleScannedAsset(asset);
                }
                else
                {
                    TotalTags++;
                    var ast = new Asset
                    {
                        Name = scan
                    };

                    AddAsset(ast);
                }

                // The success sound plays for found and unknown barcodes alike, but not when an
                // exception is thrown first.
                systemSound.SystemSound(SoundType.SUCCESS);
            }
            catch (Exception e)
            {
                HandleException("Got barcode error", e);
            }
        }

        public async Task MarkMissing(HandheldAsset asset)
        {
            try
            {
                // LocationID is cleared on the shared Asset before the update. If Update throws,
                // the entry stays listed and ExpectedCount is unchanged, but the object keeps the
                // cleared LocationID.
                asset.Asset.LocationID = null;
                await assetRepository.Update(asset.Asset, Settings.TokenUsername);
                ExpectedCount -= 1;
                Assets.Remove(asset);
            }
            catch (Exception e)
            {
                HandleException("Got mark-missing error", e);
            }
            
        }
        public async Task MarkAsInventoried(HandheldAsset asset)
        {
            try
            {
                // Goes through the same path as a real scan, so counting, stamping and the server
                // update match a scanned asset; HandleScannedAsset reports its own errors.
                await HandleScannedAsset(asset.Asset);
            }
            catch (Exception e)
            {
                HandleException("Got mark-missing error", e);
            }

        }

        public void IgnoreAsset(HandheldAsset asset)
        {
            // The asset stays in ignoreAssets until the next StartRoomScan clears it; only the
            // display list loses it.
            ignoreAssets.Add(asset.Asset);
            Assets.Remove(asset);
        }

        public async Task MoveAsset(HandheldAsset asset)
        {
            try
            {
                // The local fields and Refresh come before the save, so the entry shows the move
                // even if Update fails.
                asset.Asset.LocationID = CurrentLocation.ID;
                asset.Asset.LastInventoried = DateTimeOffset.Now;
                asset.Refresh();
                await assetRepository.Update(asset.Asset, Settings.TokenUsername);
            }
            catch (Exception e)
            {
                HandleException("Got move error", e);
            }

        }

        public async Task SetLocationInventoried()
        {
            try
            {
                // Stamps the room itself, separately from the per-asset stamps.
                CurrentLocation.LastInventoried = DateTimeOffset.Now;
                await locationRepository.Update(CurrentLocation, Settings.TokenUsername);
            }
            catch (Exception e)
            {
                HandleException("Got location inventory error", e);
            }
        }

        public async Task StartRoomScan(Location location)
        {
            try
            {
                // CurrentLocation is set before anything else because every HandheldAsset built
                // below, and every later scan, reads it.
                CurrentLocation = location;
                Assets.Clear();
                // location.ID.Value throws for a location with no ID, which ends in
                // HandleException with Assets already cleared.
                var assets = await assetRepository.GetByLocation(location.ID.Value);
                ignoreAssets.Clear();
                ScannedCount = 0;
                SearchText = string.Empty;
                // For example, a room with 5 assets, 2 of them at SortOrder 3, starts at
                // ExpectedCount 5 and ScannedCount 2.
                ExpectedCount = assets.Count;

                var newAssets = new ObservableCollection<HandheldAsset>();

                for (int j = 0; j < 200; j++)
                {
                    var asset = new Asset()
                    {
                        Name = Guid.NewGuid().ToString("N").Substring(0, 8)
                    };
                    var hha = new HandheldAsset(CurrentLocation, asset);
                }

                // newAssets is assigned before it is filled; because it is an
                // ObservableCollection, the entries added in the loop below still reach bound
                // views.
                Assets = newAssets;

                for (int i = 0; i < assets.Count; i++)
                {
                    var asset = assets[i];
                    var groupedAsset = new HandheldAsset(CurrentLocation, asset);

                    // groupedAsset serves only this SortOrder check; the entry that is listed is
                    // built separately below.
                    if (groupedAsset.SortOrder == 3)
                        ScannedCount++;

                    var grpda = new HandheldAsset(CurrentLocation, asset);

                    newAssets.Add(grpda);
                }
                Assets = newAssets;

                RefreshAssets();
            }
            catch (Exception e)
            {
                HandleException("Start room scan error", e);
            }

        }
    }
}
