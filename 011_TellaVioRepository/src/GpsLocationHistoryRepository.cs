/*
 * Reads, reports on and trims GPS position history for assets. The per-asset queries and the
 * report filter keep only movement rows when DbOptions.OnlyShowGpsLocationHistoriesWithMovements
 * is set. GetReportCount and GetReportItems both call GetReportWhereSql, which returns the WHERE
 * text and fills the same DynamicParameters object the caller then runs with, so both apply
 * identical filters. DeleteOld reads the trim length from the most recent application setting, and
 * Insert builds an entity and hands it to the RepositoryBase insert.
 */
namespace TellaVio.Repository
{
    using TellaVio.Entities;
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

    public class GpsLocationHistoryRepository : RepositoryBase<GpsLocationHistory>, IGpsLocationHistoryRepository
    {
        /// <summary>
        /// Source of the LocationHistoryTrim setting read by DeleteOld.
        /// </summary>
        private IApplicationSettingRepository appSettingsRepository;
        public GpsLocationHistoryRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository, ISqlFormatter sqlFormatter, ILogger<GpsLocationHistoryRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
        }

        public override string[] SearchColumns => new string[] { "latitude", "longitude" };

        public override string TableName => "gpslocationhistory";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns => new string[] { "timeseen", "assetid", "latitude", "longitude", "movement", "companyid" };

        /// <summary>
        /// Returns rows newest first by timeseen. The movement and companyid values are passed
        /// every time but are only referenced when their clauses are appended; a null companyId
        /// returns rows from every company.
        /// </summary>
        public async Task<List<GpsLocationHistory>> GetByAsset(long? companyId, long assetId)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = "select * from gpslocationhistory where assetid=@assetid ";

                if (dbOptions.OnlyShowGpsLocationHistoriesWithMovements)
                {
                    sql += "and movement = @movement ";
                }

                if (companyId.HasValue)
                {
                    sql += "and companyid = @companyid ";
                }

                sql += "order by timeseen desc";

