/*
 * Asynchronous reads of employees, locations, maintenance histories, settings, readers, fixed
 * ValleVik entries, custom fields, users and assets. Single records are looked up by id, name,
 * email, ValleVik ID or RFID tag, depending on the type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Entities.Libs
{
    public interface ISyncDownModel
    {
        Task<List<Employee>> GetEmployees();
        Task<Employee> GetEmployee(long id);
        Task<Employee> GetEmployeeByEmail(string email);
        Task<List<Location>> GetLocations();
        Task<Location> GetLocation(long id);
        Task<Location> GetLocationByName(string name);
        Task<List<MaintenanceHistory>> GetMaintenanceHistories();
        Task<MaintenanceHistory> GetMaintenanceHistory(long id);
        /// <summary>
        /// Assets are never listed in full here, so this count and GetPagedAssets are how a caller
        /// works through them page by page.
        /// </summary>
        Task<int> GetAssetCount();
        Task<List<ApplicationSetting>> GetApplicationSettings();
        Task<string> GetAppVersion();
        Task<Reader> GetReader(long id);
        Task<List<Reader>> GetReaders();
        Task<List<FixedValleVik>> GetFixedVTags();
        Task<FixedValleVik> GetFixedValleVik(long id);
        Task<FixedValleVik> GetFixedValleVikByValleVikID(string valleVikID);
        Task<List<CustomField>> GetCustomFields();
        Task<List<Sysuser>> GetUsers();
        Task<Asset> GetAsset(long id);
        Task<Asset> GetAssetByName(string name);
        Task<Asset> GetAssetByValleVikID(string valleVikID);
        Task<Asset> GetAssetByRfidTag(string rfidTag);
        Task<List<Asset>> GetPagedAssets(int page, int pageSize);
    }
}
