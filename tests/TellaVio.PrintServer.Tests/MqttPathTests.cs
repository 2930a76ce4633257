using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using TellaVio.Client;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using Xunit;

namespace TellaVio.PrintServer.Tests
{
    /// <summary>
    /// The web server (its broker on 127.0.0.1:1884; started here from its build output unless it
    /// runs already) and the print server with the shipped settings, signed in as print client
    /// "printserver".
    /// </summary>
    public sealed class MqttPrintServer : IDisposable
    {
        private readonly Host web;

        public MqttPrintServer()
        {
            using (var conn = Db.Open())
            {
                PrintClientId = conn.ExecuteScalar<long?>("SELECT min(id) FROM printclient WHERE username='printserver' AND password='printserver'")
                    ?? conn.ExecuteScalar<long>("INSERT INTO printclient (name, username, password) VALUES ('Print server', 'printserver', 'printserver') RETURNING id");
                conn.Execute("INSERT INTO printclientcompany (printclientid, companyid) SELECT @PrintClientId, (SELECT min(id) FROM company) " +
                    "WHERE NOT EXISTS (SELECT 1 FROM printclientcompany WHERE printclientid=@PrintClientId)", this);
            }
            if (!Db.Listening(1884))
            {
                var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(root.FullName, "TellaVio.sln")))
                {
                    root = root.Parent;
                }
                var dir = Path.Combine(root.FullName, "012_TellaVioWeb", "bin", "Debug", "net10.0");
                web = new Host("dotnet", "TellaVio.Web.dll", dir);
                for (int i = 0; i < 120 && !Db.Listening(1884); i++)
                {
                    Thread.Sleep(500);
                }
            }
            Server = Host.PrintServer(batch: false);
        }

        public long PrintClientId { get; }
        public Host Server { get; }

        public void Dispose()
        {
            Server.Dispose();
            web?.Dispose();
        }
    }

    public class MqttPathTests : IClassFixture<MqttPrintServer>
    {
        private readonly MqttPrintServer fixture;

        public MqttPathTests(MqttPrintServer fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task PrintJobGroupForThisPrintClientIsPrintedAndItsResultPublishedBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "printserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string format = Path.Combine(dir, "location.btw");
            File.WriteAllText(format, "Name={{lblName}}");
            string name = "Dock " + Guid.NewGuid().ToString("N").Substring(0, 8);
            long locationId, templateId;
            string secret;
            using (var conn = Db.Open())
            {
                var company = await conn.ExecuteScalarAsync<long>("SELECT min(id) FROM company");
                locationId = await conn.ExecuteScalarAsync<long>("INSERT INTO location (name, companyid) VALUES (@name, @company) RETURNING id", new { name, company });
                templateId = await conn.ExecuteScalarAsync<long>("INSERT INTO template (name, printmethod, filename, printclientid, companyid) VALUES (@name, @method, @format, @client, @company) RETURNING id",
                    new { name, method = Entities.Libs.PrintMethod.Bartender, format, client = fixture.PrintClientId, company });
                secret = await conn.ExecuteScalarAsync<string>("SELECT secret FROM clientapp WHERE clientid='AlarmMonitoringService'");
            }

            // A print job created through the web server goes to its template's print client.
            await fixture.Server.WaitForOutput("MQTT Client connected?True");
            var options = new ServiceOptions { BaseUrl = "http://127.0.0.1:5000", GrantType = "client_credentials", ClientID = "AlarmMonitoringService", ClientSecret = secret };
            var jobId = long.Parse(await new PrintJobClient(options, new AuthToken()).Print(new PrintJob { RecordID = locationId, TableName = "Location", TemplateID = templateId }));

            // The result comes back on torlezo/printrsp/printserver and the web server stores it.
            Assert.Equal("Print Successful", await Db.WaitFor<string>(fixture.Server, "SELECT message FROM printjob WHERE id=@jobId AND completed", new { jobId }));
            Assert.Equal("Name=" + name, File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(dir, "Printed")))));
        }
    }
}
