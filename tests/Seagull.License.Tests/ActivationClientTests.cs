/*
 * Runs ActivationClient against a local RefusingActivationServer, which records every request and
 * refuses it. The constructor points the machine-wide Server1 activation setting at that server,
 * remembering the old value and whether the vendor key existed. Dispose restores or removes the
 * value, deletes the vendor key tree if the test created it, and stops the server. xUnit builds a
 * new instance for each test, so the registry change lasts for one test only.
 */
using System;
using System.Linq;
using ActivationServer;
using Microsoft.Win32;
using Seagull.License;
using Seagull.Security;
using Xunit;

namespace Seagull.License.Tests
{
    // Points the client's Server1 setting at the refusing stand-in on 127.0.0.1 for the test's length.
    public sealed class ActivationClientTests : IDisposable
    {
        private const string Vendor = @"SOFTWARE\BrivaTia";
        private const string Section = Vendor + @"\Common\Activation";
        private readonly RefusingActivationServer _server = new RefusingActivationServer();
        /// <summary>
        /// Null when Server1 was not set before; Dispose then deletes the value instead of
        /// restoring it.
        /// </summary>
        private readonly object _previous;
        private readonly bool _vendorExisted;

        public ActivationClientTests()
        {
            using (var existing = Registry.LocalMachine.OpenSubKey(Vendor))
                _vendorExisted = existing != null;
            using (var key = Registry.LocalMachine.CreateSubKey(Section))
            {
                _previous = key.GetValue("Server1");
                key.SetValue("Server1", _server.Url.Substring("http://".Length)); // the client adds the scheme
            }
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Section))
            {
                if (_previous == null) key.DeleteValue("Server1", false); else key.SetValue("Server1", _previous);
            }
            // The vendor key tree is removed only when this test created it, so settings that were
            // there already stay.
            if (!_vendorExisted)
                Registry.LocalMachine.DeleteSubKeyTree(Vendor, false);
            _server.Dispose();
        }

        [Fact]
        public void TheServerRefusesEveryCall()
        {
            var client = new ActivationClient();
            const string pkc = "ABCDEFGHJKLMNPQR";

            // Checks that the setting is read back with the scheme added before any call is made.
            Assert.Equal(_server.Url, ActivationClient.GetServerURL(1));
            // On refusal each call returns false and leaves its outputs empty: info is "",
            // remaining is 0, inForce is false and expires is null.
            Assert.False(client.ActivatePKC(pkc, 1110, 42u, "All", 1, "127.0.0.1", "host", 1033, out var info));
            Assert.Equal("", info);
            Assert.False(client.DeactivatePKC(pkc, 42u, "summary", out var remaining));
            Assert.Equal(0, remaining);
            Assert.False(client.GetActivatedPKCInfo(pkc, 42u, "summary", out info));
            Assert.False(client.MovePKC(pkc, 42u, 1110, 43u, "All", "127.0.0.1", "host", out info));
            Assert.False(client.GetMaintenanceInfo("S-1", out var inForce, out var expires, out var months));
            Assert.False(inForce);
            Assert.Null(expires);

            // Five requests arrive in call order; the maintenance call carries its support number
            // in the query string.
            var requests = _server.Requests;
            Assert.Equal(new[] { "/Activation/api/License/ActivatePKC", "/Activation/api/License/DeactivatePKC",
                                 "/Activation/api/License/GetActivatedPKCInfo", "/Activation/api/License/MovePKC",
                                 "/Activation/api/Maintenance/GetMaintenanceInfo?supportNumber=S-1" },
                         requests.Select(r => r.PathAndQuery));
            // The bodies travel encrypted; decrypted they are the JSON requests naming the key.
            Assert.All(requests.Where(r => r.Method == "POST"), r =>
            {
                // The key never appears in plain text in a body, but StringEncryptor.Decrypt
                // recovers JSON that holds it.
                Assert.DoesNotContain(pkc, r.Body);
                Assert.Contains("\"PKC\" : \"" + pkc + "\"", StringEncryptor.Decrypt(r.Body));
            });
        }

        [Fact]
        public void ABlankKeySendsNothing()
        {
            // A key of only whitespace is refused before anything is sent, so the server records
            // no request.
            Assert.False(new ActivationClient().ActivatePKC(" ", 1110, 42u, "All", 1, "127.0.0.1", "host", 1033, out _));
            Assert.Empty(_server.Requests);
        }
    }
}
