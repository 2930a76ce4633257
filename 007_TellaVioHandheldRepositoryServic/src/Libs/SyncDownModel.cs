/*
 * Each member forwards one call to one of the nine injected REST clients and returns that client's
 * task unchanged, with no caching, retry or local write. The list reads ask for whole tables.
 * Assets instead come as a count plus id-ordered pages, or as a single asset looked up by id,
 * name, ValleVik id or RFID tag. The caller decides the order of the calls and what to do with the
 * results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// Reads the master data from the web server for SyncService, whatever the app's connection
    /// mode: it always goes through the REST clients.
    /// </summary>
    public class SyncDownModel : ISyncDownModel
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; this class keeps no other state.
        /// </summary>
        private readonly EmployeeClient employeeClient;
        private readonly LocationClient locationClient;
        private readonly MaintenanceHistoryClient maintenanceHistoryClient;
        private readonly AssetClient assetClient;
        private readonly ApplicationSettingClient applicationSettingClient;
        private readonly ReaderClient readerClient;
        private readonly FixedValleVikClient fixedValleVikClient;
        private readonly CustomFieldClient customFieldClient;
        private readonly UserClient userClient;

        /// <summary>
        /// Takes every client already built, so their service options and auth token are whatever
        /// the host configured.
        /// </summary>
        public SyncDownModel(EmployeeClient employeeClient, LocationClient locationClient, MaintenanceHistoryClient maintenanceHistoryClient,
            AssetClient assetClient, ApplicationSettingClient applicationSettingClient, ReaderClient readerClient,
            FixedValleVikClient fixedValleVikClient, CustomFieldClient customFieldClient, UserClient userClient)
        {
            this.employeeClient = employeeClient;
            this.locationClient = locationClient;
            this.maintenanceHistoryClient = maintenanceHistoryClient;
            this.assetClient = assetClient;
            this.applicationSettingClient = applicationSettingClient;
            this.readerClient = readerClient;
            this.fixedValleVikClient = fixedValleVikClient;
            this.customFieldClient = customFieldClient;
            this.userClient = userClient;
        }

        /// <summary>
        /// Each list read passes null for all three GetAll arguments, so no filter or order is
        /// chosen here.
        /// </summary>
        public Task<List<Employee>> GetEmployees() => employeeClient.GetAll(null, null, null);
        public Task<Employee> GetEmployee(long id) => employeeClient.Get(id);
        public Task<Employee> GetEmployeeByEmail(string email) => employeeClient.GetByEmail(email);
        public Task<List<Location>> GetLocations() => locationClient.GetAll(null, null, null);
        public Task<Location> GetLocation(long id) => locationClient.Get(id);
        public Task<Location> GetLocationByName(string name) => locationClient.GetByName(name);
        public Task<List<MaintenanceHistory>> GetMaintenanceHistories() => maintenanceHistoryClient.GetAll(null, null, null);
        public Task<MaintenanceHistory> GetMaintenanceHistory(long id) => maintenanceHistoryClient.Get(id);
        /// <summary>
        /// Passes a null search, so the count covers every asset the server will return.
        /// </summary>
        public Task<int> GetAssetCount() => assetClient.GetCount(null);
        public Task<List<ApplicationSetting>> GetApplicationSettings() => applicationSettingClient.GetAll(null, null, null);
        /// <summary>
        /// Read through the application-setting client, not as a setting row.
        /// </summary>
        public Task<string> GetAppVersion() => applicationSettingClient.GetAppVersion();
        public Task<Reader> GetReader(long id) => readerClient.Get(id);
        public Task<List<Reader>> GetReaders() => readerClient.GetAll(null, null, null);
        public Task<List<FixedValleVik>> GetFixedVTags() => fixedValleVikClient.GetAll(null, null, null);
        public Task<FixedValleVik> GetFixedValleVik(long id) => fixedValleVikClient.Get(id);
        public Task<FixedValleVik> GetFixedValleVikByValleVikID(string valleVikID) => fixedValleVikClient.GetByValleVikID(valleVikID);
        /// <summary>
        /// This client's GetAll is called with no arguments, unlike the other list reads.
        /// </summary>
        public Task<List<CustomField>> GetCustomFields() => customFieldClient.GetAll();
        public Task<List<Sysuser>> GetUsers() => userClient.GetAll(null, null, null);
        /// <summary>
        /// These four lookups each return one asset, or whatever the client returns when none
        /// matches.
        /// </summary>
        public Task<Asset> GetAsset(long id) => assetClient.Get(id);
        public Task<Asset> GetAssetByName(string name) => assetClient.GetByName(name);
        public Task<Asset> GetAssetByValleVikID(string valleVikID) => assetClient.GetByValleVikId(valleVikID);
        public Task<Asset> GetAssetByRfidTag(string rfidTag) => assetClient.GetByRfidTag(rfidTag);
        /// <summary>page counts from 1.</summary>
        public Task<List<Asset>> GetPagedAssets(int page, int pageSize) => assetClient.GetPaged(null, page, pageSize, "id", "asc");
    }
}
