/*
 * Asset calls for IRepository<Asset> and IImportRepository<Asset>, all asynchronous: lookups by
 * name, RFID tag or ValleVik ID, check-in and location updates, parent and child links, paged
 * lists with matching counts, report rows, tag position and battery updates, and asset name
 * serials. Company IDs are nullable on many reads but required on most writes.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of AssetRepository, declared from its public methods.
    /// </summary>
    public interface IAssetRepository : IRepository<Asset>, IImportRepository<Asset>
    {
        Task BatchMove(long companyId, long[] assetIds, long locationId, string madeBy);
        Task ClearAllRtlsInformation(long companyId);
        Task<List<Asset>> GetAllAssetVTags(long? companyId);
        Task<List<Asset>> GetByLocation(long? companyId, long locationId);
        Task<List<Asset>> GetBySite(long? companyId, string site);
        Task AddUnseenNotified(long[] ids);
        Task<List<Asset>> GetUnseenExceeded(DateTimeOffset lastChecked);
        /// <summary>
        /// Takes the same filters as GetByMaintenanceCount, in the same order, with start and end
        /// dates optional.
        /// </summary>
        Task<List<Asset>> GetByMaintenance(long? companyId, string search, string locationName, string locationSite, DateTimeOffset? startDate, DateTimeOffset? endDate);
        Task<int> GetByMaintenanceCount(long? companyId, string search, string locationName, string locationSite, DateTimeOffset? startDate, DateTimeOffset? endDate);
        Task<Asset> GetByName(long companyId, string name);
        /// <summary>
        /// These existence checks and the GetByName overload below run on a connection the caller
        /// passes, with an optional transaction defaulting to null, so they can take part in work
        /// the caller already has open.
        /// </summary>
        Task<bool> GetNameExists(long companyId, string name, DbConnection con, DbTransaction transaction = null);
        Task<bool> GetRfidExists(long companyId, string rfid, DbConnection con, DbTransaction transaction = null);
        Task<bool> GetValleVikExists(long companyId, string valleVikId, DbConnection con, DbTransaction transaction = null);
        /// <summary>
        /// Same lookup as the GetByName above, but on the caller's connection and optional
        /// transaction.
        /// </summary>
        Task<Asset> GetByName(long companyId, string name, DbConnection con, DbTransaction transaction = null);
        Task<Asset> GetByRfidTag(long companyId, string rfidTag);
        Task<List<Asset>> GetByRfidTags(long companyId, string[] rfidTags);
        Task<Asset> GetByValleVikId(long companyId, string vallevikId);
        Task<Asset> GetFirstValleVikMatch(long? companyId, string search);
        Task<List<Asset>> GetChangedAssetVTagsBySite(long? companyId, long mapSiteId, DateTimeOffset lastChecked);
        Task<List<Asset>> GetMovedAssetVTags(long? companyId, DateTimeOffset lastChecked);
        Task<List<Asset>> GetChangedAssets(long? companyId, DateTimeOffset lastChecked);
        Task<List<Asset>> GetCheckedOutByUsername(long? companyId, string username);
        /// <summary>
        /// Takes the filters of GetPagedUsableChildren without its page, page size and order
        /// arguments; parentId may be null.
        /// </summary>
        Task<int> GetCountUsableChildren(long companyId, long? parentId, string search);
        Task<List<Asset>> GetPagedUsableChildren(long companyId, long? parentId, string search, int page, int pageSize, string orderColumn, string orderDirection);
        Task<List<Asset>> GetAssetVTagsBySite(long? companyId, long mapSiteId);
        /// <summary>
        /// Paged and ordered like GetPagedUsableChildren; GetAssetVTagsCount takes the same company
        /// and search.
        /// </summary>
        Task<List<Asset>> GetAssetVTagsPaged(long? companyId, string search, int page, int pageSize, string orderColumn, string orderDirection);
        Task<int> GetAssetVTagsCount(long? companyId, string search);
        /// <summary>
        /// The two UpdateCheckin overloads differ only in naming the asset by its ID or by a tag
        /// ID; the location may be null.
        /// </summary>
        Task UpdateCheckin(long companyId, long assetId, long? locationId, string checkinStatus, string checkedOutTo);
        Task UpdateCheckin(long companyId, string tagId, long? locationId, string checkinStatus, string checkedOutTo);
        Task UpdateLastObservedTime(long companyId, long assetId);
        /// <summary>
        /// Takes location and reader objects and returns an int, unlike the ID-based UpdateLocation
        /// below, which takes nullable location and reader IDs.
        /// </summary>
        Task<int> UpdateLocationByTagID(long companyId, string tagId, Location location, Reader reader, bool changePrimaryLocation, bool updateLastInventoried, bool updateLocationHistory, string madeBy);
        Task UpdateLocation(long companyId, long assetId, long? locationId, long? readerId, bool changePrimaryLocation, bool updateLastInventoried, bool updateLocationHistory, string madeBy);
        Task AssociateChild(long companyId, long assetId, long parentId);
        Task<List<Asset>> GetChildren(long companyId, long assetId);
        Task SetChildren(long companyId, long[] assetIds, long parentId);
        Task RemoveChildren(long companyId, long[] assetIds);
        /// <summary>
        /// Takes the same filters in the same order as GetReportItems; missing is a nullable bool.
        /// </summary>
        Task<int> GetReportCount(long? companyId, string name, string location, string locationSite, string tagType, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task<List<Asset>> GetAssetChildren(long? companyId, string name);
        Task<List<Asset>> GetReportItems(long? companyId, string name, string location, string locationSite, string tagType, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task<List<ValleVikBattery>> GetBatteryLevels(long? companyId, int count);
        Task<List<Asset>> NearestToFixed(long? companyId, string vallevikId);
        Task UpdateTagPositionSimple(long companyId, TagMovement tm);
        Task UpdateBatteryLevel(string tagId, double batteryLevel);
        Task<int> UpdateTagPosition(long companyId, TagMovement tm, FixedValleVik fixedValleVik, Location location, bool updateLocationHistory);
        /// <summary>
        /// An Update overload that takes a SensorReading instead of an Asset entity and returns an
        /// int.
        /// </summary>
        Task<int> Update(long companyId, SensorReading sr, bool updateLocationHistory);
        Task<bool> TestDB();
        Task<List<Asset>> GetUnRegisteredVTags(long? companyId, string valleVikType);
        Task<Asset> GetByValleVikGPSDeviceID(long? companyId, string deviceID);
        Task<string> GetCurrentAssetNameSerial(long companyId);
        /// <summary>
        /// Overload that also takes the ApplicationSetting, a starting serial, and the caller's
        /// connection with an optional transaction.
        /// </summary>
        Task<string> GetCurrentAssetNameSerial(long companyId, ApplicationSetting applicationSetting, int fromSerial, DbConnection con, DbTransaction transaction = null);
        Task<List<Asset>> getRenumberableAssets(long company, long mapSiteID, int oldNumber);
    }
}
