/*
 * Maps Plugin entities to the plugin table via RepositoryBase, searching by name and description
 * and ordering by ascending id by default. Insert and Update are overridden to stamp the acting
 * user before delegating to the base implementation.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class PluginRepository : RepositoryBase<Plugin>, IPluginRepository
    {
        public PluginRepository(DbOptions dbOptions,
            ISqlFormatter sqlFormatter,
            ILogger<PluginRepository> logger) : base(dbOptions, sqlFormatter, logger)
        { }

        public override string[] SearchColumns => 
            new string[]
                {
                    "name",
                    "description"
                };

        public override string TableName => "plugin";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "asc";

        public override string[] Columns => 
            new string[]
            {
                    "name",
                    "description",
                    "filedataid",
                    "lastmodifiedby",
                    "companyid"
            };

        public override async Task<long> Insert(long companyId, Plugin t, string madeBy)
        {
            // Overwrites any value the caller set, so LastModifiedBy, behind one of the listed
            // columns, always holds madeBy when the base insert runs.
            t.LastModifiedBy = madeBy;
            return await base.Insert(companyId, t, madeBy);
        }

        public override async Task Update(long? companyId, Plugin t, string madeBy)
        {
            // Same stamping as Insert; companyId is nullable here and is passed through unchanged.
            t.LastModifiedBy = madeBy;
            await base.Update(companyId, t, madeBy);
        }
    }
}
