/*
 * Calls the routes used by the alarm monitoring service (001) and by the handheld app's Web
 * Services mode, through the same 002 clients. The clients sign in either as the service's client
 * app with client credentials or as the company user through host.Options(). Each test seeds its
 * records through repositories from host.Get, then drives the routes and checks the effect through
 * the clients, the repositories or the IDataCache. Work the server finishes later, such as tag
 * observations and alarm indications, is polled with WebHost.Eventually. The sync test unpacks the
 * returned handheld database into a temporary SQLite file and queries it.
 */
using TellaVio.Client;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Xunit;

namespace TellaVio.Web.Tests;

/// <summary>
/// The routes the alarm monitoring service (001) and the handheld app's "Web Services" mode call,
/// through the same 002 clients those programs use.
/// </summary>
[Collection("web")]
public class ServiceRouteTests
{
    private readonly WebHost host;
    private readonly AuthToken authToken = new AuthToken();

    public ServiceRouteTests(WebHost host) => this.host = host;

    /// <summary>The alarm monitoring service's own sign-in: client credentials of its client app.</summary>
    private async Task<ServiceOptions> AmsOptions() => new ServiceOptions
    {
        BaseUrl = WebHost.Url, GrantType = "client_credentials", ClientID = "AlarmMonitoringService",
        ClientSecret = (await host.Get<IClientAppRepository>().GetByClientID("AlarmMonitoringService")).Secret
    };

    /// <summary>
    /// Locations also get an RfidTag of "L" plus name and suffix, so "hhloc" gives "Lhhloc"
    /// followed by the suffix, which the handheld test looks up.
    /// </summary>
    private Task<long> AddLocation(string name) => host.Get<ILocationRepository>().Insert(1, new Location { Name = name + host.Suffix, RfidTag = "L" + name + host.Suffix }, "test");

    [Fact]
    public async Task QueuedCommandsRoundTripAsTheAlarmServiceRunsThem()
    {
        var ams = ("ams" + host.Suffix).ToUpper();
        // A LastAttempt two hours back puts the command among the retry commands, and
        // UpdateLastAttempt below takes it out.
        var id = await host.Get<IQueuedCommandRepository>().Insert(1, new QueuedCommand
        {
            ValleVikID = "00C1", CommandType = "SetPosition", CommandText = "00C1,1,2,1", Status = "Queued", RetryCount = 0,
            Created = DateTimeOffset.Now, LastAttempt = DateTimeOffset.Now.AddHours(-2), AmsName = ams
        }, "test");
        var commands = new QueuedCommandClient(await AmsOptions(), authToken);

        // A cutoff an hour back includes the command created just now, and one a minute ahead
        // leaves it out.
        Assert.Contains(await commands.GetQueuedCommandsByAms(ams, DateTimeOffset.Now.AddHours(-1)), c => c.ID == id);
        Assert.DoesNotContain(await commands.GetQueuedCommandsByAms(ams, DateTimeOffset.Now.AddMinutes(1)), c => c.ID == id);
        Assert.Contains(await commands.GetRetryCommandsByAms(ams), c => c.ID == id);

        // UpdateLastAttempt with true sets the status to In Progress, adds one to RetryCount and
        // stores the reason, which takes the command off the retry list.
        await commands.UpdateLastAttempt(id, true, "tried");
        var command = await commands.Get(id);
        Assert.Equal(("In Progress", 1, "tried"), (command.Status, command.RetryCount, command.Reason));
        Assert.DoesNotContain(await commands.GetRetryCommandsByAms(ams), c => c.ID == id);

        await commands.UpdateStatus(id, "Success", "done");
        Assert.Equal("Success", (await commands.Get(id)).Status);
        // Update sends the object read before UpdateStatus, and only its Reason is checked
        // afterwards.
        command.Reason = "edited";
        await commands.Update(command, "AMS");
        Assert.Equal("edited", (await commands.Get(id)).Reason);
        // UpdateFailures is only called; nothing about its effect is asserted.
        await commands.UpdateFailures();
    }

