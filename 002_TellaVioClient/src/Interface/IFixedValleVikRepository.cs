/*
 * Adds to the shared FixedValleVik record calls site lookups by long ID, a change query since a
 * DateTimeOffset, lookups by ValleVik ID or search text, and a clearing call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Fixed ValleVik tags (FixedValleVikClient).
    /// </summary>
    public interface IFixedValleVikRepository : IRepository<FixedValleVik>
    {
        Task ClearAllRtlsInformation();
        Task<List<FixedValleVik>> GetBySite(long siteId);
        Task<List<FixedValleVik>> GetChangedBySite(long siteId, DateTimeOffset lastChecked);
        Task<FixedValleVik> GetByValleVikID(string valleVikId);
        Task<FixedValleVik> GetFirstValleVikMatch(string search);
    }
}
