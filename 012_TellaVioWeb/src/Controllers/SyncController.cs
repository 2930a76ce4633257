/*
 * Builds a handheld database on the server and returns it as a base64 string of a zip holding that
 * single file. GetSyncedData wires the handheld library's repositories onto a new ISQLite_Web
 * store and gives SyncService a ServerSyncDownModel that reads the caller's company from the
 * server's own repositories. It then runs SyncDown, closes the database, zips the file and encodes
 * it. The finally block resets the database whether the sync succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Lite = TellaVio.HandheldRepository.Services;

namespace TellaVio.Web.Controllers;

/// <summary>
/// The handheld's sync "On Server" (007 SyncClient.GetSyncedData): the handheld's own SyncDown
/// fills a fresh handheld database (ISQLite_Web) from the caller's company, and the file goes
/// back zipped and base64-encoded, as SyncService.Unzip reads it.
/// </summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class SyncController : Controller
{
    /// <summary>
    /// The provider is kept so that ServerSyncDownModel can resolve the nine server repositories
    /// itself instead of each being a constructor parameter here.
    /// </summary>
    private readonly IServiceProvider services;

    public SyncController(IServiceProvider services)
    {
        this.services = services;
    }

    [HttpGet("SyncedData")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<string> GetSyncedData()
    {
        // Each request builds its own store, formatter and repositories, and all of them share
        // this one store and SqlLiteFormatter, so every write goes to the same database file.
        var store = new ISQLite_Web();
        var sql = new SqlLiteFormatter();
        var settings = new Lite.ApplicationSettingRepository(store, sql);
        var locations = new Lite.LocationRepository(store, sql);
        // Several repositories take others as arguments, so the construction order matters:
        // settings must exist before the history repositories, and locations, histories, checkouts
        // and settings before assets.
        var locationHistories = new Lite.LocationHistoryRepository(store, settings, sql);
        var checkouts = new Lite.CheckoutHistoryRepository(store, sql);
        var assets = new Lite.AssetRepository(store, sql, locations, locationHistories, checkouts, settings);
        // SyncService gets the ISyncDownModel built for the caller's company, so SyncDown reads
        // from the server repositories; the same repository instances created above are reused
        // here.
        var syncService = new Lite.SyncService(store, sql, new ServerSyncDownModel(services, this.GetCompanyID()), null, assets, locations,
            new Lite.EmployeeRepository(store, sql), settings, new Lite.FixedValleVikRepository(store, sql), checkouts,
            new Lite.CustomFieldRepository(store, sql), new Lite.SysuserRepository(store, sql), new Lite.ReaderRepository(store, sql),
            locationHistories, new Lite.MaintenanceHistoryRepository(store, settings, sql), new Lite.ConfigurationChangeRepository(store, sql));
        try
        {
            // The database is opened through the assets repository before SyncDown and closed
            // before GetSqlFile reads the bytes that are zipped.
            await assets.OpenDatabase();
            // The progress object is disposed as soon as SyncDown returns.
            using (var progress = new IProgress_Web())
            {
                await syncService.SyncDown(progress);
            }
            await assets.CloseDatabase();
            using (var zipped = new MemoryStream())
            {
                // leaveOpen is true, so disposing the archive, which writes the zip's central
                // directory, leaves the MemoryStream readable afterwards.
                using (var archive = new ZipArchive(zipped, ZipArchiveMode.Create, true))
                using (var entry = archive.CreateEntry(Path.GetFileName(store.DBPath)).Open())
                {
                    var file = await store.GetSqlFile();
                    await entry.WriteAsync(file, 0, file.Length);
                }
                // ToArray runs after both usings have closed the entry and the archive, so the
                // bytes hold the finished zip.
                return Convert.ToBase64String(zipped.ToArray());
            }
        }
        finally
        {
            // This runs on success and on failure alike, after the base64 string has been built on
            // success.
            await assets.ResetDatabase();
        }
    }

    /// <summary>The server's records of one company, as the handheld's SyncDown reads them through 002 otherwise.</summary>
    private class ServerSyncDownModel : ISyncDownModel
    {
        /// <summary>
        /// The company id is fixed for the whole sync. Members that use .Value need it set, while
        /// the list and id reads pass it on as nullable.
        /// </summary>
        private readonly long? companyId;
        private readonly IEmployeeRepository employees;
        private readonly ILocationRepository locations;
        private readonly IMaintenanceHistoryRepository maintenanceHistories;
        private readonly IAssetRepository assets;
        private readonly IApplicationSettingRepository applicationSettings;
        private readonly IReaderRepository readers;
        private readonly IFixedValleVikRepository fixedValleViks;
        private readonly ICustomFieldRepository customFields;
        private readonly ISysuserRepository users;

        public ServerSyncDownModel(IServiceProvider services, long? companyId)
        {
            this.companyId = companyId;
            // GetRequiredService throws when a repository is not registered, so the model fails
            // while it is being built, before the try block, rather than midway through SyncDown.
            employees = services.GetRequiredService<IEmployeeRepository>();
            locations = services.GetRequiredService<ILocationRepository>();
            maintenanceHistories = services.GetRequiredService<IMaintenanceHistoryRepository>();
            assets = services.GetRequiredService<IAssetRepository>();
            applicationSettings = services.GetRequiredService<IApplicationSettingRepository>();
            readers = services.GetRequiredService<IReaderRepository>();
            fixedValleViks = services.GetRequiredService<IFixedValleVikRepository>();
            customFields = services.GetRequiredService<ICustomFieldRepository>();
            users = services.GetRequiredService<ISysuserRepository>();
        }

        public Task<List<Employee>> GetEmployees() => employees.GetAll(companyId);
        public Task<Employee> GetEmployee(long id) => employees.Get(companyId, id);
        /// <summary>
        /// The lookups by email, name, ValleVik id and RFID tag use companyId.Value and throw
        /// InvalidOperationException for a caller without a company.
        /// </summary>
        public Task<Employee> GetEmployeeByEmail(string email) => employees.GetByEmail(companyId.Value, email);
        public Task<List<Location>> GetLocations() => locations.GetAll(companyId);
        public Task<Location> GetLocation(long id) => locations.Get(companyId, id);
        public Task<Location> GetLocationByName(string name) => locations.GetByName(companyId.Value, name);
        public Task<List<MaintenanceHistory>> GetMaintenanceHistories() => maintenanceHistories.GetAll(companyId);
        public Task<MaintenanceHistory> GetMaintenanceHistory(long id) => maintenanceHistories.Get(companyId, id);
        public Task<int> GetAssetCount() => assets.GetCount(companyId);
        public Task<List<ApplicationSetting>> GetApplicationSettings() => applicationSettings.GetAll(companyId);
        /// <summary>
        /// Neither the app version here nor the custom fields below take a company id.
        /// </summary>
        public Task<string> GetAppVersion() => applicationSettings.GetAppVersion();
        public Task<Reader> GetReader(long id) => readers.Get(companyId, id);
        public Task<List<Reader>> GetReaders() => readers.GetAll(companyId);
        public Task<List<FixedValleVik>> GetFixedVTags() => fixedValleViks.GetAll(companyId);
        public Task<FixedValleVik> GetFixedValleVik(long id) => fixedValleViks.Get(companyId, id);
        public Task<FixedValleVik> GetFixedValleVikByValleVikID(string valleVikID) => fixedValleViks.GetByValleVikID(companyId.Value, valleVikID);
        public Task<List<CustomField>> GetCustomFields() => customFields.GetAll();
        /// <summary>
        /// Unlike the other members, this one awaits, so it can clear each user's Password on the
        /// returned objects before SyncDown sees the list; an empty list passes through unchanged.
        /// </summary>
        public async Task<List<Sysuser>> GetUsers()
        {
            var all = await users.GetAll(companyId);
            all.ForEach(u => u.Password = null); // the handheld's copy needs no passwords
            return all;
        }
        public Task<Asset> GetAsset(long id) => assets.Get(companyId, id);
        public Task<Asset> GetAssetByName(string name) => assets.GetByName(companyId.Value, name);
        public Task<Asset> GetAssetByValleVikID(string valleVikID) => assets.GetByValleVikId(companyId.Value, valleVikID);
        public Task<Asset> GetAssetByRfidTag(string rfidTag) => assets.GetByRfidTag(companyId.Value, rfidTag);
        /// <summary>
        /// Each page is ordered by "id" ascending, with null for the second argument and the page
        /// number and size passed through from SyncDown.
        /// </summary>
        public Task<List<Asset>> GetPagedAssets(int page, int pageSize) => assets.GetPaged(companyId, null, page, pageSize, "id", "asc");
    }
}
