/*
 * Adds several calls to the shared SensorReading record calls: reads by ValleVik ID, by asset or
 * within an hour window, history counts over a day span, and a delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Sensor readings (SensorReadingClient).
    /// </summary>
    public interface ISensorReadingRepository : IRepository<SensorReading>
    {
        Task DeleteOld();
        Task<List<SensorReading>> GetByValleVikId(string vallevikId);
        /// <summary>
        /// Takes the same arguments as GetHistoryCounts but returns one int.
        /// </summary>
        Task<int> GetHistoryCountCounts(string vtagpositiontype, int days);
        Task<List<ValleVikCount>> GetHistoryCounts(string vtagpositiontype, int days);
        Task<SensorReading> GetLastByAssetId(long assetId);
        Task<List<SensorReading>> GetWithinHoursById(int hours, string valleVikId);
    }
}
