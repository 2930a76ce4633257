/*
 * Client for map areas that adds a per-site list and an image fetch to the inherited calls. Each
 * puts its id in the route segment and sends no query parameters.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class MapAreaClient : BaseClient<MapArea>, IMapAreaRepository
    {
        public MapAreaClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "MapArea";
        protected override string ServicesName => "MapAreas";

        public async Task<List<MapArea>> GetBySite(long siteId)
        {
            return await DoGet<List<MapArea>>(ServicesName, $"Site/{siteId}", new QueryParam[] { });
        }

        /// <summary>
        /// Uses the singular ServiceName and reads the image back as a string; for example, id 7
        /// requests Image/7.
        /// </summary>
        public async Task<string> GetImage(long mapAreaID)
        {
            return await DoGet<string>(ServiceName, $"Image/{mapAreaID}", new QueryParam[] { });
        }
    }
}