    [Fact]
    public async Task ReadersOfAServiceReportStatusAndTheirUploadsReachTheWorkers()
    {
        var locationId = await AddLocation("rdloc");
        // One action logs alarms, and the second also acks them on its own. The reader uses the
        // first when it disconnects and the second for sensor thresholds.
        var actionId = await host.Get<IAlertingActionRepository>().Insert(1, new AlertingAction
        {
            Name = "rdaa" + host.Suffix, LogAlarm = true, AdminPopupAlert = false, AutoAck = false, Checkin = false, Checkout = false, SmtpEmail = false, ChangeLocation = false,
            OnlyIfCheckedIn = false, Gpo1 = false, Gpo1State = false, Gpo1Seconds = 0, Gpo2 = false, Gpo2State = false, Gpo2Seconds = 0
        }, "test");
        var ackActionId = await host.Get<IAlertingActionRepository>().Insert(1, new AlertingAction
        {
            Name = "rdack" + host.Suffix, LogAlarm = true, AdminPopupAlert = false, AutoAck = true, Checkin = false, Checkout = false, SmtpEmail = false, ChangeLocation = false,
            OnlyIfCheckedIn = false, Gpo1 = false, Gpo1State = false, Gpo1Seconds = 0, Gpo2 = false, Gpo2State = false, Gpo2Seconds = 0
        }, "test");
        var name = "rd" + host.Suffix;
        var readerId = await host.Get<IReaderRepository>().Insert(1, new Reader
        {
            Name = name, ReaderModel = "Zebra", UseWithService = "svc" + host.Suffix, LocationID = locationId, ReaderDisconnectedAlertingActionID = actionId,
            SensorThresholdAlertingActionID = ackActionId
        }, "test");
        var tag = "E2R" + host.Suffix;
        var assets = host.Get<IAssetRepository>();
        var assetId = await assets.Insert(1, new Asset { Name = "rdasset" + host.Suffix, RfidTag = tag }, "test");
        var vtagAssetId = await assets.Insert(1, new Asset { Name = "rdvtag" + host.Suffix, ValleVikID = "VA" + host.Suffix }, "test");
        var readers = new ReaderClient(await AmsOptions(), authToken);
        try
        {
            // The reader's UseWithService is lower case, yet the upper-case service name finds it.
            Assert.Equal(readerId, Assert.Single(await readers.GetAllByService("SVC" + host.Suffix)).ID);
            // UpdateConnectionStatus returns true, and the reader then reads Up.
            Assert.True(await readers.UpdateConnectionStatus(readerId, true, "svc" + host.Suffix));
            Assert.Equal("Up", (await readers.Get(readerId)).ConnectionStatus);

            // A tag read gives the asset the reader's location; a gateway's statistics are stored.
            await readers.AddTagObservations(new[] { new TagObservation { TagID = tag, ReaderID = readerId, AntennaID = 1, RSSI = -40 } });
            var vtag = "VS" + host.Suffix;
            // The stat's ValleVik id belongs to no asset, and it is still stored.
            await readers.AddSensorStatistics(new[] { new SensorStat { ValleVikID = vtag } });
            Assert.True(await WebHost.Eventually(async () => (await assets.Get(1, assetId)).LastObservedLocation == "rdloc" + host.Suffix));
            Assert.True(await WebHost.Eventually(async () => (await host.Get<ISensorStatRepository>().GetAll(1, vtag)).Count == 1));

            // A lost reader runs its "disconnected" alerting action.
            await readers.ReaderDisconnected(readerId);
            // No polling is used here, so the disconnected alarm is already written when
            // ReaderDisconnected returns.
            Assert.Contains(await host.Get<IAlarmRepository>().GetAll(1, "Reader Disconnected"), a => a.ReaderName == name);

            // A threshold alarm whose action acks it by itself is logged once; the ack holds back the next one.
            var threshold = new[] { new AlarmIndication { TagID = "VA" + host.Suffix, ReaderID = readerId, ThresholdType = "Humidity", Message = "high" } };
            await readers.AddAlarmIndications(threshold);
            // The alarm is found by the asset name rdvtag plus suffix, whose ValleVik id the
            // indication's TagID carries.
            Assert.True(await WebHost.Eventually(async () => (await host.Get<IAlarmRepository>().GetAll(1, "rdvtag" + host.Suffix)).Count == 1));
            // the worker takes them in turn, so once the unknown tag after it is logged, the second one is done
            await readers.AddAlarmIndications(threshold.Append(new AlarmIndication { TagID = "VN" + host.Suffix, ThresholdType = "Humidity" }).ToArray());
            // The VN tag has no asset, and it is polled for among events.
            Assert.True(await WebHost.Eventually(async () => (await host.Get<IEventRepository>().GetAll(1, "VN" + host.Suffix)).Count == 1));
            Assert.Single(await host.Get<IAlarmRepository>().GetAll(1, "rdvtag" + host.Suffix));
        }
        finally
        {
            // Both assets are removed in finally; the location, actions and reader are left.
            await assets.Delete(1, new[] { assetId, vtagAssetId }, "test");
        }
    }

