/*
 * Looks up a single employee by email or by RFID tag through the inherited BaseClient GET helper,
 * addressing the singular resource name.
 */
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class EmployeeClient : BaseClient<Employee>, IEmployeeRepository
    {
        public EmployeeClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName
        {
            get { return "Employee"; }
        }

        protected override string ServicesName
        {
            get { return "Employees"; }
        }

        public async Task<Employee> GetByEmail(string email)
        {
            // The email travels as a query parameter rather than as a path segment.
            return await DoGet<Employee>(ServiceName, "Email", new QueryParam("email", email));
        }

        public async Task<Employee> GetByRfidTag(string rfidTag)
        {
            // The tag is appended to the path as given, so tag AB12 gives the sub-path
            // RfidTag/AB12.
            return await DoGet<Employee>(ServiceName, "RfidTag/" + rfidTag);
        }
    }
}
