/*
 * Stores maintenance history rows and, when a record is marked as regular maintenance, updates the
 * asset's next and last maintenance dates. Insert writes the history row through the base class
 * first and then adjusts the asset over a separate connection.
 */
namespace TellaVio.Repository;

using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using Microsoft.Extensions.Logging;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TellaVio.Repository.Libs.Extensions;
using TellaVio.Entities.Libs;


public class MaintenanceHistoryRepository : RepositoryBase<MaintenanceHistory>, IMaintenanceHistoryRepository
{
    public MaintenanceHistoryRepository(DbOptions dbOptions, 
    ISqlFormatter sqlFormatter
    , ILogger<MaintenanceHistoryRepository> logger
    ) : base(dbOptions, sqlFormatter, logger)
    {
    }

    public override string[] SearchColumns => new[] { "actionperformed", "notes", "performedby" };

    public override string TableName => "MaintenanceHistory";

    public override string DefaultOrderColumn => "id";

    public override string DefaultOrderDirection => "desc";

    public override string[] Columns => new[] { "whenperformed", "actionperformed", "notes", "performedby"
        ,"assetid"
        , "companyid"
        , "regularmaintenance"
    };

    /// <summary>
    /// Returns -1 when the asset cannot be found, even though the history row has already been
    /// inserted. For a Periodic asset with MaintenanceIntervalMonths 6, next becomes six months
    /// from now; any other method, or a missing interval, writes null to nextmaintenance. When
    /// RegularMaintenance is null or false, the asset row is left unchanged.
    /// </summary>
    public override async Task<long> Insert(long companyId, MaintenanceHistory t, string madeBy)
    {
        var id = await base.Insert(companyId, t, madeBy);

        using (var conn = GetConnection())
        {

            var sql = "select * from asset WHERE id=@assetId";
            var asset = await conn.QueryFirstOrDefaultAsync<Asset>(sql, this.logger, new { assetId = t.AssetID });
            if (asset == null)
            {
                return -1;
            }

            DateTimeOffset? next = null;
            if (asset.MaintenanceMethod == "Periodic" && asset.MaintenanceIntervalMonths != null)
            {
                next = DateTimeOffset.Now.AddMonths(asset.MaintenanceIntervalMonths.Value);
            }
            
            asset.LastMaintenance = DateTime.Now;

            if (t.RegularMaintenance.HasValue)
            {
                if (t.RegularMaintenance.Value)
                {
                    await conn.ExecuteAsync("update asset set nextmaintenance=@nextMaintenance, lastmaintenance=@lastMaintenance where id=@assetId", this.logger, new { nextMaintenance = next, assetId = t.AssetID, lastMaintenance = DateTimeOffset.Now });
                }
            }
        }

        return id;
    }

    /// <summary>
    /// Returns the asset's maintenance rows in no specified order, from any company when companyId
    /// is null.
    /// </summary>
    public async Task<List<MaintenanceHistory>> GetByAsset(long? companyId, long assetId)
    {
        using (var conn = this.GetConnection())
        {

            var sql = "select * from maintenancehistory where assetid=@assetid";
            if (companyId.HasValue)
            {
                sql += " and companyid=@companyId";
            }

            return (await conn.QueryAsync<MaintenanceHistory>(sql, this.logger, new { assetId, companyId })).ToList();

        }

    }
}
