/*
 * Reads and writes asset location-history rows, building on RepositoryBase for the generic table
 * handling. A visit is recorded by Insert with the current time as TimeSeen and later closed by
 * either UpdateTimeLeft overload, which stamps timeleft on the newest row matching the asset,
 * location and company. The report queries share one WHERE builder, GetReportWhereSql, which fills
 * a DynamicParameters instance that GetReportCount and GetReportItems then extend with a company
 * filter, so the count and the item list apply the same filters. DeleteOld trims old rows
 * according to an application setting.
 */
namespace TellaVio.Repository;

using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;


public class LocationHistoryRepository : RepositoryBase<LocationHistory>, ILocationHistoryRepository
{
    private readonly ILogger<LocationHistoryRepository> logger;
    public LocationHistoryRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository
    , ILogger<LocationHistoryRepository> logger
    , ISqlFormatter sqlFormatter
    ) : base(dbOptions, sqlFormatter, logger)
    {
        this.appSettingsRepository = appSettingsRepository;
        this.logger = logger;
    }

    /// <summary>
    /// Used only by DeleteOld, to read the trim period from the most recent settings.
    /// </summary>
    private IApplicationSettingRepository appSettingsRepository;

    public override string[] SearchColumns => new[] { "assetname", "assetdescription", "locationname" };

    public override string TableName => "LocationHistory";
    /// <summary>
    /// Reads go against the v_locationhistory view, which supplies the assetname and locationname
    /// columns used by SearchColumns and the report ORDER BY clauses, while the updates and deletes
    /// in this class target the locationhistory table.
    /// </summary>
    public override string SelectTableName => "v_locationhistory";

    public override string DefaultOrderColumn => "id";

    public override string DefaultOrderDirection => "desc";

    public override string[] Columns => new[] { "timeseen" ,"timeleft","assetid", "locationid",  
	// extra
	"companyid"
	};

    /// <summary>
    /// Returns every history row for one asset, newest sighting first; with a null companyId the
    /// company condition is left off and rows from any company match.
    /// </summary>
    public async Task<List<LocationHistory>> GetByAsset(long? companyId, long assetId)
    {
        using (var conn = this.GetConnection())
        {
            var sql = "select * from v_locationhistory where assetid=@assetid";
            if (companyId.HasValue)
            {
                sql += " and companyid=@companyId";
            }
            sql += " order by timeseen desc";
            return (await conn.QueryAsync<LocationHistory>(sql, this.logger, new { assetId, companyId })).ToList();
        }

    }

    /// <summary>
    /// Closes the open visit for an asset at a location. The inner select, limited to one row by
    /// the formatter, picks the highest id among matching rows, which is the most recently inserted
    /// one, and the outer update sets its timeleft to the current-time expression from
    /// GetCurrentTime. Earlier rows for the same asset and location are not touched. If nothing
    /// matches, the subquery yields no id and no row is updated.
    /// </summary>
    public async Task<int> UpdateTimeLeft(long companyId, long assetId, long locationId)
    {
        using (var conn = this.GetConnection())
        {
            var selectSql = sqlFormatter.GetLimitX("select id from locationhistory where assetid=" + assetId + " and locationid=" + locationId + " and companyid=" + companyId + " order by id desc", 1);
            StringBuilder updateSql = new StringBuilder();
            updateSql.Append("update locationhistory set timeleft=").Append(sqlFormatter.GetCurrentTime(false)).Append(" where id=(").Append(selectSql).Append(")");

            return await conn.ExecuteAsync(updateSql.ToString(), logger);
        }
    }

    public async Task<int> UpdateTimeLeft(long companyId, string tagID, long locationId)
    {
        using (var conn = this.GetConnection())
        {
            if (tagID == "00CE6E")
            {
                logger.LogError($"####################################### LocationHistoryRepo.UpdateTimeLeft.");
            }
            var selectSql = sqlFormatter.GetLimitX("select id from locationhistory where assetid=(select id from asset WHERE vtagid=@tagID or rfidtag=@tagID) and locationid=" + locationId + " and companyid=" + companyId + " order by id desc", 1);
            StringBuilder updateSql = new StringBuilder();
            updateSql.Append("update locationhistory set timeleft=").Append(sqlFormatter.GetCurrentTime(false)).Append(" where id=(").Append(selectSql).Append(")");

            return await conn.ExecuteAsync(updateSql.ToString(), logger, new { tagID });
        }
    }

    /// <summary>
    /// Builds the shared WHERE clause for the report queries and adds each value it binds to the
    /// caller's parameters object. It starts with the join condition between the history view and
    /// v_asset, so the clause is never empty, each filter is joined with AND, and callers can
    /// append further " AND ..." conditions directly after it. Blank or whitespace-only filter
    /// values add nothing.
    /// </summary>
    private string GetReportWhereSql(bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing, string tagType, DynamicParameters parameters)
    {
        StringBuilder sql = new StringBuilder();
        StringBuilder where = new StringBuilder();

        where.Append("lh.assetid=v_asset.id ");

        if (!string.IsNullOrWhiteSpace(name))
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            where.Append("v_asset.name").Append(sqlFormatter.LikeOperator).Append(" @name ");
            // Name, location, asset type and department are matched with the formatter's like
            // operator against the value returned by formatForLike, whereas disposal status and
            // check-in status use exact equality.
            parameters.Add("name", formatForLike(name));
        }

        // A missing filter overrides tagType. The tag conditions apply unless missing is true.
        if (!string.IsNullOrWhiteSpace(tagType) && missing != true)
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            // Tagged means at least one of the three tag columns is set, Not Tagged requires all
            // three to be null, and the other three cases each test a single column.
            switch (tagType)
            {
                case "Tagged":
                    where.Append("(v_asset.vtagid is not null or v_asset.rfidtag is not null or v_asset.vtaggpsdeviceid is not null)");
                    break;
                case "Not Tagged":
                    where.Append("(v_asset.vtagid is null and v_asset.rfidtag is null and v_asset.vtaggpsdeviceid is null)");
                    break;
                case "GPS Tag":
                    where.Append("v_asset.vtaggpsdeviceid is not null ");
                    break;
                case "V-Tag":
                    where.Append("v_asset.vtagid is not null ");
                    break;
                case "Passive Tag":
                    where.Append("v_asset.rfidtag is not null ");
                    break;
            }
        }

        // The location filter is also ignored when missing is true, because that filter pins the
        // location to 'Missing'.
        if (!string.IsNullOrWhiteSpace(location) && missing != true)
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            // Grouping by asset filters on the asset's current location from v_asset; otherwise
            // the filter uses the location recorded in each history row.
            if (groupByAsset)
            {
                where.Append("v_asset.locationname ");
            }
            else
            {
                where.Append("lh.locationname ");
            }

            where.Append(sqlFormatter.LikeOperator).Append(" @locationname ");
            parameters.Add("locationname", formatForLike(location));
        }

        if (!string.IsNullOrWhiteSpace(assetType))
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            where.Append("v_asset.assettype").Append(sqlFormatter.LikeOperator).Append(" @assettype ");
            parameters.Add("assettype", formatForLike(assetType));
        }

        if (!string.IsNullOrWhiteSpace(department))
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            where.Append("v_asset.departmentcode").Append(sqlFormatter.LikeOperator).Append(" @department ");
            parameters.Add("department", formatForLike(department));
        }

        if (!string.IsNullOrWhiteSpace(disposalStatus))
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            where.Append("v_asset.disposalstatus=@disposalstatus");
            parameters.Add("disposalstatus", disposalStatus);
        }

        if (!string.IsNullOrWhiteSpace(checkinStatus))
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            where.Append("v_asset.checkinstatus=@checkinstatus");
            parameters.Add("checkinstatus", checkinStatus);
        }

        // True keeps only missing assets; false excludes them.
        if (missing.HasValue)
        {
            // A null missing adds no condition. The false branch also keeps assets whose location
            // name is null, which a plain <> comparison alone would drop, because a comparison
            // with null is not true in SQL.
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            where.Append(missing.Value ? "v_asset.locationname='Missing' " : "(v_asset.locationname is null or v_asset.locationname<>'Missing') ");
        }

        // The join condition is always present, so this branch is always taken.
        if (where.Length > 0)
        {
            sql.Append(" WHERE ");
        }
        sql.Append(where.ToString());

        return sql.ToString();
    }

    /// <summary>
    /// Counts the history rows that match the report filters; a null companyId counts rows from
    /// every company. The company condition is appended after the builder's clause, so it begins
    /// with AND.
    /// </summary>
    public async Task<int> GetReportCount(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing, string tagType)
    {
        StringBuilder sql = new StringBuilder();

        sql.Append("SELECT COUNT(lh.id) as id FROM v_locationhistory as lh, v_asset ");

        DynamicParameters parameters = new DynamicParameters();

        sql.Append(GetReportWhereSql(groupByAsset, name, location, assetType, department, disposalStatus, checkinStatus, missing, tagType, parameters));

        if (companyId.HasValue)
        {
            sql.Append(" AND lh.companyid=@companyid ");
            parameters.Add("companyid", companyId.Value);
        }

        using (var conn = this.GetConnection())
        {
            return await conn.ExecuteScalarAsync<int>(sql.ToString(), this.logger, parameters);
        }
    }

    /// <summary>
    /// Returns the rows that GetReportCount counts. With groupByAsset the list is sorted by asset
    /// name, otherwise by the history row's location name, newest sighting first within each group;
    /// groupByAsset also decides which location column the location filter uses.
    /// </summary>
    public async Task<List<LocationHistory>> GetReportItems(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing, string tagType)
    {
        StringBuilder sql = new StringBuilder();

        sql.Append("SELECT lh.* FROM v_locationhistory as lh, v_asset ");

        DynamicParameters parameters = new DynamicParameters();

        sql.Append(GetReportWhereSql(groupByAsset, name, location, assetType, department, disposalStatus, checkinStatus, missing, tagType, parameters));

        if (companyId.HasValue)
        {
            sql.Append(" AND lh.companyid=@companyid ");
            parameters.Add("companyid", companyId.Value);
        }

        if (groupByAsset)
        {
            sql.Append(" ORDER BY lh.assetname ASC, lh.timeseen DESC");
        }
        else
        {
            sql.Append(" ORDER BY lh.locationname ASC, lh.timeseen DESC");
        }

        using (var conn = GetConnection())
        {
            return (await conn.QueryAsync<LocationHistory>(sql.ToString(), this.logger, parameters)).ToList();
        }
    }

    /// <summary>
    /// Deletes history rows older than the trim period held in the most recent application
    /// settings; a period of 0 turns trimming off.
    /// </summary>
    public async Task DeleteOld()
    {
        var settings = await appSettingsRepository.GetMostRecent();

        var days = settings.LocationHistoryTrim;

        if (days == 0)
        {
            return;
        }

        days -= 1; // results in one day less - user will expect to see "this many days"

        // For example, a setting of 7 becomes 6 after the decrement, so the cutoff is six days
        // before the current moment and every row seen before that is deleted.
        var cutoff = DateTimeOffset.Now.AddDays(-1 * days);

        using (var conn = GetConnection())
        {

            var sql = "DELETE FROM locationhistory WHERE timeseen < @cutoff";

            await conn.ExecuteAsync(sql, this.logger, new { cutoff });
        }
    }

    /// <summary>
    /// Opens a new visit row with TimeSeen set to the local current time and TimeLeft left unset,
    /// for the UpdateTimeLeft overloads to fill in later on the newest matching row.
    /// </summary>
    public async Task Insert(long companyId, long assetId, long locationId)
    {
        using (var conn = this.GetConnection())
        {
            LocationHistory lh = new LocationHistory()
            {
                AssetID = assetId,
                LocationID = locationId,
                TimeSeen = DateTime.Now
            };

            await base.Insert(companyId, lh, "Test");
        }
    }
}
