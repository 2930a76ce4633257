using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using TellaVio.Entities.Exceptions;
using TellaVio.Installer.Libs.DatabaseInstallers;
using TellaVio.Repository;
using TellaVio.Repository.Libs.SqlFormatters;
using Xunit;

namespace TellaVio.Installer.Tests
{
    /// <summary>
    /// Creates database tellavio_installtest afresh and installs it from the scripts copied beside the
    /// installer, under a comma-decimal culture; the tests then run the installer's settings jobs on it.
    /// </summary>
    public class InstalledDatabase : IAsyncLifetime
    {
        public const string Name = "tellavio_installtest";
        public readonly PostgreDatabaseInstaller Installer = new PostgreDatabaseInstaller("127.0.0.1", Name, "postgres", "postgres", null);
        public bool ExistedBefore, Created, ExistsAfter;
        public double VersionBefore, VersionAfter;

        public async Task InitializeAsync()
        {
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres"))
                await conn.ExecuteAsync($"DROP DATABASE IF EXISTS {Name} WITH (FORCE)");
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ExistedBefore = await Installer.DatabaseExists(Name);
                Created = await Installer.CreateDatabase(Name);
                ExistsAfter = await Installer.DatabaseExists(Name);
                VersionBefore = await Installer.GetVersionNumber();
                await Installer.InstallTables();
                VersionAfter = await Installer.GetVersionNumber();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        public Task DisposeAsync() => Task.CompletedTask;

        public T Scalar<T>(string sql)
        {
            using (var conn = Installer.GetConnection())
                return conn.ExecuteScalar<T>(sql);
        }
    }

    public class DatabaseInstallerTests : IClassFixture<InstalledDatabase>
    {
        readonly InstalledDatabase db;

        public DatabaseInstallerTests(InstalledDatabase db) { this.db = db; }

        [Fact]
        public async Task CreatesTheDatabaseAndRunsTheScriptsOnce()
        {
            Assert.False(db.ExistedBefore);
            Assert.True(db.Created);
            Assert.True(db.ExistsAfter);
            Assert.Equal(0, db.VersionBefore);
            Assert.Equal(1.0, db.VersionAfter);
            Assert.Equal("admin", db.Scalar<string>("select username from sysuser"));
            Assert.Equal(6, db.Scalar<int>("select count(*) from clientapp"));

            // At version 1.0 no script is newer, so a second install adds nothing.
            await db.Installer.InstallTables();
            Assert.Equal(6, db.Scalar<int>("select count(*) from clientapp"));
            Assert.Equal(1, db.Scalar<int>("select count(*) from applicationsetting"));
        }

        [Fact]
        public async Task StoresTheAuthenticationSettings()
        {
            await db.Installer.SetAuthServer("https://127.0.0.1:5001", true, "AB12", "tellavio.web", "websecret", "TellaVioMobile", "mobilesecret", false);

            Assert.Equal("https://127.0.0.1:5001", await db.Installer.GetAuthServer());
            Assert.True(await db.Installer.GetAuthenticationServerUsesJwt());
            Assert.Equal("AB12", await db.Installer.GetIntrospectThumbprint());
            Assert.Equal("tellavio.web", await db.Installer.GetWebClientID());
            Assert.Equal("websecret", await db.Installer.GetWebClientSecret());
            Assert.Equal("TellaVioMobile", await db.Installer.GetMobileClientID());
            Assert.Equal("mobilesecret", await db.Installer.GetMobileClientSecret());
            Assert.False(await db.Installer.GetUsesLocalStorage());
        }

        [Fact]
        public async Task ResetsEverySecretButTheWebAndMobileClients()
        {
            var before = (await db.Installer.GetClientApps()).ToDictionary(c => c.ClientID, c => c.Secret);
            var returned = await db.Installer.ResetClientAppSecrets();
            var after = (await db.Installer.GetClientApps()).ToDictionary(c => c.ClientID, c => c.Secret);

            Assert.Equal(before.Keys.OrderBy(k => k), after.Keys.OrderBy(k => k));
            foreach (var id in after.Keys)
            {
                if (id == "tellavio.web" || id == "TellaVioMobile")
                {
                    Assert.Equal(before[id], after[id]);
                }
                else
                {
                    Assert.NotEqual(before[id], after[id]);
                    Assert.Equal(50, after[id].Length);
                    Assert.Equal(after[id], returned.Single(c => c.ClientID == id).Secret);
                }
            }
        }

        [Fact]
        public async Task StoresALicenceKeyThatTheProductThenRefusesWhenForged()
        {
            string forged = Convert.ToBase64String(Encoding.UTF8.GetBytes("Seats=-1;Readers=-1;Tenants=99")) + "." + Convert.ToBase64String(new byte[256]);
            Assert.True(await db.Installer.InstallLicenseKey(forged));
            // An empty key keeps the stored one.
            Assert.True(await db.Installer.InstallLicenseKey(""));
            Assert.Equal(forged, db.Scalar<string>("select licensekey from applicationsetting"));

            var options = new DbOptions { ConnectionString = $"Host=127.0.0.1;Port=5432;Database={InstalledDatabase.Name};Username=postgres;Password=postgres" };
            var settings = new ApplicationSettingRepository(options, new PostgresFormatter(options), NullLogger<ApplicationSettingRepository>.Instance);
            await Assert.ThrowsAsync<TellaVioException>(() => settings.GetLicenseSeats());
            await Assert.ThrowsAsync<TellaVioException>(() => settings.ExtraReaderSeatsAvailable());
        }
    }
}
