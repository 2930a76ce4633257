using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TellaVio.Entities.Libs;
using TellaVio.Handheld;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// Base of the handheld's SQLite repositories: the store, the SQL dialect, and the one lock that
    /// every repository call takes, so only one call uses the shared connection at a time.
    /// </summary>
    public class Repository
    {
        /// <summary>Shared by every repository; not re-entrant, so a locked section must not call a locking member.</summary>
        public static AsyncLock Mutex { get; } = new AsyncLock();

        protected readonly ISQLite iSqlLite;
        protected readonly ISqlFormatter sqlFormatter;

        public Repository(ISQLite connection, ISqlFormatter sqlFormatter)
        {
            iSqlLite = connection;
            this.sqlFormatter = sqlFormatter;
        }

        /// <summary>
        /// Opens the store, creating its tables when the file has none yet.
        /// </summary>
        public async Task OpenDatabase([CallerMemberName] string propertyName = "")
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                await HandheldSchema.Ensure(iSqlLite.GetConnection(propertyName)).ConfigureAwait(false);
            }
        }

        /// <summary>Closes the connection, so the file can be replaced.</summary>
        public async Task CloseDatabase()
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                await iSqlLite.GetConnection("CloseDatabase").CloseAsync().ConfigureAwait(false);
            }
        }

        /// <summary>Closes and deletes the local database; the next OpenDatabase starts an empty one.</summary>
        public async Task ResetDatabase()
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                await iSqlLite.GetConnection("ResetDatabase").CloseAsync().ConfigureAwait(false);
                iSqlLite.ResetDatabase(null);
            }
        }
    }
}
