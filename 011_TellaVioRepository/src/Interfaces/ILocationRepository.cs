/*
 * Adds location lookups, and through IImportRepository<Location> bulk import, to the generic table
 * calls. GetByName and GetByRfidTag return Location?. The name and RFID exists checks run on the
 * caller's connection and optional transaction, so they can sit inside the caller's unit of work.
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
    /// The calls of LocationRepository, declared from its public methods.
    /// </summary>
    public interface ILocationRepository : IRepository<Location>, IImportRepository<Location>
    {
        Task<List<Location>> GetByInventory(long companyId, int? daysSinceInventory, string site, string search);
        Task<Location?> GetByName(long companyId, string name);
        Task<bool> GetNameExists(long companyId, string name, System.Data.Common.DbConnection con, DbTransaction? transaction = null);
        Task<bool> GetRfidExists(long companyId, string rfid, System.Data.Common.DbConnection con, DbTransaction? transaction = null);
        Task<Location?> GetByRfidTag(long companyId, string rfidtag);
        Task<List<string>> GetSites(long? companyId);
    }
}
