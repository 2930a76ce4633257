/*
 * Declares employee location history calls on top of the generic table calls of IRepository. The
 * two UpdateTimeLeft overloads take the employee either by ID or by tag ID, and the report and
 * work-window calls each come as a count paired with an item list that takes the same arguments.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of EmployeeLocationHistoryRepository, declared from its public methods.
    /// </summary>
    public interface IEmployeeLocationHistoryRepository : IRepository<EmployeeLocationHistory>
    {
        Task<List<EmployeeLocationHistory>> GetByEmployee(long? companyId, long employeeId);
        Task<int> UpdateTimeLeft(long companyId, long employeeId, long locationId);
        Task<int> UpdateTimeLeft(long companyId, string tagID, long locationId);
        Task DeleteOld();
        Task Insert(long companyId, long employeeId, long locationId);
        /// <summary>
        /// This call takes exactly the filters of GetReportItems, so passing the same arguments to
        /// both keeps a report's total in step with its rows.
        /// </summary>
        Task<int> GetReportCount(long? companyId, bool groupByEmployee, string firstName, string lastName, string email, string location);
        Task<List<EmployeeLocationHistory>> GetReportItems(long? companyId, bool groupByEmployee, string firstName, string lastName, string email, string location);
        Task<int> GetWorkWindowCount(long? companyId, int numberOfDays);
        Task<List<EmployeeLocationHistory>> GetWorkWindows(long? companyId, int numberOfDays);
    }
}
