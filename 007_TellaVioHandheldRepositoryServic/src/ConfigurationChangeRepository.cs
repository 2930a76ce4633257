/*
 * Keeps a change log in the configurationchange table. Insert records which table and record
 * changed, the event and who made it. GetAfter returns later entries made by anyone except a given
 * author, GetMostRecent returns the entry with the highest id, and DeleteOld removes entries more
 * than 48 hours old. Each method takes the base-class Mutex around its connection call, so it
 * never overlaps other calls that hold the same lock.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System;

namespace TellaVio.HandheldRepository.Services
{
	public class ConfigurationChangeRepository : Repository, IConfigurationChangeRepository
	{
        public ConfigurationChangeRepository(ISQLite connection,ISqlFormatter sqlFormatter):base(connection,sqlFormatter)
		{
		}

        public async Task DeleteOld()
        {
            // The cutoff is the current time minus 48 hours. Called at 12:00, it removes rows
            // created before 12:00 two days earlier. The cutoff is bound as a parameter, not put
            // into the SQL text.
            var fortyEightAgo = DateTimeOffset.Now.AddHours(-48);
            var format = $"DELETE FROM configurationchange WHERE created<?";
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                await iSqlLite.GetConnection("DeleteOld").ExecuteAsync(format, fortyEightAgo).ConfigureAwait(false);
            }
        }

        public async Task<List<ConfigurationChange>> GetAfter(long id,string notMadeBy)
        {
            // The id is a long, so interpolating it yields a plain number. The "or madeby is null"
            // branch is needed because "madeby <> ?" is never true for a NULL madeby in SQL, and
            // those rows would otherwise be dropped. Rows come back in ascending id order.
            var format = $"select * from configurationchange where id>{id} and (madeby <> ? or madeby is null) order by id asc";
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var x = iSqlLite.GetConnection("GetAfter");
                return await iSqlLite.GetConnection("GetAfter").QueryAsync<ConfigurationChange>(format, notMadeBy).ConfigureAwait(false);
            }
        }

        public async Task<ConfigurationChange> GetMostRecent()
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var format = $"select * from configurationchange order by id desc";
                var list = await iSqlLite.GetConnection("GetMostRecent").QueryAsync<ConfigurationChange>(format).ConfigureAwait(false);
                // Reads the whole table in descending id order and keeps only the first row. It
                // returns null when the table is empty.
                return list.FirstOrDefault();
            }
        }
        

        public async Task Insert(string tablename, long recordId, string changeEvent, string madeBy = null)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // A null author is stored as "db_default", so rows added through this method
                // always have a madeby value.
                if (madeBy == null)
                {
                    madeBy = "db_default";
                }
                var format = $"insert into configurationchange (modifiedtable,changeevent,recordid, madeby) values (?,?,?,?)";
                // The argument order must match the column list: tablename goes to modifiedtable,
                // then changeEvent, then recordId, then madeBy.
                await iSqlLite.GetConnection("Insert").ExecuteAsync(format, tablename,changeEvent,recordId,madeBy).ConfigureAwait(false);
            }
        }
    }
}
