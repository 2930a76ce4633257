/*
 * Exercises the permission helpers and the caching wrapper over ISecuritySettings. The helper
 * tests check how a permission maps to its application, bit and name, including names added at run
 * time. The wrapper tests hand SecuritySettingsIntermediate a transparent proxy whose calls all
 * land in one Invoke method. Setting its Down flag makes every later call fail, so a test can fill
 * the wrapper's cache first and then see which answers survive. Every lost-service notice is
 * recorded so a test can check how many were raised and how critical each was.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;
using Xunit;

namespace Seagull.Services.SecuritySettings.Tests
{
    public class SecurityPermissionsTests
    {
        [Fact]
        public void Bits_ApplicationAndIndexSplitTheValue()
        {
            // Librarian_EditFiles has bit 1 << 3 and is found again from the Librarian application
            // plus the value 0x10003, so bit, application and value describe the same permission.
            Assert.Equal(1u << 3, SecurityPermissions.GetPermissionBit(SecurityPermission.Librarian_EditFiles));
            Assert.Equal(SecurityApplication.Librarian, SecurityPermissions.GetSecurityApplication(SecurityPermission.Librarian_EditFiles));
            Assert.Equal(SecurityPermission.Librarian_EditFiles, SecurityPermissions.GetSecurityPermission(SecurityApplication.Librarian, 0x10003));

            // Masking the default set with one permission's bit gives nonzero only if that
            // permission is a default: Administer is not, OpenPublishedFiles is.
            uint defaults = SecurityPermissions.GetDefaultApplicationPermissions(SecurityApplication.Librarian);
            Assert.Equal(0u, defaults & SecurityPermissions.GetPermissionBit(SecurityPermission.Librarian_Administer));
            Assert.NotEqual(0u, defaults & SecurityPermissions.GetPermissionBit(SecurityPermission.Librarian_OpenPublishedFiles));
        }

        [Fact]
        public void Names_FromResourcesThenDynamicNames()
        {
            Assert.Equal("Edit Files", SecurityPermissions.PermissionName(SecurityPermission.VaultFileEdit));
            Assert.Equal("Librarian", SecurityPermissions.ApplicationName(SecurityPermission.Admin));
            Assert.Equal("Full Control", SecurityPermissions.FileSystemPermissionName(FileSystemPermission.Full));
            // Read has no display name and yields an empty string rather than null.
            Assert.Equal(string.Empty, SecurityPermissions.FileSystemPermissionName(FileSystemPermission.Read));

            // A permission built from an application and a value has no resource name, so
            // PermissionName gives null until DynamicPermissionNames holds an entry for it.
            SecurityPermission released = SecurityPermissions.GetSecurityPermission(SecurityApplication.LibrarianFileStates, 1);
            Assert.Null(SecurityPermissions.PermissionName(released));
            // DynamicPermissionNames is static and outlives the test, so the finally block removes
            // the entry even if an assertion fails.
            SecurityPermissions.DynamicPermissionNames[released] = "Released";
            try
            {
                Assert.Equal("Released", SecurityPermissions.PermissionName(released));
                // The application name still comes from the permission's application, not from the
                // dynamic entry.
                Assert.Equal("Librarian: File States", SecurityPermissions.ApplicationName(released));
            }
            finally
            {
                SecurityPermissions.DynamicPermissionNames.Remove(released);
            }
        }
    }

    /// <summary>
    /// The caching wrapper over a service that answers until it is switched off.
    /// </summary>
    public class SecuritySettingsIntermediateTests
    {
        /// <summary>
        /// Every call on the transparent proxy arrives in Invoke as a message and is answered by
        /// method name; methods not listed return null.
        /// </summary>
        private class Service : RealProxy
        {
            public bool Down;

            public Service() : base(typeof(ISecuritySettings))
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // The exception goes back through ReturnMessage, so the proxy throws it at the
                // caller.
                if (Down)
                    return new ReturnMessage(new CommunicationException("down"), call);
                object answer = null;
                switch (call.MethodName)
                {
                    case "IsSecurityEnabled":
                        answer = false;
                        break;
                    case "PermissionCheck":
                        answer = new SecurityResult
                        {
                            allowed = { SecurityPermission.Librarian_Run },
                            denied = { SecurityPermission.Librarian_Administer }
                        };
                        break;
                    case "WriteUpdatedSecurityXmlDocument":
                        // The text before the colon names an exception type; the last test expects
                        // ArgumentException carrying only the text after it.
                        return new ReturnMessage(new FaultException("ArgumentException:stale document"), call);
                }
                return new ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with a working service
        /// and an empty notice list.
        /// </summary>
        private readonly Service _service = new Service();
        private readonly List<bool> _lost = new List<bool>();

        private SecuritySettingsIntermediate Connect()
        {
            // LostService is a static event; this handler adds the critical flag of each notice to
            // the current instance's list.
            SecurityManager.LostService += (s, e) => _lost.Add(e.critical);
            return new SecuritySettingsIntermediate((ISecuritySettings)_service.GetTransparentProxy());
        }

        [Fact]
        public void ServiceLost_PermissionCheckFallsBackToCachedAnswers()
        {
            SecuritySettingsIntermediate security = Connect();
            var query = new SecurityQuery { user = new UserAccount { Name = "editor" } };
            query.requested.Add(SecurityPermission.Librarian_Run);
            // While the service is up, this call caches the answer for "editor": Run allowed,
            // Administer denied.
            security.PermissionCheck(query);

            _service.Down = true;
            query.requested.Add(SecurityPermission.Librarian_EditFiles);
            // This call fails. Run comes back allowed from the cache, and EditFiles, never
            // answered, comes back denied. Administer, not requested, is in neither list.
            SecurityResult result = security.PermissionCheck(query);

            Assert.Equal(SecurityPermission.Librarian_Run, Assert.Single(result.allowed));
            Assert.Equal(SecurityPermission.Librarian_EditFiles, Assert.Single(result.denied));
            Assert.False(result.canOverride);
            Assert.Contains(false, _lost);
        }

        [Fact]
        public void ServiceLost_NoRetry_PermissionCheckAnnouncesOnce()
        {
            SecuritySettingsIntermediate security = Connect();
            _service.Down = true;
            var query = new SecurityQuery { user = new UserAccount { Name = "reader" } };
            query.requested.Add(SecurityPermission.Librarian_Run);

            // With nothing cached, the requested permission is denied and exactly one non-critical
            // notice is raised.
            Assert.Equal(SecurityPermission.Librarian_Run, Assert.Single(security.PermissionCheck(query).denied));
            Assert.Equal(new[] { false }, _lost);
        }

        [Fact]
        public void ServiceLost_ValuesFromCacheOrThrow_FaultsTranslated()
        {
            SecuritySettingsIntermediate security = Connect();
            // A fault from a running service becomes the typed exception and raises no notice: the
            // final list has only two entries.
            var error = Assert.Throws<ArgumentException>(() => security.WriteUpdatedSecurityXmlDocument("a", "b"));
            Assert.Equal("stale document", error.Message);
            Assert.False(security.IsSecurityEnabled());

            _service.Down = true;
            // After the loss, the cached IsSecurityEnabled answer gives a non-critical notice.
            // GetSecurityXmlDocument, never fetched, throws and gives a critical one, hence the
            // order false, true.
            Assert.False(security.IsSecurityEnabled());
            Assert.ThrowsAny<Exception>(() => security.GetSecurityXmlDocument());
            Assert.Equal(new[] { false, true }, _lost);
        }
    }
}
