/*
 * Holds the database options and SQL formatter that subclasses share through protected members;
 * GetConnection asks the formatter for each new connection.
 */
using TellaVio.Entities.Libs;

namespace TellaVio.Repository
{
    public class Repository
    {
        protected readonly DbOptions dbOptions;
        protected ISqlFormatter sqlFormatter;
        protected ISqlFormatter SqlFormatter => sqlFormatter;
        protected string currentCount = "CURRENT_COUNT_PLACEHOLDER";

        /// <summary>
        /// Runs once, before the type is first used, so registration happens before any instance
        /// exists.
        /// </summary>
        static Repository()
        {
            TellaVio.Repository.Libs.Extensions.ValleVikNames.Register();
        }

        public Repository(DbOptions dbOptions, ISqlFormatter sqlFormatter)
        {
            this.dbOptions = dbOptions;
            this.sqlFormatter = sqlFormatter;
        }

        protected System.Data.Common.DbConnection GetConnection()
        {
            return sqlFormatter.GetConnection();
        }
      
    }
}
