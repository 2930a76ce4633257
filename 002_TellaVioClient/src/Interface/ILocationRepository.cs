/*
 * Adds to the shared Location record calls an inventory query with a nullable day count, single
 * lookups by name or RFID tag, and a list of site strings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Locations (LocationClient; the handheld's local LocationRepository).
    /// </summary>
    public interface ILocationRepository : IRepository<Location>
    {
        Task<List<Location>> GetByInventory(int? daysSinceInventory, string site, string search);
        Task<Location> GetByName(string name);
        Task<Location> GetByRfidTag(string rfidTag);
        Task<List<string>> GetSites();
    }
}
