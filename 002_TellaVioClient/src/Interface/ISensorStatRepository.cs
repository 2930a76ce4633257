/*
 * Adds to the shared SensorStat record calls a delete, reads by ValleVik or asset ID and a history
 * count over a day span.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Sensor statistics (SensorStatClient).
    /// </summary>
    public interface ISensorStatRepository : IRepository<SensorStat>
    {
        Task DeleteOld();
        Task<List<SensorStat>> GetByValleVikId(string vallevikId);
        Task<int> GetHistoryCountCounts(string vtagpositiontype, int days);
        Task<SensorStat> GetLastByAssetId(long assetId);
    }
}
