/*
 * Declares the SQL text a formatter supplies: an open-able connection, a LIKE operator, boolean
 * literals, insert, limit and paging wrappers around a given query, date arithmetic on columns or
 * the current time, and length and lowercase functions.
 */
using System.Data.Common;

namespace TellaVio.Entities.Libs
{
    public interface ISqlFormatter
    {
        string LikeOperator { get; }
        DbConnection GetConnection();
        string GetBool(bool boolVal);
        /// <summary>
        /// Callers that omit keyColumn get "id".
        /// </summary>
        string GetInsert(string sql, string keyColumn = "id");
        string GetLimitX(string sql, int limit);
        string GetCurrentTime(bool addUTCOffset = false);
        string GetColumnAtUtcTime(string fromColumn);
        string GetAddedSeconds(string addFrom, int seconds);
        string GetAddedSecondsFromNow(int seconds, bool utcTime);
        string GetAddedMinutes(string addFrom, int minutes);
        string GetAddedMinutesFromNow(int minutes, bool utcTime);
        string GetAddedMinutesFromMinuteField(string addFrom, string dateTimeField);
        string GetAddedHours(string addFrom, int hours);
        /// <summary>
        /// One overload adds a fixed number of hours and the other takes a column; only this one
        /// makes utcTime optional, defaulting to false.
        /// </summary>
        string GetAddedHoursFromNow(int hours, bool utcTime = false);
        string GetAddedHoursFromNow(string column, bool utcTime);
        string GetPaged(string sql, int page, int pageSize);
        string GetLength(string columnName);
        string GetLowerCase(string columnName);
        string GetIn(long[] ids);
        bool SupportFastImport();
    }
}
