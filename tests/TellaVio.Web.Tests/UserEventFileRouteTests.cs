/*
 * Calls the server's user, event, file and queued-command routes through the typed clients against
 * the running host. The user lookup test signs in with client credentials, reading the client
 * app's secret from the repository. The other tests sign in with the run's own user through the
 * host's password-grant options. The queued-command test first checks that each Run call stores a
 * queued command with the expected type and text. It then connects to the host's MQTT broker as a
 * gateway and checks that a Reset Network command for that reader reaches the gateway's topic.
 */
using MQTTnet;
using Newtonsoft.Json.Linq;
using TellaVio.Client;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Xunit;

namespace TellaVio.Web.Tests;

/// <summary>
/// The user routes RADS signs in through, the event and file routes of the handheld's "Web
/// Services" mode and the queued-command Run posts, through the 002 clients.
/// </summary>
[Collection("web")]
public class UserEventFileRouteTests
{
    private readonly WebHost host;
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test gets a fresh token
    /// that its clients share.
    /// </summary>
    private readonly AuthToken authToken = new AuthToken();

    public UserEventFileRouteTests(WebHost host) => this.host = host;

    [Fact]
    public async Task RadsFindsUsersOfItsOwnCompanyByPasswordCardTagEmailAndName()
    {
        var name = "rads" + host.Suffix;
        var users = host.Get<ISysuserRepository>();
        await users.Insert(1, new Sysuser { Username = name, Password = "pw", CardID = "C" + host.Suffix, RfidTag = "T" + host.Suffix, Email = name + "@example.invalid", UserType = "View Only" }, "test");
        const long otherCompany = 2; // a second company row needs an Enterprise licence; the user row only names it
        await users.Insert(otherCompany, new Sysuser { Username = "x" + name, Password = "pw", CardID = "X" + host.Suffix, UserType = "View Only" }, "test");
        // A client_credentials grant signs in no user, so the lookups below run as the client app
        // itself.
        var client = new UserClient(new ServiceOptions
        {
            BaseUrl = WebHost.Url, GrantType = "client_credentials", ClientID = "TellaVioRADS",
            ClientSecret = (await host.Get<IClientAppRepository>().GetByClientID("TellaVioRADS")).Secret
        }, authToken);

        var user = await client.ValidateUsernamePassword(name, "pw");
        // The password comes back null, so a successful lookup does not expose the stored
        // password.
        Assert.Equal((name, null), (user.Username, user.Password));
        Assert.Null(await client.ValidateUsernamePassword(name, "wrong"));
        // The right password for a user of the other company still yields null, so validation only
        // covers the client's own company.
        Assert.Null(await client.ValidateUsernamePassword("x" + name, "pw"));
        Assert.Equal(user.ID, (await client.GetByCardId("C" + host.Suffix)).ID);
        Assert.Null(await client.GetByCardId("X" + host.Suffix));
        Assert.Equal(user.ID, (await client.GetByRfidTag("T" + host.Suffix)).ID);
        // The email and, below, the username are sent upper-cased and still match, so these
        // lookups ignore case.
        Assert.Equal(user.ID, (await client.GetByEmail(name.ToUpper() + "@example.invalid")).ID);
        Assert.Equal(user.ID, (await client.GetByUsername(name.ToUpper())).ID);
        // Unlike the validation and card lookups, UsernameExists finds the other company's user,
        // so it checks across companies.
        Assert.True(await client.UsernameExists("x" + name));
        Assert.False(await client.UsernameExists("none" + name));
    }

    [Fact]
    public async Task EventsAreStoredListedAndDeleted()
    {
        var events = new EventClient(host.Options(), authToken);
        // The unique tag lets GetAll below filter down to exactly this event.
        var id = await events.Insert(new Event { EventTime = DateTimeOffset.Now, RfidTag = "EV" + host.Suffix, EventType = "Asset Moved", EventDetails = "moved" }, "test");
        Assert.Equal("EV" + host.Suffix, (await events.Get(id)).RfidTag);
        Assert.Equal(id, Assert.Single(await events.GetAll("EV" + host.Suffix, null, null)).ID);
        // Only called to exercise the route; nothing about its effect is asserted.
        await events.DeleteOld();
        await events.Delete(new[] { id }, "test");
        // Get returns null for an ID that has been deleted.
        Assert.Null(await events.Get(id));
    }

