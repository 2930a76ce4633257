/*
 * Stores and queries tag sensor readings, and trims old rows according to application settings.
 * The column, table and ordering overrides feed the shared repository base, whose SelectSection
 * starts each read query here; the methods then append filters, ordering and limits as SQL text.
 * Tag identifiers and position types go in as bound parameters, while the optional company id is
 * appended as a number literal. Each method opens its own connection, runs one statement and
 * disposes the connection before returning.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class SensorReadingRepository : RepositoryBase<SensorReading>, ISensorReadingRepository
    {
        public override string[] SearchColumns => new string[] { "vtagid" };
        public override string TableName => "sensorreading";
        /// <summary>
        /// GetLastByAssetId qualifies columns with this view name after SelectSection, while
        /// DeleteOld deletes from the sensorreading table directly.
        /// </summary>
        public override string SelectTableName => "v_sensorreading";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns =>
            new string[] { "vtagid", "name", "created", "sourcedistancehops", "ttl", "minimumtemperaturedegc", "maximumtemperaturedegc", "batteryvolts", "x", "y", "z", "locationconfidence", "maximumaccelerationg", "latitude", "longitude", "altitude", "numberofsatellites", "lastgpsfix", "gpsaccuracy", "vtagtype", "parentvtag", "companyid" };

        /// <summary>
        /// Supplies SensorReadingTrim, which is read fresh on every DeleteOld call.
        /// </summary>
        private IApplicationSettingRepository appSettingsRepository;

        public SensorReadingRepository(
            DbOptions dbOptions,
            IApplicationSettingRepository applicationSettingRepository,
            ISqlFormatter sqlFormatter,
            ILogger<SensorReadingRepository> logger
            ) : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = applicationSettingRepository;
        }

        /// <summary>
        /// Deletes readings that fall outside the retention window. A SensorReadingTrim of zero
        /// turns trimming off and returns before any connection is opened.
        /// </summary>
        public async Task DeleteOld()
        {
            var settings = await appSettingsRepository.GetMostRecent();
            int trimSettings = settings.SensorReadingTrim;
            if (trimSettings == 0)
                return;
            // The setting counts today as one of the kept days, so one is subtracted. A trim of 30
            // gives a cutoff of now minus 29 days. A trim of 1 gives a cutoff of now, which
            // removes every row created before this moment.
            trimSettings -= 1;

            // The cutoff is local server time (DateTime.Now), not UTC. GetWithinHoursById instead
            // converts created to UTC.
            var dt = DateTime.Now.AddDays(-1 * trimSettings);
            using (var conn = GetConnection())
            {

                string sql = $"DELETE FROM sensorreading WHERE created < @cutoff";
                await conn.ExecuteAsync(sql, Logger, new { cutoff = dt });
            }

        }

        /// <summary>
        /// Returns every reading for one tag, oldest first. When companyId is given, only that
        /// company's rows are included; otherwise rows from every company are returned.
        /// </summary>
        public async Task<List<SensorReading>> GetByValleVikId(long? companyId,string vallevikId)
        {
            var CommandText = new StringBuilder();
            CommandText.Append(SelectSection).Append(" WHERE vtagid=@vtagid ");
            if (companyId != null)
            {
                CommandText.Append(" AND companyId=").Append(companyId.Value);
            }
            CommandText.Append(" ORDER BY created ASC ");
            using (var conn = GetConnection())
            {
                var items = await conn.QueryAsync<SensorReading>(CommandText.ToString(), Logger, new { vtagid = vallevikId });
                return items.ToList();
            }
        }

        /// <summary>
        /// Counts how many distinct v_vallevik tags have at least one reading created within the
        /// last given number of days. The count can be narrowed to a position type and a company.
        /// </summary>
        public async Task<int> GetHistoryCountCounts(long? companyId, string vtagpositiontype, int days)
        {


            var parameters = new Dapper.DynamicParameters();
            var CommandText = new StringBuilder();
            // Days are turned into negative hours for the formatter, so days 7 becomes -168,
            // meaning seven days back from now. The false flag differs from the true used where
            // created is converted to UTC.
            CommandText.Append("select COUNT(*) FROM (")
            .Append("select distinct v_vallevik.vtagid from v_vallevik INNER JOIN sensorreading on sensorreading.vtagid=v_vallevik.vtagid ")
                .Append("where sensorreading.created >= ").Append(SqlFormatter.GetAddedHoursFromNow((-1 * 24) * days, false));
            // A null or empty position type skips this filter rather than matching blank values.
            if (vtagpositiontype != null && vtagpositiontype.Length > 0)
            {
                CommandText.Append("AND v_vallevik.vtagpositiontype=@vtagpositiontype ");
                parameters.Add("vtagpositiontype", vtagpositiontype);
            }
            if (companyId != null)
            {
                CommandText.Append(" AND v_vallevik.companyid=").Append(companyId).Append(" ");
            }

            // The inner query yields one row per tag, and the outer COUNT(*) counts those rows. A
            // tag with many readings therefore counts once, and the result is 0 when no tag
            // qualifies.
            CommandText.Append("group by v_vallevik.vtagid");
            CommandText.Append(") as count");

            using (var conn = this.GetConnection())
            {
                return await conn.ExecuteScalarAsync<int>(CommandText.ToString(), Logger, parameters);
            }

        }

        /// <summary>
        /// Returns each tag's number of readings within the window, largest first. Because the
        /// created condition sits in the WHERE clause, only tags with at least one reading in the
        /// window appear.
        /// </summary>
        public async Task<List<ValleVikCount>> GetHistoryCounts(long? companyId, string vtagpositiontype, int days)
        {


            var parameters = new Dapper.DynamicParameters();
            var CommandText = new StringBuilder();
            CommandText.Append("select v_vallevik.vtagid, COUNT(sensorreading.id) as count FROM v_vallevik left join ")
                .Append("sensorreading on sensorreading.vtagid=v_vallevik.vtagid ")
                .Append("where sensorreading.created >= ").Append(SqlFormatter.GetAddedHoursFromNow((-1 * 24) * days, false));
            if (vtagpositiontype != null && vtagpositiontype.Length > 0)
            {
                CommandText.Append("AND v_vallevik.vtagpositiontype=@vtagpositiontype ");
                parameters.Add("vtagpositiontype", vtagpositiontype);
            }
            if (companyId != null)
            {
                CommandText.Append(" AND v_vallevik.companyid=").Append(companyId).Append(" ");
            }

            // Here count refers to the COUNT(sensorreading.id) alias, not a column.
            CommandText.Append("group by v_vallevik.vtagid order by count DESC");

            using (var conn = GetConnection())
            {
                IEnumerable<ValleVikCount> entries = await conn.QueryAsync<ValleVikCount>(CommandText.ToString(), Logger, parameters);
                return entries.ToList();
            }
        }
        /// <summary>
        /// Finds the newest reading for the tag linked to an asset. The asset row is matched on
        /// vtagid, the highest id comes first, and GetLimitX cuts the result to one row. The result
        /// is null when the asset or its readings are missing.
        /// </summary>
        public async Task<SensorReading> GetLastByAssetId(long assetId)
        {
            var CommandText = new StringBuilder();
            CommandText.Append(SelectSection)
                .Append(", asset ")
                .Append("WHERE v_sensorreading.vtagid=asset.vtagid and asset.id=@assetid ")
                .Append("ORDER BY v_sensorreading.id DESC");
            string sql = SqlFormatter.GetLimitX(CommandText.ToString(), 1);
            using (var conn = GetConnection())
            {
                return await conn.QueryFirstOrDefaultAsync<SensorReading>(sql, Logger, new { assetid = assetId });
            }

        }

        /// <summary>
        /// Selects one tag's readings whose UTC created time lies within the last given number of
        /// hours.
        /// </summary>
        public async Task<List<SensorReading>> GetWithinHoursById(long? companyId, int hours, string vallevikId)
        {
            var CommandText = new StringBuilder();
            // The created column is converted to UTC and compared against now minus the hours,
            // also in UTC. For example, hours 6 becomes -6, which keeps only readings newer than
            // six hours ago.
            CommandText.Append(SelectSection).Append(" WHERE vallevikId=@vallevikId AND ")
                .Append(SqlFormatter.GetColumnAtUtcTime("created"))
                .Append(" > ").Append(SqlFormatter.GetAddedHoursFromNow(-1 * hours, true));
            if (companyId != null)
            {
                CommandText.Append(" AND companyid=").Append(companyId).Append(" ");
            }
            using (var conn = GetConnection())
            {
                // The anonymous object's member name vallevikId is what binds to the @vallevikId
                // placeholder.
                var items = await conn.QueryAsync<SensorReading>(CommandText.ToString(), Logger, new { vallevikId });
                return items.ToList();
            }
        }
    }
}
