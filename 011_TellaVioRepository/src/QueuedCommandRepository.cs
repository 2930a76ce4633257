/*
 * Stores and queries commands queued for tags and readers, and moves them through the Queued, In
 * Progress and Failed statuses. Each Run method inserts one new Queued row, with its arguments
 * packed into CommandText and separated by colons. The Get methods let workers pick up queued
 * rows, rows due for a retry and active rows, while UpdateLastAttempt and UpdateStatus record
 * outcomes. UpdateFailures and DeleteOld clean up, the latter using a retention count read from
 * the most recent application setting. GetCountByTypeStatus and GetPagedByTypeStatus share one
 * filter builder, so a count and its pages use the same conditions.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using TellaVio.Repository.Interfaces;
using System.Text;
using System;
using TellaVio.Repository.Libs.Extensions;
using System.Data.Common;

namespace TellaVio.Repository
{
    public class QueuedCommandRepository : RepositoryBase<QueuedCommand>, IQueuedCommandRepository
    {
        /// <summary>
        /// Used only by DeleteOld, to read the CommandTrim retention value.
        /// </summary>
        private IApplicationSettingRepository appSettingsRepository;

        public QueuedCommandRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository, TellaVio.Entities.Libs.ISqlFormatter sqlFormatter, ILogger<QueuedCommandRepository> logger)
            : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
        }
        
        /// <summary>
        /// Free-text search looks at the command type and the packed command text.
        /// </summary>
        public override string[] SearchColumns => new[] { "commandtype", "commandtext" };

        public override string TableName => "QueuedCommand";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns => new[] {
            "vtagid", "commandtype", "commandtext", "status", "retrycount", "lastattempt", "created", "reason", "readerid", "amsname", "companyid"
            };     
        
        /// <summary>
        /// Deletes commands older than a day count taken from the latest application setting.
        /// </summary>
        public async Task DeleteOld()
        {
            var entity = await this.appSettingsRepository.GetMostRecent();
            var commandTrim = entity.CommandTrim;
            // A CommandTrim of zero turns the cleanup off entirely.
            if(commandTrim == 0)
            {
                return;
            }

            // One is subtracted before the cutoff is computed. CommandTrim 7 keeps six days,
            // deleting rows created before now minus 6 days. CommandTrim 1 deletes everything
            // created before now.
            commandTrim--;

            var delDate = DateTime.Now.AddDays(-1 * commandTrim);

            using (DbConnection conn = this.GetConnection())
            {
                // The delete has no company condition, so it trims rows for every company at once.
                var sql = "DELETE FROM queuedcommand WHERE created < @cutoff";
                await conn.ExecuteAsync(sql, this.Logger, new
                {
                    cutoff = delDate
                });

            }
        }

        public async Task UpdateFailures(long companyId)
        {
            // Marks In Progress or Queued commands as Failed, with the reason 'Timeout Cleanup',
            // once their lastAttempt lies more than 720 minutes (12 hours) before the time the
            // formatter produces. The statement carries no company condition.
            string sql = string.Format("UPDATE queuedcommand SET status=@failed,reason='Timeout Cleanup' WHERE (status=@inProgress OR status=@queued) and lastAttempt < {0} ",
                        SqlFormatter.GetAddedMinutesFromNow(-720, true));

            using (DbConnection conn = this.GetConnection())
            {
                await conn.ExecuteAsync(sql, this.Logger, new
                {
                    failed = "Failed",
                    inProgress = "In Progress",
                    queued = "Queued"
                });
            }
        }

        /// <summary>
        /// Returns rows still Queued or In Progress, optionally narrowed to one company and one
        /// command type, ordered by id in the ASCDIR direction.
        /// </summary>
        public async Task<List<QueuedCommand>> GetActive(long? companyId, string commandType)
        {            
            StringBuilder sql = new StringBuilder();
            
            // Only null or empty counts as unset here, so a whitespace-only type is still filtered
            // on. GetByTypeStatusSql treats whitespace as unset instead.
            bool typeSet = commandType != null && commandType.Length > 0;
            
            var parameters = new DynamicParameters();

            sql.Append("SELECT * FROM queuedcommand  WHERE ");

            // Each optional filter ends in AND, so the status clause that always follows completes
            // the expression. For example, companyId 5 with type 'Activate' yields WHERE
            // companyid=@companyId AND commandtype=@commandtype AND (status='Queued' or status='In
            // Progress').
            if (companyId.HasValue)
            {
                sql.Append("companyid=@companyId AND ");
                parameters.Add("companyId", companyId.Value);
            }

            if(typeSet)
            {
                sql.Append("commandtype=@commandtype AND ");
                parameters.Add("commandtype", commandType);
            }

            // The status list is written inline rather than as parameters, because it never
            // varies.
            sql.Append("(status='Queued' or status='In Progress')");

            sql.Append(" ORDER BY id ").Append(this.ASCDIR);

            using (DbConnection conn = this.GetConnection())
            {
                var result = await conn.QueryAsync<QueuedCommand>(sql.ToString(), this.Logger, parameters);
                return result.ToList();

            }
        }

        /// <summary>
        /// Builds only the filter fragment, without the WHERE keyword, and adds the matching values
        /// to the caller's DynamicParameters. companyId does not enter the fragment; the callers
        /// pass it to the base query separately. With no filters set, the result is an empty
        /// string.
        /// </summary>
        private string GetByTypeStatusSql(long? companyId, string commandType, string status, DateTime? beforeDate, DynamicParameters parameters)
        {
            StringBuilder sql = new StringBuilder();            
            bool typeSet = !string.IsNullOrWhiteSpace(commandType);
            bool statusSet = !string.IsNullOrWhiteSpace(status);

            if (typeSet)
            {
                sql.Append(" commandtype=@commandtype ");
                parameters.Add("commandtype", commandType);
            }
            if (beforeDate.HasValue)
            {

                // AND is added only when an earlier clause exists. With only beforeDate and status
                // set, the fragment is ' created < @beforeDate  AND  status=@status'.
                if (sql.Length > 0)
                {
                    sql.Append(" AND ");
                }

                sql.Append(" created < @beforeDate ");
                parameters.Add("beforeDate", beforeDate);
            }
            if (statusSet)
            {

                if (sql.Length > 0)
                {
                    sql.Append(" AND ");
                }

                sql.Append(" status=@status");
                parameters.Add("status", status);
            }


            return sql.ToString();
        }

        public async Task<int> GetCountByTypeStatus(long? companyId, string commandType, string status, string search,            
            DateTime? beforeDate
            )
        {            
            var parameters = new DynamicParameters();
            // A fresh parameter set is created per call and filled by the builder, so the fragment
            // and its values always travel together to GetCountCustom.
            var where = this.GetByTypeStatusSql(companyId, commandType, status, beforeDate, parameters);
            return await this.GetCountCustom(companyId, search, where, parameters);
        }

        public async Task<List<QueuedCommand>> GetPagedByTypeStatus(long? companyId, string commandType, string status, string search,            
            DateTime? beforeDate,
            int page, int pageSize, string orderColumn, string orderDirection
            )
        {            
            var parameters = new DynamicParameters();
            var where = this.GetByTypeStatusSql(companyId, commandType, status, beforeDate, parameters);
            // Uses the same builder as the count, so a page and its total agree on the filter.
            return await this.GetPagedCustom(companyId, search, page, pageSize, orderColumn, orderDirection, where, parameters);
        }

        /// <summary>
        /// Returns Queued rows ordered by id in the ASCDIR direction. Status is the only condition
        /// in the statement.
        /// </summary>
        public async Task<List<QueuedCommand>> GetQueued(long? companyId)
        {            
            StringBuilder sql = new StringBuilder();
            
            sql.Append(this.SelectSection)
                .Append(" WHERE status='Queued'");
            
            sql.Append(" ORDER BY id ").Append(this.ASCDIR);

            using (DbConnection conn = this.GetConnection())
            {
                // No parameter object is passed, because the statement has no placeholders.
                var result = await conn.QueryAsync<QueuedCommand>(sql.ToString(), this.Logger);
                return result.ToList();

            }
        }

        /// <summary>
        /// Returns the Queued rows for one reader in id order, across companies.
        /// </summary>
        public async Task<List<QueuedCommand>> GetQueuedByReader(long readerId)
        {            
            StringBuilder sql = new StringBuilder();

            sql.Append(this.SelectSection)
                .Append(" WHERE status='Queued' and readerid=@readerId");

            sql.Append(" ORDER BY id ").Append(this.ASCDIR);

            using (DbConnection conn = this.GetConnection())
            {
                var result = await conn.QueryAsync<QueuedCommand>(sql.ToString(), this.Logger, new
                {
                    readerId                    
                });
                return result.ToList();

            }
        }

        /// <summary>
        /// Returns In Progress rows whose lastattempt, converted by GetColumnAtUtcTime, lies more
        /// than 20 minutes before the formatter's current time.
        /// </summary>
        public async Task<List<QueuedCommand>> GetRetry(long? companyId)
        {            
            StringBuilder sql = new StringBuilder();
            
            sql.Append(this.SelectSection)
                .Append(" WHERE status='In Progress' AND ")
                .Append(SqlFormatter.GetColumnAtUtcTime("lastattempt"))
                .Append(" < ")
                .Append(SqlFormatter.GetAddedMinutesFromNow(-20, true));
            
            using (DbConnection conn = this.GetConnection())
            {
                var result = await conn.QueryAsync<QueuedCommand>(sql.ToString(), this.Logger);

                return result.ToList();
            }
        }

        /// <summary>
        /// Returns In Progress rows for the given readers that have waited over 20 minutes. A row
        /// never attempted, with lastattempt null, is judged by its created time instead.
        /// </summary>
        public async Task<List<QueuedCommand>> GetRetryByReaders(List<long> readerIds)
        {
            // An empty list returns at once, which also avoids building the clause 'readerid in
            // ()'.
            if(readerIds.Count == 0)
            {
                return new List<QueuedCommand>();
            }

            // The ids are longs, so the joined text holds only digits, minus signs and commas. For
            // example, [3, 7] gives 'readerid in (3,7)'.
            string readerStr = string.Join<long>(",", readerIds);
            StringBuilder sql = new StringBuilder();

            sql.Append(this.SelectSection)
                .Append(" WHERE status='In Progress' AND readerid in (").Append(readerStr).Append(") and ( ")
                .Append(SqlFormatter.GetColumnAtUtcTime("lastattempt"))
                .Append(" < ")
                .Append(SqlFormatter.GetAddedMinutesFromNow(-20, true))
                .Append(" or (lastattempt is null and ")
                .Append(SqlFormatter.GetColumnAtUtcTime("created"))
                .Append(" < ")
                .Append(SqlFormatter.GetAddedMinutesFromNow(-20, true))
                .Append("))");


            using (DbConnection conn = this.GetConnection())
            {
                var result = await conn.QueryAsync<QueuedCommand>(sql.ToString(), this.Logger);
                return result.ToList();

            }
        }

        /// <summary>
        /// Returns Queued rows for one AMS name and company created after lastChecked. The name is
        /// upper-cased before the comparison. A null name stays null, and amsName=null matches no
        /// row in SQL.
        /// </summary>
        public async Task<List<QueuedCommand>> GetQueuedCommandsByAms(string amsName, DateTimeOffset lastChecked, long? companyId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                StringBuilder sql = new StringBuilder();

                sql.Append(this.SelectSection)
                    .Append(" WHERE status='Queued' and amsName=@amsName and created>@lastChecked and companyid=@companyId");


                var result = await conn.QueryAsync<QueuedCommand>(sql.ToString(), this.Logger, new
                {
                    amsName = amsName?.ToUpper(),
                    companyId,
                    lastChecked
                });

                return result.ToList();
            }
        }

        /// <summary>
        /// Returns Queued rows for the upper-cased AMS name and company whose lastattempt is more
        /// than one hour before the formatter's reference time.
        /// </summary>
        public async Task<List<QueuedCommand>> GetRetryCommandsByAms(string amsName, long? companyId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                StringBuilder sql = new StringBuilder();

                sql.Append(this.SelectSection)
                    .Append(" WHERE status='Queued' and amsname=@amsName and companyid=@companyId and lastattempt < ")
                    .Append(SqlFormatter.GetAddedHoursFromNow(-1, false));


                var result = await conn.QueryAsync<QueuedCommand>(sql.ToString(), this.Logger, new
                {
                    amsName = amsName?.ToUpper(),
                    companyId
                });

                return result.ToList();
            }
        }

        public async Task UpdateLastAttempt(long companyId, long queuedCommandId, bool incrementRetry, string message)
        {
            // Status is assigned before the retry increment in the SET list, so the CASE sees the
            // count from before this update. A row at 3 becomes In Progress with a count of 4, and
            // the next call turns it Failed. Without incrementRetry the count stays put, so a row
            // below 4 remains In Progress. lastattempt is set to the formatter's current time.
            StringBuilder sql = new StringBuilder("UPDATE queuedcommand SET status=case when retrycount < 4 then 'In Progress' else 'Failed' end, reason=@message, lastattempt=").Append(SqlFormatter.GetCurrentTime(false));

            if(incrementRetry)
            {
                sql.Append(", retrycount=retrycount+1 ");
            }

            // The id and companyId are longs written into the text; only the message is passed as
            // a parameter.
            sql.Append(" WHERE id=").Append(queuedCommandId).Append(" and companyid=").Append(companyId);

            
            using (DbConnection conn = this.GetConnection())
            {
                await conn.ExecuteAsync(sql.ToString(), this.Logger, new
                {
                    message
                });
            }
        }

        /// <summary>
        /// The row is matched by id only; companyId does not enter the statement.
        /// </summary>
        public async Task UpdateStatus(long companyId, long id, string status, string reason)
        {
            var sql = "UPDATE queuedcommand SET status=@status, reason=@reason WHERE id=" + id;
            using (DbConnection conn = this.GetConnection())
            {
                await conn.ExecuteAsync(sql, this.Logger, new
                {
                    status,
                    reason
                });
            }
        }

        /// <summary>
        /// Every Run method follows one pattern. It builds a Queued row with RetryCount 0 and with
        /// LastAttempt and Created set to local now, then inserts it through the base Insert with
        /// an empty string as the last argument and returns the result as the new id. Tag commands
        /// fill ValleVikID, and reader commands fill ReaderID.
        /// </summary>
        public async Task<long> RunActivate(long companyId, string tagID)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Activate",
                    CommandText = tagID,
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        public async Task<long> RunResetTag(long companyId, string tagID)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Reset Tag",
                    CommandText = tagID,
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        public async Task<long> RunResetNetwork(long companyId, long readerId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                // Reader commands leave ValleVikID unset, and this one sends no arguments.
                var qc = new QueuedCommand()
                {
                    ReaderID = readerId,
                    CommandType = "Reset Network",
                    CommandText = string.Empty,
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        public async Task<long> RunDwellTime(long companyId, string tagID, int dwellTime)
        {

            // activate is really dwell

            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Activate",
                    CommandText = tagID,
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);

            }
        }

        public async Task<long> RunGetPosition(long companyId, string tagID)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Get Position",
                    CommandText = tagID,
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        /// <summary>
        /// CommandText is the tag, a colon, then Boolean.ToString of enabled, for example 'T1:True'
        /// or 'T1:False'.
        /// </summary>
        public async Task<long> RunSetAccelSensor(long companyId, string tagID, bool enabled)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Accel Sensor",
                    CommandText = tagID + ":" + enabled.ToString(),
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        public async Task<long> RunSetAlgorithmType(long companyId, string tagID, string algorithmType, double? tuning, int? maxFloor, int? minFloor)
        {

            // Missing values fall back to 127 for maxFloor, -127 for minFloor and 0.1875 for
            // tuning. A call with only tag 'T1' and type 'A' therefore yields
            // 'T1:A:0.1875:127:-127' in a culture that uses a dot as the decimal separator.
            if(!maxFloor.HasValue)
            {
                maxFloor = 127;
            }

            if (!minFloor.HasValue)
            {
                minFloor = -127;
            }

            if (!tuning.HasValue)
            {
                tuning = 0.1875;
            }

            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Set Algorithm",
                    CommandText = tagID + ":" + algorithmType + ":" + tuning.ToString() + ":" + maxFloor.ToString() + ":" + minFloor.ToString(),
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        /// <summary>
        /// Decimals keep their scale when printed, so x 1.5m, y 2.0m and z 3 give
        /// 'T1:1.5:2.0:3:Fixed'. The separator follows the current culture.
        /// </summary>
        public async Task<long> RunSetPosition(long companyId, string tagID, decimal x, decimal y, int z)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Set Position",
                    CommandText = tagID + ":" + x.ToString() + ":" + y.ToString() + ":" + z.ToString() + ":Fixed",
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        /// <summary>
        /// The interval string is passed through as CommandText unchanged, with no parsing or
        /// checking here.
        /// </summary>
        public async Task<long> RunSetReportingInterval(long companyId, long readerId, string interval)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ReaderID = readerId,
                    CommandType = "Set Reporting Interval",
                    CommandText = interval,
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        /// <summary>
        /// The flag becomes 'On' or 'Off' before the threshold, so securityMode true with
        /// thresholdDbm -70 gives 'On:-70'.
        /// </summary>
        public async Task<long> RunSetSecurityMode(long companyId, long readerId, bool securityMode, int thresholdDbm)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var onStr = securityMode ? "On" : "Off";

                var qc = new QueuedCommand()
                {
                    ReaderID = readerId,
                    CommandType = "Set Security",
                    CommandText = onStr + ":" + thresholdDbm.ToString(),
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }

        /// <summary>
        /// CommandText has the form tag:type:threshold:duration. For example, 'T1', 'X', 25.5m and
        /// 10 give 'T1:X:25.5:10'.
        /// </summary>
        public async Task<long> RunSetThreshold(long companyId, string tagID, string thresholdType, decimal threshold, int duration)
        {
            using (DbConnection conn = this.GetConnection())
            {
                var qc = new QueuedCommand()
                {
                    ValleVikID = tagID,
                    CommandType = "Set Threshold",
                    CommandText = tagID + ":" + thresholdType + ":" + threshold.ToString() + ":" + duration.ToString(),
                    Status = "Queued",
                    RetryCount = 0,
                    LastAttempt = DateTime.Now,
                    Created = DateTime.Now
                };

                return await this.Insert(companyId, qc, string.Empty);
            }
        }
    }
}
