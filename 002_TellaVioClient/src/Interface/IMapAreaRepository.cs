/*
 * Adds to the shared MapArea record calls a list by long site ID and an image fetch returned as a
 * string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Map areas (MapAreaClient).
    /// </summary>
    public interface IMapAreaRepository : IRepository<MapArea>
    {
        Task<List<MapArea>> GetBySite(long siteId);
        Task<string> GetImage(long mapAreaID);
    }
}
