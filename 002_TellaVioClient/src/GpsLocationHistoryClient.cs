/*
 * Wraps the GPS location history endpoints for assets: listing and counting an asset's history,
 * inserting a coordinate fix, a filtered report split into a count call and an items call, and a
 * purge of old rows. Per-asset and report calls go to the plural resource name, and insertion goes
 * to the singular one. Every call routes through the inherited BaseClient helpers, and inputs
 * reach the service either as path segments or as query parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class GpsLocationHistoryClient : BaseClient<GpsLocationHistory>, IGpsLocationHistoryRepository
    {
        public GpsLocationHistoryClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName
        {
            get { return "GpsLocationHistory"; }
        }

        protected override string ServicesName
        {
            get { return "GpsLocationHistories"; }
        }

        public async Task<List<GpsLocationHistory>> GetByAsset(long assetId)
        {
            // The asset ID becomes a path segment, so 15 gives Asset/15, and GetCountByAsset uses
            // AssetCount/15 for the same asset.
            return await DoGet<List<GpsLocationHistory>>(ServicesName, "Asset/" + assetId);
        }

        public async Task<int> GetCountByAsset(long assetId)
        {
            return await DoGet<int>(ServicesName, "AssetCount/" + assetId);
        }

        public async Task Insert(long assetId, double latitude, double longitude)
        {
            // Latitude and longitude go as query parameters beside the asset ID, with a null body.
            await DoPost(ServiceName, "Id", null,
                new QueryParam("assetId", assetId),
                new QueryParam("latitude", latitude),
                new QueryParam("longitude", longitude));
        }

        public async Task<int> GetReportCount(bool groupByAsset, string name, string location,
                                              string assetType, string department, string disposalStatus,
                                              string checkinStatus, bool? missing)
        {
            // missing is a bool? passed on as given, so a null reaches QueryParam, while
            // groupByAsset is a plain bool and has a value on every call.
            return await DoGet<int>(ServicesName, "ReportCount",
                                    new QueryParam("groupByAsset", groupByAsset),
                                    new QueryParam("name", name),
                                    new QueryParam("location", location),
                                    new QueryParam("assetType", assetType),
                                    new QueryParam("department", department),
                                    new QueryParam("disposalStatus", disposalStatus),
                                    new QueryParam("checkinStatus", checkinStatus),
                                    new QueryParam("missing", missing));
        }

        public async Task<List<GpsLocationHistory>> GetReportItems(bool groupByAsset, string name, string location,
                                                                   string assetType, string department, string disposalStatus,
                                                                   string checkinStatus, bool? missing)
        {
            // Takes the eight filters in the same order as GetReportCount and differs only in the
            // Report sub-path and the list result type.
            return await DoGet<List<GpsLocationHistory>>(ServicesName, "Report",
                                                         new QueryParam("groupByAsset", groupByAsset),
                                                         new QueryParam("name", name),
                                                         new QueryParam("location", location),
                                                         new QueryParam("assetType", assetType),
                                                         new QueryParam("department", department),
                                                         new QueryParam("disposalStatus", disposalStatus),
                                                         new QueryParam("checkinStatus", checkinStatus),
                                                         new QueryParam("missing", missing));
        }

        public async Task DeleteOld()
        {
            // Targets the Old sub-path under the plural name, as the employee location history and
            // event clients do.
            await DoDelete(ServicesName, "Old");
        }
    }
}
