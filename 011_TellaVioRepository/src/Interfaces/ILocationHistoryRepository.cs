/*
 * Adds asset location history to the generic table calls, in the same shape as the employee
 * history calls. UpdateTimeLeft is overloaded to take the asset by ID or by tag ID. The report
 * calls carry a tagType filter that the GPS history reports lack.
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
    /// The calls of LocationHistoryRepository, declared from its public methods.
    /// </summary>
    public interface ILocationHistoryRepository : IRepository<LocationHistory>
    {
        Task<List<LocationHistory>> GetByAsset(long? companyId, long assetId);
        Task<int> UpdateTimeLeft(long companyId, long assetId, long locationId);
        Task<int> UpdateTimeLeft(long companyId, string tagID, long locationId);
        /// <summary>
        /// This call takes the same arguments as GetReportItems, so passing identical values to
        /// both keeps a report's total in step with its rows.
        /// </summary>
        Task<int> GetReportCount(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing, string tagType);
        Task<List<LocationHistory>> GetReportItems(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing, string tagType);
        Task DeleteOld();
        Task Insert(long companyId, long assetId, long locationId);
    }
}
