/*
 * Adds several calls to the shared EmployeeLocationHistory record calls: an employee lookup, a
 * report count and a report list that share one filter set, an insert, a time-left update and a
 * delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Employee location history (EmployeeLocationHistoryClient).
    /// </summary>
    public interface IEmployeeLocationHistoryRepository : IRepository<EmployeeLocationHistory>
    {
        Task<List<EmployeeLocationHistory>> GetByEmployee(long? employeeId);
        Task<int> GetReportCount(bool groupByEmployee, string firstName, string lastName, string email, string location);
        Task<List<EmployeeLocationHistory>> GetReportItems(bool groupByEmployee, string firstName, string lastName, string email, string location);
        /// <summary>
        /// Insert and UpdateTimeLeft both take an assetId and locationId pair, and UpdateTimeLeft
        /// returns an int.
        /// </summary>
        Task Insert(long assetId, long locationId);
        Task<int> UpdateTimeLeft(long assetId, long locationId);
        Task DeleteOld();
    }
}
