/*
 * Typed client for sensor reading endpoints, built on the shared base client, which receives the
 * service options and auth token. Each method maps to one route: collection queries go under the
 * plural service name, and the latest reading for an asset goes under the singular one. This class
 * only builds route segments and query parameters, while the base class's DoGet and DoDelete send
 * each request and deserialize the response into the requested type.
 */
using TellaVio.Client.Libs;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class SensorReadingClient : BaseClient<SensorReading>, ISensorReadingRepository
    {
        public SensorReadingClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        /// <summary>
        /// Singular route root, read only by GetLastByAssetId in this class.
        /// </summary>
        protected override string ServiceName => "SensorReading";

        protected override string ServicesName => "SensorReadings";

        public async Task DeleteOld()
        {
            await DoDelete(ServicesName, "Old");
        }

        public async Task<List<SensorReading>> GetByValleVikId(string vallevikId)
        {
            // The id becomes a path segment under the plural root, so id A7 gives the segment
            // ValleVik/A7.
            return await DoGet<List<SensorReading>>(ServicesName, $"ValleVik/{vallevikId}");
        }

        public async Task<int> GetHistoryCountCounts(string vtagpositiontype, int days)
        {
            // days is turned into a string before it becomes a query parameter, and the service
            // answers with a single integer.
            return await DoGet<int>(ServicesName, "HistoryCountCounts", new QueryParam("vtagpositiontype", vtagpositiontype), new QueryParam("days", days.ToString()));
        }

        public async Task<List<ValleVikCount>> GetHistoryCounts(string vtagpositiontype, int days)
        {
            return await DoGet<List<ValleVikCount>>(ServicesName, "HistoryCounts", new QueryParam("vtagpositiontype", vtagpositiontype), new QueryParam("days", days.ToString()));
        }

        public async Task<SensorReading> GetLastByAssetId(long assetId)
        {
            return await DoGet<SensorReading>(ServiceName, $"Last/{assetId}");
        }

        public async Task<List<SensorReading>> GetWithinHoursById(int hours, string valleVikId)
        {
            // hours is passed as an int here, unlike days elsewhere, and goes out as a query
            // parameter together with the id.
            return await DoGet<List<SensorReading>>(ServicesName, "WithinHours", new QueryParam("hours", hours), new QueryParam("valleVikId", valleVikId));
        }
    }
}
