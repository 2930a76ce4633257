/*
 * Extends the shared Asset record calls with several groups of calls: lookups by name, tag, site
 * and location; report and paged queries; change feeds keyed by a timestamp; parent–child links;
 * and location or check-in updates. Several list queries come with a count call that takes the
 * same filters, so a page and its total use one set of arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Assets (AssetClient).
    /// </summary>
    public interface IAssetRepository : IRepository<Asset>
    {
        Task BatchMove(long[] assetIds, long locationId);
        Task ClearAllRtlsInformation();
        Task<List<Asset>> GetAllAssetVTags();
        Task<List<Asset>> GetByLocation(long locationId);
        Task<bool> TestDB();
        Task<List<Asset>> GetBySite(string site);
        /// <summary>
        /// Pairs with GetByMaintenanceCount below, which takes the same search text and nullable
        /// date bounds.
        /// </summary>
        Task<List<Asset>> GetByMaintenance(string search, DateTimeOffset? startDate, DateTimeOffset? endDate);
        Task<int> GetByMaintenanceCount(string search, DateTimeOffset? startDate, DateTimeOffset? endDate);
        Task<List<Asset>> GetReportItems(string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task<int> GetReportCount(string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task<Asset> GetByName(string name);
        Task<Asset> GetByRfidTag(string rfidTag);
        Task<List<Asset>> GetByRfidTags(string[] rfidTags);
        Task<Asset> GetByValleVikId(string id);
        /// <summary>
        /// Takes a long site ID, unlike GetBySite above, which takes the site as a string.
        /// </summary>
        Task<List<Asset>> GetChangedAssetVTagsBySite(long siteId, DateTimeOffset lastChecked);
        Task<List<Asset>> GetChangedAssets(DateTimeOffset lastChecked);
        Task<List<Asset>> GetCheckedOutByUsername(string username);
        Task<List<Asset>> GetAssetVTagsBySite(long siteId);
        Task<List<Asset>> GetAssetVTagsPaged(string search, int page, int pageSize, string orderColumn, string orderDirection);
        Task<int> GetAssetVTagsCount(string search);
        Task<string[]> Import(Asset[] assets, bool test);
        Task UpdateCheckin(long assetId, long? locationId, string checkinStatus, string checkedOutTo);
        Task UpdateLastObservedTime(long assetId);
        /// <summary>
        /// locationId and readerId are nullable, and three bool flags and a madeBy string travel
        /// with each move.
        /// </summary>
        Task UpdateLocation(long assetId, long? locationId, long? readerId, bool changePrimaryLocation, bool updateLastInventoried, bool updateLocationHistory, string madeBy);
        /// <summary>
        /// The count and paged calls share the nullable parent ID and the search text, so one page
        /// and its total use the same filter.
        /// </summary>
        Task<int> GetCountUsableChildren(long? parentId, string search);
        Task<List<Asset>> GetPagedUsableChildren(long? parentId, string search, int page, int pageSize, string orderColumn, string orderDirection);
        Task<Asset> GetFirstValleVikMatch(string search);
        /// <summary>
        /// Links are made by long IDs: one child at a time here, or arrays of children in
        /// SetChildren and RemoveChildren.
        /// </summary>
        Task AssociateChild(long assetId, long parentId);
        Task<List<Asset>> GetChildren(long assetId);
        Task SetChildren(long[] assetIDs, long parentID);
        Task RemoveChildren(long[] assetIDs);
        Task<List<ValleVikBattery>> GetBatteryLevels(int count);
        Task<List<Asset>> NearestToFixed(string vallevikId);
        Task<List<Asset>> GetUnRegisteredVTags(string valleVikType);
        Task<Asset> GetByValleVikGPSDeviceID(string deviceID);
        Task<string> GetCurrentAssetNameSerial();
        Task<List<Asset>> GetMovedAssetVTags(DateTimeOffset lastChecked);
    }
}
