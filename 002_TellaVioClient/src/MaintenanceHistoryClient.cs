/*
 * Client for maintenance history records that adds one lookup. It lists an asset's history by
 * putting the asset id in the route, under the plural ServicesName, and calling the inherited
 * DoGet with no query parameters.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class MaintenanceHistoryClient : BaseClient<MaintenanceHistory>, IMaintenanceHistoryRepository
    {
        public MaintenanceHistoryClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "MaintenanceHistory";
        protected override string ServicesName => "MaintenanceHistories";

        public async Task<List<MaintenanceHistory>> GetByAsset(long assetId)
        {
            return await DoGet<List<MaintenanceHistory>>(ServicesName, $"Asset/{assetId}", new QueryParam[] { });
        }
    }
}
