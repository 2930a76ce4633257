/*
 * Records when employees are seen at locations and when they leave, and reads that history back
 * for lookups and reports. Rows are added through the base insert, and UpdateTimeLeft later stamps
 * the newest row for an employee, location and company. All reads come from the
 * v_employeelocationhistory view, while updates and deletes target the employeelocationhistory
 * table. Report queries comma-join the view with v_employee and take their WHERE text from one of
 * two GetReportWhereSql overloads. Each overload fills a DynamicParameters that the caller then
 * extends with an optional AND company clause. DeleteOld trims rows using a day count read from
 * the most recent application settings.
 */
using Dapper;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using TellaVio.Repository.Interfaces;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Entities.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    /// <summary>
    /// Table and view names, column lists and default ordering are supplied by overriding
    /// RepositoryBase members. The hand-written SQL below reads from the view and writes to the
    /// table.
    /// </summary>
    public class EmployeeLocationHistoryRepository : RepositoryBase<EmployeeLocationHistory>, IEmployeeLocationHistoryRepository, IRepository<EmployeeLocationHistory>
    {
        /// <summary>
        /// Used only by DeleteOld, to read the retention setting.
        /// </summary>
        IApplicationSettingRepository appSettingsRepository;
        readonly ILogger<LocationHistoryRepository> logger;

        public EmployeeLocationHistoryRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository, ILogger<LocationHistoryRepository> logger,
            ISqlFormatter sqlFormatter) : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
            this.logger = logger;
        }

        public override string[] SearchColumns { get { return new[] { "employeefirst", "employeelastname", "locationname" }; } }

        public override string TableName { get { return "EmployeeLocationHistory"; } }
        public override string SelectTableName { get { return "v_employeelocationhistory"; } }
        public override string DefaultOrderColumn { get { return "id"; } }
        public override string DefaultOrderDirection { get { return "desc"; } }

        public override string[] Columns { get { return new[] { "timeseen", "timeleft", "employeeid", "locationid", "companyid" }; } }

        // valid
        public async Task<List<EmployeeLocationHistory>> GetByEmployee(long? companyId, long employeeId)
        {
            using (var conn = GetConnection())
            {
                // Returns every history row for the employee, newest sighting first. The list is
                // empty when the employee has none.
                var sql = "select * from v_employeelocationhistory where employeeid=@employeeid order by timeseen desc";
                return (await conn.QueryAsync<EmployeeLocationHistory>(sql, logger, new { employeeid = employeeId })).ToList();
            }
        }

        // valid
        public async Task<int> UpdateTimeLeft(long companyId, long employeeId, long locationId)
        {
            using (var conn = GetConnection())
            {
                // The inner query picks the single newest row (highest id) for this employee,
                // location and company. GetLimitX adds the dialect-specific limit of one row. The
                // ids are longs, so they are written straight into the text.
                var inner = SqlFormatter.GetLimitX("select id from employeelocationhistory where " + $"employeeid=" + employeeId + " and locationid=" +
                    locationId + " and companyid=" + companyId + " order by id desc", 1);
                var sql = new StringBuilder();
                // timeleft takes the database's current time from SqlFormatter.GetCurrentTime, not
                // the application clock. At most one row changes, and the returned count is 0 when
                // no matching history row exists.
                sql.Append("update employeelocationhistory set timeleft=").Append(SqlFormatter.GetCurrentTime()).Append(" where id=(").Append(inner).Append(")");
                return await conn.ExecuteAsync(sql.ToString(), logger);
            }
        }
        // valid
        public async Task<int> UpdateTimeLeft(long companyId, string tagID, long locationId)
        {
            using (var conn = GetConnection())
            {
                if (tagID == "00CE6E")
                {
                    logger.LogError("#######################################" + " LocationHistoryRepo.UpdateTimeLeft.");
                }
                // Works like the overload above, but the employee is found from the tag: the
                // single @tagID parameter is matched against both employee.vtagid and
                // employee.rfidtag.
                var inner = SqlFormatter.GetLimitX("select id from employeelocationhistory where " +
                    $"employeeid=(select id from employee WHERE vtagid=@tagID or rfidtag=@tagID) and locationid=" + locationId + " and companyid=" + companyId + " order by id desc", 1);
                var sql = new StringBuilder();
                sql.Append("update employeelocationhistory set timeleft=").Append(SqlFormatter.GetCurrentTime()).Append(" where id=(").Append(inner).Append(")");

                // Returns the affected row count, which is 0 when no employee carries the tag or
                // no history row matches.
                return await conn.ExecuteAsync(sql.ToString(), logger, new { tagID = tagID });
            }
        }

        // DUPLICATION OF TWO METHODS
        private string GetReportWhereSql(int numberOfDays, DynamicParameters parameters)
        {
            // Builds the work-window filter from the join condition plus a lower bound on
            // timeseen. For example, numberOfDays = 3 passes -72 hours, so only rows seen in the
            // last three days remain. The bound is rendered into the text by SqlFormatter, and
            // nothing is added to parameters here.
            StringBuilder sqlString = new StringBuilder();
            StringBuilder baseSqlString = new StringBuilder();
            baseSqlString.Append("lh.employeeid=v_employee.id ");
            baseSqlString.Append($" and lh.timeseen > {SqlFormatter.GetAddedHoursFromNow(-24 * numberOfDays)}");
            // Returns the filter prefixed with WHERE, ready for callers to append.
            sqlString.Append(" WHERE ").Append(baseSqlString.ToString());
            return sqlString.ToString();
        }

        // valid reviewed. 4 may 2019
        public async Task DeleteOld()
        {
            // A LocationHistoryTrim of 0 turns trimming off.
            var settings = await appSettingsRepository.GetMostRecent();
            var days = settings.LocationHistoryTrim;
            if(days == 0) { return; }
            days = days - 1 ; // this makes the number of Days actual number of dates.
            // Worked example: a setting of 7 gives days = 6, so the cutoff is six days before now
            // and rows with an older timeseen are deleted. A setting of 1 puts the cutoff at the
            // current moment. The cutoff comes from the application clock and is sent as a
            // parameter.
            var cutOff = DateTimeOffset.Now.AddDays(days * -1);
            using (var conn = GetConnection())
            {
                var sql = $"DELETE FROM employeelocationhistory WHERE timeseen < @cutoff";
                await conn.ExecuteAsync(sql, logger, new { cutoff = cutOff });
            }
        }

        // valid reviewed. 4 may 2019
        /// <summary>
        /// In the case of out of sync where cars return without having been observed.
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="employeeID"></param>
        /// <param name="locationID"></param>
        /// <returns></returns>
        public async Task Insert(long companyId, long employeeId, long locationId)
        {
            using (var conn = GetConnection())
            {
                // The new row stores the current local time as timeseen and leaves timeleft unset
                // until UpdateTimeLeft stamps it. The company is passed to base.Insert rather than
                // set on the entity.
                var employeeLocationHistory = new EmployeeLocationHistory()
                {
                    EmployeeID = employeeId,
                    LocationID = locationId,
                    TimeSeen = DateTime.Now
                };
                await base.Insert(companyId, employeeLocationHistory, "Test");
            }
        }

        // DUPLICATION OF TWO METHODS
        private string GetReportWhereSql(bool groupByEmployee, string firstName, string lastName, string email, string location, DynamicParameters parameters)
        {
            StringBuilder sqlString = new StringBuilder();
            StringBuilder baseSqlString = new StringBuilder();
            // The join condition is always written first, so baseSqlString is never empty. As a
            // result, every filter below is prefixed with AND and the output always begins with
            // WHERE, which lets callers append further AND clauses directly.
            baseSqlString.Append("lh.employeeid=v_employee.id ");
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                if (baseSqlString.Length > 0)
                {
                    baseSqlString.Append(" AND ");
                }
                baseSqlString.Append("v_employee.firstName").Append(SqlFormatter.LikeOperator).Append(" @firstName ");
                // Each filter binds a parameter with the same name as its placeholder, after
                // passing the value through formatForLike. A null, empty or whitespace-only input
                // adds neither a clause nor a parameter.
                parameters.Add("firstName", formatForLike(firstName));
            }
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                if (baseSqlString.Length > 0)
                {
                    baseSqlString.Append(" AND ");
                }
                baseSqlString.Append("v_employee.lastName").Append(SqlFormatter.LikeOperator).Append(" @lastName ");
                parameters.Add("lastName", formatForLike(lastName));
            }
            if (!string.IsNullOrWhiteSpace(email))
            {
                if (baseSqlString.Length > 0)
                {
                    baseSqlString.Append(" AND ");
                }
                baseSqlString.Append("v_employee.email").Append(SqlFormatter.LikeOperator).Append(" @email ");
                parameters.Add("email", formatForLike(email));
            }
            if (!string.IsNullOrWhiteSpace(location))
            {
                if (baseSqlString.Length > 0)
                {
                    baseSqlString.Append(" AND ");
                }
                // When grouping by employee, the location filter tests the employee's location
                // from v_employee. Otherwise it tests the location stored on each history row.
                if (groupByEmployee)
                {
                    baseSqlString.Append("v_employee.locationname ");
                }
                else
                {
                    baseSqlString.Append("lh.locationname ");
                }
                baseSqlString.Append(SqlFormatter.LikeOperator).Append(" @locationname ");
                parameters.Add("locationname", formatForLike(location));
            }
            // Build the complete where sql
            if (baseSqlString.Length > 0)
            {
                sqlString.Append(" WHERE ");
            }
            sqlString.Append(baseSqlString.ToString());
            return sqlString.ToString();
        }

        // valid reviewed. 4 may 2019
        public async Task<int> GetReportCount(long? companyId, bool groupByEmployee, string firstName,
            string lastName, string email, string location)
        {
            var sql = new StringBuilder();
            // Shares its FROM, WHERE and company clause with GetReportItems, so for the same
            // arguments the count equals the number of rows that method returns.
            sql.Append("SELECT COUNT(lh.id) as id FROM v_employeelocationhistory as lh, v_employee ");
            var parameters = new DynamicParameters();
            sql.Append(GetReportWhereSql(groupByEmployee, firstName, lastName, email, location, parameters));
            // The AND can follow directly because the WHERE text is always present. A null
            // companyId counts across all companies.
            if (companyId.HasValue)
            {
                sql.Append(" AND lh.companyid=@companyid ");
                parameters.Add("companyid", companyId.Value);
            }
            using (var conn = GetConnection())
            {
                // Reads the single COUNT value, which is 0 when nothing matches.
                return await conn.ExecuteScalarAsync<int>(sql.ToString(), logger, parameters);
            }
        }

        // valid reviewed. 4 may 2019
        public async Task<List<EmployeeLocationHistory>> GetReportItems(long? companyId,
            bool groupByEmployee, string firstName, string lastName, string email, string location)
        {
            var sql = new StringBuilder();
            sql.Append("SELECT lh.* FROM v_employeelocationhistory as lh, v_employee ");
            var parameters = new DynamicParameters();
            sql.Append(GetReportWhereSql(groupByEmployee, firstName, lastName, email, location, parameters));
            if (companyId.HasValue)
            {
                sql.Append(" AND lh.companyid=@companyid ");
                parameters.Add("companyid", companyId.Value);
            }
            // Order follows the grouping choice: by employee email when grouping by employee,
            // otherwise by location name. Within each group, the newest sightings come first.
            if (groupByEmployee)
            {
                sql.Append(" ORDER BY lh.employeeemail ASC, lh.timeseen DESC");
            }
            else
            {
                sql.Append(" ORDER BY lh.locationname ASC, lh.timeseen DESC");
            }
            using (var conn = GetConnection())
            {
                var result = (await conn.QueryAsync<EmployeeLocationHistory>(sql.ToString(), logger, parameters)).ToList();
                return result;
            }
        }

        // just this one.
        public async Task<int> GetWorkWindowCount(long? companyId, int numberOfDays)
        {
            var sql = new StringBuilder();
            // Loads the rows in the window and counts the distinct employees among them.
            sql.Append("SELECT lh.* FROM v_employeelocationhistory as lh, v_employee ");
            var parameters = new DynamicParameters();
            sql.Append(GetReportWhereSql(numberOfDays, parameters));
            if (companyId.HasValue)
            {
                sql.Append(" AND lh.companyid=@companyid ");
                parameters.Add("companyid", companyId.Value);
            }
            using (var conn = GetConnection())
            {
                var result = (await conn.QueryAsync<EmployeeLocationHistory>(sql.ToString(), logger, parameters)).ToList();
                // For example, rows for employees 4, 4 and 9 form two groups, so the result is 2.
                // Every matching row is read into memory before counting.
                return result.GroupBy(p => p.EmployeeID).Count();
            }
        }

        /// <summary>
        /// Returns the raw rows for the same window and company filter as GetWorkWindowCount. There
        /// is no ORDER BY, so the database chooses the row order.
        /// </summary>
        public async Task<List<EmployeeLocationHistory>> GetWorkWindows(long? companyId, int numberOfDays)
        {
            var sql = new StringBuilder();
            // v_employee is listed because the where text joins on it.
            sql.Append("SELECT lh.* FROM v_employeelocationhistory as lh, v_employee ");
            var parameters = new DynamicParameters();
            sql.Append(GetReportWhereSql(numberOfDays, parameters));
            if (companyId.HasValue)
            {
                sql.Append(" AND lh.companyid=@companyid ");
                parameters.Add("companyid", companyId.Value);
            }

            using (var conn = GetConnection())
            {
                return (await conn.QueryAsync<EmployeeLocationHistory>(sql.ToString(), logger, parameters)).ToList();
            }
        }
    }
}
