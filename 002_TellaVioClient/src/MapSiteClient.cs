/*
 * Client for map sites that adds no requests of its own and only supplies the singular and plural
 * service names BaseClient asks for.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class MapSiteClient : BaseClient<MapSite>, IMapSiteRepository
    {
        public MapSiteClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "MapSite";
        protected override string ServicesName => "MapSites";
    }
}
