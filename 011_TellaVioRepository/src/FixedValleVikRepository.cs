/*
 * Manages fixed tag rows: writes go to the fixedvtag table and reads use the v_fixedvtag view,
 * while the column list, search columns and default ordering are handed to RepositoryBase through
 * overrides. Insert refuses a second row with the same tag id in a company. UpdateTagLastSeen,
 * UpdateBatteryLevel and InsertBatteryLevel stamp rows with a SQL current-time expression and
 * resolve the reader from either a gateway physical id or a reader id. The site queries match a
 * tag's vtagz against map area floor levels, and the renumbering pair finds the tags on one floor
 * level and moves them to another.
 */
namespace TellaVio.Repository
{
    using TellaVio.Entities;
    using TellaVio.Entities.Exceptions;
    using TellaVio.Entities.Libs;
    using TellaVio.Repository.Interfaces;
    using TellaVio.Repository.Libs.Extensions;
    using Dapper;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    public class FixedValleVikRepository : RepositoryBase<FixedValleVik>, IFixedValleVikRepository
    {
        public FixedValleVikRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<FixedValleVikRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
        }

        public override string[] SearchColumns => new string[] { "vtagid", "name", "locationname" };

        /// <summary>
        /// Writes target the fixedvtag table and reads the v_fixedvtag view, as the hand-written
        /// queries in this class also do.
        /// </summary>
        public override string TableName => "fixedvtag";

        public override string SelectTableName => "v_fixedvtag";

        public override string DefaultOrderColumn => "vtagid";

        public override string DefaultOrderDirection => "desc";

