/*
 * Gives access to employees in the "Employee" table. It configures the columns the base repository
 * searches and writes and sorts by last name ascending. It adds case-insensitive lookups by email
 * and by RFID tag.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using System.Threading.Tasks;
using TellaVio.Entities.Libs;
using System.Linq;
using TellaVio.HandheldRepository.Libs;

namespace TellaVio.HandheldRepository.Services
{
    public class EmployeeRepository : RepositoryBase<Employee>, IEmployeeRepository
    {
        public EmployeeRepository(ISQLite connection,ISqlFormatter sqlFormatter):base(connection,sqlFormatter)
        {
        }
        public override string[] SearchColumns => new[] { "firstName", "lastName", "email", "phone", "rfidtag" };
        public override string TableName => "Employee";
        public override string DefaultOrderColumn => "lastname";
        public override string DefaultOrderDirection =>  "asc" ;
        public override string[] Columns => new[] { "firstName", "lastName", "email", "phone", "rfidtag","locationid" };
        public async Task<Employee> GetByEmail(string email)
        {
            var sql = $"select * from employee where {sqlFormatter.GetLowerCase("email")}=?";
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var list = await iSqlLite.GetConnection("GetByEmail").QueryAsync<Employee>(sql, email?.ToLower()).ConfigureAwait(false);
                // When several employees share the email, the first row returned wins. It returns
                // null when none match.
                return list.FirstOrDefault();
            }
        }

        public async Task<Employee> GetByRfidTag(string rfid)
        {
            // Uses the same lowercase comparison as GetByEmail, so tags that differ only in letter
            // case count as equal.
            var sql = $"select * from employee where {sqlFormatter.GetLowerCase("rfidtag")}=?";
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var list = await iSqlLite.GetConnection("GetByRfidTag").QueryAsync<Employee>(sql, rfid?.ToLower()).ConfigureAwait(false);
                return list.FirstOrDefault();
            }
        }
    }
}
