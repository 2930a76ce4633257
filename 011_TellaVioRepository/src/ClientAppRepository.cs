using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    /// <summary>
    /// Looks up client applications across all companies. Neither lookup filters by companyid.
    /// </summary>
    public class ClientAppRepository : RepositoryBase<ClientApp>, IClientAppRepository
    {
        private IApplicationSettingRepository appSettingsRepository;

        public ClientAppRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository, ISqlFormatter sqlFormatter, ILogger<ClientAppRepository> logger) 
            : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
        }

        public override string[] SearchColumns => new string[] { "clientid", "granttype" };

        public override string TableName => "clientapp";

        public override string DefaultOrderColumn => "clientid";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns => new[] {"clientid", "granttype", "secret", "allowrefreshtokens", "companyid"};

        /// <summary>
        /// clientID matches case-insensitively, because both the column and the argument are
        /// lowered. The secret must match exactly. A null clientID stays null and matches no row
        /// under SQL NULL comparison. Returns null when nothing matches.
        /// </summary>
        public async Task<ClientApp> GetByClientIDSecret(string clientID, string secret) 
        {
            using (var conn = this.GetConnection())
            {
                // using lower() on both side of the expression on purpose. For some reason, normalizing to lower
                // in both input vars is faster than calling sqlFormatter.LikeOperator
                string sql = $"select * from clientapp where {sqlFormatter.GetLowerCase("clientID")}=@clientID AND secret=@secret";
                // If several rows share a client id, only the first one returned by the database
                // is used.
                sql = sqlFormatter.GetLimitX(sql, 1);

                return await conn.QueryFirstOrDefaultAsync<ClientApp>(sql, this.logger, new
                {
                    clientID = clientID?.ToLower(),
                    secret = secret
                });
            }
        }

        /// <summary>
        /// Same case-insensitive client id match as GetByClientIDSecret, without checking the
        /// secret.
        /// </summary>
        public async Task<ClientApp> GetByClientID(string clientID)
        {
            using (var conn = this.GetConnection())
            {
                // using lower() on both side of the expression on purpose. For some reason, normalizing to lower
                // in both input vars is faster than calling sqlFormatter.LikeOperator
                string sql = $"select * from clientapp where {sqlFormatter.GetLowerCase("clientID")}=@clientID";
                sql = sqlFormatter.GetLimitX(sql, 1);

                return await conn.QueryFirstOrDefaultAsync<ClientApp>(sql, this.logger, new
                {
                    clientID = clientID?.ToLower(),
                });
            }
        }
    }
}
