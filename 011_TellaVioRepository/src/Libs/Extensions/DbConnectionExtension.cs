/*
 * Wraps Dapper's async query and execute calls on IDbConnection with versions that also take an
 * ILogger. Each wrapper first passes the SQL and parameter object through ValleVikNames.Parameters
 * and keeps whatever it returns. It then hands the SQL and that result to WriteLog, and only
 * afterwards runs the Dapper call with the same values. WriteLog turns the parameters into one
 * debug line and catches its own exceptions, so a logging failure does not stop the database call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Text;
using Dapper;
using Microsoft.Extensions.Logging;

namespace TellaVio.Repository.Libs.Extensions
{
    public static class DbConnectionExtension
    {
        /// <summary>
        /// Returns Dapper's count of affected rows; unlike the query wrappers it builds a
        /// CommandDefinition, but the same five values reach Dapper.
        /// </summary>
        public static Task<int> ExecuteAsync(this IDbConnection cnn, string sql, ILogger logger, object param = null, IDbTransaction transaction = null, int? commandTimeout = null,
             CommandType? commandType = null)
        {
            // The parameter object is replaced before logging, so the log shows the values that
            // are actually sent to the database rather than the caller's original object.
            param = ValleVikNames.Parameters(sql, param);
            WriteLog(logger, sql, param);

            return cnn.ExecuteAsync(new CommandDefinition(sql, param, transaction, commandTimeout, commandType));
        }

        public static async Task<IEnumerable<T>> QueryAsync<T>(this IDbConnection cnn, string sql, ILogger logger, object param = null, IDbTransaction transaction = null, int? commandTimeout = null,
             CommandType? commandType = null)
        {
            param = ValleVikNames.Parameters(sql, param);
            WriteLog(logger, sql, param);

            // Dapper maps every returned row to T; an empty result gives an empty sequence rather
            // than null.
            return  await cnn.QueryAsync<T>(sql, param, transaction, commandTimeout, commandType);
        }

        public static async Task<IEnumerable<dynamic>> QueryAsync(this IDbConnection cnn, string sql, ILogger logger, object param = null, IDbTransaction transaction = null, int? commandTimeout = null,
    CommandType? commandType = null)
        {
            param = ValleVikNames.Parameters(sql, param);
            WriteLog(logger, sql, param);

            // Without a type argument Dapper returns each row as a dynamic object whose members
            // are the column names.
            return await cnn.QueryAsync(sql, param, transaction, commandTimeout, commandType);
        }


        public static async Task<T> QuerySingleOrDefaultAsync<T>(this IDbConnection cnn, string sql, ILogger logger, object param = null, IDbTransaction transaction = null, int? commandTimeout = null,
            CommandType? commandType = null)
        {
            param = ValleVikNames.Parameters(sql, param);
            WriteLog(logger, sql, param);

            // Dapper returns default(T) when no row comes back and throws when more than one row
            // does.
            return await cnn.QuerySingleOrDefaultAsync<T>(sql, param, transaction, commandTimeout, commandType);
        }

        public static async Task<T> QuerySingleAsync<T>(this IDbConnection cnn, string sql, ILogger logger, object param = null, IDbTransaction transaction = null, int? commandTimeout = null,
CommandType? commandType = null)
        {
            param = ValleVikNames.Parameters(sql, param);
            WriteLog(logger, sql, param);

            // Dapper throws unless the query returns exactly one row.
            return await cnn.QuerySingleAsync<T>(sql, param, transaction, commandTimeout, commandType);
        }

        public static async Task<T> QueryFirstOrDefaultAsync<T>(this IDbConnection cnn, string sql, ILogger logger, object param = null, IDbTransaction transaction = null, int? commandTimeout = null,
            CommandType? commandType = null)
        {
            param = ValleVikNames.Parameters(sql, param);
            WriteLog(logger, sql, param);

            // Dapper takes the first row and ignores the rest, returning default(T) on an empty
            // result.
            return await cnn.QueryFirstOrDefaultAsync<T>(sql, param, transaction, commandTimeout, commandType);
        }

        public static async Task<T> ExecuteScalarAsync<T>(this IDbConnection cnn, string sql, ILogger logger, object param = null, IDbTransaction transaction = null, int? commandTimeout = null,
            CommandType? commandType = null)
        {
            param = ValleVikNames.Parameters(sql, param);
            WriteLog(logger, sql, param);

            // Dapper returns the first column of the first row, converted to T.
            return await cnn.ExecuteScalarAsync<T>(sql, param, transaction, commandTimeout, commandType);
        }


        /// <summary>
        /// Builds a text like "Parameters-Id = 5,Name = x," with a trailing comma kept, and logs it
        /// together with the SQL at Debug level.
        /// </summary>
        private static void WriteLog(ILogger logger, string sql, object parameters = null)
        {
            try
            {
                // The whole string is only built when Debug logging is enabled, so reflection and
                // formatting cost nothing otherwise.
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    StringBuilder sbParams = new StringBuilder("Parameters-");

                    // DynamicParameters exposes its entries by name rather than as properties, so
                    // it needs its own branch.
                    if (parameters is DynamicParameters)
                    {
                        var p = (DynamicParameters)parameters;

                        foreach (string paramName in p.ParameterNames)
                        {
                            object paramVal = p.Get<object>(paramName);

                            if (paramVal.GetType() == typeof(DateTimeOffset))
                            {
                                var dtoValue = (DateTimeOffset)paramVal;
                                // Converts to UTC before formatting with the sortable "s" pattern:
                                // an offset of +02:00 at 14:30 is logged as 12:30 in the form
                                // yyyy-MM-ddTHH:mm:ss.
                                var utcTime = dtoValue.ToUniversalTime().ToString("s");
                                sbParams.Append(paramName).Append(" = ").Append(utcTime).Append(",");

                            }
                            else
                            {
                                sbParams.Append(paramName).Append(" = ").Append(paramVal)
                                    .Append(',');
                            }
                        }
                    }
                    else if (parameters != null)
                    {
                        // Any other non-null object, such as an anonymous type, is read through
                        // its public properties by reflection.
                        PropertyInfo[] paramProps = parameters.GetType().GetProperties();

                        for (int p = 0; p < paramProps.Length; ++p)
                        {
                            string name = paramProps[p].Name;
                            var value = paramProps[p].GetValue(parameters);
                            if (paramProps[p].PropertyType == typeof(DateTimeOffset) && value != null)
                            {
                                var dtoValue = (DateTimeOffset)value;
                                // Unlike the DynamicParameters branch, the value is formatted in
                                // its own offset and not converted to UTC first.
                                var dtoTime = dtoValue.ToString("s");
                                sbParams.Append(name).Append(" = ").Append(dtoTime).Append(",");
                            }
                            else if (value != null && !String.IsNullOrWhiteSpace(value.ToString()))
                            {
                                sbParams.Append(name).Append(" = ").Append(value)
                                    .Append(',');
                            }
                        }
                    }
                    logger.LogDebug($"SQL: {sql} {Environment.NewLine} {sbParams.ToString()} {Environment.NewLine}");
                }
            }
            catch (Exception x)
            {
                // Only the message and stack trace are logged and the exception is not rethrown,
                // so the caller's database call still runs.
                logger.LogError("Error in DbConnection.WriteLog: " + x.Message + " " + x.StackTrace);
            }
        }
    }
}