    [Fact]
    public async Task PrintJobsTemplatesFixedTagsAndSettingsAsTheAlarmServiceReadsThem()
    {
        var options = await AmsOptions();
        var service = "ams" + host.Suffix;
        var templateId = await host.Get<ITemplateRepository>().Insert(1, new Template { Name = "amstpl" + host.Suffix, AssetTemplate = false }, "test");
        var locationId = await AddLocation("pjloc");
        // A job posted without Completed is a new job, so the service's poll finds it.
        var posted = await host.Send(HttpMethod.Post, "api/PrintJob/Print", await host.Token(), new StringContent(
            $"{{\"RecordID\":{locationId},\"TableName\":\"Location\",\"TemplateID\":{templateId},\"UseWithService\":\"{service}\"}}", System.Text.Encoding.UTF8, "application/json"));
        // The reply body is the new job's id as plain text.
        var jobId = long.Parse(await posted.Content.ReadAsStringAsync());

        var printJobs = new PrintJobClient(options, authToken);
        var job = Assert.Single(await printJobs.GetNew(service, -1));
        Assert.Equal(jobId, job.ID);
        Assert.Equal("amstpl" + host.Suffix, (await new TemplateClient(options, authToken).Get(job.TemplateID)).Name);
        Assert.Equal("pjloc" + host.Suffix, (await new LocationClient(options, authToken).Get(job.RecordID)).Name);
        job.Completed = true;
        job.Message = "Print Successful";
        // Once Completed is saved, the job drops out of GetNew.
        await printJobs.Update(job, service);
        Assert.Empty(await printJobs.GetNew(service, -1));

        // The set-position bridge moves a fixed tag; the tag workers' cached copy follows.
        var vtag = "FX" + host.Suffix;
        await host.Get<IFixedValleVikRepository>().Insert(1, new FixedValleVik { Name = vtag, ValleVikID = vtag, ValleVikX = 1 }, "test");
        // Inserting through the repository already puts the fixed tag in the cache with ValleVikX
        // 1.
        Assert.Equal(1, (await host.Get<IDataCache>().GetFixedValleVik(1, vtag)).ValleVikX);
        // The full name keeps the client interface apart from the repository interface of the same
        // name in the usings.
        TellaVio.Client.Interface.IFixedValleVikRepository fixedTags = new FixedValleVikClient(options, authToken);
        var fixedTag = await fixedTags.GetByValleVikID(vtag);
        fixedTag.ValleVikX = 3.5;
        await fixedTags.Update(fixedTag);
        // After Update through the client, the cached copy reads 3.5 with no wait.
        Assert.Equal(3.5, (await host.Get<IDataCache>().GetFixedValleVik(1, vtag)).ValleVikX);

        Assert.NotNull(await new CustomFieldClient(options, authToken).GetAll());
        Assert.NotEmpty(await ((TellaVio.Client.Interface.IApplicationSettingRepository)new ApplicationSettingClient(options, authToken)).GetAll());
    }

