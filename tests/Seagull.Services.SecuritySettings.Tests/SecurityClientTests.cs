using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;
using SecuritySettingsService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.Services.SecuritySettings.Tests
{
    /// <summary>
    /// Hosts the stand-in service on 127.0.0.1:5151 (the endpoint of App.config) over a test XML.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string Xml = @"<Security Mode=""Normal"" Enabled=""true"" AllowLoginOverride=""true"">
  <Account Name=""*"" Allow=""Librarian_Run"" />
  <Account Name=""editor"" Allow=""Librarian_Run Librarian_EditFiles"" Sign=""Librarian_FullFileControl"" />
  <Account Name=""admin"" Allow=""Librarian_Administer"" />
  <Path Path=""*"" Account=""*"" Rights=""List"" />
  <Path Path=""/vault/docs"" Account=""editor"" Rights=""Edit"" />
</Security>";

        /// <summary>
        /// A unique path per run; the service reads its rules from this file, and one test rewrites
        /// it.
        /// </summary>
        public readonly string File = Path.Combine(Path.GetTempPath(), "security-" + Guid.NewGuid().ToString("N") + ".xml");
        public readonly SecuritySettingsStandIn Service;
        private readonly ServiceHost _host;

        public ServiceFixture()
        {
            System.IO.File.WriteAllText(File, Xml);
            // Kept public so that tests can read the service's Log.
            Service = new SecuritySettingsStandIn(File);
            // Hosting starts before UseNoSddl first touches SecurityContext.
            _host = Program.Start(Service, 5151);
            UseNoSddl();
        }

        // Apart, so that SecurityContext (which asks the service when it starts) starts only once
        // the service is up: Mono runs its initializer when it compiles a method that touches it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UseNoSddl()
        {
            SecurityContext.SDDL = queries => { };
        }

        public void Dispose()
        {
            _host.Close();
            System.IO.File.Delete(File);
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    [Collection("service")]
    public class SecurityClientTests
    {
        private readonly ServiceFixture _f;

        public SecurityClientTests(ServiceFixture fixture)
        {
            _f = fixture;
        }

        private List<string> LogSince(int count)
        {
            // Returns the entries added after the first count, so lines from earlier checks are
            // ignored.
            return _f.Service.Log.Skip(count).ToList();
        }

        [Fact]
        public void Granted_PermissionAndFileRightsComeBackAndAreLogged()
        {
            int logged = _f.Service.Log.Count;
            var extra = new SecurityContextExtraDetails();

            // editor has Edit on /vault/docs and Librarian_EditFiles, so both the file right and
            // the permission come back in extra, and the grant is logged.
            Assert.True(SecurityContext.Instance.HasPermissions("/vault/docs/a.btw", FileSystemPermission.Edit,
                SecurityPermission.Librarian_EditFiles, extra: extra, userName: "editor"));
            Assert.Equal((uint)FileSystemPermission.Edit, extra.fileQuery[0].allowed);
            Assert.Equal(SecurityPermission.Librarian_EditFiles, Assert.Single(extra.allowed));
            Assert.Contains(LogSince(logged), l => l.Contains(" editor Allowed Librarian: Edit Files"));
        }

        [Fact]
        public void Denied_MissingFileRightOrPermission_OverridableOnesArePotential()
        {
            // Under /vault/other only the wildcard List right applies, so Edit is refused.
            Assert.False(SecurityContext.Instance.HasPermissions("/vault/other/a.btw", FileSystemPermission.Edit, userName: "editor"));

            var extra = new SecurityContextExtraDetails();
            // guest lacks Librarian_EditFiles; with suppressUI the check is refused without a
            // prompt, and the permission comes back as potential rather than allowed.
            Assert.False(SecurityContext.Instance.HasPermissions(permission: SecurityPermission.Librarian_EditFiles,
                extra: extra, suppressUI: true, userName: "guest"));
            Assert.Empty(extra.allowed);
            Assert.Equal(SecurityPermission.Librarian_EditFiles, Assert.Single(extra.potential));
        }

        [Fact]
        public void Override_LoginAsAnotherUserAndSignature()
        {
            // Accepts every override: a signature request gets no user name, and a login override
            // names admin, so both checks below pass for editor.
            EventHandler<SecurityManager.OverrideEventArgs> accept = (s, e) =>
            {
                e.accepted = true;
                e.userName = e.signature ? null : "admin";
            };
            SecurityManager.OverrideRequested += accept;
            try
            {
                Assert.True(SecurityContext.Instance.HasPermissions(permission: SecurityPermission.Librarian_Administer, userName: "editor"));
                Assert.True(SecurityContext.Instance.HasPermissions(permission: SecurityPermission.Librarian_FullFileControl, userName: "editor"));
            }
            finally
            {
                // Removed in finally so that later checks run with no handler.
                SecurityManager.OverrideRequested -= accept;
            }

            int logged = _f.Service.Log.Count;
            // With no handler the override is not accepted, so the check fails and the service
            // logs a cancel.
            Assert.False(SecurityContext.Instance.HasPermissions(permission: SecurityPermission.Librarian_Administer, userName: "editor"));
            Assert.Contains(LogSince(logged), l => l.Contains(" editor Canceled Librarian: Administer"));
            Assert.True(SecurityManager.Instance.HasPotentialPermission(SecurityPermission.Librarian_Administer, false));
            Assert.False(SecurityManager.Instance.HasPotentialPermission(SecurityPermission.Librarian_Administer, true));
        }

        [Fact]
        public void Transaction_AsksTheServiceOncePerGrant()
        {
            int logged = _f.Service.Log.Count;
            // Inside a ScopedSecurityContext the second identical check is answered without the
            // service; the check after the scope asks again, so two grants are logged, not three.
            using (new ScopedSecurityContext())
            {
                Assert.True(SecurityContext.Instance.HasPermissions(permission: SecurityPermission.Librarian_Run, userName: "cached"));
                Assert.True(SecurityContext.Instance.HasPermissions(permission: SecurityPermission.Librarian_Run, userName: "cached"));
            }
            Assert.True(SecurityContext.Instance.HasPermissions(permission: SecurityPermission.Librarian_Run, userName: "cached"));
            Assert.Equal(2, LogSince(logged).Count(l => l.Contains(" cached Allowed")));
        }

        [Fact]
        public void Client_KeepsItsOwnEndpoint()
        {
            // Two clients to different ports; the client to 5151 still reaches the service, so
            // creating the second did not redirect the first.
            using (SecuritySettingsClient here = SecuritySettingsClient.CreateClient("127.0.0.1", 5151))
            using (SecuritySettingsClient.CreateClient("127.0.0.1", 5999))
            {
                Assert.True(here.CanCommunicateWithService());
            }
        }

        [Fact]
        public void WcfClientChannel_WithoutABinding_UsesTheConfiguredEndpoint()
        {
            // App.config's endpoint, as it stands and at an address given in code
            Assert.True(Seagull.Framework.Services.Client.WcfClientChannel.GetChannel<ISecuritySettings>().CanCommunicateWithService());
            Assert.True(Seagull.Framework.Services.Client.WcfClientChannel.GetChannel<ISecuritySettings>(new EndpointAddress("net.tcp://127.0.0.1:5151/SecuritySettings")).CanCommunicateWithService());
        }

        [Fact]
        public void Client_RefreshDynamicPermissions_PassesForce()
        {
            using (SecuritySettingsClient client = SecuritySettingsClient.CreateClient("127.0.0.1", 5151))
            {
                // A whole-second date, so that the file system keeps it exactly.
                var stamp = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Sets the file's time and loads it with force, so the service holds this time.
                File.SetLastWriteTimeUtc(_f.File, stamp);
                client.RefreshDynamicPermissions(true);
                try
                {
                    // The rules are rewritten with security disabled but keep the same write time.
                    // A refresh without force keeps security enabled, while a forced refresh
                    // reloads the file and reports security disabled.
                    File.WriteAllText(_f.File, ServiceFixture.Xml.Replace("Enabled=\"true\"", "Enabled=\"false\""));
                    File.SetLastWriteTimeUtc(_f.File, stamp);
                    client.RefreshDynamicPermissions(false);
                    Assert.True(client.IsSecurityEnabled());
                    client.RefreshDynamicPermissions(true);
                    Assert.False(client.IsSecurityEnabled());
                }
                finally
                {
                    // Restores the original rules and forces a reload so that later tests see
                    // security enabled.
                    File.WriteAllText(_f.File, ServiceFixture.Xml);
                    client.RefreshDynamicPermissions(true);
                }
            }
        }
    }
}