        /// <summary>
        /// Because lastmodifiedby is in this list, Insert and Update set LastModifiedBy before
        /// delegating, so the column receives the caller's madeBy value.
        /// </summary>
        public override string[] Columns => new string[] { "name", "vtagid", "vtagx", "vtagy", "vtagz", "vtagtype", "vtagpositiontype", "vtaglastseen", "batterylevel", "readerid", "locationid", "lastmodifiedby", "companyid" };
        /// <summary>
        /// Blanks the tag id, position and last-seen time on every fixed tag of the company. Name,
        /// reader, location and battery level are kept, so the rows remain but no longer match any
        /// tag-id lookup.
        /// </summary>
        public async Task ClearAllRtlsInformation(long companyId)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = $"update fixedvtag set vtagid=null,vtagx=null,vtagy=null,vtagz=null,vtaglastseen=null where companyid=@companyId";
                await conn.ExecuteAsync(sql, logger, new { companyId = companyId });
            }
        }
        /// <summary>
        /// Looks for an existing row with the same tag id in the company first; a duplicate throws
        /// TellaVioException with the tag id in its message.
        /// </summary>
        public async override Task<long> Insert(long companyId, FixedValleVik t, string madeBy)
        {
            t.LastModifiedBy = madeBy;
            if (await GetByValleVikID(companyId, t.ValleVikID) == null)
            {
                return await base.Insert(companyId, t, madeBy);
            }
            throw new TellaVioException(string.Format("TagID {0} is already associated with a Fixed ValleVik.", t.ValleVikID));
        }
        /// <summary>
        /// Returns the first view row for that company and tag id, or null. A null tagID compares
        /// as unknown in SQL, so it finds nothing.
        /// </summary>
        public async Task<FixedValleVik> GetByValleVikID(long companyId, string tagID)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select * from v_fixedvtag where vtagid=@tagID AND companyid=" + companyId);
                string sql = SqlFormatter.GetLimitX(sb.ToString(), 1);
                return (await conn.QueryFirstOrDefaultAsync<FixedValleVik>(sql, logger, new { tagID = tagID }));
            }
        }

        /// <summary>
        /// Asks GetPagedCustom with 1, 1, "id" and DESCDIR plus an extra exact vtagid condition,
        /// and returns the first item or null when the list is empty.
        /// </summary>
        public async Task<FixedValleVik> GetFirstValleVikMatch(long companyId, string search)
        {
            DynamicParameters parameters = new DynamicParameters();

            string where = " vtagid=@vtagid";
            parameters.Add("vtagid", search);

            List<FixedValleVik> fixedVTags = await GetPagedCustom(companyId, search, 1, 1, "id", DESCDIR, where, parameters);

            if (fixedVTags.Count > 0)
            {
                return fixedVTags[0];
            }

            return null;
        }

        /// <summary>
        /// A null companyId omits the WHERE clause and returns every company's rows; the ordering
        /// text comes from GetOrderString.
        /// </summary>
        public async Task<List<FixedValleVik>> GetAll(long? companyId)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT * FROM v_fixedvtag");
                if (companyId.HasValue)
                {
                    sb.Append(" WHERE companyid=@companyId");
                }
                sb.Append(GetOrderString());

                return (await conn.QueryAsync<FixedValleVik>(sb.ToString(), logger, new { companyId })).ToList();
            }
        }
        /// <summary>
        /// Keeps tags whose floor level exists in the given map site, plus tags with no vtagz. The
        /// left join produces one row per matching map area, so a level shared by several areas of
        /// the site returns the tag once for each area.
        /// </summary>
        public async Task<List<FixedValleVik>> GetBySite(long? companyId, long mapSiteId)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT v_fixedvtag.* FROM v_fixedvtag ")
                  .Append(" LEFT JOIN maparea on v_fixedvtag.vtagz=maparea.floorlevel WHERE (maparea.mapsiteid=" + mapSiteId + " OR v_fixedvtag.vtagz is null) ");
                if (companyId.HasValue)
                {
                    sb.Append("AND v_fixedvtag.companyid=").Append(companyId.Value);
                }
                sb.Append(GetOrderString());


                return (await conn.QueryAsync<FixedValleVik>(sb.ToString(), logger)).ToList();
            }
        }

        /// <summary>
        /// Uses the same site filter as GetBySite, narrowed to tags whose last-seen time, wrapped
        /// by GetColumnAtUtcTime, is after lastChecked. Tags with a null vtaglastseen never pass
        /// that comparison.
        /// </summary>
        public async Task<List<FixedValleVik>> GetChangedBySite(long? companyId, long mapSiteId, DateTimeOffset lastChecked)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT v_fixedvtag.* FROM v_fixedvtag ")
                  .Append(" LEFT JOIN maparea on v_fixedvtag.vtagz=maparea.floorlevel WHERE (maparea.mapsiteid=")
                    .Append(mapSiteId)
                    .Append(" OR v_fixedvtag.vtagz is null) AND ")
                    .Append(SqlFormatter.GetColumnAtUtcTime("v_fixedvtag.vtaglastseen"))
                    .Append(" > @lastChecked ");
                if (companyId.HasValue)
                {
                    sb.Append("AND v_fixedvtag.companyid=@companyId");
                }
                sb.Append(GetOrderString());

                return (await conn.QueryAsync<FixedValleVik>(sb.ToString(), logger, new { lastChecked = lastChecked, companyId }))
                    .ToList();
            }
        }

        /// <summary>
        /// Upserts the tag's row. It counts the existing rows for the tag and tm.CompanyID,
        /// resolves the reader id, then either inserts or updates type, reader and last-seen. A
        /// reader lookup that finds no row gives null, which is then stored as readerid.
        /// </summary>
        public async Task UpdateTagLastSeen(long companyId, TagMovement tm)
        {
            using (DbConnection conn = GetConnection())
            {
                // SQL text for the current time, inlined into whichever of the two statements
                // below runs.
                string nowsql = SqlFormatter.GetCurrentTime(false);

                int count = await conn.ExecuteScalarAsync<int>("SELECT count(id) FROM fixedvtag WHERE vtagid=@ValleVikID AND companyid=@CompanyID", logger, new { ValleVikID = tm.TagID, CompanyID = tm.CompanyID });
                // tm is the parameter object, so TagMovement must expose GatewayID, ReaderID and CompanyID.
                // The reader matches on either one.
                int? readerId = await conn.ExecuteScalarAsync<int?>("SELECT id FROM reader WHERE (physicalid=@GatewayID or id=@ReaderID) AND companyid=@CompanyID", logger, tm);

                // A new row takes the tag id as both name and vtagid, so tag "T7" creates a row
                // named "T7".
                if (count == 0)
                {
                    await conn.ExecuteAsync($"INSERT INTO fixedvtag (name,vtagid,vtagtype,readerid,vtaglastseen,companyid) VALUES (@ValleVikID,@ValleVikID,@ValleVikType,@ReaderID,{nowsql},@CompanyID)", logger, new { ValleVikID = tm.TagID, ValleVikType = tm.ValleVikType, ReaderID = readerId, CompanyID = tm.CompanyID });
                }
                else
                {
                    await conn.ExecuteAsync($"UPDATE fixedvtag SET vtagtype=@ValleVikType,readerid=@ReaderID,vtaglastseen={nowsql} WHERE vtagid=@ValleVikID AND companyid=@CompanyID", logger, new { ValleVikType = tm.ValleVikType, ReaderID = readerId, ValleVikID = tm.TagID, CompanyID = tm.CompanyID });
                }
            }
        }

        /// <summary>
        /// Changes only an existing row; when none matches the tag and sr.CompanyID, nothing is
        /// written and no error is raised. The reader subquery is scoped by the companyId argument
        /// and sets readerid to null when no reader matches. sr supplies ValleVikType, GatewayID,
        /// ReaderID, BatteryVolts, ValleVikID and CompanyID by name.
        /// </summary>
        public async Task UpdateBatteryLevel(long companyId, SensorReading sr)
        {
            using (DbConnection conn = GetConnection())
            {
                string nowsql = SqlFormatter.GetCurrentTime(false);
                string sql = $"UPDATE fixedvtag SET vtagtype=@ValleVikType," +
                    $"readerid=(select id from reader where (physicalid=@GatewayID or id=@ReaderID) and companyid={companyId}), " +
                    $"vtaglastseen={nowsql},batterylevel=@BatteryVolts WHERE vtagid=@ValleVikID AND companyid=@CompanyID";
                await conn.ExecuteAsync(sql, logger, sr);
            }
        }

        /// <summary>
        /// Inserts one row per reader in sr's company that matches the gateway physical id or the
        /// reader id. With no matching reader nothing is inserted, and when the two ids point to
        /// different readers, two rows are inserted. No duplicate-tag check is made here.
        /// </summary>
        public async Task InsertBatteryLevel(long companyId, SensorReading sr)
        {
            using (DbConnection conn = GetConnection())
            {
                string nowsql = SqlFormatter.GetCurrentTime(false);
                string sql = $"INSERT INTO fixedvtag (name,vtagid,vtagtype,vtaglastseen,batterylevel,readerid,companyid) " +
                    $"SELECT @ValleVikID,@ValleVikID,@ValleVikType,{nowsql},@BatteryVolts,id,@CompanyID " +
                    $"from reader where (physicalid=@GatewayID or id=@ReaderID) AND companyid=@CompanyID";
                await conn.ExecuteAsync(sql, logger, sr);
            }
        }

        /// <summary>
        /// Stamps LastModifiedBy before the base update so the lastmodifiedby column receives
        /// madeBy.
        /// </summary>
        public async override Task Update(long? companyId, FixedValleVik t, string madeBy)
        {
            t.LastModifiedBy = madeBy;
            await base.Update(companyId, t, madeBy);
        }
        /// <summary>
        /// Returns the company's tags on floor level oldNumber whose reader belongs to mapSiteID. A
        /// tag with no reader leaves reader.mapsiteid null after the left join, so it is never
        /// returned.
        /// </summary>
        public async Task<List<FixedValleVik>> getRenumberableFixedTags(long company, long mapSiteID, int oldNumber)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select v_fixedvtag.* from v_fixedvtag ");
                sb.Append("LEFT JOIN reader on v_fixedvtag.readerid=reader.id ");
                sb.Append("WHERE reader.mapsiteid=@mapSiteID ");
                sb.Append("AND v_fixedvtag.vtagz=@floorLevel ");
                sb.Append("AND v_fixedvtag.companyid=" + company);
                return (await conn.QueryAsync<FixedValleVik>(sb.ToString(), logger, new { mapSiteID, floorLevel = oldNumber })).ToList();
            }
        }

        /// <summary>
        /// Sets the floor level to newNumber on every company row sharing t's tag id. Only
        /// t.ValleVikID is read from t, so a null tag id updates nothing.
        /// </summary>
        public async Task UpdateFloorLevel(long company, FixedValleVik t, int newNumber)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("UPDATE fixedvtag ");
                sb.Append("SET vtagz=" + newNumber + " ");
                sb.Append("WHERE vtagid=@ValleVikID ");
                sb.Append("AND companyid=" + company);
                await conn.ExecuteAsync(sb.ToString(), logger, new { ValleVikID = t.ValleVikID });
            }
        }
    }
}
