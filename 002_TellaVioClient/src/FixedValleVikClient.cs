/*
 * Queries FixedValleVik records by site, by change since a timestamp, by exact ValleVik ID or by
 * first search match, and clears RTLS information through a collection-level delete. Site and
 * change queries go to the plural resource name FixedVTags with query parameters, and
 * single-record lookups go to the singular name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class FixedValleVikClient : BaseClient<FixedValleVik>, IFixedValleVikRepository
    {
        public FixedValleVikClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName
        {
            get { return "FixedValleVik"; }
        }

        protected override string ServicesName
        {
            get { return "FixedVTags"; }
        }

        public async Task ClearAllRtlsInformation()
        {
            // An empty sub-path targets the plural resource itself rather than one record.
            await DoDelete(ServicesName, "");
        }

        public async Task<List<FixedValleVik>> GetBySite(long siteId)
        {
            return await DoGet<List<FixedValleVik>>(ServicesName, "Site", new QueryParam("siteId", siteId));
        }

        public async Task<List<FixedValleVik>> GetChangedBySite(long siteId, DateTimeOffset lastChecked)
        {
            // siteId and lastChecked both go as query parameters, so the path stays Changed for
            // every site.
            return await DoGet<List<FixedValleVik>>(ServicesName, "Changed", new QueryParam("siteId", siteId),
                                                                         new QueryParam("lastChecked", lastChecked));
        }

        public async Task<FixedValleVik> GetByValleVikID(string valleVikId)
        {
            // The ID is formatted into the path, so V-7 gives ValleVikID/V-7.
            return await DoGet<FixedValleVik>(ServiceName, string.Format("ValleVikID/{0}", valleVikId));
        }

        public async Task<FixedValleVik> GetFirstValleVikMatch(string search)
        {
            return await DoGet<FixedValleVik>(ServiceName, "FirstValleVikMatch", new QueryParam("search", search));
        }
    }
}
