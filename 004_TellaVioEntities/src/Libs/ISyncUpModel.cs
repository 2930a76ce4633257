/*
 * Asynchronous writes for the entities that ISyncDownModel reads. Every method takes a processName
 * alongside its data. Each insert returns a long, except location history, which returns nothing.
 * Only some entities offer update or delete: readers have no delete, and checkout and location
 * histories are insert-only.
 */
using System.Threading.Tasks;

namespace TellaVio.Entities.Libs
{
    public interface ISyncUpModel
    {
        /// <summary>
        /// Unlike the other inserts, this one returns no value.
        /// </summary>
        Task InsertLocationHistory(LocationHistory locationHistory, string processName);
        Task DeleteMaintenanceHistory(long id, string processName);
        Task<long> InsertMaintenanceHistory(MaintenanceHistory maintenanceHistory, string processName);
        Task UpdateMaintenanceHistory(MaintenanceHistory maintenanceHistory, string processName);
        Task<long> InsertCheckoutHistory(CheckoutHistory checkoutHistory, string processName);
        Task DeleteAsset(long id, string processName);
        Task<long> InsertAsset(Asset asset, string processName);
        Task UpdateAsset(Asset asset, string processName);
        Task DeleteLocation(long id, string processName);
        Task<long> InsertLocation(Location location, string processName);
        Task UpdateLocation(Location location, string processName);
        Task DeleteEmployee(long id, string processName);
        Task<long> InsertEmployee(Employee employee, string processName);
        Task UpdateEmployee(Employee employee, string processName);
        Task<long> InsertReader(Reader reader, string processName);
        Task UpdateReader(Reader reader, string processName);
        Task DeleteFixedValleVik(long id, string processName);
        Task<long> InsertFixedValleVik(FixedValleVik fixedValleVik, string processName);
        Task UpdateFixedValleVik(FixedValleVik fixedValleVik, string processName);
    }
}
