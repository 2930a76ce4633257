/*
 * Configures the generic RepositoryBase for MapSite entities by naming the table, the columns, the
 * one column used for text search and a default descending order on id; it adds no queries of its
 * own.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Data.Common;

namespace TellaVio.Repository
{
    public class MapSiteRepository : RepositoryBase<MapSite>, IMapSiteRepository
    {
        public MapSiteRepository(DbOptions dbOptions,
            ISqlFormatter sqlFormatter,
            ILogger<MapSiteRepository> logger) : base(dbOptions, sqlFormatter, logger)
        { }

        public override string[] SearchColumns => 
            new string[]
            {
                "name"
            };

        public override string TableName => "MapSite";
        
        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        /// <summary>
        /// Lists the four MapSite data fields; id is not among them, although it is the default
        /// order column above.
        /// </summary>
        public override string[] Columns =>
            new string[]
            {
                "name",
                "originx",
                "originy",
                "companyid"
            };
    }
}
