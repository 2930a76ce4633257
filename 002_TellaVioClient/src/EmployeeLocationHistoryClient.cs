/*
 * Wraps the employee location history endpoints: a per-employee list, a filtered report split into
 * a count call and an items call, writes keyed by asset and location IDs, and a purge of old rows.
 * Collection calls use the plural resource name and single-record calls use the singular one, and
 * every call goes through the inherited BaseClient helpers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class EmployeeLocationHistoryClient : BaseClient<EmployeeLocationHistory>, IEmployeeLocationHistoryRepository
    {
        public EmployeeLocationHistoryClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName
        {
            get { return "EmployeeLocationHistory"; }
        }

        protected override string ServicesName
        {
            get { return "EmployeeLocationHistories"; }
        }

        public async Task<List<EmployeeLocationHistory>> GetByEmployee(long? employeeId)
        {
            // A null employeeId concatenates as an empty string, giving the sub-path Employee/,
            // while 42 gives Employee/42.
            return await DoGet<List<EmployeeLocationHistory>>(ServicesName, "Employee/" + employeeId);
        }

        public async Task<int> GetReportCount(bool groupByEmployee, string firstName, string lastName, string email, string location)
        {
            // Takes the same five filters as GetReportItems in the same order, so callers can pair
            // a count with its item list.
            return await DoGet<int>(ServicesName, "ReportCount",
                new QueryParam("groupByEmployee", groupByEmployee),
                new QueryParam("firstName", firstName),
                new QueryParam("lastName", lastName),
                new QueryParam("email", email),
                new QueryParam("location", location));
        }

        public async Task<List<EmployeeLocationHistory>> GetReportItems(bool groupByEmployee, string firstName, string lastName, string email, string location)
        {
            return await DoGet<List<EmployeeLocationHistory>>(ServicesName, "Report",
                new QueryParam("groupByEmployee", groupByEmployee),
                new QueryParam("firstName", firstName),
                new QueryParam("lastName", lastName),
                new QueryParam("email", email),
                new QueryParam("location", location));
        }

        public async Task Insert(long assetId, long locationId)
        {
            // No body is sent, and both IDs go as query parameters.
            await DoPost(ServiceName, "Id", null,
                new QueryParam("assetId", assetId),
                new QueryParam("locationId", locationId));
        }

        public async Task<int> UpdateTimeLeft(long assetId, long locationId)
        {
            // Returns the integer from the PUT and, like Insert, sends no body.
            return await DoPut<int>(ServiceName, "TimeLeft", null,
                new QueryParam("assetId", assetId),
                new QueryParam("locationId", locationId));
        }

        public async Task DeleteOld()
        {
            await DoDelete(ServicesName, "Old");
        }
    }
}
