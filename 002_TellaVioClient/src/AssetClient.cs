/*
 * Asset client built on the shared base client. It covers moves, check-in, location updates,
 * parent-child links, reports, imports and tag lookups. Each method maps its arguments onto a
 * route root, a sub-route and query parameters, then awaits a single DoGet, DoPost, DoPut or
 * DoDelete call. The class adds no fields of its own. Arrays of IDs or tags become repeated query
 * parameters sharing one name. Count methods take the same filters as their list counterparts, so
 * a total matches its list only when callers pass identical filters to both.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    /// <summary>
    /// Client for assets. Some calls use other route roots ("AssetVTags", "AssetValleVik") instead of
    /// ServiceName or ServicesName.
    /// </summary>
    public class AssetClient : BaseClient<Asset>, IAssetRepository
    {
        public AssetClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "Asset";

        protected override string ServicesName => "Assets";

        /// <summary>
        /// Each asset ID becomes its own assetIds parameter, and locationId is appended last. IDs
        /// [3, 7] with location 9 give assetIds=3, assetIds=7, locationId=9. An empty array sends
        /// only locationId.
        /// </summary>
        public async Task BatchMove(long[] assetIds, long locationId)
        {
            // Select is deferred here; the sequence is only enumerated when ToArray runs in the
            // call below.
            var queryParams = assetIds.Select(p => new QueryParam("assetIds", p));
            await DoPut(ServicesName, "Move", null, queryParams.Concat(new[] { new QueryParam("locationId", locationId) }).ToArray());
        }

        public async Task ClearAllRtlsInformation()
        {
            // Deletes on the "ValleVikAssets" route, not on the asset routes.
            await DoDelete("ValleVikAssets", "RtlsInformation");
        }

        /// <summary>
        /// The empty sub-route means the request targets the bare "AssetVTags" root.
        /// </summary>
        public async Task<List<Asset>> GetAllAssetVTags()
        {
            return await DoGet<List<Asset>>("AssetVTags", "");
        }

        /// <summary>
        /// The location ID is concatenated into the path, so location 4 gives "Location/4".
        /// </summary>
        public async Task<List<Asset>> GetByLocation(long locationId)
        {
            return await DoGet<List<Asset>>(ServicesName, "Location/" + locationId);
        }

        public async Task<bool> TestDB()
        {
            return await DoGet<bool>(ServiceName, "Test");
        }

        /// <summary>
        /// Site is a free string sent as a query parameter. GetAssetVTagsBySite below uses a
        /// numeric siteId on a different root.
        /// </summary>
        public async Task<List<Asset>> GetBySite(string site)
        {
            return await DoGet<List<Asset>>(ServicesName, "Site", new QueryParam("site", site));
        }

        /// <summary>
        /// GetByMaintenanceCount below takes the same three filters, which lets callers size this
        /// list before fetching it.
        /// </summary>
        public async Task<List<Asset>> GetByMaintenance(string search, DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            return await DoGet<List<Asset>>(ServicesName, "Maintenance", new QueryParam("search", search), new QueryParam("startDate", startDate), new QueryParam("endDate", endDate));
        }

        public async Task<int> GetByMaintenanceCount(string search, DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            return await DoGet<int>(ServicesName, "MaintenanceCount", new QueryParam("search", search), new QueryParam("startDate", startDate), new QueryParam("endDate", endDate));
        }

        /// <summary>
        /// The seven filters here match GetReportCount one for one. The missing flag is nullable,
        /// so a caller can leave that filter unset.
        /// </summary>
        public async Task<List<Asset>> GetReportItems(string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            return await DoGet<List<Asset>>(ServicesName, "Report",
                    new QueryParam("name", name),
                    new QueryParam("location", location),
                    new QueryParam("assetType", assetType),
                    new QueryParam("department", department),
                    new QueryParam("disposalStatus", disposalStatus),
                    new QueryParam("checkinStatus", checkinStatus),
                    new QueryParam("missing", missing)
                );
        }

        public async Task<int> GetReportCount(string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            return await DoGet<int>(ServicesName, "ReportCount",
                    new QueryParam("name", name),
                    new QueryParam("location", location),
                    new QueryParam("assetType", assetType),
                    new QueryParam("department", department),
                    new QueryParam("disposalStatus", disposalStatus),
                    new QueryParam("checkinStatus", checkinStatus),
                    new QueryParam("missing", missing)
                );
        }
        /// <summary>
        /// The name goes in a query parameter on the singular root. The RFID, device and GPS
        /// lookups below put their value in the path instead.
        /// </summary>
        public async Task<Asset> GetByName(string name)
        {
            return await DoGet<Asset>(ServiceName, "Name", new QueryParam("name", name));
        }

        public async Task<Asset> GetByRfidTag(string rfidTag)
        {
            return await DoGet<Asset>(ServiceName, "RfidTag/" + rfidTag);
        }
        /// <summary>
        /// Each tag becomes a separate rfidTags parameter, so ["A1", "B2"] sends rfidTags twice. An
        /// empty array sends none.
        /// </summary>
        public async Task<List<Asset>> GetByRfidTags(string[] rfidTags)
        {
            return await DoGet<List<Asset>>(ServicesName, "RfidTags", rfidTags.Select(p => new QueryParam("rfidTags", p)).ToArray());
        }


        public async Task<Asset> GetByValleVikId(string id)
        {
            return await DoGet<Asset>(ServiceName, "ValleVik/" + id);
        }

        public async Task<List<Asset>> GetChangedAssetVTagsBySite(long siteId, DateTimeOffset lastChecked)
        {
            return await DoGet<List<Asset>>("AssetVTags", "Changed", new QueryParam("siteId", siteId), new QueryParam("lastChecked", lastChecked));
        }

        /// <summary>
        /// The literal "Assets" root is the same value ServicesName returns;
        /// GetCheckedOutByUsername below uses it the same way.
        /// </summary>
        public async Task<List<Asset>> GetChangedAssets(DateTimeOffset lastChecked)
        {
            return await DoGet<List<Asset>>("Assets", "Changed", new QueryParam("lastChecked", lastChecked));
        }

        public async Task<List<Asset>> GetCheckedOutByUsername(string username)
        {
            return await DoGet<List<Asset>>("Assets", "CheckedOut/" + username);
        }

        public async Task<List<Asset>> GetAssetVTagsBySite(long siteId)
        {
            return await DoGet<List<Asset>>("AssetVTags", "Site", new QueryParam("siteId", siteId));
        }

        /// <summary>
        /// Paging and ordering values pass straight through. GetAssetVTagsCount takes the same
        /// search string to report the total across pages.
        /// </summary>
        public async Task<List<Asset>> GetAssetVTagsPaged(string search, int page, int pageSize, string orderColumn, string orderDirection)
        {
            return await DoGet<List<Asset>>("AssetVTags", "Paged", new QueryParam("search", search), new QueryParam("page", page), new QueryParam("pageSize", pageSize)
                , new QueryParam("orderColumn", orderColumn), new QueryParam("orderDirection", orderDirection));
        }

        public async Task<int> GetAssetVTagsCount(string search)
        {
            return await DoGet<int>("AssetVTags", "Count", new QueryParam("search", search));
        }

        /// <summary>
        /// The asset array is posted as the request body, with the test flag as a query parameter.
        /// The server's reply comes back as a string array.
        /// </summary>
        public async Task<string[]> Import(Asset[] assets, bool test)
        {
            return await DoPost<string[]>(ServicesName, "Import", assets, new QueryParam("test", test));
        }

        /// <summary>
        /// The location ID is nullable; the status and checked-out-to values pass through as given.
        /// </summary>
        public async Task UpdateCheckin(long assetId, long? locationId, string checkinStatus, string checkedOutTo)
        {
            await DoPut(ServiceName, "Checkin", "", new QueryParam("assetId", assetId), new QueryParam("locationId", locationId), new QueryParam("checkinStatus", checkinStatus), new QueryParam("checkedOutTo", checkedOutTo));
        }

        public async Task UpdateLastObservedTime(long assetId)
        {
            await DoPut(ServiceName, "LastObservedTime", "", new QueryParam("assetId", assetId));
        }

        /// <summary>
        /// All three booleans are always sent. The location and reader IDs are nullable, and madeBy
        /// travels alongside them as a query parameter.
        /// </summary>
        public async Task UpdateLocation(long assetId, long? locationId, long? readerId, bool changePrimaryLocation, bool updateLastInventoried, bool updateLocationHistory, string madeBy)
        {
            await DoPut(ServiceName, "Location", "",
                new QueryParam("assetId", assetId),
                new QueryParam("locationId", locationId),
                new QueryParam("readerId", readerId),
                new QueryParam("changePrimaryLocation", changePrimaryLocation),
                new QueryParam("updateLastInventoried", updateLastInventoried),
                new QueryParam("updateLocationHistory", updateLocationHistory),
                new QueryParam("madeBy", madeBy)
            );
        }

        /// <summary>
        /// A null parentId becomes an empty string, so the parentId parameter is still sent with an
        /// empty value; parentId 42 sends "42". GetPagedUsableChildren applies the same conversion.
        /// </summary>
        public async Task<int> GetCountUsableChildren(long? parentId, string search)
        {
            return await DoGet<int>(ServicesName, "CountUsableChildren", new QueryParam("parentId", parentId.HasValue? parentId.Value.ToString():""), new QueryParam("search", search));
        }

        public async Task<List<Asset>> GetPagedUsableChildren(long? parentId, string search, int page, int pageSize, string orderColumn, string orderDirection)
        {
            return await DoGet<List<Asset>>(ServicesName, "PagedUsableChildren", new QueryParam("parentId", parentId.HasValue ? parentId.Value.ToString() : ""),
                new QueryParam("search", search), new QueryParam("page", page), new QueryParam("pageSize", pageSize), new QueryParam("orderColumn", orderColumn), new QueryParam("orderDirection", orderDirection));
        }

        /// <summary>
        /// Uses the singular "AssetValleVik" root, which is different from the plural root used
        /// elsewhere.
        /// </summary>
        public async Task<Asset> GetFirstValleVikMatch(string search)
        {
            return await DoGet<Asset>("AssetValleVik", "FirstValleVikMatch", new QueryParam("search", search));
        }

        /// <summary>
        /// Both IDs go in query parameters on the singular root with a null body. SetChildren
        /// instead sends its IDs in the body, and RemoveChildren repeats them as query parameters.
        /// </summary>
        public async Task AssociateChild(long assetId, long parentId)
        {
            await DoPut(ServiceName, "AssociateChild", null, new QueryParam("assetId", assetId), new QueryParam("parentId", parentId));
        }

        public async Task<List<Asset>> GetChildren(long assetId)
        {
            return await DoGet<List<Asset>>(ServicesName, $"Children/{assetId}");
        }

        /// <summary>
        /// The child IDs form the PUT body, and the parent ID goes out as the parentID query
        /// parameter.
        /// </summary>
        public async Task SetChildren(long[] assetIDs, long parentID)
        {
            await DoPut(ServicesName, "Children", assetIDs, new QueryParam("parentID", parentID));
        }

        /// <summary>
        /// Each ID becomes its own assetIDs parameter on a DELETE with a null body, so [5, 6] sends
        /// assetIDs=5 and assetIDs=6.
        /// </summary>
        public async Task RemoveChildren(long[] assetIDs)
        {
            var qp = assetIDs.Select(p => new QueryParam("assetIDs", p)).ToArray();
            await DoDelete(ServicesName, "Children", null, qp);
        }

        /// <summary>
        /// The count goes out as a query parameter on the "BatteryLevels" sub-route of the
        /// "AssetVTags" root.
        /// </summary>
        public async Task<List<ValleVikBattery>> GetBatteryLevels(int count)
        {
            return await DoGet<List<ValleVikBattery>>("AssetVTags", "BatteryLevels", new QueryParam("count", count));
        }

        /// <summary>
        /// The vallevikId goes into the path without encoding.
        /// </summary>
        public async Task<List<Asset>> NearestToFixed(string vallevikId)
        {
            return await DoGet<List<Asset>>("AssetVTags", $"NearestToFixed/{vallevikId}");
        }

        public async Task<List<Asset>> GetUnRegisteredVTags(string valleVikType)
        {
            return await DoGet<List<Asset>>(ServicesName, "Unregistered", new QueryParam("valleVikType", valleVikType));
        }

        /// <summary>
        /// The device ID is interpolated as the path segment after "ValleVikGPS/".
        /// </summary>
        public async Task<Asset> GetByValleVikGPSDeviceID(string deviceID)
        {
            return await DoGet<Asset>(ServiceName, $"ValleVikGPS/{deviceID}");
        }

        /// <summary>
        /// The non-generic DoGet is used here, so the result is returned as a string rather than
        /// deserialized into a type.
        /// </summary>
        public async Task<string> GetCurrentAssetNameSerial()
        {
            return await DoGet(ServiceName, "CurrentAssetNameSerial");
        }

        public async Task<List<Asset>> GetMovedAssetVTags(DateTimeOffset lastChecked)
        {
            return await DoGet<List<Asset>>("AssetVTags", "Moved", new QueryParam("lastChecked", lastChecked));
        }
    }
}
