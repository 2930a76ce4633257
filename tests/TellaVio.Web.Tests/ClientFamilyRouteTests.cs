/*
 * Drives the web server's routes through the 002 client classes, one client family per test. Each
 * client is built from host.Options() and this instance's AuthToken, so it signs in as the company
 * user. Records are either added through the clients or seeded directly through repositories from
 * host.Get, then read back through the client's get, list, count and report calls. Names carry
 * host.Suffix, and the searches use the same suffixed names. Several tests end with DeleteOld,
 * whose effect is not asserted beyond it not throwing.
 */
using TellaVio.Client;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using Xunit;

namespace TellaVio.Web.Tests;

/// <summary>
/// The web server's routes for the rest of 002's clients, one family a test, through the clients
/// themselves signed in as a company user.
/// </summary>
[Collection("web")]
public class ClientFamilyRouteTests
{
    private readonly WebHost host;
    /// <summary>
    /// xUnit builds a new class instance per test, so each test starts with its own AuthToken
    /// shared by all the clients it creates.
    /// </summary>
    private readonly AuthToken authToken = new AuthToken();

    public ClientFamilyRouteTests(WebHost host) => this.host = host;

    /// <summary>
    /// A property, so each client gets whatever host.Options() returns at the time the client is
    /// built.
    /// </summary>
    private ServiceOptions Options => host.Options();

    /// <summary>
    /// Inserts straight through the repository with 1 as its first argument and "test" as the
    /// author; the ValleVik id stays null unless given.
    /// </summary>
    private Task<long> AddAsset(string name, string vtag = null) => host.Get<IAssetRepository>().Insert(1, new Asset { Name = name + host.Suffix, ValleVikID = vtag }, "test");

    [Fact]
    public async Task AntennasTemplatesAndPlugins()
    {
        // Random.Next(1000000) returns 0 to 999999, so the reader id falls between 900000000 and
        // 900999999.
        var readerId = 900000000L + new Random().Next(1000000);
        var antennas = new AntennaClient(Options, authToken);
        var antennaId = await antennas.Insert(new Antenna { ReaderID = readerId, Number = 2 }, host.Username);
        Assert.Equal(2, (await antennas.Get(antennaId)).Number);
        Assert.Equal(antennaId, Assert.Single(await antennas.GetByReader(readerId)).ID);
        // DeleteByReader removes every antenna of the reader, so the list read afterwards is
        // empty.
        await antennas.DeleteByReader(readerId);
        Assert.Empty(await antennas.GetByReader(readerId));

        var templates = new TemplateClient(Options, authToken);
        var templateId = await templates.Insert(new Template { Name = "tpl" + host.Suffix }, host.Username);
        Assert.Contains(await templates.GetAll("tpl" + host.Suffix, null, null), t => t.ID == templateId);

        var plugins = new PluginClient(Options, authToken);
        var pluginId = await plugins.Insert(new TellaVio.Entities.Plugin { Name = "plg" + host.Suffix }, host.Username);
        // The insert passes host.Username as its author, and the server stores it as
        // LastModifiedBy.
        Assert.Equal(host.Username, (await plugins.Get(pluginId)).LastModifiedBy);
        Assert.Equal(1, await plugins.GetCount("plg" + host.Suffix));
    }

    [Fact]
    public async Task CheckoutHistoriesOfAnAssetAndTheirReport()
    {
        var assetId = await AddAsset("coasset");
        var histories = new CheckoutHistoryClient(Options, authToken);
        // The history ties to the asset by AssetID; the report calls below search by the asset's
        // suffixed name, and the count also filters by the individual.
        await histories.Insert(new CheckoutHistory { AssetID = assetId, CheckinStatus = "Checked Out", Individual = host.Username, TransactionTime = DateTimeOffset.Now }, host.Username);

        Assert.Equal("Checked Out", Assert.Single(await histories.GetByAsset(assetId)).CheckinStatus);
        Assert.Equal(1, await histories.GetReportCount("coasset" + host.Suffix, host.Username));
        Assert.Equal(assetId, Assert.Single(await histories.GetReportItems("coasset" + host.Suffix, null)).AssetID);
    }

