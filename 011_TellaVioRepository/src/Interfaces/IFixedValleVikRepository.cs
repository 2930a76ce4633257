/*
 * Adds fixed ValleVik lookups and updates to the generic table calls, within one company or, where
 * companyId is nullable, with the company optional. Reads go by ValleVik ID, by search text, by
 * map site, or by map site changed since a lastChecked time.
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
    /// The calls of FixedValleVikRepository, declared from its public methods.
    /// </summary>
    public interface IFixedValleVikRepository : IRepository<FixedValleVik>
    {
        Task ClearAllRtlsInformation(long companyId);
        Task<FixedValleVik> GetByValleVikID(long companyId, string tagID);
        Task<FixedValleVik> GetFirstValleVikMatch(long companyId, string search);
        Task<List<FixedValleVik>> GetAll(long? companyId);
        Task<List<FixedValleVik>> GetBySite(long? companyId, long mapSiteId);
        Task<List<FixedValleVik>> GetChangedBySite(long? companyId, long mapSiteId, DateTimeOffset lastChecked);
        Task UpdateTagLastSeen(long companyId, TagMovement tm);
        Task UpdateBatteryLevel(long companyId, SensorReading sr);
        Task InsertBatteryLevel(long companyId, SensorReading sr);
        /// <summary>
        /// Both this call and UpdateFloorLevel name their company parameter company.
        /// UpdateFloorLevel takes a FixedValleVik, the type this list holds, together with a new
        /// number.
        /// </summary>
        Task<List<FixedValleVik>> getRenumberableFixedTags(long company, long mapSiteID, int oldNumber);
        Task UpdateFloorLevel(long company, FixedValleVik t, int newNumber);
    }
}
