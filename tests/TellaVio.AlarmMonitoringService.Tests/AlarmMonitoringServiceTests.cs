/*
 * Runs the service end to end as real processes and checks what it sends to a recording web
 * server. AmsFixture starts a gateway program on a fixed port and then the service under mono. The
 * service's settings point it at FakeWebServer, whose Respond method serves readers, queued
 * commands, print jobs and the records they need. Each test polls with Wait until the expected
 * gateway output line or web request appears, then asserts on it. The tests of one class share a
 * single fixture and its growing request log, so each test only reads evidence it waits for and
 * does not depend on the order tests run in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using TellaVio.Entities;
using Xunit;

// Every fixture uses the gateway port 8322, so the classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaVio.AlarmMonitoringService.Tests
{
    /// <summary>
    /// Starts what the README starts: the service's build output with "/console" under mono, pointed
    /// at a recording web server, with one ValleVik gateway stand-in on 127.0.0.1:8322 (reader 1,
    /// answers only tag 000042, sends its sample report lines every 2 s) and one simulated gateway
    /// (reader 2, which supports no command).
    /// </summary>
    public class AmsFixture : IDisposable
    {
        public const string Tag = "000042";
        public FakeWebServer Web { get; } = new FakeWebServer();
        /// <summary>
        /// Both queues are filled from the processes' output events on other threads, hence the
        /// concurrent type.
        /// </summary>
        public ConcurrentQueue<string> GatewayLines { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> AmsLines { get; } = new ConcurrentQueue<string>();
        /// <summary>
        /// The folder is unique per fixture, so the service copy, the label template and the
        /// printed output of one fixture never mix with another's.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "ams-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Respond changes entries here (RetryCount) and looks them up by ID.
        /// </summary>
        public Dictionary<long, QueuedCommand> Commands { get; } = new Dictionary<long, QueuedCommand>();
        private readonly List<Process> processes = new List<Process>();
        /// <summary>
        /// Counted with Interlocked because web requests are handled on pool threads.
        /// </summary>
        private int queuedCalls, printCalls;

        /// <summary>
        /// Each value splits at '|': the left part becomes the command's CommandText and the right
        /// part is the line the gateway must log. For example, "Set Dwell Time" is queued with text
        /// "000042:30" and must reach the gateway as "SET_DWELL_TIME 000042 30".
        /// </summary>
        public static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {   // command type -> command text, the line the gateway must receive
            { "Accel Sensor", Tag + ":True|ACCEL_SENSOR 000042 ON" }, { "Activate", "|RSSI_TEST 000042" },
            { "Fixed Neighbor Report", "|FN_REPORT 000042" }, { "Get Position", "|GET_POSITION 000042" },
            { "Buzz", "|BUZZ 000042" }, { "Get Threshold", Tag + ":Temperature Upper|TGET 000042" },
            { "Reset Network", "|RESET_NW" }, { "Reset Tag", "|RESET_TAG 000042" }, { "Resume", "1|RESUME" },
            { "Rssi Test", "|RSSI_TEST 000042" }, { "Set Algorithm", Tag + ":MSE Minimization:0.5:3:-1|ALGORITHM 000042 M" },
            { "Set Box", Tag + ":1:2:3:4|SET_BOX 000042" }, { "Set Dwell Time", Tag + ":30|SET_DWELL_TIME 000042 30" },
            { "Set Position", Tag + ":1.5:2.5:1:Fixed|SET_POSITION 000042" }, { "Set Reporting Interval", "2 Hours|SET_REPORT_INT 2H" },
            { "Set Security", "On:-80|SECURITY ON -80" }, { "Set Threshold", Tag + ":Temperature Upper:30:60|TSET 000042" },
            { "Shutdown", "1|SHUTDOWN" },
        };

        /// <summary>
        /// Used by xUnit for AlarmMonitoringServiceTests, with the printer working.
        /// </summary>
        public AmsFixture() : this(false)
        {
        }

        /// <param name="printerOffline">A file in the place of the engine's output folder makes every label fail to print.</param>
        protected AmsFixture(bool printerOffline)
        {
            Directory.CreateDirectory(Dir);
            // This puts a file at the path later handed to the service as LABEL_OUTPUT, while the
            // working-printer test reads that path as a folder.
            if (printerOffline) File.WriteAllText(Path.Combine(Dir, "printed"), "");
            // Starting at 100 with a pre-increment, the 18 kinds get IDs 101 to 118, all below
            // 200, which is how the first test selects them.
            long id = 100;
            foreach (var kind in Kinds)
            {
                Add(new QueuedCommand { ID = ++id, ReaderID = 1, ValleVikID = Tag, CommandType = kind.Key, CommandText = kind.Value.Split('|')[0], RetryCount = 0 });
            }
            // Tag 000099 is not among the tags the gateway answers, so this command times out. Its
            // RetryCount of 4 is one under MaxCommandRetries 5: one retry raises it to 5, and then
            // it must fail.
            Add(new QueuedCommand { ID = 201, ReaderID = 1, ValleVikID = "000099", CommandType = "Buzz", CommandText = "", RetryCount = 4 });
            // Reader 2 is the simulated reader, which the unsupported-command test expects to
            // reject it.
            Add(new QueuedCommand { ID = 301, ReaderID = 2, ValleVikID = Tag, CommandType = "Buzz", CommandText = "", RetryCount = 0 });
            // The print test expects the two placeholders filled from Asset 7's Name and
            // ListValue2.
            File.WriteAllText(Path.Combine(Dir, "label.btw"), "NAME={{lblName}} LIST2={{lbllistvalue2}}");
            // Set before either process starts, so the service's first requests already get
            // answers.
            Web.Respond = Respond;

            // Climbs from the test output folder to the solution folder. Trailing slashes are
            // trimmed first because Path.GetDirectoryName of a path ending in '/' returns that
            // same folder.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "TellaVio.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            var standIn = Directory.GetFiles(Path.Combine(root, "stubs/ValleVikGatewayStandIn/bin"), "ValleVikGatewayStandIn.dll", SearchOption.AllDirectories).First();
            // The gateway program listens on port 8322, answers only the fixture's tag and every 2
            // seconds sends the lines of the sample file. Those lines are the source of the report
            // values the GatewayReports test checks.
            Start("dotnet", $"\"{standIn}\" --port 8322 --tags {Tag} --every 2 --lines \"{Path.Combine(root, "stubs/ValleVikGatewayStandIn/sample-lines.txt")}\"", GatewayLines, null);
            // The service starts only after the gateway prints that it is listening, so its first
            // connection to reader 1 can succeed.
            Wait(() => GatewayLines.Any(l => l.Contains("listening")), "the gateway stand-in to listen");

            var ams = Path.Combine(Dir, "ams");
            Directory.CreateDirectory(ams);
            // The service runs from a copy, so its appsettings.json can be rewritten without
            // touching the build output.
            foreach (var f in Directory.GetFiles(Path.Combine(root, "001_TellaVioAlarmMonitoringService/bin/Debug/net48")))
                File.Copy(f, Path.Combine(ams, Path.GetFileName(f)));
            var settings = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path.Combine(ams, "appsettings.json")));
            // Replaces the whole ConfigSettings section. BaseUrl and AuthenticationServer both
            // point at the web server, so the token request (POST /connect/token) reaches Respond
            // too.
            settings["ConfigSettings"] = new
            {
                BeaconPushModeThreshold = 5, MainTasksTimerTicks = 1000, PrintTaskTimerTicks = 1000, MaxCommandRetries = 5,
                ProcessCommandsWithAms = true, UseForPrinting = true,
                ServiceOptions = new { BaseUrl = Web.Url, AuthenticationServer = Web.Url, GrantType = "client_credentials", ClientID = "ams", ClientSecret = "s" },
            };
            File.WriteAllText(Path.Combine(ams, "appsettings.json"), JsonConvert.SerializeObject(settings));
            // LABEL_OUTPUT is passed only to the service process.
            Start("mono", $"\"{Path.Combine(ams, "TellaVio.AlarmMonitoringService.exe")}\" /console", AmsLines, Path.Combine(Dir, "printed"));
        }

        private void Add(QueuedCommand command) => Commands[command.ID.Value] = command;

        /// <summary>
        /// Dispatches on "METHOD path". A null answer becomes an empty 200 response.
        /// </summary>
        private object Respond(FakeWebServer.Request r)
        {
            var now = DateTimeOffset.Now;
            switch (r.Method + " " + r.Path)
            {
                case "POST /connect/token": return new { access_token = "test-token", expires_in = 3600 };
                case "GET /api/Readers/Service":
                    // Reader 1 has the gateway program's address and port. Reader 2 has no
                    // address.
                    return new[]
                    {
                        new Reader { ID = 1, CompanyID = 1, Name = "GW1", ReaderModel = "JalreVex VG100-1", IpAddress = "127.0.0.1", Port = "8322", LocationID = 1 },
                        new Reader { ID = 2, CompanyID = 1, Name = "SIM", ReaderModel = "Simulated JalreVex VG100-1", LocationID = 2 },
                    };
                case "GET /api/CustomFields": return new CustomField[0];
                case "GET /api/ApplicationSettings": return new[] { new ApplicationSetting { TemperatureFormat = "Celsius" } };
                case "GET /api/QueuedCommands/QueuedByAms":
                    // Only the first poll returns the commands, so each is queued once however
                    // often the service asks.
                    return Interlocked.Increment(ref queuedCalls) == 1 ? Commands.Values.ToList() : new List<QueuedCommand>();
                case "GET /api/QueuedCommands/RetryByAms":   // the timed-out command, once its response was handled, until retried
                    // Command 201 is offered for retry only after the service has fetched it by
                    // ID, and only while its RetryCount is still 4. After the incrementRetry
                    // update makes it 5, the list is empty again.
                    bool retry = Web.Find("GET", "/api/QueuedCommand/201").Any() && Commands[201].RetryCount == 4;
                    return retry ? new[] { Commands[201] } : new QueuedCommand[0];
                case "GET /api/PrintJobs/New":
                    // Only the first poll returns the two jobs: an Asset label and a Location
                    // file.
                    return Interlocked.Increment(ref printCalls) > 1 ? new PrintJob[0] : new[]
                    {
                        new PrintJob { ID = 1, TableName = "Asset", RecordID = 7, TemplateID = 1, Created = now },
                        new PrintJob { ID = 2, TableName = "Location", RecordID = 8, TemplateID = 2, Created = now },
                    };
                case "GET /api/Template/1": return new Template { ID = 1, PrintMethod = Entities.Libs.PrintMethod.Bartender, FileName = Path.Combine(Dir, "label.btw") };
                // The "File" template writes to Dir/csv, which the print test reads as a folder.
                case "GET /api/Template/2": return new Template { ID = 2, PrintMethod = "File", FileName = Path.Combine(Dir, "csv") };
                case "GET /api/Asset/7": return new Asset { ID = 7, Name = "Pump 7", ListValue1 = "Red", ListValue2 = "Blue" };
                // The comma in Description is what the print test expects to see quoted in the
                // CSV.
                case "GET /api/Location/8": return new Location { ID = 8, Name = "Room 8", Site = "North", Description = "Ward, east" };
                case "GET /api/FixedValleVik/ValleVikID/000042": return new FixedValleVik { ID = 5, ValleVikID = Tag };
                case "PUT /api/QueuedCommand/LastAttempt/201":
                    // The retry count grows only when the service asks for it with
                    // incrementRetry=true.
                    if (r.Query["incrementRetry"] == "true") Commands[201].RetryCount++;
                    return null;
            }
            if (r.Method == "GET" && r.Path.StartsWith("/api/QueuedCommand/"))
            {
                // Any other command ID is looked up here. An unknown ID throws, and FakeWebServer
                // then answers with an empty body.
                return Commands[long.Parse(r.Path.Substring("/api/QueuedCommand/".Length))];
            }
            return null;
        }

        private void Start(string file, string arguments, ConcurrentQueue<string> output, string printFolder)
        {
            // Both output streams are redirected and read into the same queue.
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            if (printFolder != null) info.EnvironmentVariables["LABEL_OUTPUT"] = printFolder;
            var process = new Process { StartInfo = info };
            // A null Data marks the end of a stream and is skipped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The gateway is started first, which is why StopGateway kills processes[0].
            processes.Add(process);
        }

        /// <summary>
        /// Polls every 200 ms. On timeout it throws with all process output and every recorded
        /// request, so the failure message shows how far the run got.
        /// </summary>
        public void Wait(Func<bool> done, string what, int seconds = 60)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > until)
                    throw new Exception($"Timed out waiting for {what}.\nAMS:\n{string.Join("\n", AmsLines)}\nGateway:\n{string.Join("\n", GatewayLines)}\nWeb:\n{string.Join("\n", Web.Requests)}");
                Thread.Sleep(200);
            }
        }

        public void StopGateway() => processes[0].Kill();

        /// <summary>
        /// Returns the first status update for this command ID, or null while none has arrived.
        /// </summary>
        public FakeWebServer.Request Status(long id) => Web.Find("PUT", "/api/QueuedCommand/Status").FirstOrDefault(s => s.Query["id"] == id.ToString());

        public void Dispose()
        {
            foreach (var p in processes)
            {
                // Errors are ignored, for example from a process that has already exited.
                try { p.Kill(); p.WaitForExit(5000); } catch { }
            }
            Web.Dispose();
            try { Directory.Delete(Dir, true); } catch { }
        }
    }

    /// <summary>
    /// One AmsFixture, and so one service run, is shared by all tests of this class.
    /// </summary>
    public class AlarmMonitoringServiceTests : IClassFixture<AmsFixture>
    {
        private readonly AmsFixture ams;

        public AlarmMonitoringServiceTests(AmsFixture ams)
        {
            this.ams = ams;
        }

        [Fact]
        public void QueuedCommandOfEachKind_ReachesTheGateway_AndItsSuccessReachesTheWebServer()
        {
            foreach (var command in ams.Commands.Values.Where(c => c.ID < 200))
            {
                // Gateway lines starting with "<- " are the ones it received. The expected text is
                // the right half of the kind's entry.
                var line = "<- " + AmsFixture.Kinds[command.CommandType].Split('|')[1];
                ams.Wait(() => ams.GatewayLines.Any(l => l.StartsWith(line)), line);
                ams.Wait(() => ams.Status(command.ID.Value) != null, "the status of " + command.CommandType);
                Assert.Equal("Success", ams.Status(command.ID.Value).Query["status"]);
            }
            // Set Position then records the position on the fixed tag.
            ams.Wait(() => ams.Web.Find("PUT", "/api/FixedValleVik").Any(r => r.Body.Contains("\"ValleVikX\":1.5")), "the fixed tag update");
        }

        [Fact]
        public void TimedOutCommand_IsRetried_AndFailsAtTheRetryLimit()
        {
            ams.Wait(() => ams.Status(201) != null, "the timed-out command's status");
            var status = ams.Status(201);
            Assert.Equal("Failed", status.Query["status"]);
            Assert.Equal("Timeout", status.Query["reason"]);
            // At least two sends to the silent tag: the first attempt and the retry.
            Assert.True(ams.GatewayLines.Count(l => l.StartsWith("<- BUZZ 000099")) >= 2);
            var requests = ams.Web.Requests.ToList();
            var retried = requests.FindIndex(r => r.Path == "/api/QueuedCommand/LastAttempt/201" && r.Query["incrementRetry"] == "true");
            // FindIndex gives -1 when the increment is missing, so a range starting at 0 also
            // requires it. IndexOf finds the status request by reference, since it came from the
            // same log.
            Assert.InRange(retried, 0, requests.IndexOf(status));
        }

        [Fact]
        public void CommandTheGatewayDoesNotSupport_IsMarkedFailed()
        {
            ams.Wait(() => ams.Web.Find("PUT", "/api/QueuedCommand").Any(r => r.Body.Contains("\"ID\":301")), "the unsupported command's update");
            // The update body is the whole command, read back to check its Status and Reason.
            var command = JsonConvert.DeserializeObject<QueuedCommand>(ams.Web.Find("PUT", "/api/QueuedCommand").First(r => r.Body.Contains("\"ID\":301")).Body);
            Assert.Equal("Failed", command.Status);
            Assert.Equal("This command is not supported by the reader.", command.Reason);
        }

        [Fact]
        public void GatewayReports_ReachTheWebServer()
        {
            // Each report kind must reach its route at least once from the gateway's periodic
            // sample lines.
            foreach (var route in new[] { "SensorReadings", "SensorStatistics", "Alarms", "TagMovements", "SecurityIndications" })
            {
                ams.Wait(() => ams.Web.Find("PUT", "/api/Gateway/" + route).Any(), route);
            }
            // The first movement and alarm must carry the gateway's tag and reader 1. The gateway
            // ID comes from the sample lines.
            var movement = JsonConvert.DeserializeObject<TagMovement[]>(ams.Web.Find("PUT", "/api/Gateway/TagMovements")[0].Body)[0];
            Assert.Equal((AmsFixture.Tag, 1L, "FF0001"), (movement.TagID, movement.ReaderID.Value, movement.GatewayID));
            var alarm = JsonConvert.DeserializeObject<AlarmIndication[]>(ams.Web.Find("PUT", "/api/Gateway/Alarms")[0].Body)[0];
            Assert.Equal((AmsFixture.Tag, 1L), (alarm.TagID, alarm.ReaderID.Value));
            ams.Wait(() => ams.Web.Find("PUT", "/api/Reader/ConnectionStatus").Any(r => r.Query["readerId"] == "1" && r.Query["up"] == "true"), "reader 1 reported up");
        }

        [Fact]
        public void PrintJobs_ArePrintedThroughTheEngine_AndWrittenAsCsv()
        {
            ams.Wait(() => ams.Web.Find("PUT", "/api/PrintJob").Count >= 2, "both print jobs completed");
            foreach (var update in ams.Web.Find("PUT", "/api/PrintJob"))
            {
                var job = JsonConvert.DeserializeObject<PrintJob>(update.Body);
                Assert.Equal((true, "Print Successful"), (job.Completed.Value, job.Message));
            }
            // Only one label file may exist, filled from Asset 7.
            var label = File.ReadAllText(Directory.GetFiles(Path.Combine(ams.Dir, "printed")).Single());
            Assert.Equal("NAME=Pump 7 LIST2=Blue", label);
            var csv = File.ReadAllLines(Directory.GetFiles(Path.Combine(ams.Dir, "csv")).Single());
            // A header row, then the Location record, with the comma-containing Description
            // quoted.
            Assert.StartsWith("lblName,lblSite,", csv[0]);
            Assert.StartsWith("Room 8,North,", csv[1]);
            Assert.Contains(",\"Ward, east\",", csv[1]);
        }
    }

    /// <summary>
    /// Same setup as AmsFixture, but a separate type, so GatewayLossTests get their own run.
    /// Killing the gateway there cannot affect the shared run above.
    /// </summary>
    public class GatewayLossFixture : AmsFixture
    {
    }

    public class PrinterOfflineFixture : AmsFixture
    {
        public PrinterOfflineFixture() : base(true)
        {
        }
    }

    public class PrinterOfflineTests : IClassFixture<PrinterOfflineFixture>
    {
        private readonly AmsFixture ams;

        public PrinterOfflineTests(PrinterOfflineFixture ams)
        {
            this.ams = ams;
        }

        [Fact]
        public void ALabelThatFailsToPrint_IsNotReportedAsPrinted()
        {
            ams.Wait(() => ams.Web.Find("PUT", "/api/PrintJob").Count >= 2, "both print jobs completed");
            var jobs = ams.Web.Find("PUT", "/api/PrintJob").Select(u => JsonConvert.DeserializeObject<PrintJob>(u.Body)).ToList();
            // The label job fails while the CSV job still succeeds: one failed print does not stop
            // the other.
            Assert.StartsWith("Got error in printing", jobs.Single(j => j.ID == 1).Message);
            Assert.Equal("Print Successful", jobs.Single(j => j.ID == 2).Message);
        }
    }

    public class GatewayLossTests : IClassFixture<GatewayLossFixture>
    {
        private readonly AmsFixture ams;

        public GatewayLossTests(GatewayLossFixture ams)
        {
            this.ams = ams;
        }

        [Fact]
        public void LostGateway_IsReportedDownAndDisconnected()
        {
            // Reader 1 must first be up, so that there is a connection to lose.
            ams.Wait(() => ams.Web.Find("PUT", "/api/Reader/ConnectionStatus").Any(r => r.Query["readerId"] == "1" && r.Query["up"] == "true"), "reader 1 reported up");
            ams.StopGateway();
            // The gateway driver takes 120 s of silence for a lost link.
            ams.Wait(() => ams.Web.Find("PUT", "/api/Reader/Disconnected").Any(r => r.Query["readerId"] == "1"), "reader 1 reported disconnected", 180);
            // Besides the disconnect, the connection status of reader 1 must also have been set
            // down.
            Assert.Contains(ams.Web.Find("PUT", "/api/Reader/ConnectionStatus"), r => r.Query["readerId"] == "1" && r.Query["up"] == "false");
        }
    }
}
