/*
 * Runs the batch print server once for this test class and checks two things through the database
 * it polls: that it prints queued jobs, and that it reports itself alive. The fixture reads the
 * database clock before it starts the server, so the heartbeat test can require a lastseen time no
 * earlier than the start. The print test inserts a location, an asset, an engine template, a file
 * template and two jobs addressed to this machine's name. It then waits for each job's completed
 * message and inspects the label and CSV files written under a fresh temporary folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dapper;
using Xunit;

namespace TellaVio.PrintServer.Tests
{
    /// <summary>The print server with its MQTT settings blanked: it polls the print job table.</summary>
    public sealed class BatchPrintServer : IDisposable
    {
        public BatchPrintServer()
        {
            using (var conn = Db.Open())
            {
                // The start time is read from the database, not the local clock, so the later
                // comparison with lastseen uses one clock. It is read before the server starts, so
                // any heartbeat written after the start passes the >= check.
                Started = conn.ExecuteScalar<double>("SELECT extract(epoch FROM now())");
            }
            Server = Host.PrintServer(batch: true);
        }

        public Host Server { get; }

        /// <summary>The database's clock when the server was started, in seconds since 1970.</summary>
        public double Started { get; }

        /// <summary>
        /// xUnit disposes a class fixture after every test in the class has run, so the server
        /// stops only then.
        /// </summary>
        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// IClassFixture shares one BatchPrintServer across both facts, so the server is started only
    /// once.
    /// </summary>
    public class PrintServerTests : IClassFixture<BatchPrintServer>
    {
        private readonly BatchPrintServer fixture;

        public PrintServerTests(BatchPrintServer fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task PollingPrintsThisMachinesJobsThroughTheEngineOrAsCsvAndMarksThemDone()
        {
            // A new folder for each run keeps the single-file assertions below from seeing labels
            // or CSV files left by earlier runs.
            string dir = Path.Combine(Path.GetTempPath(), "printserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string format = Path.Combine(dir, "location.btw");
            // The format holds two placeholders. The expected label below shows them replaced by
            // the location's name and room, for example Name=Lab 1a2b3c4d;Room=R1.
            File.WriteAllText(format, "Name={{lblName}};Room={{lblRoom}}");
            // An eight-character random suffix makes the location and asset names unique, so the
            // label and CSV checks match only this run's records.
            string name = "Lab " + Guid.NewGuid().ToString("N").Substring(0, 8);
            long engineJob, csvJob;
            using (var conn = Db.Open())
            {
                // The lowest company id is the tenant of every row inserted here.
                var company = await conn.ExecuteScalarAsync<long>("SELECT min(id) FROM company");
                var locationId = await conn.ExecuteScalarAsync<long>("INSERT INTO location (name, room, companyid) VALUES (@name, 'R1', @company) RETURNING id", new { name, company });
                var assetId = await conn.ExecuteScalarAsync<long>("INSERT INTO asset (name, companyid) VALUES (@name, @company) RETURNING id", new { name, company });
                const string template = "INSERT INTO template (name, printmethod, filename, companyid) VALUES (@name, @method, @file, @company) RETURNING id";
                var engineTemplate = await conn.ExecuteScalarAsync<long>(template, new { name, method = Entities.Libs.PrintMethod.Bartender, file = format, company });
                // This template's filename is a folder, and the CSV output is later looked for
                // inside it.
                var csvTemplate = await conn.ExecuteScalarAsync<long>(template, new { name, method = "File", file = Path.Combine(dir, "csv"), company });
                const string job = "INSERT INTO printjob (recordid, tablename, templateid, usewithservice, companyid) VALUES (@record, @table, @template, @machine, @company) RETURNING id";
                // usewithservice carries this machine's name, and the test expects the server
                // running here to pick up both jobs.
                engineJob = await conn.ExecuteScalarAsync<long>(job, new { record = locationId, table = "Location", template = engineTemplate, machine = Environment.MachineName, company });
                csvJob = await conn.ExecuteScalarAsync<long>(job, new { record = assetId, table = "Asset", template = csvTemplate, machine = Environment.MachineName, company });
            }

            // The query returns a row only once the job is marked completed, so waiting on it
            // waits for the server to finish that job.
            const string done = "SELECT message FROM printjob WHERE id=@id AND completed";
            Assert.Equal("Print Successful", await Db.WaitFor<string>(fixture.Server, done, new { id = engineJob }));
            Assert.Equal("Print Successful", await Db.WaitFor<string>(fixture.Server, done, new { id = csvJob }));
            // The engine job's output is expected as exactly one file in a Printed subfolder
            // beside the format file.
            var label = Assert.Single(Directory.GetFiles(Path.Combine(dir, "Printed")));
            Assert.Equal($"Name={name};Room=R1", File.ReadAllText(label));
            var csv = File.ReadAllLines(Assert.Single(Directory.GetFiles(Path.Combine(dir, "csv"), "*.csv")));
            // The CSV header starts with the lowercased field name, and the first data row starts
            // with the asset's name.
            Assert.StartsWith("lblname,", csv[0]);
            Assert.StartsWith(name + ",", csv[1]);
        }

        [Fact]
        public async Task HeartbeatMarksThisServerSeen()
        {
            // This passes once the status row for this machine, typed as the batch print server,
            // has a lastseen at or after the fixture's start. That means a heartbeat from this
            // run, not a stale row from an earlier one.
            await Db.WaitFor<object>(fixture.Server,
                "SELECT lastseen FROM serverstatus WHERE name=@name AND servertype='Print Server - Batch' AND extract(epoch FROM lastseen) >= @started",
                new { name = Environment.MachineName, started = fixture.Started });
        }
    }
}
