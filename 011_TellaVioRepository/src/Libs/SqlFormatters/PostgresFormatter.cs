/*
 * Produces PostgreSQL-dialect SQL fragments as plain strings for date arithmetic, booleans,
 * paging, row limits, returning insert keys and case handling, and opens Npgsql connections. The
 * constructor fixes the connection string once. Every other member except GetConnection only
 * pastes its arguments into text and does not touch the database, so column names and SQL passed
 * in must already be valid SQL.
 */
using TellaVio.Entities.Libs;
using Npgsql;
using System;
using System.Data.Common;
using System.Linq;

namespace TellaVio.Repository.Libs.SqlFormatters
{
    public class PostgresFormatter : ISqlFormatter
    {
        protected string connStr;

        public string LikeOperator => " ILIKE ";


        public PostgresFormatter(DbOptions settings)
        {
            // A non-blank ConnectionString wins; otherwise one is assembled from the separate
            // settings. Placeholder {4} is DbPort, so host "db", port 5432 gives
            // "Host=db;Port=5432;...".
            if (string.IsNullOrWhiteSpace(settings.ConnectionString))
            {
                connStr = String.Format(
                    "Host={0};Port={4};Username={1};Password={2};Database={3}",
                    settings.DbHostname, settings.DbUsername, settings.DbPassword, settings.DbName, settings.DbPort);
            }
            else
            {
                connStr = settings.ConnectionString;
            }
        }



        #region SQL specific
        /// <summary>
        /// Returns quoted 't' or 'f' literals, which PostgreSQL accepts as boolean input.
        /// </summary>
        public string GetBool(bool boolVal)
        {
            if (boolVal)
                return "'t'";
            return "'f'";
        }
        public string GetAddedHours(string addFrom, int hours)
        {
            // Multiplies a one-hour interval by the count, so GetAddedHours("created", 3) yields
            // "created + (3 * interval '1 hour') "; a negative count subtracts.
            return $"{addFrom} + ({hours} * interval '1 hour') ";
        }

        public string GetAddedHoursFromNow(int hours, bool utcTime)
        {
            string sql = null;
            if (utcTime)
            {
                // "now() at time zone 'utc'" gives the current UTC time as a timestamp without a
                // zone, so it compares with columns that store UTC values without an offset.
                sql = $" now() at time zone 'utc' + ({hours} * interval '1 hour') ";
            }
            else
            {
                sql = $" now() + ({hours} * interval '1 hour') ";
            }
            return sql;
        }
        public string GetAddedHoursFromNow(string column, bool utcTime)
        {
            string sql = null;
            if (utcTime)
            {
                // Here the column's value is the multiplier, so it must hold a numeric hour count,
                // not a date.
                sql = $" now() at time zone 'utc' + ({column} * interval '1 hour') ";
            }
            else
            {
                sql = $" now() + ({column} * interval '1 hour') ";
            }
            return sql;
        }

        public string GetAddedMinutes(string addFrom, int minutes)
        {
            return $"{addFrom} + ({minutes} * interval '1 minute') ";
        }

        public string GetAddedMinutesFromMinuteField(string addFrom, string dateTimeField)
        {
            // Note the argument order: addFrom is the minute count and dateTimeField is the base
            // time, giving "base + (count * interval '1 minute') ".
            return $"{dateTimeField} + ({addFrom} * interval '1 minute') ";
        }

        public string GetAddedMinutesFromNow(int minutes, bool utcTime)
        {
            string sql = null;
            if (utcTime)
            {
             sql = $" now() at time zone 'utc' + ({minutes} * interval '1 minute') ";
            }
            else
            {
                sql = $" now() + ({minutes} * interval '1 minute') ";
            }
                return sql;
        }
        public string GetAddedSeconds(string addFrom, int seconds)
        {
            return $"{addFrom} + ({seconds} * interval '1 second') ";
        }

        public string GetAddedSecondsFromNow(int seconds, bool utcTime)
        {
            string sql = null;
            if (utcTime)
            {
                sql = $" now() at time zone 'utc' + ({seconds} * interval '1 second') ";
            }
            else
            {
                sql = $" now() + ({seconds} * interval '1 second') ";
            }
            return sql;
        }

        public string GetCurrentTime(bool utcTime)
        {
            if (utcTime)
            {
                return " now() at time zone 'utc' ";
            }
            else
            {
                return " now() ";
            }
        }

        public string GetInsert(string sql, string keyColumn = "id")
        {
            // RETURNING makes the insert produce the key column as a result row, so a scalar call
            // on the returned SQL yields the new key.
            return sql +  " RETURNING " + keyColumn + " ";
        }

        public string GetLimitX(string sql, int limit)
        {
            return sql + " LIMIT " + limit.ToString();
        }

        public string GetPaged(string sql, int page, int pageSize)
        {
            // Pages are counted from zero: page 2 with pageSize 20 skips 40 rows, giving "LIMIT 20
            // OFFSET 40".
            int skip = page * pageSize;
            return $"{sql} LIMIT {pageSize} OFFSET {skip} ";
        }

        public DbConnection GetConnection() 
        {
            var connection = (DbConnection)new NpgsqlConnection(
                connStr
                );
            // The connection is returned already open; the caller owns it and must dispose it.
            connection.Open();
            return connection;
        }

        public string GetColumnAtUtcTime(string fromColumn)
        {
            return $"{fromColumn} at time zone 'utc' ";
        }

        public string GetLength(string columnName)
        {
            return $" length({columnName}) ";
        }

        public string GetIn(long[] ids)
        {
            // The ids are joined as bare numbers, so {1,2,3} becomes " IN(1,2,3) " with no
            // parameters involved.
            string allIds = String.Join(",", ids);

            return $" IN({allIds}) ";
        }

        public string GetLowerCase(string columnName)
        {
            return $"lower({columnName})";
        }

        public bool SupportFastImport()
        {
            // Reports that this formatter offers no fast import; the SQL Server formatter reports
            // true.
            return false;
        }
        #endregion

    }
}
