/*
 * Client for location history records, built on the inherited DoGet, DoPost, DoPut and DoDelete
 * calls. Report queries, asset lookups and bulk deletion use the plural ServicesName. Insert and
 * UpdateTimeLeft address the singular ServiceName with only query parameters and a null body.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class LocationHistoryClient : BaseClient<LocationHistory>, ILocationHistoryRepository
    {
        public LocationHistoryClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "LocationHistory";
        protected override string ServicesName => "LocationHistories";

        /// <summary>
        /// The asset id sits in the route and no query parameters are sent; for example, 42 gives
        /// Asset/42.
        /// </summary>
        public async Task<List<LocationHistory>> GetByAsset(long assetId)
        {
            return await DoGet<List<LocationHistory>>(ServicesName, $"Asset/{assetId}", new QueryParam[] { });
        }

        /// <summary>
        /// Takes the same eight filters as GetReportItems and builds the same parameter list. A
        /// filter added to only one of the two would make this count disagree with the items
        /// GetReportItems returns.
        /// </summary>
        public async Task<int> GetReportCount(bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            var queryParams = new[]
            {
                new QueryParam("groupByAsset", groupByAsset),
                new QueryParam("name", name),
                new QueryParam("location", location),
                new QueryParam("assetType", assetType),
                new QueryParam("department", department),
                new QueryParam("disposalStatus", disposalStatus),
                new QueryParam("checkinStatus", checkinStatus),
                new QueryParam("missing", missing),
            };
            return await DoGet<int>(ServicesName, "ReportCount", queryParams);
        }

        /// <summary>
        /// Sends the same eight filters as GetReportCount, but to the Report route, and returns the
        /// matching records instead of their number.
        /// </summary>
        public async Task<List<LocationHistory>> GetReportItems(bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            var queryParams = new[]
                        {
                new QueryParam("groupByAsset", groupByAsset),
                new QueryParam("name", name),
                new QueryParam("location", location),
                new QueryParam("assetType", assetType),
                new QueryParam("department", department),
                new QueryParam("disposalStatus", disposalStatus),
                new QueryParam("checkinStatus", checkinStatus),
                new QueryParam("missing", missing),
            };
            return await DoGet<List<LocationHistory>>(ServicesName, "Report", queryParams);
        }

        /// <summary>
        /// Sends no body; the asset and location ids go as query parameters to the Id route, and no
        /// result is read back.
        /// </summary>
        public async Task Insert(long assetId, long locationId)
        {
            var queryParams = new[]
            {
                new QueryParam("assetId", assetId),
                new QueryParam("locationId", locationId),
            };
            await DoPost(ServiceName, "Id", null, queryParams);
        }

        /// <summary>
        /// Takes the same two ids as Insert but sends them as a PUT to TimeLeft, returning the
        /// integer the service answers with.
        /// </summary>
        public async Task<int> UpdateTimeLeft(long assetId, long locationId)
        {
            var queryParams = new[]
            {
                new QueryParam("assetId", assetId),
                new QueryParam("locationId", locationId),
            };
            return await DoPut<int>(ServiceName, "TimeLeft", null, queryParams);
        }

        public async Task DeleteOld()
        {
            // No age or filter is sent, so which records count as old is decided by the service.
            await DoDelete(ServicesName, "Old", null, new QueryParam[] { });
        }
    }
}
