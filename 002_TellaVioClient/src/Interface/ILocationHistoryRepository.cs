using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Asset location history (LocationHistoryClient; the handheld's local LocationHistoryRepository).
    /// </summary>
    public interface ILocationHistoryRepository : IRepository<LocationHistory>
    {
        Task<List<LocationHistory>> GetByAsset(long assetId);
    }
}