    [Fact]
    public async Task MapSitesAndTheirAreasWithImages()
    {
        var siteId = await new MapSiteClient(Options, authToken).Insert(new MapSite { Name = "site" + host.Suffix }, host.Username);
        // The image is stored as a file data row first; GetImage returns that same string for the
        // area that points to it through FileDataID.
        var fileId = await host.Get<IFileDataRepository>().Insert(1, "iVBORw0" + host.Suffix);
        var areas = new MapAreaClient(Options, authToken);
        var areaId = await areas.Insert(new MapArea { Name = "area" + host.Suffix, MapSiteID = siteId, FileDataID = fileId }, host.Username);

        Assert.Equal(areaId, Assert.Single(await areas.GetBySite(siteId)).ID);
        Assert.Equal("iVBORw0" + host.Suffix, await areas.GetImage(areaId));
        Assert.Contains(await new MapSiteClient(Options, authToken).GetAll("site" + host.Suffix, null, null), s => s.ID == siteId);
    }

    [Fact]
    public async Task PrintClientsAndScannersSignedUpByTheirCompany()
    {
        var printClients = new PrintClientClient(Options, authToken);
        // The collection initializer adds company 1 to the Companies list the new PrintClient
        // already holds rather than assigning a new list.
        var printClient = new PrintClient { Name = "pc" + host.Suffix, Username = "pc" + host.Suffix, Password = "pw", Companies = { new Company { ID = 1 } } };
        // The returned id is put back on the same object so the Update and Delete below address
        // that row.
        printClient.ID = await printClients.Insert(printClient);
        printClient.Name = "renamed" + host.Suffix;
        await printClients.Update(printClient);
        Assert.Equal("renamed" + host.Suffix, Assert.Single(await printClients.GetAll(), p => p.ID == printClient.ID).Name);
        await printClients.Delete(printClient.ID.Value);
        Assert.DoesNotContain(await printClients.GetAll(), p => p.ID == printClient.ID);

        // Without a licence key the installation is in evaluation and a device takes no seat; a
        // deactivated device is refused with the reason.
        var scanners = new ScannerClient(Options, authToken);
        var device = "dev" + host.Suffix;
        // Register succeeds the first time the device is seen, and the device is tied to the
        // default company.
        Assert.True((await scanners.Register(device)).Success);
        Assert.Equal("Default Company", (await scanners.GetByDeviceID(device)).CompanyName);
        await scanners.DeActivate(device);
        // Registering again after DeActivate fails, and the error message names the device.
        var refused = await scanners.Register(device);
        Assert.False(refused.Success);
        Assert.Contains(device, refused.ErrorMessage);
        await scanners.Activate(device);
        // Activate clears Inactive, so the device is listed as active again.
        Assert.Contains(await scanners.GetAll(), s => s.DeviceID == device && s.Inactive == false);
    }

