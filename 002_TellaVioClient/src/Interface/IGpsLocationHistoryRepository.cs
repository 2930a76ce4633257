/*
 * Adds to the shared GpsLocationHistory record calls per-asset reads, an insert from latitude and
 * longitude doubles, report queries and a delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// GPS location history (GpsLocationHistoryClient).
    /// </summary>
    public interface IGpsLocationHistoryRepository : IRepository<GpsLocationHistory>
    {
        /// <summary>
        /// Pairs with GetCountByAsset, which takes the same asset ID.
        /// </summary>
        Task<List<GpsLocationHistory>> GetByAsset(long assetId);
        Task<int> GetCountByAsset(long assetId);
        Task Insert(long assetId, double latitude, double longitude);
        /// <summary>
        /// Takes the asset report filters of IAssetRepository plus a groupByAsset flag, as does
        /// GetReportItems.
        /// </summary>
        Task<int> GetReportCount(bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task<List<GpsLocationHistory>> GetReportItems(bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task DeleteOld();
    }
}
