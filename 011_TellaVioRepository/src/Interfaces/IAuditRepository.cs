/*
 * Audit row calls on top of IRepository<Audit>: removing old rows and noting asset, location and
 * employee changes.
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
    /// The calls of AuditRepository, declared from its public methods.
    /// </summary>
    public interface IAuditRepository : IRepository<Audit>
    {
        Task DeleteOld();
        /// <summary>
        /// Each Note call takes a nullable company, the changed entity, an action string and who
        /// made the change.
        /// </summary>
        Task NoteAssetChange(long? companyId, Asset asset, string action, string madeBy);
        Task NoteLocationChange(long? companyId, Location loc, string action, string madeBy);
        Task NoteEmployeeChange(long? companyId, Employee employee, string action, string madeBy);
    }
}
