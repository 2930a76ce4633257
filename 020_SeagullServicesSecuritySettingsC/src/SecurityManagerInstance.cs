using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Seagull.Framework.Controls;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Services.SecuritySettings.Client
{
    /// <summary>
    /// The process-wide entry to the security settings service: permission checks with their
    /// logging, prompts and fallbacks, and the stack of parent windows for those prompts. Calls go
    /// through the caching SecuritySettingsIntermediate, or to RimageSecuritySettings in Rimage
    /// mode.
    /// </summary>
    public class SecurityManager
    {
        private static readonly SecurityManager _instance = new SecurityManager();

        public static SecurityManager Instance { get { return _instance; } }

        /// <summary>
        /// Raised when the service cannot be reached; a handler sets retry to try again.
        /// </summary>
        public static event EventHandler<LostServiceEventArgs> LostService;

        /// <summary>
        /// Raised when a check could be passed by a prompt: the user signing (signature) or
        /// another user logging in (login override). The handler shows the prompt, checks the
        /// credentials and sets accepted, and for a login override userName.
        /// </summary>
        public static event EventHandler<OverrideEventArgs> OverrideRequested;

        public class LostServiceEventArgs : EventArgs
        {
            public bool critical;
            public bool retry;
        }

        public class OverrideEventArgs : EventArgs
        {
            public List<SecurityPermission> permissions;
            public bool signature;
            public IntPtr parentWindow;
            public string userName;
            public bool accepted;
        }

        private readonly ISecuritySettings _service = new SecuritySettingsIntermediate(null);
        private readonly ISecuritySettings _rimage = new RimageSecuritySettings();
        private readonly List<IntPtr> _parentWindows = new List<IntPtr>();

        private SecurityManager()
        {
            // Every framework form reports its window, so prompts can be parented to it.
            FrameworkForm.SetParentWindowTrackerCtor(() => new SecurityManagerWindowTrackingNotifier());
        }

        private ISecuritySettings Security
        {
            get { return SecurityManagerMode.IsRimageMode() ? _rimage : _service; }
        }

        public static void TriggerLostServiceEvent(LostServiceEventArgs args)
        {
            var handler = LostService;
            if (handler != null)
            {
                handler(Instance, args);
            }
        }

        public void AddParentWindowToStack(IntPtr hwnd)
        {
            lock (_parentWindows)
            {
                _parentWindows.Add(hwnd);
            }
        }

        public void RemoveParentWindow(IntPtr hwnd)
        {
            lock (_parentWindows)
            {
                int index = _parentWindows.LastIndexOf(hwnd);
                if (index >= 0)
                {
                    _parentWindows.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// The most recently added window that is still open, or zero.
        /// </summary>
        public IntPtr ParentWindow
        {
            get
            {
                lock (_parentWindows)
                {
                    return _parentWindows.Count == 0 ? IntPtr.Zero : _parentWindows[_parentWindows.Count - 1];
                }
            }
        }

        public bool IsSecurityEnabled()
        {
            return Security.IsSecurityEnabled();
        }

        public bool SystemDatabaseConfigured()
        {
            return Security.SystemDatabaseConfigured();
        }

        public string GetSecurityXmlDocument()
        {
            return Security.GetSecurityXmlDocument();
        }

        /// <summary>
        /// Asks the service for the requested permissions and file rights of a user (the current
        /// Windows user when userName is null). allowed gets what is granted, after any prompt
        /// showDialog permits; potential gets what a prompt would grant when showDialog is false.
        /// The allowed masks of fileQuery are filled in. Unless suppressLogging, the outcome is
        /// logged with the service.
        /// </summary>
        public void HasPermissions(List<SecurityPermission> requested, out List<SecurityPermission> allowed,
            out List<SecurityPermission> potential, List<FileSecurityQuery> fileQuery, bool showDialog,
            bool suppressLogging, string userName = null)
        {
            userName = userName ?? WindowsIdentity.GetCurrent().Name;
            fileQuery = fileQuery ?? new List<FileSecurityQuery>();
            SecurityResult result = Check(userName, requested, fileQuery);

            allowed = new List<SecurityPermission>(result.allowed);
            potential = new List<SecurityPermission>();
            var denied = new List<SecurityPermission>(result.denied);
            var events = new List<LogEventBunch>();

            if (result.digitalSignature.Count > 0)
            {
                if (!showDialog)
                {
                    potential.AddRange(result.digitalSignature);
                }
                else if (Prompt(result.digitalSignature, true).accepted)
                {
                    allowed.AddRange(result.digitalSignature);
                }
                else
                {
                    events.Add(Bunch(SecurityEvent.Canceled, result.digitalSignature));
                    denied.AddRange(result.digitalSignature);
                }
            }

            if (result.denied.Count > 0 && result.canOverride)
            {
                if (!showDialog)
                {
                    potential.AddRange(result.denied);
                }
                else
                {
                    OverrideEventArgs login = Prompt(result.denied, false);
                    if (!login.accepted || string.IsNullOrEmpty(login.userName))
                    {
                        events.Add(Bunch(SecurityEvent.Canceled, result.denied));
                    }
                    else
                    {
                        // The other user's own rights decide; an override cannot prompt again.
                        List<SecurityPermission> granted = Check(login.userName, result.denied, new List<FileSecurityQuery>()).allowed;
                        allowed.AddRange(granted);
                        denied = denied.Except(granted).ToList();
                        if (denied.Count > 0)
                        {
                            events.Add(Bunch(SecurityEvent.AttemptFailed, denied));
                        }
                    }
                }
            }

            if (!suppressLogging && (requested.Count > 0 || fileQuery.Count > 0))
            {
                if (allowed.Count > 0)
                {
                    events.Add(Bunch(SecurityEvent.Allowed, allowed));
                }
                if (denied.Count > 0)
                {
                    events.Add(Bunch(SecurityEvent.Denied, denied));
                }
                try
                {
                    Security.LogPermissionCheck(userName, events);
                }
                catch (Exception)
                {
                    // A lost log entry does not change the answer.
                }
            }
        }

        /// <summary>
        /// Whether the current user has the permission or would get it through a prompt: signing,
        /// or, unless ignoreLoginOverride, another user logging in. Nothing is shown or logged.
        /// </summary>
        public bool HasPotentialPermission(SecurityPermission permission, bool ignoreLoginOverride)
        {
            var requested = new List<SecurityPermission> { permission };
            SecurityResult result = Check(WindowsIdentity.GetCurrent().Name, requested, new List<FileSecurityQuery>());
            return result.allowed.Contains(permission)
                || result.digitalSignature.Contains(permission)
                || (!ignoreLoginOverride && result.canOverride && result.denied.Contains(permission));
        }

        private SecurityResult Check(string userName, List<SecurityPermission> requested, List<FileSecurityQuery> fileQuery)
        {
            var query = new SecurityQuery
            {
                user = new UserAccount { Name = userName },
                requested = new List<SecurityPermission>(requested),
                fileSecurity = fileQuery
            };
            SecurityResult result = Security.PermissionCheck(query);

            // The answer comes back as copies; hand the allowed masks to the caller's queries.
            if (result.fileSecurity != null && !ReferenceEquals(result.fileSecurity, fileQuery))
            {
                for (int i = 0; i < fileQuery.Count && i < result.fileSecurity.Count; i++)
                {
                    fileQuery[i].allowed = result.fileSecurity[i].allowed;
                    fileQuery[i].sddl = result.fileSecurity[i].sddl;
                }
            }
            result.allowed = result.allowed ?? new List<SecurityPermission>();
            result.denied = result.denied ?? new List<SecurityPermission>();
            result.digitalSignature = result.digitalSignature ?? new List<SecurityPermission>();
            return result;
        }

        private OverrideEventArgs Prompt(List<SecurityPermission> permissions, bool signature)
        {
            var args = new OverrideEventArgs
            {
                permissions = new List<SecurityPermission>(permissions),
                signature = signature,
                parentWindow = ParentWindow
            };
            var handler = OverrideRequested;
            if (handler != null)
            {
                handler(this, args);
            }
            return args;
        }

        private static LogEventBunch Bunch(SecurityEvent securityEvent, List<SecurityPermission> permissions)
        {
            return new LogEventBunch { securityEvent = securityEvent, permissions = new List<SecurityPermission>(permissions) };
        }
    }
}
