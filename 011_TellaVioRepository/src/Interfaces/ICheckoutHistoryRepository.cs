/*
 * Checkout history calls on top of IRepository<CheckoutHistory>, looked up by asset or as report
 * rows.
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
    /// The calls of CheckoutHistoryRepository, declared from its public methods.
    /// </summary>
    public interface ICheckoutHistoryRepository : IRepository<CheckoutHistory>
    {
        Task<List<CheckoutHistory>> GetByAsset(long? companyId, long assetId);
        /// <summary>
        /// Takes the same filters as GetReportItems, with optional start and end times, so a
        /// report's count and its rows can come from one set of values.
        /// </summary>
        Task<int> GetReportCount(long? companyId, string name, DateTimeOffset? start, DateTimeOffset? end, string username);
        Task<List<CheckoutHistory>> GetReportItems(long? companyId, string name, DateTimeOffset? start, DateTimeOffset? end, string username);
    }
}
