/*
 * Produces SQL Server-dialect SQL fragments with the same member set as the PostgreSQL formatter,
 * so calling code can build a query once and let the chosen formatter supply the dialect. Date
 * arithmetic is built from DATEADD, with the current time coming from GetCurrentTime. Some
 * members, such as GetLowerCase and GetColumnAtUtcTime, hand the column back unchanged.
 * GetConnection opens a SqlClient connection from the string fixed in the constructor.
 */
using TellaVio.Entities.Libs;
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace TellaVio.Repository.Libs.SqlFormatters
{
    public class SqlServerFormatter : ISqlFormatter
    {
        protected string connStr;

        public string LikeOperator => " LIKE ";

        public SqlServerFormatter(DbOptions settings)
        {
            // When no full connection string is given, one is composed with pooling enabled and
            // Max Pool Size taken from MaxPoolSize ({4}); unlike the PostgreSQL formatter no port
            // is used.
            if (string.IsNullOrWhiteSpace(settings.ConnectionString))
            {
                connStr = String.Format(
                    "Server={0}; Database={3}; User Id={1}; Password={2};Min Pool Size=0;Max Pool Size={4};Pooling=true;",
                    settings.DbHostname, settings.DbUsername, settings.DbPassword, settings.DbName, settings.MaxPoolSize);
            }
            else
            {
                connStr = settings.ConnectionString;
            }
        }


        #region Sql specific
        public string GetBool(bool boolVal)
        {
            // Returns bare 1 or 0, the literal form of a bit column.
            if (boolVal)
                return "1";
            return "0";
        }
        public string GetAddedHours(string addFrom, int hours)
        {
            // DATEADD takes unit, count and base in that order, so GetAddedHours("created", 3)
            // yields " DATEADD(hour,3,created)".
            return $" DATEADD(hour,{hours},{addFrom})";
        }

        public string GetAddedHoursFromNow(int hours, bool utcTime)
        {
            return $" DATEADD(hour,{hours},{GetCurrentTime(utcTime)})";
        }

        public string GetAddedHoursFromNow(string column, bool utcTime)
        {
            return $" DATEADD(hour,{column},{GetCurrentTime(utcTime)})";
        }

        public string GetAddedMinutes(string addFrom, int minutes)
        {
            return $" DATEADD(minute,{minutes},{addFrom})";
        }

        public string GetAddedMinutesFromMinuteField(string addFrom, string dateTimeField)
        {
            // addFrom is the minute count and dateTimeField the base, matching the PostgreSQL
            // argument order.
            return $" DATEADD(minute,{addFrom},{dateTimeField})";
        }

        public string GetAddedMinutesFromNow(int minutes, bool utcTime)
        {
            return $" DATEADD(minute,{minutes},{GetCurrentTime(utcTime)})";
        }

        public string GetAddedSeconds(string addFrom, int seconds)
        {
            return $" DATEADD(second,{seconds},{addFrom})";
        }

        public string GetAddedSecondsFromNow(int seconds, bool utcTime)
        {
            return $" DATEADD(second,{seconds},{GetCurrentTime(utcTime)})";
        }

        public string GetCurrentTime(bool utcTime)
        {
            if (utcTime)
            {
                // SYSUTCDATETIME returns UTC without an offset, while the local branch returns a
                // datetimeoffset that carries the server's offset.
                return " SYSUTCDATETIME() ";
            }
            else
            {
                return " SYSDATETIMEOFFSET() ";
            }
        }

        public string GetInsert(string sql, string keyColumn = "id")
        {
            // keyColumn is ignored; SCOPE_IDENTITY returns the identity value generated by the
            // insert in the same scope, as a numeric scalar.
            return sql + ";SELECT SCOPE_IDENTITY();";
        }

        public string GetLimitX(string sql, int limit)
        {
            // Only the first "SELECT " is found, matched case-insensitively, and TOP goes right
            // after its seven characters: "select id from t" with 5 becomes "select  TOP 5 id from
            // t".
            int selectIndx = sql.ToUpper().IndexOf("SELECT ");
            return sql.Insert(selectIndx + 7, " TOP " + limit.ToString() + " ");
        }

       public string GetPaged(string sql, int page, int pageSize)
        {
            int skip = page * pageSize;
            // Pages count from zero as in the PostgreSQL version; SQL Server only accepts OFFSET
            // ... FETCH after an ORDER BY, so the passed SQL must end with one.
            return $"{sql} OFFSET {skip} ROWS FETCH NEXT {pageSize} ROWS ONLY";
        }

        public DbConnection GetConnection()
        {
            var connection = (DbConnection) new SqlConnection(
                connStr
                );
            // The connection is opened before it is returned, and disposing it is left to the
            // caller.
            connection.Open();
            return connection;
        }

        public string GetColumnAtUtcTime(string fromColumn)
        {
            return $" {fromColumn} ";
        }

        public string GetLength(string columnName)
        {
            return $"len({columnName})";
        }

        public string GetIn(long[] ids)
        {
            string allIds = String.Join(",", ids);

            return $" IN({allIds}) ";
        }

        public string GetLowerCase(string columnName)
        {
            // The column name is returned as is, so the case handling of comparisons is left to
            // the database collation.
            return columnName;
        }

        public bool SupportFastImport()
        {
            return true;
        }
        #endregion
    }
}
