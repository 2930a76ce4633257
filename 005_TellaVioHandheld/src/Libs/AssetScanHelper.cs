/*
 * Filters a handheld's tag and barcode reads against a session-wide set of already-seen values,
 * and looks the remaining reads up as assets. Reset loads the user and location lists and clears
 * the seen set. GetByRfid then drops tags that belong to users or locations or that repeat,
 * queries the asset repository, and reports unmatched tags through a list the caller supplies.
 * GetByBarcode uses the same seen set, so a value read by either path is skipped by the other
 * until the next Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;

namespace TellaVio.Handheld.Libs
{
    public class AssetScanHelper
    {
        private readonly ILocationRepository locationRepository;
        private readonly IAssetRepository assetRepository;
        private readonly ISysuserRepository sysuserRepository;

        private bool initialized;
        private List<Sysuser> users = new List<Sysuser>();
        private List<Location> locations = new List<Location>();

        /// <summary>
        /// Holds every value accepted by GetByRfid or GetByBarcode; values are compared
        /// case-sensitively and the set is only emptied by Reset.
        /// </summary>
        private List<string> readTags = new List<string>();
        /// <summary>
        /// Allows one GetByRfid at a time, so two overlapping batches cannot both add the same tag
        /// to readTags.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        public AssetScanHelper(ILocationRepository locationRepository,
            IAssetRepository assetRepository,
            ISysuserRepository sysuserRepository)
        {
            this.locationRepository = locationRepository;
            this.assetRepository = assetRepository;
            this.sysuserRepository = sysuserRepository;
        }

        /// <summary>
        /// Changes both arguments: tagReads loses rejected entries, and newTags is cleared and
        /// refilled with the ids that matched no returned asset, ignoring case. Example: tagReads
        /// [A, B, A] with nothing seen yet ends as [B, A].
        /// </summary>
        public async Task<List<Asset>> GetByRfid(List<string> tagReads, List<string> newTags)
        {
            try
            {
                await semaphoreSlim.WaitAsync();

                newTags.Clear();

                // Walks backwards so RemoveAt never shifts an entry not yet visited; for [A, B, A]
                // the last A is recorded first, so the first A is then removed as a repeat.
                for (int i = tagReads.Count - 1; i >= 0; --i)
                {
                    string id = tagReads[i];
                    if (IsLocationUser(id))
                        tagReads.RemoveAt(i);
                    else if (readTags.Contains(id))
                        tagReads.RemoveAt(i);
                    else
                        readTags.Add(id);
                }

                // newTags was already cleared above, so a batch with every tag filtered out leaves
                // it empty.
                if (tagReads.Count == 0)
                    return new List<Asset>();

                var assets = await assetRepository.GetByRfidTags(tagReads.ToArray());

                var found = new List<string>();
                for (int i = 0; i < tagReads.Count; ++i)
                {
                    string id = tagReads[i];
                    bool hasFound = false;
                    for (int k = 0; k < assets.Count; ++k)
                    {
                        var asset = assets[k];
                        if (id.ToLower() == asset.RfidTag?.ToLower())
                            hasFound = true;
                    }
                    if (!hasFound)
                        found.Add(id);
                }
                foreach (var a in found)
                    newTags.Add(a);

                return assets;
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public bool AlreadyScanned(string scan)
        {
            return readTags.Contains(scan);
        }

        /// <summary>
        /// Records the barcode before looking it up, so a value with no asset still returns null on
        /// later scans until Reset. The lookup tries the asset name first, then the RFID tag field.
        /// </summary>
        public async Task<Asset> GetByBarcode(string barcode)
        {
            if (readTags.Contains(barcode))
                return null;

            readTags.Add(barcode);

            var asset = await assetRepository.GetByName(barcode);
            if (asset != null)
                return asset;

            return await assetRepository.GetByRfidTag(barcode);
        }

        /// <summary>
        /// Users and locations are loaded only while initialized is false; the seen set is cleared
        /// on every call.
        /// </summary>
        public async Task Reset()
        {
            if (!initialized)
            {
                users = await sysuserRepository.GetAll();
                locations = await locationRepository.GetAll();
            }

            readTags.Clear();
        }

        /// <summary>
        /// True when the tag matches a user's or a location's RfidTag, ignoring case; before Reset
        /// loads the lists, no tag matches.
        /// </summary>
        bool IsLocationUser(string rfidTag)
        {
            if (users.Count(p => p.RfidTag?.ToLower() == rfidTag?.ToLower()) > 0)
                return true;
            return locations.Count(p => p.RfidTag?.ToLower() == rfidTag?.ToLower()) > 0;
        }
    }
}
