using MQTTnet;
using Newtonsoft.Json;
using TellaVio.Entities;
using TellaVio.Entities.Libs.Printing;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Caching;
using Xunit;

namespace TellaVio.Web.Tests;

/// <summary>Gateways and print clients talking to the broker the web server hosts.</summary>
[Collection("web")]
public class MqttTests
{
    private readonly WebHost host;

    public MqttTests(WebHost host) => this.host = host;

    /// <summary>
    /// The client id is the username plus a new GUID, so repeated connections with the same
    /// credentials never share an id. A refused sign-in reaches the caller as an exception, whether
    /// ConnectAsync throws or the result-code assert fails.
    /// </summary>
    private static async Task<IMqttClient> Connect(string username, string password)
    {
        var client = new MqttClientFactory().CreateMqttClient();
        var result = await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1884).WithCredentials(username, password)
            .WithClientId(username + Guid.NewGuid().ToString("N")).Build());
        Assert.Equal(MqttClientConnectResultCode.Success, result.ResultCode);
        return client;
    }

    [Fact]
    public async Task AGatewaysTagReportGivesTheAssetTheReadersLocationAndItsCommandsRoundTrip()
    {
        var locationId = await host.Get<ILocationRepository>().Insert(1, new Location { Name = "gwloc" + host.Suffix }, "test");
        var gateway = "gw" + host.Suffix;
        // The reader's Username and Password are its broker credentials, and its LocationID is
        // where a tag it reports is placed.
        var readerId = await host.Get<IReaderRepository>().Insert(1, new Reader
        {
            Name = gateway, ReaderModel = "Zebra", Username = gateway, Password = "gwpw", LocationID = locationId
        }, "test");
        var commands = host.Get<IQueuedCommandRepository>();
        // Queued for the reader by ReaderID before the gateway connects.
        var commandId = await commands.Insert(1, new QueuedCommand
        {
            ValleVikID = "00A1B2", CommandType = "Buzz", CommandText = "Buzz", Status = "Queued", RetryCount = 0, Created = DateTimeOffset.Now, ReaderID = readerId
        }, "test");
        var assets = host.Get<IAssetRepository>();
        var tag = "E28" + host.Suffix;
        var assetId = await assets.Insert(1, new Asset { Name = "gwasset" + host.Suffix, RfidTag = tag }, "test");
        try
        {
            await Assert.ThrowsAnyAsync<Exception>(() => Connect(gateway, "wrong"));   // refused
            using var client = await Connect(gateway, "gwpw");
            // The command queued for this gateway is sent to it, and its reply settles the command.
            client.ApplicationMessageReceivedAsync += e =>
            {
                // Each message on the command topic is parsed as JSON, and its CommandID is echoed
                // on the gateway's rsp topic with status Ok.
                var command = Newtonsoft.Json.Linq.JObject.Parse(e.ApplicationMessage.ConvertPayloadToString());
                return client.PublishStringAsync("zebra/" + gateway + "/rsp", JsonConvert.SerializeObject(new { CommandID = (string)command["CommandID"], Status = "Ok", Msg = "" }));
            };
            // The handler is attached before subscribing, so the queued command is answered as
            // soon as it is delivered.
            await client.SubscribeAsync("torlezo/cmd/" + gateway);
            // idHex is the asset's RfidTag, which is how the server finds the asset to move.
            var report = new { type = "SIMPLE", timestamp = DateTimeOffset.Now.ToString("o"), data = new { idHex = tag, antenna = 1, peakRssi = -48 } };
            await client.PublishStringAsync("zebra/" + gateway + "/data", JsonConvert.SerializeObject(report));

            // The asset takes the location's suffixed name as LastObservedLocation.
            Assert.True(await WebHost.Eventually(async () => (await assets.Get(1, assetId)).LastObservedLocation == "gwloc" + host.Suffix));
            Assert.True(await WebHost.Eventually(async () => (await commands.Get(1, commandId)).Status == "Success"));

            // A command queued through the web server while the gateway stays connected goes out without a reconnect.
            var laterId = await new TellaVio.Client.QueuedCommandClient(host.Options(), new TellaVio.Client.Libs.AuthToken()).Insert(new QueuedCommand
            {
                ValleVikID = "00A1B2", CommandType = "Buzz", CommandText = "Buzz", Status = "Queued", RetryCount = 0, Created = DateTimeOffset.Now, ReaderID = readerId
            }, "test");
            Assert.True(await WebHost.Eventually(async () => (await commands.Get(1, laterId)).Status == "Success", 10));
        }
        finally
        {
            // Only the asset is deleted in finally; the location, reader and commands stay.
            await assets.Delete(1, new[] { assetId }, "test");
        }
    }

    [Fact]
    public async Task APrintJobGroupReachesItsPrintClientAndItsResultIsSaved()
    {
        var user = "pc" + host.Suffix;
        var printClientId = await host.Get<IPrintClientRepository>().Insert(new PrintClient { Name = user, Username = user, Password = "pcpw", Companies = { new Company { ID = 1 } } });
        var templateId = await host.Get<ITemplateRepository>().Insert(1, new Template { Name = "tpl" + host.Suffix, AssetTemplate = true, PrintClientID = printClientId }, "test");
        var assets = host.Get<IAssetRepository>();
        var assetId = await assets.Insert(1, new Asset { Name = "passet" + host.Suffix, RfidTag = "E29" + host.Suffix }, "test");
        var printJobs = host.Get<IPrintJobRepository>();
        // CompanyID is set only after Insert, on the object handed to ProcessPrintJob.
        var printJob = new PrintJob { RecordID = assetId, TableName = "Asset", TemplateID = templateId, Completed = false, Created = DateTimeOffset.Now };
        printJob.ID = await printJobs.Insert(1, printJob, "test");
        printJob.CompanyID = 1;
        try
        {
            using var client = await Connect(user, "pcpw");
            // TrySetResult keeps only the first message that arrives.
            var received = new TaskCompletionSource<string>();
            client.ApplicationMessageReceivedAsync += e =>
            {
                received.TrySetResult(e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            await client.SubscribeAsync("torlezo/print/" + user);

            // With the custom field names not yet cached, every field is still in the message.
            await host.Get<IDataCache>().ResetCustomFields();
            // ProcessPrintJob is called directly, and the group goes to the print topic of the
            // client the template names through PrintClientID.
            await host.Get<PrintJobHelper>().ProcessPrintJob(printJob);
            // WaitAsync throws a TimeoutException if nothing arrives within 15 seconds.
            var group = JsonConvert.DeserializeObject<PrintJobGroup>(await received.Task.WaitAsync(TimeSpan.FromSeconds(15)));
            Assert.Equal("passet" + host.Suffix, group.PrintFields["lblname"]);
            Assert.Equal(7 + 24, group.PrintFields.Count);
            Assert.Equal(printJob.ID, group.PrintJob.ID);

            group.PrintJob.Completed = true;
            group.PrintJob.Message = "Print Successful";
            // The same group, with Completed and Message set, goes back on the printrsp topic, and
            // the saved job is polled until it reads Completed.
            await client.PublishStringAsync("torlezo/printrsp/" + user, JsonConvert.SerializeObject(group));
            Assert.True(await WebHost.Eventually(async () => (await printJobs.Get(1, printJob.ID.Value)).Completed == true, 15));
        }
        finally
        {
            await assets.Delete(1, new[] { assetId }, "test");
        }
    }
}
