using SQLite;
using System.Threading.Tasks;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// The local SQLite store of the handheld (and of the web host that builds a handheld file). Each
    /// host keeps the file where it likes; the repositories take their connection from here.
    /// </summary>
    public interface ISQLite
    {
        SQLiteAsyncConnection GetConnection([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "");
        void TestCorrupt();
        /// <summary>Deletes the file and drops the connection; a non-empty newFile becomes the new file.</summary>
        void ResetDatabase(byte[] newFile = null);
        Task<byte[]> GetSqlFile();
        /// <summary>True when there is no database file yet.</summary>
        bool NewDatabase { get; }
        string DBPath { get; }
        string ID { get; }
    }
}
