/*
 * Runs the handheld's SQLite repositories and SyncService against a temporary database file.
 * Server supplies the records SyncDown downloads, and ServerWrites records as text each write
 * SyncUp sends, handing out server ids from 900. The constructor gives each test its own file, and
 * Dispose deletes it. Most tests first reset and fill the store through SyncDown, then make local
 * changes through the repositories. They check either the exact calls and ids the server side
 * received, or the results of local queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;
using TellaVio.HandheldRepository.Services;
using Xunit;

namespace TellaVio.Handheld.Tests
{
    /// <summary>A handheld store in its own temporary file.</summary>
    class TempSQLite : ISQLite, IDisposable
    {
        SQLiteAsyncConnection db;
        public string DBPath { get; } = Path.Combine(Path.GetTempPath(), $"handheld-test-{Guid.NewGuid():N}.db3");
        public string ID => DBPath;
        public bool NewDatabase => !File.Exists(DBPath);
        /// <summary>
        /// The connection is created on first use and cached. ResetDatabase clears the cache, so
        /// the next call opens a new connection on the recreated file.
        /// </summary>
        public SQLiteAsyncConnection GetConnection(string propertyName = "") => db ?? (db = new SQLiteAsyncConnection(DBPath, false));
        public void TestCorrupt() { }
        /// <summary>
        /// Drops the cached connection and deletes the file. When non-empty bytes are given they
        /// become the new database file; otherwise the file stays absent and NewDatabase reports
        /// true.
        /// </summary>
        public void ResetDatabase(byte[] newFile = null) { db = null; File.Delete(DBPath); if (newFile?.Length > 0) File.WriteAllBytes(DBPath, newFile); }
        public Task<byte[]> GetSqlFile() => Task.FromResult(File.ReadAllBytes(DBPath));
        /// <summary>
        /// Waits for the cached connection to close before deleting the file, so the file is no
        /// longer in use when it goes.
        /// </summary>
        public void Dispose() { db?.CloseAsync().Wait(); File.Delete(DBPath); }
    }

    /// <summary>
    /// A progress sink that ignores Show and Hide and always reports itself as showing. The first
    /// test reads the PercentComplete that SyncDown leaves in it.
    /// </summary>
    class Progress : IProgress
    {
        public string Title { get; set; }
        public int PercentComplete { get; set; }
        public bool IsShowing => true;
        public void Show() { }
        public void Hide() { }
        public void Dispose() { }
    }

    /// <summary>The server's data as SyncDown reads it.</summary>
    class Server : ISyncDownModel
    {
        /// <summary>
        /// A single location, id 10, which both assets point to. GetLocations returns this same
        /// list object, so the records are public fields.
        /// </summary>
        public List<Location> Locations = new List<Location> { new Location { ID = 10, Name = "Lab 1", Site = "North", RfidTag = "L10" } };
        /// <summary>
        /// Asset 100 is periodic with a six month interval, which the maintenance checks rely on.
        /// Asset 101 carries the ValleVikID that the tests look up in lower case and later give to
        /// asset 100 as well.
        /// </summary>
        public List<Asset> Assets = new List<Asset>
        {
            new Asset { ID = 100, Name = "Pump", RfidTag = "A100", LocationID = 10, MaintenanceMethod = "Periodic", MaintenanceIntervalMonths = 6 },
            new Asset { ID = 101, Name = "Scope", RfidTag = "A101", LocationID = 10, ValleVikID = "00AB12" },
        };
        public Task<List<Employee>> GetEmployees() => Task.FromResult(new List<Employee> { new Employee { ID = 5, FirstName = "Ann", LastName = "Lee", Email = "ann@example.com" } });
        public Task<Employee> GetEmployee(long id) => Task.FromResult<Employee>(null);
        public Task<Employee> GetEmployeeByEmail(string email) => Task.FromResult<Employee>(null);
        public Task<List<Location>> GetLocations() => Task.FromResult(Locations);
        public Task<Location> GetLocation(long id) => Task.FromResult(Locations.FirstOrDefault(l => l.ID == id));
        public Task<Location> GetLocationByName(string name) => Task.FromResult<Location>(null);
        public Task<List<MaintenanceHistory>> GetMaintenanceHistories() => Task.FromResult(new List<MaintenanceHistory> { new MaintenanceHistory { ID = 7, AssetID = 100, ActionPerformed = "Oiled" } });
        public Task<MaintenanceHistory> GetMaintenanceHistory(long id) => Task.FromResult<MaintenanceHistory>(null);
        public Task<int> GetAssetCount() => Task.FromResult(Assets.Count);
        /// <summary>
        /// A serial prefix of AS with current serial 1 is what GetCurrentAssetNameSerial later
        /// returns as AS00001.
        /// </summary>
        public Task<List<ApplicationSetting>> GetApplicationSettings() => Task.FromResult(new List<ApplicationSetting> { new ApplicationSetting { ID = 1, Version = "5.1.0.0", AssetNameSerialPrefix = "AS", CurrentAssetNameSerial = 1 } });
        public Task<string> GetAppVersion() => Task.FromResult("5.1.0.0");
        public Task<Reader> GetReader(long id) => Task.FromResult<Reader>(null);
        public Task<List<Reader>> GetReaders() => Task.FromResult(new List<Reader> { new Reader { ID = 3, Name = "GW", ReaderModel = "InfinID VG100-1", ValleVikX = 1.5 } });
        public Task<List<FixedValleVik>> GetFixedVTags() => Task.FromResult(new List<FixedValleVik> { new FixedValleVik { ID = 4, Name = "Door", ValleVikID = "00FF01", ValleVikX = 2.5 } });
        public Task<FixedValleVik> GetFixedValleVik(long id) => Task.FromResult<FixedValleVik>(null);
        public Task<FixedValleVik> GetFixedValleVikByValleVikID(string valleVikID) => Task.FromResult<FixedValleVik>(null);
        public Task<List<CustomField>> GetCustomFields() => Task.FromResult(new List<CustomField> { new CustomField { ID = 2, Name = "Color", HandheldDisplayIndex = 1, CustomFieldValues = new List<CustomFieldValue> { new CustomFieldValue { ID = 8, CustomFieldName = "Color", Value = "Red" } } } });
        public Task<List<Sysuser>> GetUsers() => Task.FromResult(new List<Sysuser> { new Sysuser { ID = 1, Username = "ann" } });
        public Task<Asset> GetAsset(long id) => Task.FromResult(Assets.FirstOrDefault(a => a.ID == id));
        public Task<Asset> GetAssetByName(string name) => Task.FromResult<Asset>(null);
        public Task<Asset> GetAssetByValleVikID(string valleVikID) => Task.FromResult(Assets.FirstOrDefault(a => a.ValleVikID == valleVikID));
        public Task<Asset> GetAssetByRfidTag(string rfidTag) => Task.FromResult<Asset>(null);
        /// <summary>
        /// Pages are one-based. With two assets and page size 1, page 1 skips 0 and returns asset
        /// 100, page 2 skips 1 and returns asset 101, and page 3 returns an empty list.
        /// </summary>
        public Task<List<Asset>> GetPagedAssets(int page, int pageSize) => Task.FromResult(Assets.Skip((page - 1) * pageSize).Take(pageSize).ToList());
    }

    /// <summary>The server's side of SyncUp: records what it is sent, new records get id 900 on.</summary>
    class ServerWrites : ISyncUpModel
    {
        /// <summary>
        /// Each write is logged as one line in call order, so a test can compare the exact sequence
        /// SyncUp sent.
        /// </summary>
        public List<string> Calls = new List<string>();
        public List<Asset> UpdatedAssets = new List<Asset>();
        /// <summary>
        /// One counter serves inserts of every record kind. The first insert of a test gets 900,
        /// the next 901, and so on.
        /// </summary>
        long next = 900;
        /// <summary>
        /// Logs the call, returns the current id and then advances the counter.
        /// </summary>
        Task<long> New(string call) { Calls.Add(call); return Task.FromResult(next++); }
        Task Did(string call) { Calls.Add(call); return Task.CompletedTask; }
        public Task InsertLocationHistory(LocationHistory h, string p) => Did($"InsertLocationHistory asset {h.AssetID} at {h.LocationID}");
        public Task DeleteMaintenanceHistory(long id, string p) => Did($"DeleteMaintenanceHistory {id}");
        public Task<long> InsertMaintenanceHistory(MaintenanceHistory m, string p) => New($"InsertMaintenanceHistory asset {m.AssetID} {m.ActionPerformed}");
        public Task UpdateMaintenanceHistory(MaintenanceHistory m, string p) => Did($"UpdateMaintenanceHistory {m.ID}");
        public Task<long> InsertCheckoutHistory(CheckoutHistory c, string p) => New($"InsertCheckoutHistory asset {c.AssetID}");
        public Task DeleteAsset(long id, string p) => Did($"DeleteAsset {id}");
        public Task<long> InsertAsset(Asset a, string p) => New($"InsertAsset {a.Name}");
        /// <summary>
        /// Keeps the asset object sent, so tests can inspect fields the log line leaves out, such
        /// as LocationID and ValleVikID.
        /// </summary>
        public Task UpdateAsset(Asset a, string p) { UpdatedAssets.Add(a); return Did($"UpdateAsset {a.ID} {a.CheckinStatus}"); }
        public Task DeleteLocation(long id, string p) => Did($"DeleteLocation {id}");
        public Task<long> InsertLocation(Location l, string p) => New($"InsertLocation {l.Name}");
        public Task UpdateLocation(Location l, string p) => Did($"UpdateLocation {l.ID}");
        public Task DeleteEmployee(long id, string p) => Did($"DeleteEmployee {id}");
        public Task<long> InsertEmployee(Employee e, string p) => New($"InsertEmployee {e.LastName}");
        public Task UpdateEmployee(Employee e, string p) => Did($"UpdateEmployee {e.ID}");
        public Task<long> InsertReader(Reader r, string p) => New($"InsertReader {r.Name}");
        public Task UpdateReader(Reader r, string p) => Did($"UpdateReader {r.ID}");
        public Task DeleteFixedValleVik(long id, string p) => Did($"DeleteFixedValleVik {id}");
        public Task<long> InsertFixedValleVik(FixedValleVik f, string p) => New($"InsertFixedValleVik {f.ValleVikID}");
        public Task UpdateFixedValleVik(FixedValleVik f, string p) => Did($"UpdateFixedValleVik {f.ID}");
    }

    public class HandheldRepositoryTests : IDisposable
    {
        readonly TempSQLite store = new TempSQLite();
        readonly SqlLiteFormatter sql = new SqlLiteFormatter();
        readonly Server server = new Server();
        readonly ServerWrites serverWrites = new ServerWrites();
        readonly AssetRepository assets;
        readonly LocationRepository locations;
        readonly FixedValleVikRepository fixedTags;
        readonly MaintenanceHistoryRepository maintenance;
        readonly CustomFieldRepository customFields;
        readonly ConfigurationChangeRepository journal;
        readonly SyncService sync;

        /// <summary>
        /// Wires the repositories by hand in the order their constructors need them. The settings
        /// and location repositories come first because the history, asset and maintenance
        /// repositories take them. All repositories share one store and formatter, and SyncService
        /// receives every repository plus both server sides.
        /// </summary>
        public HandheldRepositoryTests()
        {
            var settings = new ApplicationSettingRepository(store, sql);
            locations = new LocationRepository(store, sql);
            var history = new LocationHistoryRepository(store, settings, sql);
            var checkouts = new CheckoutHistoryRepository(store, sql);
            assets = new AssetRepository(store, sql, locations, history, checkouts, settings);
            fixedTags = new FixedValleVikRepository(store, sql);
            maintenance = new MaintenanceHistoryRepository(store, settings, sql);
            customFields = new CustomFieldRepository(store, sql);
            journal = new ConfigurationChangeRepository(store, sql);
            sync = new SyncService(store, sql, server, serverWrites, assets, locations, new EmployeeRepository(store, sql), settings, fixedTags,
                checkouts, customFields, new SysuserRepository(store, sql), new ReaderRepository(store, sql), history, maintenance, journal);
        }

        public void Dispose() => store.Dispose();

        /// <summary>
        /// Resets and reopens the store before downloading, so the test starts from exactly the
        /// records Server holds.
        /// </summary>
        async Task SyncDown()
        {
            await assets.ResetDatabase();
            await assets.OpenDatabase();
            await sync.SyncDown(new Progress());
        }

        [Fact]
        public async Task SyncDownFillsTheLocalStoreWithTheServersRecords()
        {
            var progress = new Progress();
            await assets.OpenDatabase();
            // A batch size of one splits the download into the smallest batches. Progress must
            // still end at exactly 100.
            sync.BatchDownloadSize = 1;
            await sync.SyncDown(progress);

            Assert.Equal(100, progress.PercentComplete);
            // The lookups use lower-case text for a tag and ValleVikID stored in upper case, so
            // the repository must match them regardless of case.
            Assert.Equal(100, (await assets.GetByRfidTag("a100")).ID);
            Assert.Equal("Scope", (await assets.GetByValleVikId("00ab12")).Name);
            var door = await fixedTags.GetByValleVikID("00FF01");
            Assert.Equal(2.5, door.ValleVikX);
            Assert.Equal(new[] { "North" }, await locations.GetSites());
            Assert.Equal("Red", (await customFields.GetAll()).Single().CustomFieldValues.Single().Value);
            // After a fresh download the change journal holds nothing: the records SyncDown writes
            // are not journalled.
            Assert.Null(await journal.GetMostRecent());
        }

        [Fact]
        public async Task SyncUpSendsLocalChangesWithServerIds()
        {
            await SyncDown();
            var scanner = new Asset { Name = "Scanner", RfidTag = "A200" };
            // The new asset only has a local id until SyncUp inserts it on the server.
            long localId = await assets.Insert(scanner, "ann");
            // Moving the unsynced asset to location 10 records a location history. That history
            // has to name the asset's server id once the asset has one.
            await assets.UpdateLocation(localId, 10, null, true, true, true, "ann");
            // Checking asset 101 out produces both an asset update and a checkout history.
            await assets.UpdateCheckin(101, null, "Checked Out", "ann");

            var errors = await sync.SyncUp(new Progress());

            Assert.Empty(errors);
            // The expected order is: the update of existing asset 101, then the insert of the new
            // asset, which gets 900, then the checkout history, then the location history. The
            // location history names asset 900 rather than the local id.
            Assert.Equal(new[] { "UpdateAsset 101 Checked Out", "InsertAsset Scanner", "InsertCheckoutHistory asset 101", "InsertLocationHistory asset 900 at 10" }, serverWrites.Calls);
            // The local asset ends up with the name of location 10, Lab 1, as its last observed
            // location.
            Assert.Equal("Lab 1", (await assets.Get(localId)).LastObservedLocation);
        }

        [Fact]
        public async Task SyncUpSendsARenameAndAMoveToANewLocationWithItsServerId()
        {
            await SyncDown();
            // Lab 2 exists only locally, so the asset's LocationID holds a local id until SyncUp
            // inserts the location.
            long lab2 = await locations.Insert(new Location { Name = "Lab 2", Site = "North" }, "ann");
            var scope = await assets.Get(101);
            scope.Name = "Scope 2";
            scope.LocationID = lab2;
            await assets.Update(scope, "ann");

            var errors = await sync.SyncUp(new Progress());

            Assert.Empty(errors);
            Assert.Contains("InsertLocation Lab 2", serverWrites.Calls);
            var sent = Assert.Single(serverWrites.UpdatedAssets);
            // The location insert is the test's only insert, so it gets 900. The asset update sent
            // must carry 900 as LocationID instead of the local id, along with the new name.
            Assert.Equal(("Scope 2", (long?)900), (sent.Name, sent.LocationID));
        }

        [Fact]
        public async Task SyncUpKeepsTheServersTagIdWhenAnotherAssetHasTheLocalOne()
        {
            await SyncDown();
            var pump = await assets.Get(100);
            // Gives asset 100 the ValleVikID already held by asset 101.
            pump.ValleVikID = "00AB12";
            await assets.Update(pump, "ann");

            Assert.Empty(await sync.SyncUp(new Progress()));

            // Exactly one asset update is sent, and it carries a null ValleVikID. The value that
            // clashes with asset 101 therefore does not reach the server.
            Assert.Null(Assert.Single(serverWrites.UpdatedAssets).ValleVikID);
        }

        [Fact]
        public async Task LocalRulesOfTheRepositories()
        {
            await SyncDown();

            // Regular maintenance of a periodic asset moves its next date by the interval.
            await maintenance.Insert(new MaintenanceHistory { AssetID = 100, ActionPerformed = "Service", RegularMaintenance = true }, "ann");
            // The pump's interval is six months, so regular maintenance done now must move its
            // next date six months ahead, within a minute either way.
            var next = (await assets.Get(100)).NextMaintenance.Value;
            Assert.InRange(next, DateTimeOffset.Now.AddMonths(6).AddMinutes(-1), DateTimeOffset.Now.AddMonths(6).AddMinutes(1));
            Assert.Equal(new[] { "Pump" }, (await assets.GetByMaintenance(null, DateTimeOffset.Now, null)).Select(a => a.Name));

            // A location inventoried now is not due; one never inventoried is.
            var lab = await locations.Get(10);
            lab.LastInventoried = DateTimeOffset.Now;
            await locations.Update(lab, "ann");
            // Lab 1 was just inventoried, so the query for site North leaves it out.
            Assert.Empty(await locations.GetByInventory(30, "North", null));
            await locations.Insert(new Location { Name = "Lab 2", Site = "North" }, "ann");
            // Lab 2 has never been inventoried, so it is the only location returned as due.
            Assert.Equal(new[] { "Lab 2" }, (await locations.GetByInventory(30, "North", null)).Select(l => l.Name));

            // Search covers the search columns; the journal skips the excluded author.
            Assert.Equal(new[] { "Scope" }, (await assets.GetPaged("sco", 1, 10)).Select(a => a.Name));
            // The lab was edited twice: earlier in this test by the author excluded below, and now
            // by another author. Starting after -1 covers every journal entry, and only the second
            // edit comes back.
            await locations.Update(lab, "bob");
            Assert.Equal(new[] { "location Edit bob" }, (await journal.GetAfter(-1, "ann")).Select(c => $"{c.ModifiedTable} {c.ChangeEvent} {c.MadeBy}"));
            // The downloaded settings give prefix AS and serial 1, which comes back padded to five
            // digits.
            Assert.Equal("AS00001", await assets.GetCurrentAssetNameSerial());
        }
    }
}
