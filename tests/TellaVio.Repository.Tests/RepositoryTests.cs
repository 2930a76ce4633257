/*
 * Runs the repositories against a live PostgreSQL database, constructing them by hand with shared
 * options, one SQL formatter and null loggers. Every test scopes its rows to the lowest company id
 * and gives names a random suffix, so reruns against the same data do not collide. The facts
 * follow one pattern. They insert through a repository, read back through other methods of the
 * same or a related repository, and assert on counts, tenant scoping, case handling and derived
 * fields. Where a later count depends on it, the rows made are deleted again.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Repository;
using TellaVio.Repository.Libs.SqlFormatters;
using Xunit;

namespace TellaVio.Repository.Tests
{
    /// <summary>
    /// Runs the repositories against the tellavio database that .ci/run loads from the installer's
    /// scripts. Each test adds its own rows (unique names) and removes what it counts on.
    /// </summary>
    public class RepositoryTests
    {
        static readonly DbOptions db = new DbOptions { ConnectionString = "Host=127.0.0.1;Port=5432;Database=tellavio;Username=postgres;Password=postgres" };
        static readonly PostgresFormatter fmt = new PostgresFormatter(db);
        /// <summary>
        /// The repositories are built in dependency order. Settings and users feed the audit
        /// repository, which locations, assets and employees take. Assets also take locations,
        /// history, events, settings and map areas.
        /// </summary>
        static readonly ApplicationSettingRepository settings = new ApplicationSettingRepository(db, fmt, NullLogger<ApplicationSettingRepository>.Instance);
        static readonly SysuserRepository users = new SysuserRepository(db, fmt, NullLogger<SysuserRepository>.Instance);
        static readonly AuditRepository audit = new AuditRepository(db, fmt, users, settings, NullLogger<AuditRepository>.Instance);
        static readonly LocationRepository locations = new LocationRepository(db, fmt, audit, NullLogger<LocationRepository>.Instance);
        static readonly LocationHistoryRepository history = new LocationHistoryRepository(db, settings, NullLogger<LocationHistoryRepository>.Instance, fmt);
        static readonly AssetRepository assets = new AssetRepository(db, locations, history, audit,
            new EventRepository(db, settings, fmt, NullLogger<EventRepository>.Instance), settings,
            new MapAreaRepository(db, fmt, NullLogger<MapAreaRepository>.Instance), NullLogger<AssetRepository>.Instance, fmt);
        static readonly EmployeeRepository employees = new EmployeeRepository(db, fmt, audit, NullLogger<EmployeeRepository>.Instance);
        static readonly CompanyRepository companies = new CompanyRepository(db, fmt, settings, NullLogger<CompanyRepository>.Instance);

        /// <summary>
        /// The lowest existing company id is every test's tenant. If GetAll returns no companies,
        /// Min throws.
        /// </summary>
        static async Task<long> CompanyId() => (await companies.GetAll()).Min(c => c.ID.Value);

        /// <summary>
        /// The prefix is followed by ten hex characters of a fresh GUID, for example
        /// site3f9a0c12bd.
        /// </summary>
        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        [Fact]
        public async Task TenantCrudSearchAndPaging()
        {
            long companyId = await CompanyId();
            string site = Unique("site");
            var a = new Location { Name = Unique("Dock "), Site = site };
            var b = new Location { Name = Unique("Yard "), Site = site };
            // The single insert returns the new id. The batch insert returns a bool, and the later
            // lookups rely on it having filled b.ID.
            long idA = await locations.Insert(companyId, a, "tester");
            Assert.True(await locations.Insert(companyId, new[] { b }));

            Assert.Equal(a.Name, (await locations.Get(companyId, idA)).Name);
            // A company id that does not own the row gets null, which shows Get is scoped to the
            // tenant.
            Assert.Null(await locations.Get(companyId + 100000, idA));
            a.Description = "north gate";
            await locations.Update(companyId, a, "tester");
            Assert.Equal("north gate", (await locations.Get(companyId, idA)).Description);

            // The search text is uppercased here and still matches both rows, so the count search
            // ignores case.
            Assert.Equal(2, await locations.GetCount(companyId, site.ToUpper()));
            // The test expects one row, b, from these paging arguments. The names start with Dock
            // and Yard, so sorting by name ascending puts a first and b second.
            var page = await locations.GetPaged(companyId, site, 2, 1, "name", "asc");
            Assert.Equal(b.Name, Assert.Single(page).Name);
            Assert.Equal(new[] { a.Name, b.Name }, (await locations.GetIn(companyId, new[] { idA, b.ID.Value })).Select(l => l.Name).OrderBy(n => n));
            // b was inserted after a, so b is the most recent row and is among the rows after idA.
            Assert.Equal(b.ID, (await locations.GetMostRecent(companyId)).ID);
            Assert.Contains(await locations.GetAfter(companyId, idA), l => l.ID == b.ID);

            await locations.Delete(companyId, new[] { idA, b.ID.Value }, "tester");
            // A count of zero after deleting both ids shows the delete covers every id passed.
            Assert.Equal(0, await locations.GetCount(companyId, site));
        }

        [Fact]
        public async Task BatchInsertRollsBackEveryRowWhenOneFails()
        {
            long companyId = await CompanyId();
            string site = Unique("site");
            // The second row has no name. The expected error cites index 1, and the zero count
            // afterwards shows the valid first row was not kept either.
            var rows = new[] { new Location { Name = Unique("ok "), Site = site }, new Location { Name = null, Site = site } };
            var ex = await Assert.ThrowsAsync<TellaVioException>(() => locations.Insert(companyId, rows));
            Assert.Contains("index 1", ex.Message);
            Assert.Equal(0, await locations.GetCount(companyId, site));
        }

        [Fact]
        public async Task AssetSearchCheckinAndLocationUpdate()
        {
            long companyId = await CompanyId();
            var room = new Location { Name = Unique("Room ") };
            await locations.Insert(companyId, room, "tester");
            // The asset is placed in the room, so the paged search by the room's name finds it
            // with LocationName filled in.
            var asset = new Asset { Name = Unique("Pump "), ValleVikID = "00AB12", LocationID = room.ID };
            long id = await assets.Insert(companyId, asset, "tester");
            try
            {
                var found = Assert.Single(await assets.GetPaged(companyId, room.Name, 1, 10, null, null));
                Assert.Equal(asset.Name, found.Name);
                Assert.Equal(room.Name, found.LocationName);
                // A lowercase lookup finds the uppercase tag, so the tag lookup ignores case.
                Assert.Equal("00AB12", (await assets.GetByValleVikId(companyId, "00ab12")).ValleVikID);
                // A second asset with the same name in the same company is refused.
                await Assert.ThrowsAsync<TellaVioException>(() => assets.Insert(companyId, new Asset { Name = asset.Name }, "tester"));

                await assets.UpdateCheckin(companyId, id, room.ID, "Checked Out", "jane");
                Assert.Equal("jane", (await assets.Get(companyId, id)).CheckedOutTo);
                // Part of the username still returns the asset, so this lookup matches on part of
                // the name.
                Assert.Contains(await assets.GetCheckedOutByUsername(companyId, "jan"), x => x.ID == id);

                var dock = new Location { Name = Unique("Dock ") };
                await locations.Insert(companyId, dock, "tester");
                // After the move, the asset's location id and last observed location name point at
                // the dock, and a history row records the dock.
                await assets.UpdateLocation(companyId, id, dock.ID, null, true, true, true, "tester");
                var moved = await assets.Get(companyId, id);
                Assert.Equal(dock.ID, moved.LocationID);
                Assert.Equal(dock.Name, moved.LastObservedLocation);
                Assert.Contains(await history.GetByAsset(companyId, id), h => h.LocationID == dock.ID);
            }
            finally
            {
                // Deleting in finally removes the asset even when an assertion fails. The check
                // below shows Get returns null afterwards.
                await assets.Delete(companyId, new[] { id }, "tester");
            }
            Assert.Null(await assets.Get(companyId, id));
        }

        [Fact]
        public async Task PrintJobGeneratesRfidOnce()
        {
            long companyId = await CompanyId();
            var jobs = new PrintJobRepository(db, assets, employees, locations, settings, fmt, NullLogger<PrintJobRepository>.Instance);
            var shelf = new Location { Name = Unique("Shelf ") };
            var bin = new Location { Name = Unique("Bin ") };
            await locations.Insert(companyId, shelf, "tester");
            await locations.Insert(companyId, bin, "tester");
            string host = Unique("host");

            // Queuing a print for a location gives it a 24-character uppercase hex RFID tag, and
            // the two locations get different tags.
            long jobId = await jobs.Print(companyId, new PrintJob { TableName = "Location", RecordID = shelf.ID.Value, UseWithService = host, Completed = false });
            await jobs.Print(companyId, new PrintJob { TableName = "Location", RecordID = bin.ID.Value, UseWithService = host, Completed = false });
            string rfid = (await locations.Get(companyId, shelf.ID.Value)).RfidTag;
            Assert.Matches("^[0-9A-F]{24}$", rfid);
            Assert.NotEqual(rfid, (await locations.Get(companyId, bin.ID.Value)).RfidTag);

            // The host name is passed uppercased and the job still comes back, so matching on the
            // host ignores case. The job carries the tag generated for its record.
            var job = (await jobs.GetNew(host.ToUpper(), 0)).Single(j => j.ID == jobId);
            Assert.Equal(rfid, job.GeneratedRfid);
            // A second print of the same shelf keeps the tag it already has.
            await jobs.Print(companyId, new PrintJob { TableName = "Location", RecordID = shelf.ID.Value, UseWithService = host, Completed = false });
            Assert.Equal(rfid, (await locations.Get(companyId, shelf.ID.Value)).RfidTag);

            // Marking the job completed takes it out of the new jobs returned for the host.
            await jobs.UpdateStatus(jobId, true, "Print Successful");
            Assert.DoesNotContain(await jobs.GetNew(host, 0), j => j.ID == jobId);
        }

        [Fact]
        public async Task QueuedCommandsRunAndSettle()
        {
            long companyId = await CompanyId();
            var commands = new QueuedCommandRepository(db, settings, fmt, NullLogger<QueuedCommandRepository>.Instance);
            string tag = Unique("T");
            // Queues an Activate command for the tag and returns its id.
            long id = await commands.RunActivate(companyId, tag);

            var queued = Assert.Single(await commands.GetQueued(companyId), c => c.ID == id);
            Assert.Equal(tag, queued.ValleVikID);
            Assert.Equal("Activate", queued.CommandType);

            // One recorded attempt moves the command to In Progress with a retry count of 1. The
            // next line shows it is visible to its own company only.
            await commands.UpdateLastAttempt(companyId, id, true, "sent");
            var active = Assert.Single(await commands.GetActive(companyId, "Activate"), c => c.ID == id);
            Assert.DoesNotContain(await commands.GetActive(companyId + 100000, "Activate"), c => c.ID == id);
            Assert.Equal("In Progress", active.Status);
            Assert.Equal(1, active.RetryCount);

            await commands.UpdateStatus(companyId, id, "Complete", "ok");
            // Once Complete, the command no longer appears, even when no command type is given to
            // filter by.
            Assert.DoesNotContain(await commands.GetActive(companyId, null), c => c.ID == id);
        }

        [Fact]
        public async Task SensorReadingsWithinHoursKeepOnlyTheWindow()
        {
            long companyId = await CompanyId();
            var readings = new SensorReadingRepository(db, settings, fmt, NullLogger<SensorReadingRepository>.Instance);
            string tag = Unique("S");
            // There is one reading from now and one ten hours old. The lookup by tag returns both,
            // while a two-hour window keeps only the fresh 3.1 volt reading.
            await readings.Insert(companyId, new SensorReading { ValleVikID = tag, BatteryVolts = 3.1, Created = DateTimeOffset.Now }, "tester");
            await readings.Insert(companyId, new SensorReading { ValleVikID = tag, BatteryVolts = 2.9, Created = DateTimeOffset.Now.AddHours(-10) }, "tester");

            Assert.Equal(2, (await readings.GetByValleVikId(companyId, tag)).Count);
            var recent = Assert.Single(await readings.GetWithinHoursById(companyId, 2, tag));
            Assert.Equal(3.1, recent.BatteryVolts);
            Assert.Equal(tag, recent.ValleVikID);
        }

        [Fact]
        public async Task LocationHistoryReportKeepsNotMissingAssetsOfAStatus()
        {
            long companyId = await CompanyId();
            var room = new Location { Name = Unique("Room ") };
            await locations.Insert(companyId, room, "tester");
            var asset = new Asset { Name = Unique("Crate "), LocationID = room.ID, DisposalStatus = "In Service" };
            long id = await assets.Insert(companyId, asset, "tester");
            try
            {
                // The report filters on this history row. Both report calls take the same filters,
                // and the item list and the count agree on one row.
                await history.Insert(companyId, id, room.ID.Value);
                var row = Assert.Single(await history.GetReportItems(companyId, true, asset.Name, room.Name, null, null, "In Service", null, false, null));
                Assert.Equal(room.ID, row.LocationID);
                Assert.Equal(1, await history.GetReportCount(companyId, true, asset.Name, room.Name, null, null, "In Service", null, false, null));
            }
            finally
            {
                await assets.Delete(companyId, new[] { id }, "tester");
            }
        }

        [Fact]
        public async Task PrintClientWithoutCompaniesIsFoundAndListed()
        {
            long companyId = await CompanyId();
            var clients = new PrintClientRepository(db, fmt, NullLogger<PrintClientRepository>.Instance);
            var client = new PrintClient { CompanyID = companyId, Name = Unique("Desk "), Username = Unique("pc"), Password = "secret" };
            long id = await clients.Insert(client);
            try
            {
                // The client is found by its username and password, and listed for the company it
                // was saved with.
                Assert.Equal(client.Name, (await clients.GetByUsernamePassword(client.Username, "secret")).Name);
                Assert.Contains(await clients.GetAll(companyId), c => c.ID == id);
            }
            finally
            {
                await clients.Delete(id);
            }
        }

        [Fact]
        public async Task EvaluationModeAndForgedLicenceRefused()
        {
            // The database under test is expected to run without a licence: evaluation mode, the
            // fixed summary text, zero seats, and a refusal for extra reader seats or a new
            // tenant.
            Assert.True(await settings.GetEvaluation());
            Assert.Equal("Evaluation Copy Limited to 50 assets.", await settings.GetLicenseSummary(null));
            Assert.Equal(0, await settings.GetLicenseSeats());
            await Assert.ThrowsAsync<TellaVioLicenseException>(() => settings.ExtraReaderSeatsAvailable());
            await Assert.ThrowsAsync<TellaVioException>(() => companies.Insert(new Company { Name = Unique("Tenant ") }));

            // The terms are signed with a key made on the spot, in a base64 terms.base64 signature
            // form. Verification rejects it, UpdateLicense refuses it, and the install stays in
            // evaluation.
            byte[] terms = Encoding.UTF8.GetBytes("Seats=-1;Readers=-1;Tenants=-1");
            using (RSA forger = RSA.Create(2048))
            {
                string forged = Convert.ToBase64String(terms) + "." + Convert.ToBase64String(forger.SignData(terms, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                Assert.False(License.VerifyLicense(forged));
                await Assert.ThrowsAsync<TellaVioException>(() => settings.UpdateLicense(1, forged));
            }
            // A string not in that form is rejected too.
            Assert.False(License.VerifyLicense("not a key"));
            Assert.True(await settings.GetEvaluation());
        }
    }
}
