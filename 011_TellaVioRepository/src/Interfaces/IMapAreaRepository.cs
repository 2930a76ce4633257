/*
 * Adds map area reads to the generic table calls: one area by floor level within a company, areas
 * by site ID alone, and an area's image. The single-area read and the image come back nullable.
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
    /// The calls of MapAreaRepository, declared from its public methods.
    /// </summary>
    public interface IMapAreaRepository : IRepository<MapArea>
    {
        Task<MapArea?> GetByFloorLevel(long companyId, long floorLevel);
        Task<int> GetUniqueFloorLevel(long companyId);
        Task<List<MapArea>> GetBySite(long siteId);
        Task<string?> GetImage(long mapAreaID);
    }
}
