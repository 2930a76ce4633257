/*
 * Stores per-tag network statistics, with retention-based deletion and lookups by tag or by asset.
 * It follows the reading repository's pattern: the column and table overrides feed the shared
 * base, and SelectSection starts each query. Tag and asset ids are bound parameters, while the
 * optional company id is appended as a literal. Trimming reads SensorStatTrim from the most recent
 * application settings each time it runs.
 */
using TellaVio.Entities;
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
    public class SensorStatRepository : RepositoryBase<SensorStat>, ISensorStatRepository
    {
        /// <summary>
        /// Supplies SensorStatTrim, which DeleteOld reads on each call.
        /// </summary>
        private IApplicationSettingRepository appSettingsRepository;
        public SensorStatRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository,
            Entities.Libs.ISqlFormatter sqlFormatter, ILogger<SensorStatRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
        }

        public override string[] SearchColumns => new string[] { "vtagid" };

        public override string TableName => "sensorstat";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns =>
            new string[] { "vtagid", "created", "sourcedistancehops", "ttl",
                "numneighbors", "numactiveneighbors",
                "totalerrors","lasterror",
                "bestneighbor","bestneighborrssidbm",
                "minqueue","maxqueue","avgqueue",
                "processedpackets",
                "alarmcount",
                "firmwareversion",
                "movementtriggers", "suspecttriggers", "dayssincereset",
            "leafdroppedpackets","companyid" };

        /// <summary>
        /// A trim of zero disables deletion. Otherwise one day is subtracted, so a trim of 14
        /// deletes rows created before local now minus 13 days, and a trim of 1 deletes everything
        /// created before now.
        /// </summary>
        public async Task DeleteOld()
        {
            var settings = await appSettingsRepository.GetMostRecent();
            int trimSettings = settings.SensorStatTrim;
            if (trimSettings == 0)
                return;
            trimSettings -= 1;

            var dt = DateTime.Now.AddDays(-1 * trimSettings);
            using (var conn = GetConnection())
            {

                string sql = $"DELETE FROM sensorstat WHERE created < @cutoff";
                await conn.ExecuteAsync(sql, Logger, new { cutoff = dt });
            }
        }
        /// <summary>
        /// Returns all statistics rows for one tag, oldest first. When companyId is given, rows are
        /// limited to that company; otherwise every company's rows are included.
        /// </summary>
        public async Task<List<SensorStat>> GetByValleVikId(long? companyId,string vallevikId)
        {
            var CommandText = new StringBuilder();
            CommandText.Append(SelectSection).Append(" WHERE vtagid=@vtagid ");
            if (companyId != null)
            {
                CommandText.Append(" AND companyid=").Append(companyId.Value);
            }
            CommandText.Append(" ORDER BY created ASC ");
            using (var conn = GetConnection())
            {
                var items = await conn.QueryAsync<SensorStat>(CommandText.ToString(), Logger, new { vtagid = vallevikId });
                return items.ToList();
            }
        }

        public async Task<int> GetHistoryCountCounts( string vtagpositiontype, int days)
        {
            await Task.Delay(500);
            return 0;
        }
        /// <summary>
        /// Returns the newest statistics row for the tag attached to the given asset. Columns are
        /// qualified with the sensorstat table name, the highest id wins, and GetLimitX keeps one
        /// row. The result is null when nothing matches.
        /// </summary>
        public async Task<SensorStat> GetLastByAssetId(long assetId)
        {
            var CommandText = new StringBuilder();
            CommandText.Append(SelectSection).Append(", asset WHERE sensorstat.vtagid=asset.vtagid and asset.id=@assetid ORDER BY sensorstat.id DESC ");
            string sql = SqlFormatter.GetLimitX(CommandText.ToString(), 1);
            using (var conn = GetConnection())
            {
                return await conn.QueryFirstOrDefaultAsync<SensorStat>(sql, Logger, new { assetid = assetId });
            }

        }

    }
}
