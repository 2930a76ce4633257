/*
 * Gives access to locations in the "Location" table, sorted by name ascending. It builds an
 * optional filter for locations due for inventory, does case-insensitive lookups by name and by
 * RFID tag, and lists the distinct site names. The inventory filter is handed to the base
 * GetAllCustom. The other methods run raw SQL under the Mutex.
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

namespace TellaVio.HandheldRepository.Services
{
    public class LocationRepository : RepositoryBase<Location>, ILocationRepository
	{
        public LocationRepository(ISQLite connection,ISqlFormatter sqlFormatter ):base(connection,sqlFormatter)
		{
		}
        public override string[] SearchColumns => new[] { "name", "site", "building", "floor", "room", "description", "rfidtag" };
        public override string TableName => "Location";
        public override string DefaultOrderColumn => "name";
        public override string DefaultOrderDirection => "asc";
        public override string[] Columns => new[] { "name", "site", "building", "floor", "room", "description", "rfidtag", "lastmodifiedby", "lastinventoried" };

        /// <summary>
        /// Builds a WHERE fragment and a parameter list in the same order, then passes both with
        /// the search text to GetAllCustom, sorted by name ascending. If both filters are absent,
        /// an empty fragment and an empty list are passed.
        /// </summary>
        public async Task<List<Location>> GetByInventory(int? daysSinceInventory,string site,string search)
        {
            try
            {

                var parms = new List<object>();
                var baseQuery = new StringBuilder();                
                // A null, empty or whitespace-only site skips the site filter.
                if ( !string.IsNullOrWhiteSpace(site))
                {
                    baseQuery.Append(" site=? ");
                    parms.Add(site);
                }
                if (daysSinceInventory!=null)
                {
                    // With daysSinceInventory = 30, the cutoff is now minus 30 days. A location is
                    // included if it was never inventoried or was last inventoried before the
                    // cutoff. A value of 0 sets the cutoff to the current time.
                    var compareDate = DateTimeOffset.Now.AddDays(-1 * daysSinceInventory.Value);
                    // " AND " is added only after a site clause, so the fragment stays valid
                    // whether one or both filters are present.
                    if (baseQuery.Length > 0)
                    {
                        baseQuery.Append(" AND ");
                    }
                    baseQuery.Append(" (lastinventoried is null OR lastinventoried < ?) ");
                    parms.Add(compareDate);
                }              
                return await GetAllCustom(search, DefaultOrderColumn, DefaultOrderDirection, parms, baseQuery.ToString());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<Location> GetByName(string name)
        {
            // Lowercases both the name column and the argument, so names that differ only in
            // letter case match. It returns the first match, or null.
            var sql = $"select * from location where {sqlFormatter.GetLowerCase("name")}=?";
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var list = await iSqlLite.GetConnection("GetByName").QueryAsync<Location>(sql, name?.ToLower()).ConfigureAwait(false);
                return list.FirstOrDefault();
            }
        }

        public async Task<Location> GetByRfidTag(string rfid)
        {
            // Uses the same case-insensitive comparison for RFID tags as GetByName.
            var sql = $"select * from location where {sqlFormatter.GetLowerCase("rfidtag")}=?";
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var list = await iSqlLite.GetConnection("GetByRfidTag").QueryAsync<Location>(sql, rfid?.ToLower()).ConfigureAwait(false);
                return list.FirstOrDefault();
            }
        }

        public async Task<List<string>> GetSites()
        {
            // Opens the database through the base class before taking the lock.
            await OpenDatabase("GetSites");
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // Loads every location and keeps each non-blank Site value once, in the order
                // first seen. The duplicate check uses ordinal string equality, so "North" and
                // "north" are both kept.
                var list = await iSqlLite.GetConnection("GetSites").QueryAsync<Location>("select * from location").ConfigureAwait(false);
                var sites = new List<string>();
                foreach(var l in list)
                {
                    if (!string.IsNullOrWhiteSpace(l.Site) && !sites.Contains(l.Site))
                    {
                        sites.Add(l.Site);
                    }
                }
                return sites;
            }
        }
    }
}
