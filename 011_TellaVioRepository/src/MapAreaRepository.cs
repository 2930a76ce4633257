/*
 * Stores map area records, each tied to a map site and to an image in filedata, with a floor level
 * and two reference points that pair pixel positions with latitude and longitude. The queries look
 * up areas by floor level or by site, suggest the next free floor level, and fetch an area's
 * stored image data.
 */
namespace TellaVio.Repository;

using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Repository.Libs.Extensions;
using TellaVio.Entities.Libs;
using Microsoft.Extensions.Logging;


public class MapAreaRepository : RepositoryBase<MapArea>, IMapAreaRepository
{
    public MapAreaRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter
    , ILogger<MapAreaRepository> logger) : base(dbOptions, sqlFormatter, logger)
    {
    }

    public override string[] SearchColumns => new[] { "name" };

    public override string TableName => "MapArea";

    public override string DefaultOrderColumn => "floorlevel";

    public override string DefaultOrderDirection => "asc";

    public override string[] Columns => new[] { "floorlevel" , "name","pixelspermeter",
    // foreign key
    "mapsiteid", "filedataid",
   "imagewidth",  "imageheight",
   "geo1pixelsx",  "geo1pixelsy",
   "geo1latitude",  "geo1longitude",
   "geo2pixelsx",  "geo2pixelsy",
   "geo2latitude",  "geo2longitude",
	// extra
	"companyid"
	};

    /// <summary>
    /// Returns the first area with that floor level for the company, or null when there is none.
    /// </summary>
    public async Task<MapArea?> GetByFloorLevel(long companyId, long floorLevel)
    {
        using (var conn = this.GetConnection())
        {
            var sql = $"select * from maparea where companyId={companyId} and floorlevel={floorLevel}";

            var result = await conn.QueryFirstOrDefaultAsync<MapArea?>(sql, this.logger);
            return result;
        }

    }

    /// <summary>
    /// Suggests one level above the company's highest: with levels 1, 2 and 5 it returns 6, and
    /// with no areas, where max yields null, it returns 1.
    /// </summary>
    public async Task<int> GetUniqueFloorLevel(long companyId)
    {
        using (var conn = this.GetConnection())
        {
            var sql = $"select max(floorlevel) from maparea where companyId={companyId}";

            var result = await conn.ExecuteScalarAsync<int?>(sql, this.logger);
            return result == null ? 1 : result.Value + 1;
        }

    }

    /// <summary>
    /// Filters by site only, with no company condition.
    /// </summary>
    public async Task<List<MapArea>> GetBySite(long siteId)
    {
        using (var conn = this.GetConnection())
        {

            var sql = $"select * from maparea where mapsiteid=@mapsiteid";

            return (await conn.QueryAsync<MapArea>(sql, this.logger, new { mapsiteid = siteId })).ToList();

        }

    }

    /// <summary>
    /// Reads the data column of the file linked through maparea.filedataid and returns it as a
    /// string.
    /// </summary>
    public async Task<string?> GetImage(long mapAreaID)
    {
        using (var conn = this.GetConnection())
        {
            string sql = "select data from filedata inner join maparea on maparea.filedataid=filedata.id WHERE maparea.id=@mapAreaID";

            return await conn.ExecuteScalarAsync<string>(sql, this.logger, new { mapAreaID });
        }
    }
}
