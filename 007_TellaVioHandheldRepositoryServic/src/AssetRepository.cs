/*
 * Reads and writes Asset rows in the local SQLite table through the base repository's connection
 * and its shared lock, matching single-column lookups case-insensitively. UpdateCheckin and
 * UpdateLocation load the asset, change it and save it with Update, and only then insert their
 * CheckoutHistory or LocationHistory row, so the asset change is saved first.
 * GetCurrentAssetNameSerial reads the newest settings row and checks candidate names against this
 * table. Members with no local meaning throw NotSupportedException as soon as they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;

namespace TellaVio.HandheldRepository.Services
{
    /// <summary>
    /// The handheld's local assets. Moving an asset writes a location history row, and a check-in or
    /// checkout a checkout history row, through their repositories, so SyncUp sends both. The
    /// server-only calls (RTLS, reports, import, children) are not made on the handheld.
    /// </summary>
    public class AssetRepository : RepositoryBase<Asset>, IAssetRepository
    {
        /// <summary>
        /// UpdateLocation uses this to turn a location ID into the name it stores on the asset.
        /// </summary>
        private readonly LocationRepository locationRepository;
        private readonly LocationHistoryRepository locationHistoryRepository;
        private readonly CheckoutHistoryRepository checkoutHistoryRepository;
        /// <summary>
        /// Used only for the name prefix, serial and length settings in GetCurrentAssetNameSerial.
        /// </summary>
        private readonly ApplicationSettingRepository applicationSettingRepository;

        public AssetRepository(ISQLite connection, ISqlFormatter sqlFormatter, LocationRepository locationRepository,
            LocationHistoryRepository locationHistoryRepository, CheckoutHistoryRepository checkoutHistoryRepository,
            ApplicationSettingRepository applicationSettingRepository) : base(connection, sqlFormatter)
        {
            this.locationRepository = locationRepository;
            this.locationHistoryRepository = locationHistoryRepository;
            this.checkoutHistoryRepository = checkoutHistoryRepository;
            this.applicationSettingRepository = applicationSettingRepository;
        }

        /// <summary>
        /// Lower-case SQL column names of the asset row; locationname and checkedoutto are stored
        /// on the asset itself, not joined.
        /// </summary>
        public override string[] SearchColumns => new[] { "name", "description", "rfidtag", "assettype", "departmentcode", "locationname", "checkedoutto" };
        public override string TableName => "asset";
        public override string DefaultOrderColumn => "name";
        public override string DefaultOrderDirection => "asc";
        /// <summary>
        /// Every stored Asset property by its SQL name, except ID and the two audit fields; for
        /// example ValleVikID becomes vtagid.
        /// </summary>
        public override string[] Columns => HandheldSchema.StoredProperties(typeof(Asset))
            .Where(p => p.Name != "ID" && p.Name != "LastModified" && p.Name != "LastModifiedBy")
            .Select(p => HandheldSchema.SqlName(p.Name)).ToArray();

        /// <summary>
        /// Holds the base class's Mutex for the whole query, so the read does not overlap other
        /// locked database work on the connection.
        /// </summary>
        async Task<List<Asset>> Query(string sql, params object[] args)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                return await iSqlLite.GetConnection("Query").QueryAsync<Asset>(sql, args).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Both sides are lower-cased, so "ABC123" finds a row holding "abc123". A null value makes
        /// the comparison "= NULL", which matches no row, so the result is null. The column name is
        /// spliced into the SQL, so only fixed names are passed in.
        /// </summary>
        async Task<Asset> First(string column, string value)
        {
            var list = await Query($"select * from asset where {sqlFormatter.GetLowerCase(column)}=?", value?.ToLower()).ConfigureAwait(false);
            return list.FirstOrDefault();
        }

        /// <summary>Case-insensitive; the first row wins when names repeat.</summary>
        public Task<Asset> GetByName(string name) => First("name", name);

        public Task<Asset> GetByRfidTag(string rfidTag) => First("rfidtag", rfidTag);

        /// <summary>
        /// The Asset property ValleVikID is stored in the vtagid column.
        /// </summary>
        public Task<Asset> GetByValleVikId(string id) => First("vtagid", id);

        public Task<Asset> GetByValleVikGPSDeviceID(string deviceID) => First("vtaggpsdeviceid", deviceID);

        public async Task<List<Asset>> GetByRfidTags(string[] rfidTags)
        {
            // An empty array returns an empty list without querying.
            if (rfidTags.Length == 0) return new List<Asset>();
            var lower = rfidTags.Select(t => (object)t?.ToLower()).ToArray();
            // One placeholder per tag: ["A1", "b2"] gives "in (?,?)" with "a1" and "b2". Tags that
            // match no asset simply add no row.
            return await Query($"select * from asset where {sqlFormatter.GetLowerCase("rfidtag")} in ({string.Join(",", lower.Select(_ => "?"))})", lower).ConfigureAwait(false);
        }

        /// <summary>
        /// The base class's order clause is appended after the where clause.
        /// </summary>
        public Task<List<Asset>> GetByLocation(long locationId) =>
            Query("select * from asset where locationid=?" + GetOrderString(), locationId);

        /// <summary>
        /// A substring match: "jo" becomes the pattern "%jo%" and matches any checkedoutto
        /// containing it. The username must not be null, because ToLower is called on it.
        /// </summary>
        public Task<List<Asset>> GetCheckedOutByUsername(string username) =>
            Query($"select * from asset where checkedoutto{sqlFormatter.LikeOperator}?" + GetOrderString(), "%" + username.ToLower() + "%");

        /// <summary>Assets with a next maintenance date, matching search, within the dates given.</summary>
        public Task<List<Asset>> GetByMaintenance(string search, DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            // Parameters are added in the same order as their placeholders, so the two lists stay
            // aligned.
            var parms = new List<object>();
            var where = new StringBuilder("nextmaintenance is not null");
            // Both bounds are inclusive; with both dates the filter is "nextmaintenance is not
            // null AND nextmaintenance >= ? AND nextmaintenance <= ?" with [start, end].
            if (startDate.HasValue) { where.Append(" AND nextmaintenance >= ?"); parms.Add(startDate.Value); }
            if (endDate.HasValue) { where.Append(" AND nextmaintenance <= ?"); parms.Add(endDate.Value); }
            return GetAllCustom(search, null, null, parms, where.ToString());
        }

        /// <summary>
        /// Counts by loading the full matching list, so it costs the same as the list query.
        /// </summary>
        public async Task<int> GetByMaintenanceCount(string search, DateTimeOffset? startDate, DateTimeOffset? endDate) =>
            (await GetByMaintenance(search, startDate, endDate).ConfigureAwait(false)).Count;

        /// <summary>
        /// Sets the check-in status (and the location when given) and records the transaction in
        /// the checkout history.
        /// </summary>
        public async Task UpdateCheckin(long assetId, long? locationId, string checkinStatus, string checkedOutTo)
        {
            var asset = await Get(assetId).ConfigureAwait(false);
            // An unknown asset ID does nothing: nothing is saved and no history row is added.
            if (asset == null) return;
            asset.CheckinStatus = checkinStatus;
            asset.CheckedOutTo = checkedOutTo;
            asset.UnseenNotified = false;
            // A null locationId keeps the asset's current location, but the history row below
            // still records LocationID as null.
            if (locationId.HasValue) asset.LocationID = locationId;
            // The asset is saved under its existing LastModifiedBy, while the history row below is
            // recorded under checkedOutTo. If that insert fails, the asset change is already
            // saved.
            await Update(asset, asset.LastModifiedBy).ConfigureAwait(false);
            await checkoutHistoryRepository.Insert(new CheckoutHistory
            {
                CheckinStatus = checkinStatus,
                Individual = checkedOutTo,
                TransactionTime = DateTimeOffset.Now,
                AssetID = assetId,
                LocationID = locationId,
            }, checkedOutTo).ConfigureAwait(false);
        }

        /// <summary>
        /// Marks the asset as seen at the location now ("Missing" without one); optionally moves it
        /// there with its children, marks it inventoried and adds a location history row (not for a
        /// child asset).
        /// </summary>
        public async Task UpdateLocation(long assetId, long? locationId, long? readerId, bool changePrimaryLocation, bool updateLastInventoried, bool updateLocationHistory, string madeBy)
        {
            // The location is looked up first. An ID with no matching row gives null here, which
            // is then handled like having no location.
            Location location = locationId.HasValue ? await locationRepository.Get(locationId.Value).ConfigureAwait(false) : null;
            var asset = await Get(assetId).ConfigureAwait(false);
            if (asset == null) return;
            var now = DateTimeOffset.Now;
            // With no location found, the last observed location reads "Missing".
            asset.LastObservedLocation = location == null ? "Missing" : location.Name;
            asset.LastObservedTime = now;
            asset.UnseenNotified = false;
            // If the location was not found, LocationID still takes the given ID but LocationName
            // becomes null.
            if (changePrimaryLocation)
            {
                asset.LocationID = locationId;
                asset.LocationName = location?.Name;
            }
            if (updateLastInventoried) asset.LastInventoried = now;
            // Only a read from a reader updates ReaderID and ValleVikLastSeen; the same timestamp
            // `now` is used for every field.
            if (readerId.HasValue)
            {
                asset.ReaderID = readerId;
                asset.ValleVikLastSeen = now;
            }
            await Update(asset, madeBy).ConfigureAwait(false);

            // The move reaches direct children only, through one statement under the lock, and
            // sets their locationid without changing their names. Grandchildren keep their
            // location, and a null locationId clears the children's location.
            if (changePrimaryLocation)
            {
                using (await Mutex.LockAsync().ConfigureAwait(false))
                {
                    await iSqlLite.GetConnection("UpdateLocation").ExecuteAsync("update asset set locationid=? where assetparentid=?", locationId, assetId).ConfigureAwait(false);
                }
            }
            // Child assets get no location history row, even when updateLocationHistory is true.
            if (updateLocationHistory && !asset.AssetParentID.HasValue)
            {
                await locationHistoryRepository.Insert(new LocationHistory { AssetID = assetId, LocationID = locationId, TimeSeen = now }, madeBy).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The first name made of the settings' prefix and a zero-padded serial (5 digits unless set)
        /// from the current serial on that no asset has yet.
        /// </summary>
        public async Task<string> GetCurrentAssetNameSerial()
        {
            var setting = await applicationSettingRepository.GetMostRecent().ConfigureAwait(false);
            // Without a settings row there is no name to offer, so the result is null.
            if (setting == null) return null;
            // A length below 1 falls back to 5; for example prefix "AS", serial 7 and length 0
            // give "AS00007".
            int digits = setting.AssetNameSerialLength < 1 ? 5 : setting.AssetNameSerialLength;
            for (int serial = setting.CurrentAssetNameSerial; ; serial++)
            {
                // PadLeft only pads and never cuts, so serial 123456 with 5 digits gives
                // "AS123456".
                string name = setting.AssetNameSerialPrefix + serial.ToString().PadLeft(digits, '0');
                // A taken name moves on to the next serial ("AS00007", then "AS00008"), costing
                // one lookup per candidate. The stored serial is not advanced here.
                if (await GetByName(name).ConfigureAwait(false) == null) return name;
            }
        }

        /// <summary>Reading the asset table proves the local store works.</summary>
        public async Task<bool> TestDB()
        {
            // A failing read throws out of this call instead of returning false; true means only
            // that the count query completed.
            await GetCount(null).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// From here on, each member throws at the call instead of returning a faulted task.
        /// </summary>
        public Task BatchMove(long[] assetIds, long locationId) => throw new NotSupportedException();
        public Task ClearAllRtlsInformation() => throw new NotSupportedException();
        public Task<List<Asset>> GetAllAssetVTags() => throw new NotSupportedException();
        public Task<List<Asset>> GetBySite(string site) => throw new NotSupportedException();
        public Task<List<Asset>> GetReportItems(string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing) => throw new NotSupportedException();
        public Task<int> GetReportCount(string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing) => throw new NotSupportedException();
        public Task<List<Asset>> GetChangedAssetVTagsBySite(long siteId, DateTimeOffset lastChecked) => throw new NotSupportedException();
        public Task<List<Asset>> GetChangedAssets(DateTimeOffset lastChecked) => throw new NotSupportedException();
        public Task<List<Asset>> GetAssetVTagsBySite(long siteId) => throw new NotSupportedException();
        public Task<List<Asset>> GetAssetVTagsPaged(string search, int page, int pageSize, string orderColumn, string orderDirection) => throw new NotSupportedException();
        public Task<int> GetAssetVTagsCount(string search) => throw new NotSupportedException();
        public Task<string[]> Import(Asset[] assets, bool test) => throw new NotSupportedException();
        public Task UpdateLastObservedTime(long assetId) => throw new NotSupportedException();
        public Task<int> GetCountUsableChildren(long? parentId, string search) => throw new NotSupportedException();
        public Task<List<Asset>> GetPagedUsableChildren(long? parentId, string search, int page, int pageSize, string orderColumn, string orderDirection) => throw new NotSupportedException();
        public Task<Asset> GetFirstValleVikMatch(string search) => throw new NotSupportedException();
        public Task AssociateChild(long assetId, long parentId) => throw new NotSupportedException();
        public Task<List<Asset>> GetChildren(long assetId) => throw new NotSupportedException();
        public Task SetChildren(long[] assetIDs, long parentID) => throw new NotSupportedException();
        public Task RemoveChildren(long[] assetIDs) => throw new NotSupportedException();
        public Task<List<ValleVikBattery>> GetBatteryLevels(int count) => throw new NotSupportedException();
        public Task<List<Asset>> NearestToFixed(string vallevikId) => throw new NotSupportedException();
        public Task<List<Asset>> GetUnRegisteredVTags(string valleVikType) => throw new NotSupportedException();
        public Task<List<Asset>> GetMovedAssetVTags(DateTimeOffset lastChecked) => throw new NotSupportedException();
    }
}
