/*
 * Typed client for sensor statistic endpoints, laid out like the sensor reading client on the same
 * base class. Deleting old entries and listing by ValleVik id use the plural route root, and
 * fetching the latest statistic for an asset uses the singular one. The base class sends each
 * request and deserializes its response into the requested type.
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
    public class SensorStatClient : BaseClient<SensorStat>, ISensorStatRepository
    {
        public SensorStatClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "SensorStat";

        protected override string ServicesName => "SensorStats";

        public async Task DeleteOld()
        {
            await DoDelete(ServicesName, "Old");
        }

        public async Task<List<SensorStat>> GetByValleVikId(string vallevikId)
        {
            return await DoGet<List<SensorStat>>(ServicesName, $"ValleVik/{vallevikId}");
        }

        public async Task<int> GetHistoryCountCounts(string vtagpositiontype, int days)
        {
            return 0;
        }

        public async Task<SensorStat> GetLastByAssetId(long assetId)
        {
            // Asset id goes in the path under the singular root, e.g. asset 5 gives Last/5.
            return await DoGet<SensorStat>(ServiceName, $"Last/{assetId}");
        }
    }
}
