/*
 * Uses System.Data.SqlClient and Dapper to check for the SQL Server database, create and size it,
 * and test for the application settings table. GetConnection builds a connection string from the
 * server fields, or uses the supplied one unchanged, and returns the connection already opened for
 * callers to dispose. A supplied connection string makes DatabaseExists report true, so
 * CreateDatabase does nothing.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Threading.Tasks;
using Dapper;

namespace TellaVio.Installer.Libs.DatabaseInstallers
{
    public class SqlServerDatabaseInstaller : DatabaseInstaller
    {
        public override string DatabaseType => "sqlserver";

        public SqlServerDatabaseInstaller(string server, string database, string username, string password, string connectionString)
            : base(server, database, username, password,connectionString)
        {
        }

        public override async Task<bool> AppSettingsTableExists()
        {
            using (DbConnection conn = GetConnection(true))
            {
                // Returns 1 or 0 as one scalar, which is then compared with 0. sys.tables covers
                // only the database the connection points at.
                string query =
                        @"if exists (select * from sys.tables where name = 'applicationsetting') select 1 else select 0";
              return  await conn.ExecuteScalarAsync<int>(query)>0; 
            }
        }

        public override DbConnection GetConnection(bool withDatabase = true)
        {

            string conn = "";
            if (string.IsNullOrWhiteSpace(_connectionString)) {
                // Leaving out Database lets the server be reached before the target database
                // exists. A supplied connection string ignores the flag.
                conn = withDatabase ?
                    $"Server={_server}; Database={_database}; User Id={_username}; Password={_password};"
                : $"Server={_server}; User Id={_username}; Password={_password};";
            } else {
                conn = _connectionString;
            }

            DbConnection connection = new SqlConnection(conn);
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
                var q = "SELECT COUNT(*) FROM [SYSDATABASES] WHERE NAME = @name";
                // A null name is searched as an empty string rather than passed as a null
                // parameter.
                return await conn.ExecuteScalarAsync<int>(q, new { name = dbName ?? string.Empty })>0;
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
                        // The name enters the batch twice: as a bracketed identifier with ]
                        // doubled, and as an N'' literal with ' doubled. For example, a]b'c gives
                        // [a]]b'c] and N'a]b''c'.
                        string identifier = (databaseName ?? string.Empty).Replace("]", "]]");
                        string literal = (databaseName ?? string.Empty).Replace("'", "''");
                        StringBuilder queryBuilder = new StringBuilder();
                        // The connection has no database, so the batch switches to master first.
                        queryBuilder.AppendFormat("USE [master]; ");
                        queryBuilder.AppendFormat("CREATE DATABASE [{0}];",identifier);
                        // A new database's logical files carry its name, plus _log for the log
                        // file. This sizes the data file at 512MB and the log at 256MB.
                        queryBuilder.AppendFormat("ALTER DATABASE [{0}] MODIFY FILE ( NAME = N'{1}' , SIZE = 512MB , MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB );", identifier, literal);
                        queryBuilder.AppendFormat("ALTER DATABASE [{0}] MODIFY FILE ( NAME = N'{1}_log' , SIZE = 256MB , MAXSIZE = UNLIMITED , FILEGROWTH = 10%);", identifier, literal);
                        await conn.ExecuteAsync(queryBuilder.ToString());

                    }
                }
            }
            catch
            {
                // Any exception from the check or the batch becomes false.
                return false;
            }
            return true;
        }

        protected override void DoBeforeInstallation()
        {
        }
    }
}
