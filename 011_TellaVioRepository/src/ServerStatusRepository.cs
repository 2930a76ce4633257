/*
 * Tracks which servers have reported in, keyed by name and server type and optionally by company.
 * UpdateLastSeen is the write path: it looks up the existing row through GetByNameServerType, then
 * either inserts a new row or updates version and lastseen. Readers can list every entry or only
 * those seen in the last five minutes, and DeleteOld removes entries not seen for a week. Unlike
 * the sensor repositories, it derives from Repository and keeps its own logger, which is passed to
 * every query.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class ServerStatusRepository : Repository, Interfaces.IServerStatusRepository
    {
        private readonly ILogger<ServerStatusRepository> logger;

        public ServerStatusRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<ServerStatusRepository> logger) : base(dbOptions, sqlFormatter)
        {
            this.logger = logger;
        }

        

        /// <summary>
        /// With a company, returns that company's rows plus rows whose companyid is null; without
        /// one, returns every row. Either way, the most recently seen come first.
        /// </summary>
        public async Task<List<ServerStatus>> GetAll(long? companyID)
        {
            StringBuilder cl = new StringBuilder();
            cl.Append("SELECT * FROM serverstatus ");

            if (companyID != null)
            {
                cl.Append(" WHERE companyid=").Append(companyID.Value).Append(" OR companyid is null");
            }
            cl.Append( " order by lastseen desc");
            using (var conn = GetConnection())
            {
                var entries = await conn.QueryAsync<ServerStatus>(cl.ToString(), logger);
                return entries.ToList();
            }
        }

        public async Task<List<ServerStatus>> GetActiveServers(long? companyID)
        {
            StringBuilder cl = new StringBuilder();
            // A server counts as active when its lastseen, converted to UTC, is later than five
            // minutes before now. For example, a server last seen at 12:00 drops out after 12:05.
            cl.Append("SELECT * FROM serverstatus WHERE ")
                .Append(SqlFormatter.GetColumnAtUtcTime("lastseen"))
            .Append(" > ")
            .Append(SqlFormatter.GetAddedMinutesFromNow(-5, true));
            if (companyID != null)
            {
                // The parentheses keep the OR inside the company condition. Without them, rows
                // with a null companyid would match regardless of lastseen.
                cl.Append(" AND (companyid=").Append(companyID.Value).Append(" OR companyid is null)");
            }
            cl.Append( " ORDER BY name desc");
            using (var conn = GetConnection())
            {

                var entries = await conn.QueryAsync<ServerStatus>(cl.ToString(), logger);
                return entries.ToList();
            }

        }

        /// <summary>
        /// Returns the first matching row, or null when there is none. Without a company, a name
        /// used by several companies matches whichever row the database returns first.
        /// </summary>
        public async Task<ServerStatus> GetByName(long? companyID, string name)
        {
            StringBuilder cl = new StringBuilder();
            cl.Append("SELECT * FROM serverstatus WHERE name=@name ");
            if (companyID != null)
            {
                cl.Append(" AND companyid=").Append(companyID.Value);
            }
            using (var conn = GetConnection())
            {
                var entry = await conn.QueryFirstOrDefaultAsync<ServerStatus>(cl.ToString(), logger, new { name = name });
                return entry;
            }
        }
        public async Task<ServerStatus> GetByNameServerType(long? companyID, string serverType, string name)
        {
            StringBuilder cl = new StringBuilder();
            cl.Append("SELECT * FROM serverstatus WHERE name=@name and serverType=@serverType ");
            if (companyID != null)
            {
                cl.Append(" AND companyid=").Append(companyID.Value);
            }
            using (var conn = GetConnection())
            {
                var entry = await conn.QueryFirstOrDefaultAsync<ServerStatus>(cl.ToString(), logger, new { name = name, serverType = serverType });
                return entry;
            }
        }

        public async Task UpdateLastSeen(long? companyID,string servername, string version, string serverType)
        {

            // The lookup applies the same company rule as the update below. With a null company,
            // it matches a row from any company, so the update path is taken.
            var existing = await GetByNameServerType(companyID, serverType, servername);

            string cl = null;
            if (existing == null)
            {
                // A null companyID is bound as a parameter, so the new row stores NULL in that
                // column.
                cl = "INSERT INTO serverstatus (name, version, companyID, serverType) VALUES (@name, @version, @companyID, @serverType)";
            }
            else
            {
                // Only the version and lastseen columns change, and lastseen is written through
                // the formatter's current-time SQL text rather than a bound value.
                cl = $"UPDATE serverstatus SET version=@version, lastseen={SqlFormatter.GetCurrentTime()} WHERE name=@name and serverType=@serverType";
                // With no company, this update touches every row that has this name and server
                // type, across all companies.
                if (companyID != null)
                {
                    cl += " AND companyid=@companyID";
                }
                
            }

            using (var conn = GetConnection())
            {

                await conn.ExecuteAsync(cl, logger, new { name = servername, version = version, companyID = companyID, serverType = serverType });
            }
        }

        /// <summary>
        /// Removes entries whose lastseen is more than seven days before now. The window is fixed
        /// here rather than read from application settings.
        /// </summary>
        public async Task DeleteOld()
        {
            DateTimeOffset cutoff = DateTimeOffset.Now.AddDays(-7);
            using (var conn = GetConnection())
            {

                string sql = $"DELETE FROM serverstatus WHERE lastseen < @cutoff";
                await conn.ExecuteAsync(sql, logger, new { cutoff = cutoff });
            }
        }
    }
}
