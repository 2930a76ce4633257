/*
 * Uses Npgsql and Dapper to check for, and create, the PostgreSQL database and to test for the
 * application settings table. GetConnection is the only place connections are made. It returns
 * them already opened, and callers dispose them. When a connection string is supplied,
 * DatabaseExists reports true, so CreateDatabase creates nothing.
 */
using System.Data.Common;
using System.Threading.Tasks;
using Dapper;
using Npgsql;

namespace TellaVio.Installer.Libs.DatabaseInstallers
{
    public class PostgreDatabaseInstaller : DatabaseInstaller
    {
        public override string DatabaseType => "postgresql";

        /// <summary>
        /// Used only when the connection string is built from parts. The constructor defaults it to
        /// 5432.
        /// </summary>
        private readonly int _port;

        public PostgreDatabaseInstaller(string server, string database, string username, string password,string connectionString, int port = 5432)
            : base(server, database, username, password,connectionString)
        {
            _port = port;
        }

        protected override void DoBeforeInstallation()
        {
        }

        public override async Task<bool> AppSettingsTableExists()
        {
            using (DbConnection conn = GetConnection(true))
            {
                // Looks in the public schema for an ordinary table (relkind 'r') named
                // applicationsetting, and EXISTS yields a single boolean.
                string query = string.Format("SELECT EXISTS (SELECT 1  FROM   pg_catalog.pg_class c JOIN   pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE  n.nspname = 'public' AND    c.relname = 'applicationsetting' AND    c.relkind = 'r')");
              return  await conn.ExecuteScalarAsync<bool>(query); 
            }
        }

        public override DbConnection GetConnection(bool withDatabase = true)
        {
            
            string conn = "";
            // A supplied connection string wins, and withDatabase is ignored. Otherwise false
            // leaves out Database, so the server can be reached before the target database exists.
            if (string.IsNullOrWhiteSpace(_connectionString)) {
                conn = withDatabase ?
                    $"Host={_server};Port={_port};Username={_username};Password={_password};Database={_database}"
                : $"Host={_server};Port={_port};Username={_username};Password={_password}";
            } else {
                conn = _connectionString;
            }

            DbConnection connection = new NpgsqlConnection(conn);
            connection.Open();
            return connection;
        }

        public override async Task<bool> DatabaseExists(string dbName)
        {
            if (!string.IsNullOrWhiteSpace(_connectionString)) {
                return true;
            }

            using (var conn = GetConnection(false))
            {
                string q = "SELECT 1 from pg_database WHERE lower(datname)=@name";
                // Both sides are lowercased, so "MyDb" matches an existing mydb. No row gives
                // null, which means false.
                var val = await conn.ExecuteScalarAsync<int?>(q, new { name = dbName.ToLower() });
                return val.HasValue;
            }
        }


        public override async Task<bool> CreateDatabase(string databaseName)
        {
            try
            {
                if (!(await DatabaseExists(databaseName)))
                {
                    using (var conn = GetConnection(false))
                    {
                        // Lowercases the name to match DatabaseExists and doubles embedded double
                        // quotes, so My"Db becomes "my""db", one quoted identifier.
                        string quotedName = "\"" + databaseName.ToLower().Replace("\"", "\"\"") + "\"";
                        // Copies template0 with the server's own default locale, so UTF8 can be
                        // chosen whatever encoding template1 has, on Windows and Linux servers alike.
                        string q = $"CREATE DATABASE {quotedName} WITH OWNER = postgres TEMPLATE = template0 ENCODING = 'UTF8' TABLESPACE = pg_default CONNECTION LIMIT = -1;";
                        await conn.ExecuteAsync(q);

                    }
                }
            }
            catch
            {
                // Any exception, including a failed connection or existence check, ends here as
                // false.
                return false;
            }
            return true;
        }
    }
}