    [Fact]
    public async Task HandheldAssetLocationCheckoutAndHistoryCalls()
    {
        var options = host.Options();
        var locationId = await AddLocation("hhloc");
        var locations = new LocationClient(options, authToken);
        Assert.Equal(locationId, (await locations.GetByName("hhloc" + host.Suffix)).ID);
        Assert.Equal(locationId, (await locations.GetByRfidTag("Lhhloc" + host.Suffix)).ID);
        Assert.Contains(await locations.GetByInventory(null, null, "hhloc" + host.Suffix), l => l.ID == locationId);

        var assets = new AssetClient(options, authToken);
        var tag = "E2H" + host.Suffix;
        var assetId = await assets.Insert(new Asset { Name = "hhasset" + host.Suffix, RfidTag = tag }, host.Username);
        try
        {
            Assert.Contains(await assets.GetPaged("hhasset" + host.Suffix, 1, 2500, null, null), a => a.ID == assetId);
            Assert.Equal(assetId, Assert.Single(await assets.GetByRfidTags(new[] { tag })).ID);
            // After UpdateLocation the asset is listed at the location, and its location history
            // holds that location.
            await assets.UpdateLocation(assetId, locationId, null, true, true, true, host.Username);
            Assert.Contains(await assets.GetByLocation(locationId), a => a.ID == assetId);
            Assert.Contains(await new LocationHistoryClient(options, authToken).GetByAsset(assetId), h => h.LocationID == locationId);

            // Checking out under host.Username makes GetCheckedOutByUsername list the asset, and
            // the history insert returns an id above zero.
            await assets.UpdateCheckin(assetId, locationId, "Checked Out", host.Username);
            Assert.Contains(await assets.GetCheckedOutByUsername(host.Username), a => a.ID == assetId);
            Assert.True(await new CheckoutHistoryClient(options, authToken).Insert(new CheckoutHistory
            {
                AssetID = assetId, LocationID = locationId, CheckinStatus = "Checked Out", Individual = host.Username, TransactionTime = DateTimeOffset.Now
            }, host.Username) > 0);

            var maintenance = new MaintenanceHistoryClient(options, authToken);
            await maintenance.Insert(new MaintenanceHistory { AssetID = assetId, ActionPerformed = "oiled", WhenPerformed = DateTimeOffset.Now, PerformedBy = host.Username }, host.Username);
            Assert.Equal("oiled", Assert.Single(await maintenance.GetByAsset(assetId)).ActionPerformed);
        }
        finally
        {
            // Delete takes the id array and the username; the Get after the finally then expects
            // null.
            await assets.Delete(new[] { assetId }, host.Username);
        }
        Assert.Null(await assets.Get(assetId));

        var employees = new EmployeeClient(options, authToken);
        var email = "emp" + host.Suffix + "@example.invalid";
        // The employee is found again by the suffixed email address.
        var employeeId = await employees.Insert(new Employee { FirstName = "Em", LastName = "Ployee", Email = email }, host.Username);
        Assert.Equal(employeeId, (await employees.GetByEmail(email)).ID);
        Assert.Contains(await new UserClient(options, authToken).GetAll(host.Username, null, null), u => u.Username == host.Username);
        Assert.NotNull(await new ReaderClient(options, authToken).GetGateways());
    }

    [Fact]
    public async Task SyncOnServerSendsTheCompanysRecordsAsAHandheldDatabase()
    {
        await AddLocation("syncloc");
        var zipped = await new TellaVio.HandheldRepository.Libs.SyncClient(host.Options(), authToken).GetSyncedData();
        var file = Path.Combine(Path.GetTempPath(), "sync" + host.Suffix + ".db3");
        // SyncService.Unzip turns the zipped bytes into the database file written to the temp
        // folder.
        File.WriteAllBytes(file, TellaVio.HandheldRepository.Services.SyncService.Unzip(zipped));
        // The sqlite-net connection is queried with plain SQL and closed in finally before the
        // file is deleted.
        var db = new SQLite.SQLiteAsyncConnection(file);
        try
        {
            // The location added before the sync is in the location table, and the settings table
            // is not empty.
            Assert.Equal(1, await db.ExecuteScalarAsync<int>("select count(*) from location where name = ?", "syncloc" + host.Suffix));
            Assert.True(await db.ExecuteScalarAsync<int>("select count(*) from applicationsetting") > 0);
        }
        finally
        {
            await db.CloseAsync();
            File.Delete(file);
        }
    }
}
