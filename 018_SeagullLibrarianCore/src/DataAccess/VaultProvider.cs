using System.Data.Common;
using System.Diagnostics;

using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core.DataAccess
{
    /// <summary>
    /// Static facade over one shared provider; every public entry point routes through the single
    /// instance made in the static constructor, so connection string and factory are process-wide.
    /// </summary>
    internal abstract class VaultProvider
    {
        private static VaultProvider _instance;
        private string _connStr;
        private DbProviderFactory _dbFactory;

        // This constructor is here so that the explicit static VaultProvider() constructor is created. 
        // This is done to make sure that there is single initialization (and initialize once) of the initializer _instance.
        // Regardless of the Singleton design pattern, the way to make this obvious (C# style) is to create the explicit static
        // constructor for the class.  This guarantees that only one instance of VaultProvider will ever be created.
        static VaultProvider()
        {
            _instance = new VaultProviderSql();
        }

        protected abstract string ProviderName { get; }

        protected abstract SqlBuilder CreateSqlBuilder();

        protected DbProviderFactory DbProviderFactory
        {
            get
            {
                if( _dbFactory == null )
                {
                    // Resolved once by invariant provider name and cached; later calls reuse the
                    // same factory.
                    _dbFactory = DbProviderFactories.GetFactory( this.ProviderName );
                }
                return _dbFactory;
            }
        }

        public static DbConnection CreateConnection()
        {
            DbConnection con = _instance.DbProviderFactory.CreateConnection();
            // The connection is returned unopened; the caller owns opening and disposing it.
            con.ConnectionString = _instance.GetConnectionString();
            return con;
        }

        // If the DB connection string has changed, call this so the next time CreateConnection is called
        // it gets a new value out of the service configuration.
        public static void RefreshConnection()
        {
            // Clearing the cache is enough because GetConnectionString reloads whenever the field
            // is null or empty.
            _instance._connStr = null;
        }

        public static DbCommand CreateCommand()
        {
            return _instance.DbProviderFactory.CreateCommand();
        }

        public static DbDataAdapter CreateDataAdapter()
        {
            return _instance.DbProviderFactory.CreateDataAdapter();
        }

        public static SqlBuilder CreateSqlBuilder( VaultEntity entity )
        {
            SqlBuilder sql = _instance.CreateSqlBuilder();
            // The builder takes its table and fields from the entity instance rather than from a
            // supplied info object.
            sql.InitializeFromEntity( entity );
            return sql;
        }

        public static SqlBuilder CreateSqlBuilder( VaultEntityInfo info )
        {
            SqlBuilder sql = _instance.CreateSqlBuilder();
            sql.EntityInfo = info;
            return sql;
        }

        private string GetConnectionString()
        {
            // In a DEBUG build the application's DebugConnectionString setting comes first.
            GetDebugConnectionString();
            // Read the connection string from the service configuration.
            if ( string.IsNullOrEmpty( _connStr ) )
            {
                try
                {
                    XmlDataService config = BtSystemSupport.GetServiceConfig();
                    // A missing config, database section or connection string each count as not
                    // configured.
                    if ( config == null ||
                         config.Database == null ||
                         config.Database.ConnectionString == null )
                    {
                        throw new System.Exception( Resources.ErrorDbNotConfigured );
                    }

                    // An empty Value is cached but, being empty, is read again from the
                    // configuration on the next call.
                    _connStr = config.Database.ConnectionString.Value;
                }
                catch ( System.Exception e )
                {
                    // Any failure, including the not-configured case above, surfaces as one
                    // VaultException with code DbNotConfigured and the inner message folded into
                    // the text.
                    throw new VaultException( string.Format( Resources.ErrorDbNotFound, e.Message ), VaultException.Code.DbNotConfigured );
                }
            }
            return _connStr;
        }

        // Don't define DEBUG as "true" to make this compile. Instead, define it in the C# Project properties page.
        [Conditional( "DEBUG" )]
        private void GetDebugConnectionString()
        {
            // Only fills the field when nothing is cached, so a configured value is never
            // overwritten.
            if ( _connStr == null )
            {
                // Load the connection string from the app config file.
                Properties.Settings settings = new Properties.Settings();
                _connStr = settings.DebugConnectionString;
            }
        }
    }
}
