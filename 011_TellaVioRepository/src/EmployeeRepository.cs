/*
 * Reads and writes employee rows and records an audit entry through IAuditRepository for each
 * insert, edit and delete. Lookups by email and RFID tag query the employee table within one
 * company. UpdateLastSeen stamps the database time and, optionally, the location. GetRfidExists
 * runs on a connection and optional transaction that the caller owns, so it can take part in the
 * caller's unit of work.
 */
using Dapper;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using TellaVio.Repository.Interfaces;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Entities.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System.Text;
using System.Threading.Tasks;
using System;
using System.Data.Common;

namespace TellaVio.Repository
{
    public class EmployeeRepository : RepositoryBase<Employee>, IEmployeeRepository, IRepository<Employee>
    {
        readonly IAuditRepository auditRepository;
        public EmployeeRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, IAuditRepository auditRepository, ILogger<EmployeeRepository> logger) : base(dbOptions, sqlFormatter, logger) {
            this.auditRepository = auditRepository;
        }
        public override string[] SearchColumns { get { return new[] { "firstname", "lastname", "email", "phone", "rfidtag" }; } }
        public override string TableName { get { return "Employee"; } }
        public override string SelectTableName { get { return "v_employee"; } }
        public override string DefaultOrderColumn { get { return "firstname"; } }
        public override string DefaultOrderDirection { get { return "asc"; } }
        public override string[] Columns
        {
            get
            {
                return new[] { "firstname", "lastname", "email", "phone", "rfidtag", "companyid", "locationid", "lastseen" };
            }

        }

        // valid
        public async Task<Employee> GetByEmail(long companyId, string email)
        {
            using (var conn = GetConnection())
            {
                var sql = String.Format("select * from employee where {0}=@email and companyid=@companyId", this.SqlFormatter.GetLowerCase("email"));
                return await conn.QueryFirstOrDefaultAsync<Employee>(sql, logger, new { email = email?.ToLower(), companyId = companyId});
            }
        }

        // valid
        public async Task UpdateLastSeen(long employeeId, long? locationId)
        {
            using (var conn = GetConnection())
            {
                // lastseen takes the database's current time. A null locationId leaves the stored
                // location unchanged; otherwise both columns are set in one statement. The ids are
                // longs and are written directly into the text.
                var sql = new StringBuilder("update employee set lastseen=" + SqlFormatter.GetCurrentTime());
                if (locationId.HasValue)
                {
                    sql.Append(", locationid=").Append(locationId.Value);
                }
                sql.Append(" WHERE id=").Append(employeeId);

                await conn.ExecuteAsync(sql.ToString(), logger);
            }
        }

        public async Task<bool> GetRfidExists(long companyId, string rfid, DbConnection con, DbTransaction transaction = null) {
                
                // Uses the caller's connection and transaction and neither opens nor disposes
                // them. The tag is upper-cased before the comparison, and the result is true when
                // at least one employee in the company has it.
                var sql = String.Format("select count(id) from employee where rfidtag=@rfid AND companyid={0}",companyId);
                return await con.ExecuteScalarAsync<int>(sql, logger, new { rfid = rfid?.ToUpper()}, transaction) > 0;
            
        }

        // valid
        public async Task<Employee> GetByRfidTag(long companyId, string rfidtag)
        {
            using (var conn = GetConnection())
            {
                var sql = "select * from employee where rfidtag=@rfidtag and companyid=@companyId";
                return await conn.QueryFirstOrDefaultAsync<Employee>(sql, logger, new { rfidtag = rfidtag, companyId = companyId});
            }
        }

        // valid
        public override async Task<long> Insert(long companyId, Employee t, string madeBy)
        {
            // savedEntity and t are the same object, so assigning its ID also sets t.ID, which is
            // what gets returned. The audit runs after the insert so that it carries the new id.
            // If base.Insert throws, nothing is audited.
            var savedEntity = t;
            var newId = await base.Insert(companyId, t, madeBy);
            savedEntity.ID = newId;
            await auditRepository.NoteEmployeeChange(companyId, t, "Add", madeBy);
            return t.ID.Value;
        }

        // valid
        public override async Task Update(long? companyId, Employee t, string madeBy)
        {
            // The audit entry is written only after base.Update completes without throwing.
            await base.Update(companyId, t, madeBy);
            await auditRepository.NoteEmployeeChange(companyId, t, "Edit", madeBy);
        }

        // valid
        public override async Task Delete(long companyId, long[] ids, string madeBy)
        {
            // Each employee is loaded and audited before the delete, while its row still exists.
            // Ids for which Get returns null are skipped for auditing but still passed to
            // base.Delete. An empty array audits nothing.
            foreach(var id in ids)
            {
                var employee = await this.Get(companyId, id);
                if(employee != null)
                {
                    await auditRepository.NoteEmployeeChange(companyId, employee, "Delete", madeBy);
                }
            }
            await base.Delete(companyId, ids, madeBy);
        }
    }
}
