/*
 * Calls groups of web API controllers and checks both the reply and the server-side state behind
 * it. The calls go through the 002 client classes where those offer them, otherwise through raw
 * host.Send requests. Several tests read the server's IDataCache from host.Get to show that
 * inserts, deletes and posts through the API update the cached copies before the call returns, not
 * only the database rows. Records added straight through repositories pass 1 as their first
 * argument and carry suffixed names.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using TellaVio.Client;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Xunit;

namespace TellaVio.Web.Tests;

/// <summary>The controller groups, called through the 002 clients where they have the call.</summary>
[Collection("web")]
public class ControllerTests
{
    private readonly WebHost host;
    private readonly AuthToken authToken = new AuthToken();

    public ControllerTests(WebHost host) => this.host = host;

    private Task<long> AddLocation(string name) => host.Get<ILocationRepository>().Insert(1, new Location { Name = name + host.Suffix }, "test");

    [Fact]
    public async Task AboutGivesVersionsAnonymouslyAndTheLicenceSummaryOnlyWithAToken()
    {
        // AppVersion answers without a token, while LicenseSummary gives 401 until a token from
        // host.Token() is sent.
        Assert.Equal(HttpStatusCode.OK, (await host.Send(HttpMethod.Get, "api/About/AppVersion", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/About/LicenseSummary", null)).StatusCode);
        var token = await host.Token();
        // The database version comes back as the plain text 1.0, and without a licence key the
        // summary names Evaluation.
        Assert.Equal("1.0", await (await host.Send(HttpMethod.Get, "api/About/DatabaseVersion", token)).Content.ReadAsStringAsync());
        Assert.Contains("Evaluation", await (await host.Send(HttpMethod.Get, "api/About/LicenseSummary", token)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AlertingActionsAlarmAcksAndAlarmsKeepTheCacheInStep()
    {
        var cache = host.Get<IDataCache>();
        var actions = new AlertingActionsClient(host.Options(), authToken);
        var action = new AlertingAction
        {
            Name = "wa" + host.Suffix, AdminPopupAlert = false, Checkin = false, Checkout = false, LogAlarm = true, OnlyIfCheckedIn = false, AutoAck = false,
            ChangeLocation = false, SmtpEmail = false, Gpo1 = false, Gpo1State = false, Gpo1Seconds = 0, Gpo2 = false, Gpo2State = false, Gpo2Seconds = 0
        };
        var actionId = await actions.Insert(action, "test");
        // The cache already holds the new action when Insert returns, so no polling is needed
        // here.
        Assert.Equal(action.Name, (await cache.GetAlertingAction(actionId)).Name);
        // Delete takes an array of ids; afterwards both the API and the cache give null for the
        // id.
        await actions.Delete(new[] { actionId }, "test");
        Assert.Null(await actions.Get(actionId));
        Assert.Null(await cache.GetAlertingAction(actionId));

        var acks = new AlarmAckClient(host.Options(), authToken);
        var tag = "ACK" + host.Suffix;
        Assert.False(await cache.AlarmAckFilters(tag));   // the acks are cached before the new one comes
        var ackId = await acks.Insert(new AlarmAck { Name = "ack", Tag = tag, EventType = "Asset Moved" }, "test");
        // The new ack is cached as soon as its insert returns, so the tag now matches a filter;
        // deleting it clears the match again.
        Assert.True(await cache.AlarmAckFilters(tag));
        await acks.Delete(new[] { ackId }, "test");
        Assert.False(await cache.AlarmAckFilters(tag));

        // GetPopupAlarms with 0 only has to return a non-null result.
        Assert.NotNull(await new AlarmClient(host.Options(), authToken).GetPopupAlarms(0));
    }

    [Fact]
    public async Task PostingAReadersAntennasReplacesThemAndResetsTheCachedOnes()
    {
        var cache = host.Get<IDataCache>();
        var locationId = await AddLocation("antloc");
        var readerId = await host.Get<IReaderRepository>().Insert(1, new Reader { Name = "antreader" + host.Suffix, ReaderModel = "Zebra" }, "test");
        // The reader has no cached antenna 2 before the post, which the check after the post
        // relies on.
        Assert.Null(await cache.GetAntenna(readerId, 2));

        // The body is a JSON array of antennas; posting it replaces the reader's antennas, so
        // exactly one is listed, and the cache returns its location for reader and number 2.
        var body = JsonConvert.SerializeObject(new[] { new Antenna { Number = 2, LocationID = locationId, ReaderID = readerId } });
        var response = await host.Send(HttpMethod.Post, $"api/Antennas/Reader/{readerId}", await host.Token(), new StringContent(body, Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        Assert.Single(await new AntennaClient(host.Options(), authToken).GetByReader(readerId));
        Assert.Equal(locationId, (await cache.GetAntenna(readerId, 2))?.LocationID);
    }

    [Fact]
    public async Task ApplicationSettingsInEvaluationModeRefuseABadLicenceAndSetTheAssetSerial()
    {
        var settings = new ApplicationSettingClient(host.Options(), authToken);
        Assert.True(await settings.GetEvaluation());
        Assert.Contains("Evaluation", await settings.GetLicenseSummary());
        // A string that is not a licence makes the update throw, and the installation stays in
        // evaluation.
        await Assert.ThrowsAnyAsync<Exception>(() => settings.UpdateLicense("not-a-licence"));
        Assert.True(await settings.GetEvaluation());

        // Next(100, 100000) gives 100 to 99999, and the value is read back from the most recent
        // settings row through the repository.
        var serial = new Random().Next(100, 100000);
        await settings.AdvanceAssetNameSerial(serial);
        Assert.Equal(serial, (await host.Get<IApplicationSettingRepository>().GetMostRecent(1)).CurrentAssetNameSerial);
    }

    [Fact]
    public async Task AssetsCrudCheckinLocationAndLookups()
    {
        var assets = new AssetClient(host.Options(), authToken);
        var name = "asset" + host.Suffix;
        var id = await assets.Insert(new Asset { Name = name, RfidTag = "E2" + host.Suffix }, "test");
        // The finally deletes the asset through a raw DELETE with madeBy in the query, even when
        // an assert inside fails; the null check after it runs only when the block passed.
        try
        {
            Assert.True(await assets.TestDB());
            Assert.Equal(id, (await assets.GetByRfidTag("E2" + host.Suffix)).ID);
            Assert.Equal(id, (await assets.GetByName(name)).ID);

            var locationId = await AddLocation("assetloc");
            // UpdateCheckin sets the status and UpdateLocation then moves the asset, and the
            // single read after both shows each change kept.
            await assets.UpdateCheckin(id, locationId, "Checked Out", "bob");
            await assets.UpdateLocation(id, locationId, null, true, false, false, "test");
            var asset = await assets.Get(id);
            Assert.Equal("Checked Out", asset.CheckinStatus);
            Assert.Equal(locationId, asset.LocationID);

            asset.Description = "updated";
            await assets.Update(asset, "test");
            Assert.Equal("updated", (await assets.Get(id)).Description);
        }
        finally
        {
            Assert.Equal(HttpStatusCode.OK, (await host.Send(HttpMethod.Delete, $"api/Asset/{id}?madeBy=test", await host.Token())).StatusCode);
        }
        Assert.Null(await assets.Get(id));
    }
}
