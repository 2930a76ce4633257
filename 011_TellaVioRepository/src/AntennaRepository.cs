/*
 * Repository for reader antenna rows. Alongside the generic base operations, it can load or delete
 * every antenna of one reader through the readerid column. Insert and Update stamp the caller's
 * name before passing to the base.
 */
using System;
using System.Collections.Generic;
using TellaVio.Entities;
using Dapper;
using System.Data.Common;
using System.Threading.Tasks;
using TellaVio.Entities.Libs;
using System.Linq;
using TellaVio.Entities.Exceptions;
using TellaVio.Repository.Interfaces;
using Microsoft.Extensions.Logging;
using TellaVio.Repository.Libs.Extensions;

namespace TellaVio.Repository
{
    public class AntennaRepository : RepositoryBase<Antenna>, IAntennaRepository
    {
        public AntennaRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<AntennaRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
        }

        /// <summary>
        /// An empty list: no columns are offered for text search on antennas.
        /// </summary>
        public override string[] SearchColumns => new string[] {};

        public override string[] Columns => new[] { "number", "alertingactionid", "locationid", "readerid", "lastmodifiedby", "companyid" };

        public override string TableName => "Antenna";

        public override string DefaultOrderColumn => "readerid";

        /// <summary>
        /// Uses the shared descending-direction constant from the base class, so antennas list by
        /// reader id in that direction.
        /// </summary>
        public override string DefaultOrderDirection => DESCDIR;

        public async Task DeleteByReader(long readerId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                // Removes every antenna of the reader in a single statement. No company filter is
                // applied, so only the reader id limits the rows.
                var sql = "delete from antenna where readerid=@readerId";
                await conn.ExecuteAsync(sql, logger, new { readerId = readerId });
            }
        }
        public async Task<List<Antenna>> GetByReader(long readerId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                // Returns all antennas of the reader, in no stated order. A reader with no
                // antennas gives an empty list.
                var sql = "SELECT * FROM antenna WHERE readerid=@readerId";
                return (await conn.QueryAsync<Antenna>(sql, logger, new { readerId = readerId })).ToList();
            }
        }

        public override async Task<long> Insert(long companyId, Antenna t, string madeBy)
        {
            // The modifier name is set before the base insert.
            t.LastModifiedBy = madeBy;
            return await base.Insert(companyId, t, madeBy);
        }

        public override async Task Update(long? companyId, Antenna t, string madeBy)
        {
            // The modifier name is set before the base update.
            t.LastModifiedBy = madeBy;
            await base.Update(companyId, t, madeBy);
        }
    }
}