    [Fact]
    public async Task FileDataIsStoredAsTextAndMeasuredAsAnImage()
    {
        const string png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAADklEQVR4nGP4z8DwH4QBEfcD/ePF9e8AAAAASUVORK5CYII=";
        var files = new FileDataClient(host.Options(), authToken);
        var id = await files.Insert(png);
        Assert.Equal(png, await files.Get(id));
        // The stored text is expected to be measured as the string "2x1".
        Assert.Equal("2x1", await files.GetImageSize(id));
        // The most recent ID only has to be at least this ID, because newer rows may exist.
        Assert.True(await files.GetMostRecent() >= id);
        await files.Update(id, "AAAA");
        Assert.Equal("AAAA", await files.Get(id));
        await files.Delete(id);
        // After deletion, Get returns an empty string here rather than null.
        Assert.Empty(await files.Get(id));
        await files.RemoveUnassociated();
    }

    [Fact]
    public async Task EachRunPostQueuesItsCommandAndAConnectedGatewayGetsItsOwnAtOnce()
    {
        var commands = new QueuedCommandClient(host.Options(), authToken);
        var tag = "RT" + host.Suffix;
        // Each tuple pairs a Run call, already started when the array is built, with the
        // CommandType and CommandText it should store. For example, RunSetThreshold(tag,
        // "Temperature", 30.5m, 10) should store tag + ":Temperature:30.5:10", and RunDwellTime is
        // expected to queue an "Activate" command. RunSetAlgorithmType with null arguments yields
        // the values 0.1875, 127 and -127. The calls given -1 instead of a tag store text with no
        // tag in it.
        var runs = new (Task<long> Run, string Type, string Text)[]
        {
            (commands.RunActivate(tag), "Activate", tag),
            (commands.RunResetTag(tag), "Reset Tag", tag),
            (commands.RunDwellTime(tag, 5), "Activate", tag),
            (commands.RunGetPosition(tag), "Get Position", tag),
            (commands.RunSetAccelSensor(tag, true), "Accel Sensor", tag + ":True"),
            (commands.RunSetAlgorithmType(tag, "A", null, null, null), "Set Algorithm", tag + ":A:0.1875:127:-127"),
            (commands.RunSetPosition(tag, 1.5m, 2m, 3), "Set Position", tag + ":1.5:2:3:Fixed"),
            (commands.RunSetThreshold(tag, "Temperature", 30.5m, 10), "Set Threshold", tag + ":Temperature:30.5:10"),
            (commands.RunSetReportingInterval(-1, "60"), "Set Reporting Interval", "60"),
            (commands.RunSetSecurityMode(-1, true, -70), "Set Security", "On:-70"),
        };
        foreach (var (run, type, text) in runs)
        {
            // The Run call returns the new command's ID, which is then read back to check its
            // fields.
            var command = await commands.Get(await run);
            Assert.Equal((type, text, "Queued"), (command.CommandType, command.CommandText, command.Status));
        }

        var gateway = "rg" + host.Suffix;
        // The MQTT client below logs in with this reader's username and password and uses the
        // gateway name as its client ID.
        var readerId = await host.Get<IReaderRepository>().Insert(1, new Reader { Name = gateway, ReaderModel = "Zebra", Username = gateway, Password = "gwpw" }, "test");
        using var client = new MqttClientFactory().CreateMqttClient();
        await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1884).WithCredentials(gateway, "gwpw").WithClientId(gateway).Build());
        // Completes with the CommandType of the first message received; TrySetResult ignores any
        // later messages.
        var received = new TaskCompletionSource<string>();
        client.ApplicationMessageReceivedAsync += e =>
        {
            received.TrySetResult((string)JObject.Parse(e.ApplicationMessage.ConvertPayloadToString())["CommandType"]);
            return Task.CompletedTask;
        };
        await client.SubscribeAsync("torlezo/cmd/" + gateway);
        // The broker acknowledges the connection before the server counts the gateway as connected.
        Assert.True(await WebHost.Eventually(() => Task.FromResult(host.Get<IDataCache>().GetConnectedMqttClients().Exists(c => c.Reader.ID == readerId)), 10));
        // Sent only after the gateway counts as connected, so the command can be delivered at once
        // instead of waiting in the queue.
        await commands.RunResetNetwork(readerId);
        // WaitAsync throws a TimeoutException after 15 seconds, which fails the test.
        Assert.Equal("Reset Network", await received.Task.WaitAsync(TimeSpan.FromSeconds(15)));
    }
}
