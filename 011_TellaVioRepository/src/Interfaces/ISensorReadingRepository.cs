/*
 * Adds sensor reading reads to the generic table calls: by ValleVik ID, by ValleVik ID within a
 * number of hours, and the last reading for an asset. GetHistoryCountCounts and GetHistoryCounts
 * take the same position type and day count, giving an int and a list of ValleVikCount.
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
    /// The calls of SensorReadingRepository, declared from its public methods.
    /// </summary>
    public interface ISensorReadingRepository : IRepository<SensorReading>
    {
        Task DeleteOld();
        Task<List<SensorReading>> GetByValleVikId(long? companyId, string vallevikId);
        Task<int> GetHistoryCountCounts(long? companyId, string vtagpositiontype, int days);
        Task<List<ValleVikCount>> GetHistoryCounts(long? companyId, string vtagpositiontype, int days);
        Task<SensorReading> GetLastByAssetId(long assetId);
        Task<List<SensorReading>> GetWithinHoursById(long? companyId, int hours, string vallevikId);
    }
}