                return (await conn.QueryAsync<GpsLocationHistory>(sql, logger, new { assetid = assetId, movement = true, companyid = companyId })).ToList();
            }
        }

        /// <summary>
        /// Applies the same conditions as GetByAsset, so the count matches the length of that list.
        /// </summary>
        public async Task<int> GetCountByAsset(long? companyId, long assetId)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = "select count(id) from gpslocationhistory where assetid=@assetid ";
                if (dbOptions.OnlyShowGpsLocationHistoriesWithMovements)
                {
                    sql += "and movement = @movement ";
                }
                if (companyId.HasValue)
                {
                    sql += "and companyid = @companyid ";
                }
                int result = await conn.ExecuteScalarAsync<int>(sql, logger, new { assetid = assetId, movement = true, companyid = companyId });
                return result;
            }
        }


        /// <summary>
        /// Builds the report WHERE clause and adds every value it uses to parameters. Text filters
        /// go through formatForLike and SqlFormatter.LikeOperator, while the status filters are
        /// exact matches. For example, a name with missing false yields " WHERE
        /// lh.assetid=v_asset.id " followed by the name LIKE condition and the not-Missing
        /// condition, each joined by AND.
        /// </summary>
        private string GetReportWhereSql(bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing, DynamicParameters parameters)
        {
            StringBuilder bigSb = new StringBuilder();
            StringBuilder sb = new StringBuilder();


            // This join condition is always appended first, so sb is never empty and each later
            // length check just adds " AND ".
            sb.Append("lh.assetid=v_asset.id ");
            if (dbOptions.OnlyShowGpsLocationHistoriesWithMovements)
            {
                sb.Append(" and movement = @movement ");
                parameters.Add("movement", true);
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append("v_asset.name").Append(SqlFormatter.LikeOperator).Append(" @name ");
                parameters.Add("name", formatForLike(name));
            }
            // When missing is true, the Missing check below replaces this location filter.
            if (!string.IsNullOrWhiteSpace(location) && missing != true)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                // Grouped reports filter on the asset's current location, ungrouped ones on the
                // location stored with each history row.
                if (groupByAsset)
                {                    
                    sb.Append("v_asset.locationname ");
                }
                else
                {                    
                    sb.Append("lh.locationname ");
                }

                sb.Append(SqlFormatter.LikeOperator).Append(" @locationname ");
                parameters.Add("locationname", formatForLike(location));
            }
            if (!string.IsNullOrWhiteSpace(assetType))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append("v_asset.assettype").Append(SqlFormatter.LikeOperator).Append(" @assettype ");
                parameters.Add("assettype", formatForLike(assetType));
            }
            if (!string.IsNullOrWhiteSpace(department))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append("v_asset.departmentcode").Append(SqlFormatter.LikeOperator).Append(" @department ");
                parameters.Add("department", formatForLike(department));
            }
            if (!string.IsNullOrWhiteSpace(disposalStatus))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append("v_asset.disposalstatus=@disposalstatus");
                parameters.Add("disposalstatus", disposalStatus);
            }
            if (!string.IsNullOrWhiteSpace(checkinStatus))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.Append("v_asset.checkinstatus=@checkinstatus");
                parameters.Add("checkinstatus", checkinStatus);
            }

            if (missing.HasValue)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                // True keeps only missing assets; false keeps only assets that are not missing.
                sb.Append(missing.Value ? "v_asset.locationname='Missing' " : "(v_asset.locationname IS NULL OR v_asset.locationname<>'Missing') ");
            }

            // Always true because of the join condition, so the clause always starts with WHERE.
            if (sb.Length > 0)
            {
                bigSb.Append(" WHERE ");
            }
            bigSb.Append(sb.ToString());
            return bigSb.ToString();
        }

        /// <summary>
        /// Lists both views in FROM and relies on the generated WHERE to pair each history row with
        /// its asset. The company condition is appended after it with AND, which depends on that
        /// WHERE always being present.
        /// </summary>
        public async Task<int> GetReportCount(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT COUNT(lh.id) as id FROM v_gpslocationhistory as lh, v_asset ");


            DynamicParameters parameters = new DynamicParameters();
            sb.Append(GetReportWhereSql(groupByAsset, name, location, assetType, department, disposalStatus, checkinStatus, missing, parameters));
            if (companyId.HasValue)
            {
                sb.Append(" AND lh.companyid=@companyid ");
                parameters.Add("companyid", companyId.Value);
            }

            using (DbConnection conn = GetConnection())
            {
                int count = await conn.ExecuteScalarAsync<int>(sb.ToString(), logger, parameters);
                return count;
            }

        }
        /// <summary>
        /// Builds the same query shape as GetReportCount but returns the rows. groupByAsset chooses
        /// both the location column filtered and the sort: by asset name or by history location,
        /// newest first within each.
        /// </summary>
        public async Task<List<GpsLocationHistory>> GetReportItems(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            StringBuilder sb = new StringBuilder();

            // result will be different groupByAsset = true/false results
            sb.Append("SELECT lh.* FROM v_gpslocationhistory as lh, v_asset ");


            DynamicParameters parameters = new DynamicParameters();
            sb.Append(GetReportWhereSql(groupByAsset, name, location, assetType, department, disposalStatus, checkinStatus, missing, parameters));
            if (companyId.HasValue)
            {
                sb.Append(" AND lh.companyid=@companyid ");
                parameters.Add("companyid", companyId.Value);
            }

            if (groupByAsset)
            {
                sb.Append(" ORDER BY lh.assetname ASC, lh.timeseen DESC");
            }
            else
            {
                sb.Append(" ORDER BY lh.locationname ASC, lh.timeseen DESC");
            }

            using (DbConnection conn = GetConnection())
            {
                IEnumerable<GpsLocationHistory> items = await conn.QueryAsync<GpsLocationHistory>(sb.ToString(), logger, parameters);
                return items.ToList();
            }
        }

        /// <summary>
        /// Deletes history rows older than the configured trim, across every company. One is
        /// subtracted from the setting before the cutoff is computed, so a trim of 1 deletes
        /// everything earlier than now.
        /// </summary>
        public async Task DeleteOld()
        {
            int trimDays = (await appSettingsRepository.GetMostRecent(null)).LocationHistoryTrim;

            if (trimDays == 0)
            {
                //no trim has been set
                return;
            }

            trimDays = trimDays - 1;

            // For example, a trim of 30 becomes 29, so rows with a timeseen earlier than 29 days
            // before now are deleted.
            DateTimeOffset daysAgo = DateTimeOffset.Now.AddDays(-1 * trimDays);

            using (DbConnection conn = GetConnection())
            {
                string sql = "DELETE FROM gpslocationhistory WHERE timeseen < @cutoff";
                await conn.ExecuteAsync(sql, logger, new { cutoff = daysAgo });
            }
        }
        /// <summary>
        /// Wraps the coordinates in a GpsLocationHistory stamped with DateTimeOffset.Now and saves
        /// it through the RepositoryBase insert with "Test" as madeBy. The company travels only as
        /// the companyId argument.
        /// </summary>
        public async Task Insert(long companyId, long assetId, double latitude, double longitude)
        {

            using (DbConnection conn = GetConnection())
            {
                GpsLocationHistory gps = new GpsLocationHistory()
                {
                    AssetID = assetId,
                    Latitude = latitude,
                    Longitude = longitude,
                    TimeSeen = DateTimeOffset.Now
                };
                await Insert(companyId, gps, "Test");
            }
        }
    }
}
