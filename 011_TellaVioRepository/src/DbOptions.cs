/*
 * Holds database connection settings, a pool size defaulting to 100, and a flag, default true,
 * that GpsLocationHistoryRepository reads to keep only movement rows.
 */
namespace TellaVio.Repository
{
    public class DbOptions
    {
        public string DbHostname { get; set; }
        public string DbUsername { get; set; }
        public string DbPassword { get; set; }
        public string DbName { get; set; }
        public string DbType { get; set; }
        public int DbPort { get; set; }
        public string ConnectionString { get; set; }
        public int MaxPoolSize { get; set; } = 100;

        public bool OnlyShowGpsLocationHistoriesWithMovements { get; set; } = true;
    }
}
