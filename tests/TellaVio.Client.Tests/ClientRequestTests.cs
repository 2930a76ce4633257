/*
 * Checks the exact HTTP request each API client sends. Every test builds clients through New with
 * options pointing at a local recording server and a fixed token. It sets server.Respond to return
 * a status and body for each request, calls client methods in sequence, and compares server.Take()
 * with expected lines. Each line holds the method, the path, the encoded query and the JSON body
 * when one is sent. xUnit creates a new instance and server for each test, and Dispose stops the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaVio.Client.Tests
{
    /// <summary>The request each client group sends: method, path, query and body, with the bearer token.</summary>
    public class ClientRequestTests : IDisposable
    {
        private readonly FakeWebServer server = new FakeWebServer();
        /// <summary>
        /// The token expires an hour later, and "Bearer t0" is the header the CRUD test expects on
        /// every request.
        /// </summary>
        private readonly AuthToken token = new AuthToken { token = "t0", tokenExpires = DateTime.UtcNow.AddHours(1) };

        /// <summary>
        /// Every client type must have a constructor taking the options and the token, otherwise
        /// Activator.CreateInstance throws.
        /// </summary>
        private T New<T>() => (T)Activator.CreateInstance(typeof(T),
            new ServiceOptions { BaseUrl = server.BaseUrl, GrantType = GrantTypes.ClientCredentials, ClientID = "svc", ClientSecret = "s" }, token);

        public void Dispose() => server.Dispose();

        [Fact]
        public async Task BaseClient_CrudThroughTheRepositoryInterface()
        {
            ILocationRepository locations = New<LocationClient>();
            // Location 5 returns an object, every POST returns 42 as the new ID, and everything
            // else returns an empty array.
            server.Respond = r => r.Url == "/api/Location/5" ? (200, "{\"ID\":5,\"Name\":\"Dock\"}") : (200, r.Method == "POST" ? "42" : "[]");

            Assert.Equal(42, await locations.Insert(new Location { Name = "Dock" }, "bob"));
            await locations.Update(new Location { Name = "Dock" });
            await locations.Delete(new long[] { 3, 7 }, "bob");
            Assert.Empty(await locations.GetPaged("a b", 1, 2500));
            await locations.GetAll();
            Assert.Equal("Dock", (await locations.Get(5)).Name);
            await locations.GetIn(new long[] { 1, 2 });

            Assert.All(server.Requests, r => Assert.Equal("Bearer t0", r.Auth));
            var sent = server.Take();
            Assert.StartsWith("POST /api/Location?madeBy=bob {", sent[0]);
            Assert.Contains("\"Name\":\"Dock\"", sent[0]);
            // Update without madeBy still sends the parameter, with an empty value.
            Assert.StartsWith("PUT /api/Location?madeBy= {", sent[1]);
            // Arrays become repeated parameters (ids=3&ids=7), and the space in the search text is
            // sent as %20.
            Assert.Equal(new[] {
                "DELETE /api/Locations?ids=3&ids=7&madeBy=bob",
                "GET /api/Locations/Paged?search=a%20b&page=1&pageSize=2500",
                "GET /api/Locations",
                "GET /api/Location/5",
                "GET /api/Locations/In?ids=1&ids=2" }, sent.Skip(2));
        }

        [Fact]
        public async Task Assets_MoveLocationMaintenanceTagsAndChildren()
        {
            var assets = New<AssetClient>();
            await assets.BatchMove(new long[] { 1, 2 }, 9);
            await assets.UpdateLocation(4, null, 6, true, false, true, "bob");
            await assets.GetByMaintenance("x", new DateTimeOffset(2024, 5, 1, 8, 0, 0, TimeSpan.FromHours(2)), null);
            await assets.GetByRfidTags(new[] { "A1", "B 2" });
            await assets.SetChildren(new long[] { 5, 6 }, 1);
            await assets.RemoveChildren(new long[] { 5 });

            // A null argument is left out of the query: readerId follows assetId directly, and no
            // end date appears. The DateTimeOffset is sent in round-trip format, with its colons
            // and plus sign encoded.
            Assert.Equal(new[] {
                "PUT /api/Assets/Move?assetIds=1&assetIds=2&locationId=9",
                "PUT /api/Asset/Location?assetId=4&readerId=6&changePrimaryLocation=true&updateLastInventoried=false&updateLocationHistory=true&madeBy=bob \"\"",
                "GET /api/Assets/Maintenance?search=x&startDate=2024-05-01T08%3A00%3A00.0000000%2B02%3A00",
                "GET /api/Assets/RfidTags?rfidTags=A1&rfidTags=B%202",
                "PUT /api/Assets/Children?parentID=1 [5,6]",
                "DELETE /api/Assets/Children?assetIDs=5" }, server.Take());
        }

        [Fact]
        public async Task Settings_LicenceSerialAndUnauthenticatedDiscovery()
        {
            var settings = New<ApplicationSettingClient>();
            // Answers by URL ending. Every other request gets an empty body.
            server.Respond = r => r.Url.EndsWith("LicenseSummary") ? (200, "2 of 5 readers")
                : r.Url.EndsWith("authenticationdata") ? (200, "{\"AuthenticationServer\":\"http://127.0.0.1:1/\"}") : (200, "");

            await settings.UpdateLicense("K-1");
            await settings.AdvanceAssetNameSerial(7);
            Assert.Equal("2 of 5 readers", await settings.GetLicenseSummary());
            Assert.Equal("http://127.0.0.1:1/", (await settings.GetAuthenticationData(server.BaseUrl)).AuthenticationServer);

            // The discovery call uses the base URL it is given and sends no Authorization header.
            Assert.Null(server.Requests.Last().Auth);
            Assert.Equal(new[] {
                "PUT /api/ApplicationSetting/License?licenseKey=K-1",
                "POST /api/ApplicationSetting/AdvanceAssetSerialTo?serialNumber=7",
                "GET /api/ApplicationSetting/LicenseSummary",
                "GET /api/applicationsetting/authenticationdata" }, server.Take());
        }

        [Fact]
        public async Task Printing_JobInTheBodyNewJobsAndPrintClients()
        {
            // Only the Print call gets a body back, and the client returns it as plain text.
            server.Respond = r => (200, r.Url.EndsWith("/Print") ? "queued" : "");
            Assert.Equal("queued", await New<PrintJobClient>().Print(new PrintJob { ID = 8 }));
            await New<PrintJobClient>().GetNew("ams 1", 10);
            await New<PrintClientClient>().Delete(3);

            var sent = server.Take();
            Assert.StartsWith("POST /api/PrintJob/Print {\"", sent[0]);
            Assert.Contains("\"ID\":8", sent[0]);
            Assert.Equal(new[] { "GET /api/PrintJobs/New?amsName=ams%201&lastId=10", "DELETE /api/PrintClients?id=3" }, sent.Skip(1));
        }

        [Fact]
        public async Task ChangeFeedFileDataAndCustomFields()
        {
            server.Respond = r => (200, r.Method == "POST" ? "31" : "");
            var changes = New<ConfigurationChangeClient>();
            await changes.Insert("asset", 5, "EDIT", "bob");
            await changes.GetAfter(3, "me");
            var files = New<FileDataClient>();
            // Insert sends the string as a JSON string body and returns the number from the
            // response. GetMostRecent gives null for an empty body.
            Assert.Equal(31, await files.Insert("abc"));
            Assert.Null(await files.GetMostRecent());
            await New<CustomFieldClient>().Update(new List<CustomField>());

            Assert.Equal(new[] {
                "POST /api/ConfigurationChange?tableName=asset&recordId=5&changeEvent=EDIT&madeBy=bob",
                "GET /api/ConfigurationChanges?id=3&notMadeBy=me",
                "POST /api/FileData \"abc\"",
                "GET /api/FileData/MostRecent",
                "PUT /api/CustomFields []" }, server.Take());
        }

        [Fact]
        public async Task Readers_GatewayUploadsAndConnectionStatus()
        {
            var readers = New<ReaderClient>();
            server.Respond = r => (200, r.Url.Contains("ConnectionStatus") ? "true" : "");
            await readers.AddTagObservations(new[] { new TagObservation("E200") });
            // The "true" body is returned as a bool.
            Assert.True(await readers.UpdateConnectionStatus(2, true, "svc"));
            await readers.AddSensorReadings(new SensorReading[0]);
            await readers.GetGatewaysByService("svc");

            var sent = server.Take();
            Assert.StartsWith("PUT /api/Reader/TagObservations [{", sent[0]);
            Assert.Contains("\"TagID\":\"E200\"", sent[0]);
            Assert.Equal(new[] {
                "PUT /api/Reader/ConnectionStatus?readerId=2&serviceName=svc&up=true",
                "PUT /api/Gateway/SensorReadings []",
                "GET /api/Gateways/Service?serviceName=svc" }, sent.Skip(1));
        }

        [Fact]
        public async Task CommandQueue_RunCommandsAndAttempts()
        {
            var commands = New<QueuedCommandClient>();
            server.Respond = r => (200, r.Method == "POST" ? "17" : "");
            // The decimals are written with a point, and the POST response 17 is returned.
            Assert.Equal(17, await commands.RunSetPosition("T1", 1.5m, 2.25m, 3));
            await commands.UpdateLastAttempt(5, true, "no reply");
            await commands.GetPagedByTypeStatus("Buzz", "Queued", null, null, 2, 50, "id", "desc");

            // The two null filters are left out of the paged query.
            Assert.Equal(new[] {
                "POST /api/QueuedCommand/SetPosition?tagID=T1&x=1.5&y=2.25&z=3",
                "PUT /api/QueuedCommand/LastAttempt/5?incrementRetry=true&message=no%20reply",
                "GET /api/QueuedCommands/PagedByType?commandType=Buzz&status=Queued&page=2&pageSize=50&orderColumn=id&orderDirection=desc" }, server.Take());
        }

        [Fact]
        public async Task AlarmsAntennasAndEvents()
        {
            await New<AlarmClient>().GetPopupAlarms(12);
            await New<AlarmClient>().DeleteOld();
            await New<AntennaClient>().GetByReader(4);
            await New<AlertingActionsClient>().GetCount("door");
            await New<EventClient>().DeleteOld();

            // DeleteOld on alarms sends an empty JSON string as its body, while DeleteOld on
            // events sends no body.
            Assert.Equal(new[] {
                "GET /api/Alarms/Popup?afterID=12",
                "DELETE /api/Alarms/Old \"\"",
                "GET /api/Antennas/Reader/4",
                "GET /api/AlertingActions/Count?search=door",
                "DELETE /api/Events/Old" }, server.Take());
        }

        [Fact]
        public async Task SensorsHeartbeatAndMaps()
        {
            server.Respond = r => (200, r.Url.Contains("Image") ? "iVBORw0" : "");
            await New<SensorReadingClient>().GetHistoryCounts("fixed", 7);
            await New<SensorStatClient>().GetLastByAssetId(3);
            await New<ServerStatusClient>().UpdateLastSeen("srv", "1.2", "AMS");
            Assert.Equal("iVBORw0", await New<MapAreaClient>().GetImage(2));

            Assert.Equal(new[] {
                "GET /api/SensorReadings/HistoryCounts?vtagpositiontype=fixed&days=7",
                "GET /api/SensorStat/Last/3",
                "PUT /api/ServerStatus/LastSeen?serverName=srv&version=1.2&serverType=AMS",
                "GET /api/MapArea/Image/2" }, server.Take());
        }

        [Fact]
        public async Task UsersEmployeesAndScanners()
        {
            server.Respond = r => r.Url.Contains("Validate") ? (200, "{\"Username\":\"ann\"}")
                : r.Url.Contains("Register") ? (200, "{\"Success\":false,\"ErrorMessage\":\"no seats\"}") : (200, "");
            // The credentials go in the JSON body, so "p&s w" stays unescaped. The '@' in the
            // email query is sent as %40.
            Assert.Equal("ann", (await New<UserClient>().ValidateUsernamePassword("ann", "p&s w")).Username);
            // A failed registration still returns its object, with the error message.
            Assert.Equal("no seats", (await New<ScannerClient>().Register("dev1")).ErrorMessage);
            await New<EmployeeClient>().GetByEmail("a@b.c");

            Assert.Equal(new[] {
                "POST /api/User/Validate {\"Username\":\"ann\",\"Password\":\"p&s w\"}",
                "POST /api/Scanner/Register?deviceId=dev1",
                "GET /api/Employee/Email?email=a%40b.c" }, server.Take());
        }

        [Fact]
        public async Task HistoryReports()
        {
            server.Respond = r => (200, r.Method == "PUT" ? "4" : "");
            await New<LocationHistoryClient>().GetReportCount(true, "n", null, null, null, null, null, null);
            // The PUT response 4 is returned as the count.
            Assert.Equal(4, await New<EmployeeLocationHistoryClient>().UpdateTimeLeft(1, 2));
            await New<GpsLocationHistoryClient>().Insert(1, 59.9, 10.75);
            await New<CheckoutHistoryClient>().GetReportItems("n", "ann");
            await New<MaintenanceHistoryClient>().GetByAsset(3);

            // Only the filters that have values appear in the query, and the coordinates are
            // written with a point.
            Assert.Equal(new[] {
                "GET /api/LocationHistories/ReportCount?groupByAsset=true&name=n",
                "PUT /api/EmployeeLocationHistory/TimeLeft?assetId=1&locationId=2",
                "POST /api/GpsLocationHistory/Id?assetId=1&latitude=59.9&longitude=10.75",
                "GET /api/CheckoutHistories/Report?name=n&username=ann",
                "GET /api/MaintenanceHistories/Asset/3" }, server.Take());
        }
    }
}
