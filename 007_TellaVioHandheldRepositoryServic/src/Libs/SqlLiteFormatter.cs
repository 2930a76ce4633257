using System;
using System.Data.Common;
using TellaVio.Entities.Libs;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// The SQLite dialect of the handheld store. sqlite-net keeps a DateTimeOffset as its UTC ticks,
    /// so the time expressions here work in ticks too.
    /// </summary>
    public class SqlLiteFormatter : ISqlFormatter
    {
        const long TicksPerSecond = 10000000;
        const string NowTicks = "(CAST((julianday('now') - 2440587.5) * 86400.0 AS INTEGER) * 10000000 + 621355968000000000)";

        public string LikeOperator => " LIKE ";

        /// <summary>The store is reached through sqlite-net (ISQLite), which has no ADO.NET connection.</summary>
        public DbConnection GetConnection() => throw new NotSupportedException("The handheld store is reached through ISQLite.GetConnection");

        public string GetBool(bool boolVal) => boolVal ? "1" : "0";

        /// <summary>SQLite gives the key through last_insert_rowid(), so the insert stays as it is.</summary>
        public string GetInsert(string sql, string keyColumn = "id") => sql;

        public string GetLimitX(string sql, int limit) => sql + " LIMIT " + limit;

        /// <summary>Ticks are kept in UTC, so local and UTC "now" are the same value.</summary>
        public string GetCurrentTime(bool utcTime) => " " + NowTicks + " ";

        public string GetColumnAtUtcTime(string fromColumn) => fromColumn;

        public string GetAddedSeconds(string addFrom, int seconds) => $"({addFrom} + {seconds} * {TicksPerSecond})";

        public string GetAddedSecondsFromNow(int seconds, bool utcTime) => GetAddedSeconds(NowTicks, seconds);

        public string GetAddedMinutes(string addFrom, int minutes) => GetAddedSeconds(addFrom, minutes * 60);

        public string GetAddedMinutesFromNow(int minutes, bool utcTime) => GetAddedSeconds(NowTicks, minutes * 60);

        public string GetAddedMinutesFromMinuteField(string addFrom, string dateTimeField) => $"({dateTimeField} + {addFrom} * 60 * {TicksPerSecond})";

        public string GetAddedHours(string addFrom, int hours) => GetAddedSeconds(addFrom, hours * 3600);

        public string GetAddedHoursFromNow(int hours, bool utcTime) => GetAddedSeconds(NowTicks, hours * 3600);

        public string GetAddedHoursFromNow(string column, bool utcTime) => $"({NowTicks} + {column} * 3600 * {TicksPerSecond})";

        public string GetPaged(string sql, int page, int pageSize) => $"{sql} LIMIT {pageSize} OFFSET {page * pageSize} ";

        public string GetLength(string columnName) => $"length({columnName})";

        public string GetLowerCase(string columnName) => $"lower({columnName})";

        public string GetIn(long[] ids) => " IN (" + string.Join(",", ids) + ") ";

        public bool SupportFastImport() => false;
    }
}
