using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Check-out history (CheckoutHistoryClient; the handheld's local CheckoutHistoryRepository).
    /// </summary>
    public interface ICheckoutHistoryRepository : IRepository<CheckoutHistory>
    {
        Task<List<CheckoutHistory>> GetByAsset(long assetId);
    }
}