    [Fact]
    public async Task SensorReadingsAndStatsOfATag()
    {
        var vtag = "SR" + host.Suffix;
        var assetId = await AddAsset("srasset", vtag);
        // Two readings and one stat are seeded for the ValleVik id the asset above carries, which
        // is how the by-asset calls reach them.
        await host.Get<ISensorReadingRepository>().Insert(1, new SensorReading { ValleVikID = vtag, Name = "first" }, "test");
        var readingId = await host.Get<ISensorReadingRepository>().Insert(1, new SensorReading { ValleVikID = vtag, Name = "second" }, "test");
        var statId = await host.Get<ISensorStatRepository>().Insert(1, new SensorStat { ValleVikID = vtag }, "test");

        var readings = new SensorReadingClient(Options, authToken);
        Assert.Equal(2, (await readings.GetByValleVikId(vtag)).Count);
        // Both readings were inserted moments ago, so a one-hour window finds both.
        Assert.Equal(2, (await readings.GetWithinHoursById(1, vtag)).Count);
        // The last reading is the second one inserted, so its id is expected.
        Assert.Equal(readingId, (await readings.GetLastByAssetId(assetId)).ID);
        // Other tests' tags count too, so the total only has to be at least 1, while this tag's
        // own group counts exactly its 2 readings.
        Assert.True(await readings.GetHistoryCountCounts(null, 1) >= 1);
        Assert.Equal(2, Assert.Single(await readings.GetHistoryCounts(null, 1), c => c.ValleVikID == vtag).Count);
        await readings.DeleteOld();

        var stats = new SensorStatClient(Options, authToken);
        Assert.Equal(statId, Assert.Single(await stats.GetByValleVikId(vtag)).ID);
        Assert.Equal(statId, (await stats.GetLastByAssetId(assetId)).ID);
        await stats.DeleteOld();
    }

    [Fact]
    public async Task ServerStatusesReportedBySeenServers()
    {
        var statuses = new ServerStatusClient(Options, authToken);
        var name = "srv" + host.Suffix;
        // Reporting the same name twice updates one row: the later version replaces the earlier
        // one, and the server is listed once.
        await statuses.UpdateLastSeen(name, "1.0", "AMS");
        await statuses.UpdateLastSeen(name, "1.1", "AMS");
        Assert.Equal("1.1", (await statuses.GetByName(name)).Version);
        Assert.Single(await statuses.GetActiveServers(), s => s.Name == name);
        Assert.Single(await statuses.GetAll(), s => s.Name == name);
        await statuses.DeleteOld();
    }

    [Fact]
    public async Task EmployeeAndGpsLocationHistories()
    {
        var locationId = await host.Get<ILocationRepository>().Insert(1, new Location { Name = "lhloc" + host.Suffix }, "test");
        var employeeId = await host.Get<IEmployeeRepository>().Insert(1, new Employee { FirstName = "Lh" + host.Suffix, LastName = "Emp", Email = "lh" + host.Suffix + "@example.invalid" }, "test");
        var employees = new EmployeeLocationHistoryClient(Options, authToken);
        // Insert records the employee at the location, and UpdateTimeLeft is expected to return 1
        // and leave TimeLeft set on that single history row.
        await employees.Insert(employeeId, locationId);
        Assert.Equal(1, await employees.UpdateTimeLeft(employeeId, locationId));
        Assert.NotNull(Assert.Single(await employees.GetByEmployee(employeeId)).TimeLeft);
        Assert.Equal(1, await employees.GetReportCount(false, "Lh" + host.Suffix, null, null, "lhloc" + host.Suffix));
        Assert.Single(await employees.GetReportItems(true, "Lh" + host.Suffix, null, null, null));
        await employees.DeleteOld();

        var assetId = await AddAsset("gpsasset");
        var gps = new GpsLocationHistoryClient(Options, authToken);
        await gps.Insert(assetId, 59.9, 10.75);
        // Only moves are listed (DbOptions.OnlyShowGpsLocationHistoriesWithMovements), and a plain insert is none.
        await host.Get<IGpsLocationHistoryRepository>().Insert(1, new GpsLocationHistory { AssetID = assetId, Longitude = 10.75, Movement = true }, "test");
        // Only the repository row with Movement set is listed, so the single result carries its
        // longitude 10.75, and the count is 1.
        Assert.Equal(10.75, Assert.Single(await gps.GetByAsset(assetId)).Longitude);
        Assert.Equal(1, await gps.GetCountByAsset(assetId));
        Assert.Equal(1, await gps.GetReportCount(false, "gpsasset" + host.Suffix, null, null, null, null, null, null));
        Assert.Equal(assetId, Assert.Single(await gps.GetReportItems(true, "gpsasset" + host.Suffix, null, null, null, null, null, null)).AssetID);
        await gps.DeleteOld();
    }
}
