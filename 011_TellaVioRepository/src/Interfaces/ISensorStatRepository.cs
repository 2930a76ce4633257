/*
 * Adds sensor stat reads to the generic table calls, shaped like the sensor reading calls, except
 * that GetHistoryCountCounts here takes no company ID and has no matching list call.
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
    /// The calls of SensorStatRepository, declared from its public methods.
    /// </summary>
    public interface ISensorStatRepository : IRepository<SensorStat>
    {
        Task DeleteOld();
        Task<List<SensorStat>> GetByValleVikId(long? companyId, string vallevikId);
        Task<int> GetHistoryCountCounts(string vtagpositiontype, int days);
        Task<SensorStat> GetLastByAssetId(long assetId);
    }
}
