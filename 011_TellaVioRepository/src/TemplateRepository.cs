/*
 * Configures the shared repository base for label templates by supplying only names: the table
 * written to, the v_template view read from, the search and write columns, and the default order
 * of name ascending. The constructor passes its dependencies straight to RepositoryBase<Template>.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using Microsoft.Extensions.Logging;

namespace TellaVio.Repository
{
    /// <summary>
    /// Label templates (table template); reads come from v_template, which adds the print
    /// client's name.
    /// </summary>
    public class TemplateRepository : RepositoryBase<Template>, ITemplateRepository
    {
        public TemplateRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<TemplateRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
        }

        /// <summary>
        /// Each read of these expression-bodied array properties builds a new array, so a caller
        /// that changes one array cannot alter what the next read returns.
        /// </summary>
        public override string[] SearchColumns => new[] { "name", "templatetype", "filename" };

        public override string TableName => "template";

        public override string SelectTableName => "v_template";

        public override string DefaultOrderColumn => "name";

        public override string DefaultOrderDirection => "asc";

        public override string[] Columns => new[] { "name", "assettemplate", "templatetype", "printmethod", "filename", "usewithservice", "printclientid", "lastmodifiedby", "companyid" };
    }
}
