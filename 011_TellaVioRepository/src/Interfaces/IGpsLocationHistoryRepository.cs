/*
 * Adds GPS position history per asset to the generic table calls. GetByAsset and GetCountByAsset
 * share their arguments, as do GetReportCount and GetReportItems, so each list has a matching
 * total. Insert takes the latitude and longitude as doubles.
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
    /// The calls of GpsLocationHistoryRepository, declared from its public methods.
    /// </summary>
    public interface IGpsLocationHistoryRepository : IRepository<GpsLocationHistory>
    {
        Task<List<GpsLocationHistory>> GetByAsset(long? companyId, long assetId);
        Task<int> GetCountByAsset(long? companyId, long assetId);
        /// <summary>
        /// Here missing is a bool?, so a caller can pass null as well as true or false.
        /// </summary>
        Task<int> GetReportCount(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task<List<GpsLocationHistory>> GetReportItems(long? companyId, bool groupByAsset, string name, string location, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing);
        Task DeleteOld();
        Task Insert(long companyId, long assetId, double latitude, double longitude);
    }
}
