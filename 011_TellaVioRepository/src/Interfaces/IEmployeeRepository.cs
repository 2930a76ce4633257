/*
 * Adds employee lookups by email and by RFID tag to the generic table calls. GetRfidExists runs on
 * the caller's connection and, when one is given, its transaction, so the check can sit inside a
 * larger unit of work.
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
    /// The calls of EmployeeRepository, declared from its public methods.
    /// </summary>
    public interface IEmployeeRepository : IRepository<Employee>
    {
        Task<Employee> GetByEmail(long companyId, string email);
        Task UpdateLastSeen(long employeeId, long? locationId);
        Task<bool> GetRfidExists(long companyId, string rfid, DbConnection con, DbTransaction transaction = null);
        Task<Employee> GetByRfidTag(long companyId, string rfidtag);
    }
}
