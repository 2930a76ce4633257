/*
 * Copies data between the handheld's local repositories and a server reached through
 * ISyncDownModel and ISyncUpModel, in both directions. SyncDown fetches the server's lists, writes
 * them into the local repositories, pages assets in batches while moving a progress value, and
 * finally deletes every local ConfigurationChange row. SyncUp reads those change rows, sorts them
 * so each record's changes form one run, and replays each run to the server through a per-table
 * handler. Handlers share three id-mapping dictionaries during one SyncUp run: location, reader
 * and asset handlers record local-to-server ids, and later handlers use them to rewrite foreign
 * keys. Per-record failures come back as a list of exceptions instead of stopping the run.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.HandheldRepository.Libs;
using System.IO;

namespace TellaVio.HandheldRepository.Services
{
    /// <summary>
    /// Builds on Repository, which receives the connection and formatter and supplies the iSqlLite
    /// connection source and the shared Mutex used at the end of SyncDown.
    /// </summary>
    public class SyncService : Repository
    {
        // This is the name we pass to the mobile sync routines so the server knows this is not a user
        // clicking something on the web site
        private const string SYNCNAME = "mobile_sync";

        /// <summary>
        /// Page size for asset downloads, also used to size each progress step. With 150000 assets
        /// the default gives 2 pages.
        /// </summary>
        public int BatchDownloadSize { get; set; } = 75000;

        private readonly ISyncDownModel syncDownModel;
        private readonly ISyncUpModel syncUpModel;

        private readonly AssetRepository assetRepositoryLite;
        private readonly LocationRepository locationRepositoryLite;
        private readonly EmployeeRepository employeeRepositoryLite;
        private readonly ApplicationSettingRepository applicationSettingRepositoryLite;
        private readonly FixedValleVikRepository fixedValleVikRepositoryLite;
        private readonly CheckoutHistoryRepository checkoutHistoryRepositoryLite;
        private readonly CustomFieldRepository customFieldRepositoryLite;
        private readonly SysuserRepository sysuserRepositoryLite;
        private readonly ReaderRepository readerRepositoryLite;
        private readonly LocationHistoryRepository locationHistoryRepositoryLite;
        private readonly MaintenanceHistoryRepository maintenanceHistoryRepositoryLite;
        private readonly ConfigurationChangeRepository configurationChangeRepositoryLite;

        /// <summary>
        /// Running progress value during the asset paging; SyncDown resets it to 25 before ChunckIt
        /// adds to it page by page.
        /// </summary>
        private double percentDone;
        /// <summary>
        /// Cached server version, null until AppMinVersionOk first runs; nothing here resets it, so
        /// each instance asks the server once.
        /// </summary>
        private Version webServerVersion;
        /// <summary>
        /// Local location id to server location id, filled by ProcessLocation on insert and update.
        /// Assets, fixed tags, checkout and location histories use it to rewrite their LocationID.
        /// SyncUp clears it at the start of each run.
        /// </summary>
        private readonly Dictionary<long, long> locationIdMappings = new Dictionary<long, long>();
        /// <summary>
        /// Local reader id to server reader id, filled by ProcessReader on insert and update.
        /// </summary>
        private readonly Dictionary<long, long> readerIdMappings = new Dictionary<long, long>();
        /// <summary>
        /// Local asset id to server asset id, filled by ProcessAsset. Location and checkout
        /// histories are only sent when their AssetID is a key here. Each record is handled once
        /// per SyncUp run, so Add does not meet a duplicate key from the same run.
        /// </summary>
        private readonly Dictionary<long, long> assetIdMappings = new Dictionary<long, long>();

        /// <summary>
        /// Initial and maximum count are both 1, so at most one holder at a time.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        public SyncService(ISQLite connection,
            ISqlFormatter sqlFormatter,
            ISyncDownModel syncDownModel,
            ISyncUpModel syncUpModel,
            AssetRepository assetRepositoryLite,
            LocationRepository locationRepositoryLite,
            EmployeeRepository employeeRepositoryLite,
            ApplicationSettingRepository applicationSettingRepositoryLite,
            FixedValleVikRepository fixedValleVikRepositoryLite,
            CheckoutHistoryRepository checkoutHistoryRepositoryLite,
            CustomFieldRepository customFieldRepositoryLite,
            SysuserRepository sysuserRepositoryLite,
            ReaderRepository readerRepositoryLite, 
            LocationHistoryRepository locationHistoryRepositoryLite,
            MaintenanceHistoryRepository maintenanceHistoryRepositoryLite,
            ConfigurationChangeRepository configurationChangeRepositoryLite) : base(connection, sqlFormatter)
        {
            this.syncDownModel = syncDownModel;
            this.syncUpModel = syncUpModel;

            this.assetRepositoryLite = assetRepositoryLite;
            this.locationRepositoryLite = locationRepositoryLite;
            this.employeeRepositoryLite = employeeRepositoryLite;
            this.applicationSettingRepositoryLite = applicationSettingRepositoryLite;
            this.fixedValleVikRepositoryLite = fixedValleVikRepositoryLite;
            this.checkoutHistoryRepositoryLite = checkoutHistoryRepositoryLite;
            this.customFieldRepositoryLite = customFieldRepositoryLite;
            this.sysuserRepositoryLite = sysuserRepositoryLite;
            this.readerRepositoryLite = readerRepositoryLite;
            this.locationHistoryRepositoryLite = locationHistoryRepositoryLite;
            this.maintenanceHistoryRepositoryLite = maintenanceHistoryRepositoryLite;
            this.configurationChangeRepositoryLite = configurationChangeRepositoryLite;
        }

        public ISyncDownModel SyncDownModel => syncDownModel;
        public ISyncUpModel SyncUpModel => syncUpModel;

        public async Task<bool> AppMinVersionOk(Version minVersion)
        {
            if (webServerVersion == null)
            {
                string version = await syncDownModel.GetAppVersion();
                webServerVersion = Version.Parse(version);
            }

            return webServerVersion >= minVersion;
        }

        /// <summary>
        /// Reads the bytes as a zip archive and returns the full content of its first entry; any
        /// further entries are ignored, and an archive with no entries yields null. Bytes that are
        /// not a zip archive make the ZipArchive constructor throw.
        /// </summary>
        public static byte[] Unzip(byte[] zippedBuffer)
        {
            using (MemoryStream gzBuffer = new MemoryStream(zippedBuffer))
            {
                using (ZipArchive archive = new ZipArchive(gzBuffer))
                {
                    // FirstOrDefault gives null on an empty archive, which leads to the null
                    // return below.
                    ZipArchiveEntry entry = archive.Entries.FirstOrDefault();

                    if (entry != null)
                    {
                        using (Stream s = entry.Open())
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                s.CopyTo(ms);
                                return ms.ToArray();
                            }
                        }
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Fetches the server lists first, then inserts them into the local repositories, pages the
        /// assets, and finally deletes the local change log. The progress values passed to SetSync
        /// are fixed steps, not measured from the work done.
        /// </summary>
        public async Task SyncDown(IProgress progressDialog)
        {
            SetSync(progressDialog, "Syncing Down", 2);

            // The list fetches at the top all finish before any local insert. A failing fetch
            // therefore throws out of SyncDown before these local tables are written.
            List<Location> locations = await syncDownModel.GetLocations();

            SetSync(progressDialog, "Syncing Down", 2);

            List<Employee> employees;

            SetSync(progressDialog, "Syncing Down", 4);

            List<MaintenanceHistory> maintenanceHistories = await syncDownModel.GetMaintenanceHistories();
            List<Reader> readers = await syncDownModel.GetReaders();

            SetSync(progressDialog, "Syncing Down", 4);

            // Only the count is fetched here; the assets themselves are downloaded page by page in
            // ChunckIt.
            int assetsCount = await syncDownModel.GetAssetCount();

            SetSync(progressDialog, "Syncing Down", 6);

            List<ApplicationSetting> applicationSettings = await syncDownModel.GetApplicationSettings();

            SetSync(progressDialog, "Syncing Down", 8);

            List<FixedValleVik> fixedVTags = await syncDownModel.GetFixedVTags();

            SetSync(progressDialog, "Syncing Down", 10);

            List<CustomField> customFields = await syncDownModel.GetCustomFields();

            SetSync(progressDialog, "Syncing Down", 12);

            List<Sysuser> sysusers = await syncDownModel.GetUsers();

            SetSync(progressDialog, "Syncing Down", 13);

            // Employees are fetched and stored only when the server reports at least this version.
            // With an older server the local employee table is left as it was.
            Version minEmployeeScanVersion = new Version(4, 0, 8, 3);
            if (await AppMinVersionOk(minEmployeeScanVersion))
            {
                employees = await syncDownModel.GetEmployees();
                var l = await employeeRepositoryLite.GetAll();
                await employeeRepositoryLite.Insert(employees.ToArray());
            }

            await locationRepositoryLite.Insert(locations.ToArray());
            var x = await locationRepositoryLite.GetAll();

            SetSync(progressDialog, "Syncing Down", 14);

            await maintenanceHistoryRepositoryLite.Insert(maintenanceHistories.ToArray());


            SetSync(progressDialog, "Syncing Down", 13);

            await readerRepositoryLite.Insert(readers.ToArray());

            SetSync(progressDialog, "Syncing Down", 25);

            // Share of the bar for each page. Example: 150000 assets with batch 75000 gives
            // 75000/150000*65 = 32.5 per page, so two pages move 25 to 90. With at most one batch
            // of assets, the single page adds 25, reaching 50. With zero assets no page runs and
            // the value stays at 25.
            double percentageChunk = assetsCount > BatchDownloadSize
                ? ((double)BatchDownloadSize / assetsCount) * 65
                : 25;

            // Reset because ChunckIt adds to this field rather than to a local value. A leftover
            // value from an earlier call would otherwise push the bar past its range.
            percentDone = 25;

            // Assets are downloaded after the other lists are stored locally and before the
            // settings, fixed tags, custom fields and users are written.
            await ChunckIt(assetsCount, syncDownModel, assetRepositoryLite, percentageChunk, progressDialog);

            SetSync(progressDialog, "Syncing Down", 92);

            await applicationSettingRepositoryLite.Insert(applicationSettings.ToArray());

            var rep = await this.applicationSettingRepositoryLite.GetAll();

            SetSync(progressDialog, "Syncing Down", 94);

            await fixedValleVikRepositoryLite.Insert(fixedVTags.ToArray());

            SetSync(progressDialog, "Syncing Down", 96);

            // Custom fields go through Update with the list itself, unlike the other tables, which
            // are passed to Insert as arrays.
            await customFieldRepositoryLite.Update(customFields);

            SetSync(progressDialog, "Syncing Down", 98);

            await sysuserRepositoryLite.Insert(sysusers.ToArray());


            SetSync(progressDialog, "Syncing Down", 100);

            // NOTE: since the routine that clears this table doesn't do it the "Repository" way
            // we have to use the sqlLiteConnection object to do the same thing in here to clear
            // it out since there is no functionality to do it
            using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
            {
                // Removes every ConfigurationChange row, which is the log SyncUp replays. Changes
                // not synced up before this call are no longer available to SyncUp afterwards.
                await this.iSqlLite.GetConnection("SyncDown").DeleteAllAsync<ConfigurationChange>();
            }
        }

        /// <summary>
        /// Replays the local change log to the server and returns the errors collected. An
        /// exception thrown by one record's handler is caught and added to the list, so the
        /// remaining records are still processed.
        /// </summary>
        public async Task<List<Exception>> SyncUp(IProgress progressDialog)
        {
            // The mappings describe only this run's inserts and updates. Clearing them keeps ids
            // from an earlier run out of the foreign-key rewrites.
            this.assetIdMappings.Clear();
            this.locationIdMappings.Clear();
            this.readerIdMappings.Clear();

            List<Exception> exceptions = new List<Exception>();

            List<ConfigurationChange> configurationChanges = await configurationChangeRepositoryLite.GetAfter(-1, "tao pai pai");

            // Sorting by table, then record, then time groups every change to one record into a
            // contiguous run in time order, which GetEndConfigBlock needs. Locations come first so
            // locationIdMappings is filled before assets and fixed tags use it; the other tables
            // are ordered by name, so "asset" comes before "checkouthistory", "locationhistory" and
            // "maintenancehistory", which look up assetIdMappings.
            configurationChanges =
                configurationChanges
                .OrderBy(p => p.ModifiedTable != "location")
                .ThenBy(p => p.ModifiedTable)
                .ThenBy(p => p.RecordID)
                .ThenBy(p => p.Created)
                .ToList();

            // Each pass handles one block [start, endOfBlock] of changes to the same record. The
            // first event decides whether the record is new, and the last event decides whether it
            // ends deleted. Example: Add, Update, Delete on one asset gives newRecord true with
            // last "Delete" and is skipped. Update then Delete deletes on the server. Add then
            // Update inserts the current local row once.
            var start = 0;
            while (start < configurationChanges.Count)
            {
                var endOfBlock = GetEndConfigBlock(start, configurationChanges);

                var newRecord = configurationChanges[start].ChangeEvent == "Add";
                var lastChangeEvent = configurationChanges[endOfBlock].ChangeEvent;
                var modifiedTable = configurationChanges[start].ModifiedTable;

                var recordId = configurationChanges[start].RecordID;

                // Progress comes from the block's start index. Example: start 10 of 40 changes
                // shows 25%. The count is above zero inside the loop, so the division never
                // divides by zero.
                SetSyncPercentage(progressDialog, "Syncing Up", start, configurationChanges.Count);

                Exception exception = null;
                // The handlers return their own exceptions for server-call failures. Anything
                // thrown outside their try blocks, such as a failing local Get, is caught here
                // instead.
                try
                {
                    exception = await ProcessChange(modifiedTable, newRecord, recordId, lastChangeEvent);

                    if (exception != null)
                    {
                        exceptions.Add(exception);
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    exceptions.Add(exception);
                }

                // Moves past the whole block, so each record's changes trigger one handler call.
                start = endOfBlock + 1;
            }

            return exceptions;
        }

        /// <summary>
        /// Returns the index of the last change that shares the table and record id of currIndex.
        /// This relies on SyncUp's sort having made those changes contiguous. Example:
        /// [(asset,5),(asset,5),(asset,7)] from index 0 stops at i = 2 and returns 1. At the last
        /// element it returns currIndex itself.
        /// </summary>
        private int GetEndConfigBlock(int currIndex, List<ConfigurationChange> configurationChanges)
        {
            if (currIndex >= configurationChanges.Count - 1)
            {
                return currIndex;
            }

            string currRecord_modifiedTable = configurationChanges[currIndex].ModifiedTable;
            long currRecord_recordId = configurationChanges[currIndex].RecordID;

            for (int i = currIndex + 1; i < configurationChanges.Count; i++)
            {
                if (currRecord_modifiedTable != configurationChanges[i].ModifiedTable
                    || currRecord_recordId != configurationChanges[i].RecordID)
                {
                    return i - 1;
                }
            }

            return configurationChanges.Count - 1;
        }

        /// <summary>
        /// Picks the handler by table name. Names not listed fall through and return null, so their
        /// changes are dropped without error. Employee changes are skipped when the server is older
        /// than 4.0.8.3.
        /// </summary>
        private async Task<Exception> ProcessChange(
            string tableName, 
            bool newRecord, 
            long recordId, 
            string lastChangeEvent)
        {
            Exception result = null;

            Version minEmployeeScanVersion = new Version(4, 0, 8, 3);
            // The version check runs for every change, but after the first call it uses the cached
            // server version.
            bool minGood = await AppMinVersionOk(minEmployeeScanVersion);

            switch (tableName)
            {
                case "reader":
                    result = await ProcessReader(newRecord, recordId, lastChangeEvent);
                    break;
                case "location":
                    result = await ProcessLocation(newRecord, recordId, lastChangeEvent);
                    break;
                case "employee":
                    if (!minGood)
                    {
                        break;
                    }
                    result = await ProcessEmployee(newRecord, recordId, lastChangeEvent);
                    break;
                case "asset":
                    result = await ProcessAsset(newRecord, recordId, lastChangeEvent);
                    break;
                case "fixedvtag":
                    result = await ProcessFixedValleVik(newRecord, recordId, lastChangeEvent);
                    break;
                case "checkouthistory":
                    // Checkout and location histories are always sent as inserts; the add and
                    // delete flags are not passed to them.
                    result = await ProcessCheckoutHistories(recordId);
                    break;
                case "locationhistory":
                    result = await this.ProcessLocationHistories(recordId); 
                    break;
                case "maintenancehistory":
                    result = await ProcessMaintenanceHistories(newRecord, recordId, lastChangeEvent);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sends the history only when its asset was inserted or updated earlier in this run,
        /// swapping in the server asset id and, where mapped, the server location id. Otherwise it
        /// returns null and nothing is sent. An unmapped LocationID is sent unchanged.
        /// </summary>
        private async Task<Exception> ProcessLocationHistories(long recordId)
        {
            // This fetch sits outside the try, so its failures reach SyncUp's catch rather than
            // the message below.
            var locationHistory = await this.locationHistoryRepositoryLite.Get(recordId);
            if (this.assetIdMappings.ContainsKey(locationHistory.AssetID))
            {
                try
                {
                    var serverAssetId = this.assetIdMappings[locationHistory.AssetID];

                    locationHistory.AssetID = serverAssetId;
                    if (locationHistory.LocationID.HasValue && locationIdMappings.ContainsKey(locationHistory.LocationID.Value))
                        locationHistory.LocationID = locationIdMappings[locationHistory.LocationID.Value];
                    await this.syncUpModel.InsertLocationHistory(locationHistory, SYNCNAME);

                    return null;
                }
                catch (Exception ex)
                {
                    return new Exception("LocationHistory insert error:" + ex.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Handles deletes, inserts and updates with the same first/last event rules as the other
        /// handlers. The record is sent whether or not its asset was mapped; AssetID is rewritten
        /// only when a mapping exists.
        /// </summary>
        private async Task<Exception> ProcessMaintenanceHistories(bool newRecord, long recordId, string lastOperation)
        {
            if (newRecord && lastOperation == "Delete")
            {
                // We cannot perform an insert and then delete so ignore it
                return null;
            }

            if (!newRecord && lastOperation == "Delete")
            {
                try
                {
                    await this.syncUpModel.DeleteMaintenanceHistory(recordId, SYNCNAME);
                    return null;
                }
                catch (Exception ex)
                {
                    return new Exception("MaintenanceHistory delete error:" + ex.Message);
                }
            }

            // Deletes return before this point, so the local row is only read for inserts and
            // updates.
            var localEntity = await this.maintenanceHistoryRepositoryLite.Get(recordId);

            if (this.assetIdMappings.ContainsKey(localEntity.AssetID))
            {
                localEntity.AssetID = this.assetIdMappings[localEntity.AssetID];
            }

            if (newRecord)
            {
                try
                {
                    await this.syncUpModel.InsertMaintenanceHistory(localEntity, SYNCNAME);

                    return null;
                }
                catch (Exception ex)
                {
                    return new Exception("MaintenanceHistory insert error:" + ex.Message);
                }
            }

            // Get the record from the server
            // The local one will probably not have the correct previous values
            // We need to update the previous ones first then merge our changes in afterwards
            try
            {
                // Update merges onto the server copy. Only the four fields below come from the
                // handheld, and the other server fields are kept.
                var masterEntity = await this.syncDownModel.GetMaintenanceHistory(recordId);

                // A null means the record is no longer on the server, so the local edit is dropped
                // and no error is reported.
                if (masterEntity == null)
                {
                    // this record has been deleted from the master
                    return null;
                }

                masterEntity.ActionPerformed = localEntity.ActionPerformed;
                masterEntity.Notes = localEntity.Notes;
                masterEntity.PerformedBy = localEntity.PerformedBy;
                masterEntity.RegularMaintenance = localEntity.RegularMaintenance;

                await this.syncUpModel.UpdateMaintenanceHistory(masterEntity, SYNCNAME);

                return null;
            }
            catch (Exception ex)
            {
                return new Exception("MaintenanceHistory update error:" + ex.Message);
            }
        }

        /// <summary>
        /// Inserts the history only when its asset is in assetIdMappings, rewriting AssetID and,
        /// where mapped, LocationID. If the insert fails after the rewrite, the error message shows
        /// the server asset id.
        /// </summary>
        private async Task<Exception> ProcessCheckoutHistories(long recordId)
        {
            CheckoutHistory checkoutHistory = await checkoutHistoryRepositoryLite.Get(recordId);
            try
            {
                if (assetIdMappings.ContainsKey(checkoutHistory.AssetID))
                {
                    long masterAssetId = assetIdMappings[checkoutHistory.AssetID];

                    checkoutHistory.AssetID = masterAssetId;
                    if (checkoutHistory.LocationID.HasValue && locationIdMappings.ContainsKey(checkoutHistory.LocationID.Value))
                        checkoutHistory.LocationID = locationIdMappings[checkoutHistory.LocationID.Value];

                    await syncUpModel.InsertCheckoutHistory(checkoutHistory, SYNCNAME);
                }

                return null;
            }
            catch (Exception e)
            {
                return new Exception($"CheckoutHistory error for Asset ID {checkoutHistory.AssetID}:{e.Message}");
            }
        }

        /// <summary>
        /// Skips a record that was added and deleted locally, and sends a delete when an existing
        /// record ends deleted. Otherwise it inserts a new asset or merges the local fields onto
        /// the server copy. Both the insert and update paths record the local-to-server id in
        /// assetIdMappings, so the history rows that follow can be sent.
        /// </summary>
        private async Task<Exception> ProcessAsset(bool newRecord, long recordId, string lastOperation)
        {
            if (newRecord && lastOperation == "Delete")
            {
                // We cannot perform an insert and then delete so ignore it
                return null;
            }

            if (!newRecord && lastOperation == "Delete")
            {
                try
                {
                    await syncUpModel.DeleteAsset(recordId, SYNCNAME);

                    return null;
                }
                catch (Exception ex)
                {
                    return new Exception($"Asset '{recordId}' delete error:{ex.Message}");
                }
            }

            Asset localAsset = await assetRepositoryLite.Get(recordId);

            // When the local row is missing, the later paths fail inside their try blocks and the
            // error message carries an empty name.
            string assetName = localAsset == null ? string.Empty : localAsset.Name;

            if (newRecord)
            {
                try
                {
                    // Locations sort ahead of assets in SyncUp, so a location created in this run
                    // is already mapped. Example: local location 12 inserted as server 340 makes
                    // the asset go up with LocationID 340.
                    if (localAsset.LocationID.HasValue && locationIdMappings.ContainsKey(localAsset.LocationID.Value))
                        localAsset.LocationID = locationIdMappings[localAsset.LocationID.Value];

                    // The server returns the new asset's id, which becomes the target of the
                    // mapping below.
                    long masterAssetId = await syncUpModel.InsertAsset(localAsset, SYNCNAME);

                    assetIdMappings.Add(localAsset.ID.Value, masterAssetId);

                    return null;
                }
                catch (Exception e)
                {
                    return new Exception("Asset '" + assetName + "' insert error:" + e.Message);
                }
            }

            //Get the record from the server
            //The local one will probably not have the correct previous values
            //We need to update the previous ones first then merge our changes in afterwards
            try
            {
                Asset masterAsset = await syncDownModel.GetAsset(recordId);

                if (masterAsset == null)
                {
                    //this record has been deleted from the master
                    return null;
                }

                // The local name replaces the server's only when they differ and a lookup by the
                // local name on the server returns no record.
                if (localAsset.Name != masterAsset.Name && await syncDownModel.GetAssetByName(localAsset.Name) == null)
                {
                    masterAsset.Name = localAsset.Name;
                }
                
                masterAsset.AssetType = localAsset.AssetType;

                // The same conditional copy is done for ValleVikID.
                if (localAsset.ValleVikID != masterAsset.ValleVikID && 
                    await syncDownModel.GetAssetByValleVikID(localAsset.ValleVikID) == null)
                {
                    masterAsset.ValleVikID = localAsset.ValleVikID;
                }

                masterAsset.Description = localAsset.Description;
                masterAsset.RfidTag = localAsset.RfidTag;

                // The rewrite changes localAsset itself, and the next statement copies the result
                // onto the server copy.
                if (localAsset.LocationID.HasValue && locationIdMappings.ContainsKey(localAsset.LocationID.Value))
                {
                    long masterLocationId = locationIdMappings[localAsset.LocationID.Value];
                    localAsset.LocationID = masterLocationId;
                }

                masterAsset.LocationID = localAsset.LocationID;
                masterAsset.DepartmentCode = localAsset.DepartmentCode;
                masterAsset.CheckedOutTo = localAsset.CheckedOutTo;
                masterAsset.CheckinStatus = localAsset.CheckinStatus;

                masterAsset.Text1 = localAsset.Text1;
                masterAsset.Text2 = localAsset.Text2;
                masterAsset.Text3 = localAsset.Text3;
                masterAsset.Text4 = localAsset.Text4;
                masterAsset.Text5 = localAsset.Text5;
                masterAsset.Text6 = localAsset.Text6;
                masterAsset.Text7 = localAsset.Text7;
                masterAsset.Text8 = localAsset.Text8;
                masterAsset.Text9 = localAsset.Text9;
                masterAsset.Text10 = localAsset.Text10;
                masterAsset.Text11 = localAsset.Text11;
                masterAsset.Text12 = localAsset.Text12;
                masterAsset.Text13 = localAsset.Text13;
                masterAsset.Text14 = localAsset.Text14;
                masterAsset.Text15 = localAsset.Text15;
                masterAsset.Text16 = localAsset.Text16;
                masterAsset.Text17 = localAsset.Text17;
                masterAsset.Text18 = localAsset.Text18;
                masterAsset.Text19 = localAsset.Text19;
                masterAsset.Text20 = localAsset.Text20;

                masterAsset.ListValue1 = localAsset.ListValue1;
                masterAsset.ListValue2 = localAsset.ListValue2;
                masterAsset.ListValue3 = localAsset.ListValue3;
                masterAsset.ListValue4 = localAsset.ListValue4;
                masterAsset.ListValue5 = localAsset.ListValue5;

                masterAsset.Date1 = localAsset.Date1;
                masterAsset.Date2 = localAsset.Date2;
                masterAsset.Date3 = localAsset.Date3;
                masterAsset.Date4 = localAsset.Date4;
                masterAsset.Date5 = localAsset.Date5;

                masterAsset.MaintenanceMethod = localAsset.MaintenanceMethod;
                masterAsset.MaintenanceIntervalMonths = localAsset.MaintenanceIntervalMonths;
                masterAsset.MaintenanceSingleDate = localAsset.MaintenanceSingleDate;
                masterAsset.MaintenanceStartDate = localAsset.MaintenanceStartDate;
                masterAsset.NextMaintenance = localAsset.NextMaintenance;
                masterAsset.LastMaintenance = localAsset.LastMaintenance;

                masterAsset.LastInventoried = localAsset.LastInventoried;
                masterAsset.LastModifiedBy = localAsset.LastModifiedBy;
                masterAsset.LastObservedTime = localAsset.LastObservedTime;

                await syncUpModel.UpdateAsset(masterAsset, SYNCNAME);

                // Updated assets are mapped too, so their checkout, location and maintenance
                // history rows are sent.
                assetIdMappings.Add(localAsset.ID.Value, masterAsset.ID.Value);

                return null;
            }
            catch (Exception e)
            {
                return new Exception("Asset '" + assetName + "' update error:" + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as ProcessAsset, but a new location carries no foreign key to rewrite. Both
        /// the insert and update paths record the id in locationIdMappings, which the asset,
        /// fixed-tag and history handlers later read.
        /// </summary>
        private async Task<Exception> ProcessLocation(bool newRecord, long recordId, string lastOperation)
        {
            if (newRecord && lastOperation == "Delete")
            {
                // We cannot perform an insert and then delete so ignore it
                return null;
            }

            if (!newRecord && lastOperation == "Delete")
            {
                try
                {
                    await syncUpModel.DeleteLocation(recordId, SYNCNAME);

                    return null;
                }
                catch (Exception ex)
                {
                    return new Exception($"Delete Location '{recordId}' error:{ex.Message}");
                }
            }

            Location localLocation = await locationRepositoryLite.Get(recordId);

            string locationName = localLocation == null ? "" : localLocation.Name;

            if (newRecord)
            {
                try
                {
                    long masterLocationId = await syncUpModel.InsertLocation(localLocation, SYNCNAME);

                    // Local id to the server-assigned id. Example: local 12 becomes server 340,
                    // and assets pointing at 12 are later sent with 340.
                    locationIdMappings.Add(localLocation.ID.Value, masterLocationId);

                    return null;
                }
                catch (Exception e)
                {
                    return new Exception("Insert Location '" + locationName + "' error: " + e.Message);
                }
            }

            // Get the record from the server
            // The local one will probably not have the correct previous values
            // We need to update the previous ones first then merge our changes in afterwards
            try
            {
                Location masterLocation = await syncDownModel.GetLocation(recordId);

                if (masterLocation == null)
                {
                    // this record has been deleted from the master
                    return null;
                }

                // Like the asset name, the local name is copied only when it differs and no server
                // location already has it.
                if (localLocation.Name != masterLocation.Name && 
                    await syncDownModel.GetLocationByName(localLocation.Name) == null)
                {
                    masterLocation.Name = localLocation.Name;
                }

                masterLocation.Site = localLocation.Site;
                masterLocation.Building = localLocation.Building;
                masterLocation.Floor = localLocation.Floor;
                masterLocation.Room = localLocation.Room;
                masterLocation.Floor = localLocation.Floor;
                masterLocation.Description = localLocation.Description;
                masterLocation.LastInventoried = localLocation.LastInventoried;

                masterLocation.LastModifiedBy = localLocation.LastModifiedBy;
                masterLocation.RfidTag = localLocation.RfidTag;

                await syncUpModel.UpdateLocation(masterLocation, SYNCNAME);

                locationIdMappings.Add(localLocation.ID.Value, masterLocation.ID.Value);

                return null;
            }
            catch (Exception e)
            {
                return new Exception("Update Location '" + locationName + "' error: " + e.Message);
            }
        }

        /// <summary>
        /// Same delete, insert and merge pattern as the other handlers. No id mapping is recorded
        /// for employees, because nothing in this class rewrites employee references.
        /// </summary>
        private async Task<Exception> ProcessEmployee(bool newRecord, long recordId, string lastOperation)
        {
            if (newRecord && lastOperation == "Delete")
            {
                // We cannot perform an insert and then delete so ignore it
                return null;
            }

            if (!newRecord && lastOperation == "Delete")
            {
                try
                {
                    await syncUpModel.DeleteEmployee(recordId, SYNCNAME);

                    return null;
                }
                catch (Exception ex)
                {
                    return new Exception($"Delete Employee '{recordId}' error:{ex.Message}");
                }
            }

            Employee localEmployee = await employeeRepositoryLite.Get(recordId);

            string employeeName = localEmployee == null ? "" : localEmployee.FirstName + " " + localEmployee.LastName;

            if (newRecord)
            {
                try
                {
                    await syncUpModel.InsertEmployee(localEmployee, SYNCNAME);

                    return null;
                }
                catch (Exception e)
                {
                    return new Exception("Employee '" + employeeName + "' insert error:" + e.Message);
                }
            }

            //Get the record from the server
            //The local one will probably not have the correct previous values
            //We need to update the previous ones first then merge our changes in afterwards
            try
            {
                Employee masterEmployee = await syncDownModel.GetEmployee(recordId);

                if (masterEmployee == null)
                {
                    //this record has been deleted from the master
                    return null;
                }

                // These six fields are taken from the handheld; all other server fields stay as
                // fetched.
                masterEmployee.FirstName = localEmployee.FirstName;
                masterEmployee.LastName = localEmployee.LastName;
                masterEmployee.Email = localEmployee.Email;
                masterEmployee.Phone = localEmployee.Phone;
                masterEmployee.RfidTag = localEmployee.RfidTag;
                masterEmployee.LastSeen = localEmployee.LastSeen;

                await syncUpModel.UpdateEmployee(masterEmployee, SYNCNAME);

                return null;
            }
            catch (Exception e)
            {
                return new Exception("Employee '" + employeeName + "' update error:" + e.Message);
            }
        }

        /// <summary>
        /// Readers are never deleted on the server: both delete cases return null. Inserts and
        /// updates record the local-to-server id in readerIdMappings.
        /// </summary>
        private async Task<Exception> ProcessReader(bool newRecord, long recordId, string lastOperation)
        {
            if (newRecord && lastOperation == "Delete")
            {
                //we cannot perform an insert and then delete so
                //ignore it
                return null;
            }

            if (!newRecord && lastOperation == "Delete")
            {
                //never delete a reader
                return null;
            }

            // Fetched outside the try, and the catch below reads localReader.Name for its message.
            Reader localReader = await readerRepositoryLite.Get(recordId);

            try
            {
                if (newRecord)
                {
                    long newReaderId = await syncUpModel.InsertReader(localReader, SYNCNAME);

                    readerIdMappings.Add(localReader.ID.Value, newReaderId);
                    return null;
                }

                Reader masterReader = await syncDownModel.GetReader(recordId);

                if (masterReader == null)
                {
                    //this record has been deleted from the master
                    return null;
                }

                // Only the password and last-modified-by values are pushed; the rest of the server
                // reader is kept.
                masterReader.Password = localReader.Password;
                masterReader.LastModifiedBy = localReader.LastModifiedBy;

                await syncUpModel.UpdateReader(masterReader, SYNCNAME);

                readerIdMappings.Add(localReader.ID.Value, masterReader.ID.Value);

                return null;
            }
            catch (Exception ex)
            {
                return new Exception("Error updating reader " + localReader.Name + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as the asset handler, with LocationID rewritten through locationIdMappings
        /// on both the insert and update paths. No id mapping is recorded for fixed tags.
        /// </summary>
        private async Task<Exception> ProcessFixedValleVik(bool newRecord, long recordId, string lastOperation)
        {
            if (newRecord && lastOperation == "Delete")
            {
                //we cannot perform an insert and then delete so
                //ignore it
                return null;
            }

            if (!newRecord && lastOperation == "Delete")
            {
                try
                {
                    await syncUpModel.DeleteFixedValleVik(recordId, SYNCNAME);
                    return null;
                }
                catch (Exception ex)
                {
                    return new Exception($"Delete FixedValleVik '{recordId}' Error:{ex.Message}");
                }
            }

            FixedValleVik localFixedValleVik = await fixedValleVikRepositoryLite.Get(recordId);

            string fixedTag = localFixedValleVik == null ? "" : localFixedValleVik.Name;

            if (newRecord)
            {
                try
                {
                    if (localFixedValleVik.LocationID.HasValue && locationIdMappings.ContainsKey(localFixedValleVik.LocationID.Value))
                        localFixedValleVik.LocationID = locationIdMappings[localFixedValleVik.LocationID.Value];

                    await syncUpModel.InsertFixedValleVik(localFixedValleVik, SYNCNAME);

                    return null;
                }
                catch (Exception e)
                {
                    return new Exception("FixedValleVik '" + fixedTag + "' Insert Error:" + e.Message);
                }
            }

            //Get the record from the server
            //The local one will probably not have the correct previous values
            //We need to update the previous ones first then merge our changes in afterwards
            try
            {
                FixedValleVik masterFixedValleVik = await syncDownModel.GetFixedValleVik(recordId);

                if (masterFixedValleVik == null)
                {
                    //this record has been deleted from the master
                    return null;
                }

                // The name is copied unconditionally, while ValleVikID below goes through the same
                // duplicate lookup as assets.
                masterFixedValleVik.Name = localFixedValleVik.Name;

                if (localFixedValleVik.ValleVikID != masterFixedValleVik.ValleVikID && 
                    await syncDownModel.GetFixedValleVikByValleVikID(localFixedValleVik.ValleVikID) == null)
                {
                    masterFixedValleVik.ValleVikID = localFixedValleVik.ValleVikID;
                }

                if(localFixedValleVik.LocationID.HasValue && locationIdMappings.ContainsKey(localFixedValleVik.LocationID.Value))
                {
                    long locationID = locationIdMappings[localFixedValleVik.LocationID.Value];
                    localFixedValleVik.LocationID = locationID;
                }

                masterFixedValleVik.LocationID = localFixedValleVik.LocationID;

                await syncUpModel.UpdateFixedValleVik(masterFixedValleVik, SYNCNAME);

                return null;
            }
            catch (Exception e)
            {
                return new Exception("FixedValleVik Update Error:" + e.Message);
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer, and midpoints go to the even value.
        /// Example: current 1 of total 8 gives 12.5, shown as 12, while 3 of 8 gives 37.5, shown as
        /// 38.
        /// </summary>
        private void SetSyncPercentage(IProgress progressDialog, string title, double current, int total)
        {
            progressDialog.Title = title;

            var percentage = Convert.ToInt32((current / total) * 100);

            progressDialog.PercentComplete = percentage;
        }

        /// <summary>
        /// The cast truncates. Example: 57.5 after the first of two asset pages shows as 57.
        /// </summary>
        private void SetSync(IProgress progressDialog, string title, double percentDone)
        {
            progressDialog.Title = title;
            progressDialog.PercentComplete = (int)percentDone;
        }

        /// <summary>
        /// Downloads the assets in 1-based pages of BatchDownloadSize, inserting each page locally
        /// before requesting the next. The percentDone field advances by percentPerChunk per page.
        /// Example: 150000 assets make two pages, 1 and 2, and progress goes 25, 57.5, 90.
        /// </summary>
        private async Task ChunckIt(
            int totalCount, 
            ISyncDownModel syncDownModel, 
            AssetRepository repositoryLite, 
            double percentPerChunk, 
            IProgress progressDialog)
        {
            int processedCount = 0;

            // Rounds up so a partial last page is still fetched. Example: 150001/75000 = 2.00001,
            // giving 3 pages. A count of 0 gives 0 pages and no requests.
            int pages = (int) Math.Ceiling((double)totalCount / BatchDownloadSize);

            for (int i = 1; i <= pages; i++)
            {
                var assets = await syncDownModel.GetPagedAssets(i, BatchDownloadSize);

                processedCount += assets.Count;

                await repositoryLite.Insert(assets.ToArray());

                percentDone += percentPerChunk;
                SetSync(progressDialog, "Syncing Down", percentDone);
            }
        }
    }
}
