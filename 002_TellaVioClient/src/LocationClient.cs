/*
 * Client for location records. Each method packs its arguments into QueryParam entries or a route
 * segment. It hands them, with a service name and a route segment, to the inherited DoGet or
 * DoPost and returns what those yield. List and import calls pass the plural ServicesName, and
 * single-location lookups pass the singular ServiceName.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class LocationClient : BaseClient<Location>, ILocationRepository
    {
        public LocationClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "Location";
        protected override string ServicesName => "Locations";

        /// <summary>
        /// All three filters are handed to QueryParam as given, so a null daysSinceInventory or a
        /// null site or search is not dropped here. How such a value reaches the service is left to
        /// QueryParam.
        /// </summary>
        public async Task<List<Location>> GetByInventory(int? daysSinceInventory, string site, string search)
        {
            var queryParams = new[]
            {
                new QueryParam("daysSinceInventory", daysSinceInventory),
                new QueryParam("site", site),
                new QueryParam("search", search)
            };

            return await DoGet<List<Location>>(ServicesName, "Inventory", queryParams);
        }

        public async Task<Location> GetByName(string name)
        {
            var queryParams = new[]
            {
                new QueryParam("name", name)
            };

            return await DoGet<Location>(ServiceName, "Name", queryParams);
        }

        public async Task<Location> GetByRfidTag(string rfidTag)
        {
            // The tag goes into the route segment rather than a query parameter; for example, tag
            // ABC gives RfidTag/ABC.
            return await DoGet<Location>(ServiceName, $"RfidTag/{rfidTag}", new QueryParam[] { });
        }

        public async Task<List<string>> GetSites()
        {
            return await DoGet<List<string>>(ServicesName, "Sites", new QueryParam[] { });
        }

        /// <summary>
        /// The entities travel in the POST body and only the test flag goes as a query parameter.
        /// The service's answer comes back as a string array.
        /// </summary>
        public async Task<string[]> Import(Location[] entities, bool test)
        {
            var queryParams = new[]
            {
                new QueryParam("test", test)
            };

            return await DoPost<string[]>(ServicesName, "Import", entities, queryParams);
        }
    }
}
