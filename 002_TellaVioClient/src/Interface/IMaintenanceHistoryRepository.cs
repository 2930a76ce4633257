/*
 * Adds to the shared MaintenanceHistory record calls one query that returns the history list for a
 * single long asset ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Maintenance history (MaintenanceHistoryClient).
    /// </summary>
    public interface IMaintenanceHistoryRepository : IRepository<MaintenanceHistory>
    {
        Task<List<MaintenanceHistory>> GetByAsset(long assetId);
    }
}
