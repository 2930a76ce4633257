/*
 * Maps MqttClient entities onto the mqttclient table through RepositoryBase and adds two
 * single-row lookups by username, one of which also matches the password. Each lookup opens its
 * own connection and builds SQL whose username test ignores case. It then has the formatter cap
 * the query at one row and runs it through the logging query helper in DbConnectionExtension.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class MqttClientRepository : RepositoryBase<MqttClient>, IMqttClientRepository
    {
        private readonly IApplicationSettingRepository appSettingsRepository;

        public MqttClientRepository(DbOptions dbOptions,
            IApplicationSettingRepository appSettingsRepository,
            ISqlFormatter sqlFormatter,
            ILogger<MqttClientRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
        }

        public override string[] SearchColumns =>
            new string[]
            {
                "username"
            };

        public override string TableName => "mqttclient";

        public override string DefaultOrderColumn => "username";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns =>
            new string[]
            {
                    "companyid",
                    "username",
                    "password",
                    "accesstagobservations",
                    "accessgatewaymessages",
                    "accesstagmovements",
                    "accessevents",
                    "accessalarms",
                    "accessvtagsensors"
            };

        public async Task<MqttClient> GetByUsername(string username)
        {
            using (var conn = GetConnection())
            {
                // Lowering both the column (through the formatter's expression) and the parameter
                // makes "Alice" and "alice" match the same row.
                var sql = $"select * from mqttclient where {sqlFormatter.GetLowerCase("username")}=@username";
                sql = sqlFormatter.GetLimitX(sql, 1);
                // A null username becomes a null parameter, and an SQL equality against null
                // matches no row; the connection is disposed only after the awaited query
                // finishes.
                return await DbConnectionExtension.QueryFirstOrDefaultAsync<MqttClient>(conn, sql, logger, new { username = username?.ToLower() });
            }
        }

        public async Task<MqttClient> GetByUsernamePassword(string username, string password)
        {
            using (var conn = GetConnection())
            {
                // Unlike the username, the password is compared exactly as given, without
                // lowering.
                var sql = $"select * from mqttclient where {sqlFormatter.GetLowerCase("username")}=@username AND password=@password";
                sql = sqlFormatter.GetLimitX(sql, 1);
                return await DbConnectionExtension.QueryFirstOrDefaultAsync<MqttClient>(conn, sql, logger, new { username = username?.ToLower(), password = password });
            }
        }
    }
}
