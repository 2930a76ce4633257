/*
 * Adds to the shared Employee record calls two single-record lookups, one by email and one by RFID
 * tag string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Employees (EmployeeClient).
    /// </summary>
    public interface IEmployeeRepository : IRepository<Employee>
    {
        Task<Employee> GetByEmail(string email);
        Task<Employee> GetByRfidTag(string rfidTag);
    }
}
