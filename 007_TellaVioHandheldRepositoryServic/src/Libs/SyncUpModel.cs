/*
 * Each member forwards one change to one of the eight injected REST clients, passing processName
 * through unchanged as the author. Inserts return the id the server gave the record, except
 * InsertLocationHistory, which returns only a Task. Deletes wrap the single id in a one-element
 * array for the client's batch Delete. Location history and checkout history can only be inserted,
 * readers inserted or updated, and maintenance history, assets, locations, employees and
 * FixedValleVik records inserted, updated or deleted.
 */
using System.Threading.Tasks;
using TellaVio.Client;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// Writes the handheld's changes to the web server for SyncService.SyncUp, through the REST
    /// clients; processName is the change's author on the server.
    /// </summary>
    public class SyncUpModel : ISyncUpModel
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; the class holds no other state.
        /// </summary>
        private readonly LocationHistoryClient locationHistoryClient;
        private readonly MaintenanceHistoryClient maintenanceHistoryClient;
        private readonly CheckoutHistoryClient checkoutHistoryClient;
        private readonly AssetClient assetClient;
        private readonly LocationClient locationClient;
        private readonly EmployeeClient employeeClient;
        private readonly ReaderClient readerClient;
        private readonly FixedValleVikClient fixedValleVikClient;

        /// <summary>
        /// The clients arrive already configured, so authentication and the server address come
        /// from the host.
        /// </summary>
        public SyncUpModel(LocationHistoryClient locationHistoryClient, MaintenanceHistoryClient maintenanceHistoryClient,
            CheckoutHistoryClient checkoutHistoryClient, AssetClient assetClient, LocationClient locationClient,
            EmployeeClient employeeClient, ReaderClient readerClient, FixedValleVikClient fixedValleVikClient)
        {
            this.locationHistoryClient = locationHistoryClient;
            this.maintenanceHistoryClient = maintenanceHistoryClient;
            this.checkoutHistoryClient = checkoutHistoryClient;
            this.assetClient = assetClient;
            this.locationClient = locationClient;
            this.employeeClient = employeeClient;
            this.readerClient = readerClient;
            this.fixedValleVikClient = fixedValleVikClient;
        }

        /// <summary>
        /// Only this insert gives no id back to the caller.
        /// </summary>
        public Task InsertLocationHistory(LocationHistory locationHistory, string processName) => locationHistoryClient.Insert(locationHistory, processName);
        /// <summary>
        /// Each Delete here sends a one-element array, so a sync that removes several records makes
        /// one server call per record.
        /// </summary>
        public Task DeleteMaintenanceHistory(long id, string processName) => maintenanceHistoryClient.Delete(new[] { id }, processName);
        /// <summary>
        /// The Task&lt;long&gt; carries the server's id for the new record; any mapping to the
        /// local row is left to the caller.
        /// </summary>
        public Task<long> InsertMaintenanceHistory(MaintenanceHistory maintenanceHistory, string processName) => maintenanceHistoryClient.Insert(maintenanceHistory, processName);
        public Task UpdateMaintenanceHistory(MaintenanceHistory maintenanceHistory, string processName) => maintenanceHistoryClient.Update(maintenanceHistory, processName);
        public Task<long> InsertCheckoutHistory(CheckoutHistory checkoutHistory, string processName) => checkoutHistoryClient.Insert(checkoutHistory, processName);
        public Task DeleteAsset(long id, string processName) => assetClient.Delete(new[] { id }, processName);
        public Task<long> InsertAsset(Asset asset, string processName) => assetClient.Insert(asset, processName);
        public Task UpdateAsset(Asset asset, string processName) => assetClient.Update(asset, processName);
        public Task DeleteLocation(long id, string processName) => locationClient.Delete(new[] { id }, processName);
        public Task<long> InsertLocation(Location location, string processName) => locationClient.Insert(location, processName);
        public Task UpdateLocation(Location location, string processName) => locationClient.Update(location, processName);
        public Task DeleteEmployee(long id, string processName) => employeeClient.Delete(new[] { id }, processName);
        public Task<long> InsertEmployee(Employee employee, string processName) => employeeClient.Insert(employee, processName);
        public Task UpdateEmployee(Employee employee, string processName) => employeeClient.Update(employee, processName);
        /// <summary>
        /// The reader client has no delete in this class.
        /// </summary>
        public Task<long> InsertReader(Reader reader, string processName) => readerClient.Insert(reader, processName);
        public Task UpdateReader(Reader reader, string processName) => readerClient.Update(reader, processName);
        public Task DeleteFixedValleVik(long id, string processName) => fixedValleVikClient.Delete(new[] { id }, processName);
        public Task<long> InsertFixedValleVik(FixedValleVik fixedValleVik, string processName) => fixedValleVikClient.Insert(fixedValleVik, processName);
        public Task UpdateFixedValleVik(FixedValleVik fixedValleVik, string processName) => fixedValleVikClient.Update(fixedValleVik, processName);
    }
}
