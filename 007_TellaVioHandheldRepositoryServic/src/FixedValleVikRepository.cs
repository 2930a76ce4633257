/*
 * Gives access to fixed tag records. Writes go to "FixedVTag" and reads go to "fixedvtag". Besides
 * the base repository setup, it can wipe every tag's positioning fields and list tags for a map
 * site. It can also list tags seen since a given time, find a tag by its id, and return the first
 * match of a paged search. SQL is built by hand and run through the shared connection while
 * holding the Mutex.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace TellaVio.HandheldRepository.Services
{
    public class FixedValleVikRepository : RepositoryBase<FixedValleVik>, IFixedValleVikRepository
	{
		public FixedValleVikRepository(ISQLite connection,ISqlFormatter sqlFormatter ):base(connection,sqlFormatter)
		{
		}

        public override string[] SearchColumns => new[] { "vtagid", "name", "locationname" };
        public override string TableName => "FixedVTag";
        public override string SelectTableName => "fixedvtag";
        public override string DefaultOrderColumn => "vtagid";
        public override string DefaultOrderDirection => "desc";
        public override string[] Columns => new[]
        {
            "name","vtagid", "vtagx", "vtagy", "vtagz","vtagtype","vtagpositiontype","vtaglastseen","batterylevel","readerid","locationid","lastmodifiedby"
        };

        public async Task ClearAllRtlsInformation()
        {
            // Affects every row, because there is no WHERE clause. Only the tag id, coordinates
            // and last-seen time are nulled. Name, tag type, position type, battery level, reader,
            // location and lastmodifiedby keep their values.
            var sql = "update fixedvtag set vtagid=null,vtagx=null,vtagy=null,vtagz=null,vtaglastseen=null";
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                await iSqlLite.GetConnection("ClearAllRtlsInformation").ExecuteAsync(sql).ConfigureAwait(false);
            }
        }

        public async Task<List<FixedValleVik>> GetBySite(long mapSiteId)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                StringBuilder sb = new StringBuilder();       
                // The LEFT JOIN keeps tags that have no reader. Their reader.mapsiteid is NULL, so
                // "OR fixedvtag.readerid is null" is what brings them into every site's list.
                // mapSiteId is a long and is appended as a number. GetOrderString supplies the
                // base-class ordering clause.
                sb.Append("SELECT fixedvtag.* FROM fixedvtag ")
                    .Append(" LEFT JOIN reader on fixedvtag.readerid=reader.id WHERE (reader.mapsiteid=").Append(mapSiteId).Append(" OR fixedvtag.readerid is null)")
                    .Append(GetOrderString());
                return await iSqlLite.GetConnection("GetBySite").QueryAsync<FixedValleVik>(sb.ToString()).ConfigureAwait(false);
            }
        }

        public async Task<FixedValleVik> GetByValleVikID(string tagID)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {                
                StringBuilder sb = new StringBuilder("select * from fixedvtag where vtagid=?");
                // Compares vtagid with the exact argument, with no lowercasing. It returns the
                // first matching row, or null when none match.
                var list = await iSqlLite.GetConnection("GetByValleVikID").QueryAsync<FixedValleVik>(sb.ToString(), tagID).ConfigureAwait(false);
                return list.FirstOrDefault();
            }
        }

        public async Task<List<FixedValleVik>> GetChangedBySite(long mapSiteId, DateTimeOffset lastChecked)
        {
            
            // The query is built before taking the lock, and only running it needs the Mutex. Site
            // scoping works as in GetBySite. "vtaglastseen > ?" is strict, so a tag last seen
            // exactly at lastChecked is left out. Rows with a NULL vtaglastseen, such as those
            // wiped by ClearAllRtlsInformation, never match.
            StringBuilder sb = new StringBuilder();            
            sb.Append("SELECT fixedvtag.* FROM fixedvtag ")
                .Append(" LEFT JOIN reader on fixedvtag.readerid=reader.id WHERE (reader.mapsiteid=").Append(mapSiteId).Append(" OR fixedvtag.readerid is null) AND ")
                .Append("fixedvtag.vtaglastseen > ? ")
                .Append(GetOrderString());
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                return await iSqlLite.GetConnection("GetChangedBySite").QueryAsync<FixedValleVik>(sb.ToString(), lastChecked).ConfigureAwait(false);
            }
        }

        public async Task<FixedValleVik> GetFirstValleVikMatch(string search)
        {

            var parms = new List<object>();
            var baseQuery = " vtagid=?";
            parms.Add(search);
            // Asks the base GetPagedCustom for a one-row page ordered by id descending. It passes
            // search as the search text and also binds it to the "vtagid=?" filter through parms,
            // so the filter and its parameter stay in step.
            var result = await GetPagedCustom(search, 1, 1, "id", DESCDIR, parms, baseQuery);
            // An empty page gives null rather than an exception.
            if (result.Count > 0 ) return result[0];
            return null;
            
        }
    }
}
