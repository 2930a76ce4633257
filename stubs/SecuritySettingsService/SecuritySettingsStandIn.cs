// Stand-in for the security settings system service: the separate Windows service that owns the
// security database and answers ISecuritySettings. This one answers from a security XML file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Xml.Linq;
using Seagull.Services.SecuritySettings.Contracts;

namespace SecuritySettingsService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SecuritySettingsStandIn : ISecuritySettings
    {
        private readonly string _file;
        private readonly object _lock = new object();
        private XElement _security;
        private DateTime _loaded;
        private bool _databaseConfigured;

        /// <summary>
        /// Every LogPermissionCheck received, as (user, event, permission) lines.
        /// </summary>
        public readonly List<string> Log = new List<string>();

        public SecuritySettingsStandIn(string file)
        {
            _file = Path.GetFullPath(file);
            Load();
        }

        private void Load()
        {
            lock (_lock)
            {
                _security = XDocument.Load(_file).Root;
                _loaded = File.GetLastWriteTimeUtc(_file);
                _databaseConfigured = (bool?)_security.Attribute("SystemDatabaseConfigured") ?? false;
            }
        }

        private bool Flag(string name)
        {
            return (bool?)_security.Attribute(name) ?? false;
        }

        public bool CanCommunicateWithService()
        {
            return true;
        }

        public void SetDatabaseConfiguredState()
        {
            _databaseConfigured = true;
        }

        public void ClearAllCaches()
        {
            Load();
        }

        public bool GetEncryptLabelFormats()
        {
            return Flag("EncryptLabelFormats");
        }

        public EncryptionKey GetActiveFormatEncryptionKey()
        {
            // The stand-in holds no format encryption keys.
            return null;
        }

        public ReadOnlyCollection<EncryptionKey> GetFormatEncryptionKeys()
        {
            return new List<EncryptionKey>().AsReadOnly();
        }

        /// <summary>
        /// Rereads the file; without force only when it changed since it was read.
        /// </summary>
        public void RefreshDynamicPermissions(bool force = true)
        {
            if (force || File.GetLastWriteTimeUtc(_file) != _loaded)
            {
                Load();
            }
        }

        public void RefreshEditionInformation()
        {
        }

        public bool AllowLoginOverride()
        {
            return Flag("AllowLoginOverride");
        }

        public bool IsSecurityEnabled()
        {
            return Flag("Enabled");
        }

        public void LogPermissionCheck(string loggedInUser, List<LogEventBunch> events)
        {
            lock (Log)
            {
                foreach (LogEventBunch bunch in events)
                {
                    foreach (SecurityPermission permission in bunch.permissions)
                    {
                        string line = string.Format("{0:s} {1} {2} {3}: {4}", bunch.time, loggedInUser, bunch.securityEvent,
                            SecurityPermissions.ApplicationName(permission), SecurityPermissions.PermissionName(permission));
                        Log.Add(line);
                        Console.WriteLine(line);
                    }
                }
            }
        }

        public SecurityResult PermissionCheck(SecurityQuery query)
        {
            XElement security = _security;
            string user = query.user == null ? null : query.user.name;
            var result = new SecurityResult { fileSecurity = query.fileSecurity ?? new List<FileSecurityQuery>() };
            bool enabled = Flag("Enabled");
            XElement account = FindAccount(security, user);
            HashSet<SecurityPermission> allow = Permissions(account, "Allow");
            HashSet<SecurityPermission> sign = Permissions(account, "Sign");

            foreach (SecurityPermission permission in query.requested ?? new List<SecurityPermission>())
            {
                if (!enabled || allow.Contains(permission))
                    result.allowed.Add(permission);
                else if (sign.Contains(permission))
                    result.digitalSignature.Add(permission);
                else
                    result.denied.Add(permission);
            }
            foreach (FileSecurityQuery file in result.fileSecurity)
            {
                file.allowed = enabled ? file.requested & (uint)FileRights(security, user, file.path) : file.requested;
            }
            result.canOverride = result.denied.Count > 0 && Flag("AllowLoginOverride");
            return result;
        }

        private static XElement FindAccount(XElement security, string user)
        {
            return security.Elements("Account").FirstOrDefault(a => string.Equals((string)a.Attribute("Name"), user, StringComparison.OrdinalIgnoreCase))
                ?? security.Elements("Account").FirstOrDefault(a => (string)a.Attribute("Name") == "*");
        }

        private static HashSet<SecurityPermission> Permissions(XElement account, string attribute)
        {
            string names = account == null ? null : (string)account.Attribute(attribute);
            return new HashSet<SecurityPermission>((names ?? string.Empty)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => (SecurityPermission)Enum.Parse(typeof(SecurityPermission), n)));
        }

        /// <summary>
        /// The rights of the user's own Path entries, else those of "*"; of several, the longest
        /// path that the file path starts with ("*" matches every path).
        /// </summary>
        private static FileSystemPermission FileRights(XElement security, string user, string path)
        {
            foreach (string name in new[] { user, "*" })
            {
                XElement best = security.Elements("Path")
                    .Where(p => string.Equals((string)p.Attribute("Account"), name, StringComparison.OrdinalIgnoreCase))
                    .Where(p => (string)p.Attribute("Path") == "*" || (path ?? string.Empty).StartsWith((string)p.Attribute("Path"), StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => (string)p.Attribute("Path") == "*" ? 0 : ((string)p.Attribute("Path")).Length + 1)
                    .FirstOrDefault();
                if (best != null)
                {
                    return ((string)best.Attribute("Rights")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Aggregate(FileSystemPermission.None, (r, n) => r | (FileSystemPermission)Enum.Parse(typeof(FileSystemPermission), n));
                }
            }
            return FileSystemPermission.None;
        }

        public int GetLastLibFileStateLastUpdate()
        {
            return (int)(_loaded - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public bool SystemDatabaseConfigured()
        {
            return _databaseConfigured;
        }

        public bool SystemDatabaseCanConnect(out string errorMessage)
        {
            errorMessage = "The stand-in security service has no system database.";
            return false;
        }

        public string GetSecurityXmlDocument()
        {
            return File.ReadAllText(_file);
        }

        /// <summary>
        /// Saves doc when oldXml is still the current document; otherwise the service fault names
        /// ArgumentException, which the client turns back into one.
        /// </summary>
        public void WriteUpdatedSecurityXmlDocument(string oldXml, string doc)
        {
            lock (_lock)
            {
                if (oldXml != File.ReadAllText(_file))
                {
                    throw new FaultException("ArgumentException:The security document was changed by someone else.");
                }
                XDocument.Parse(doc);
                File.WriteAllText(_file, doc);
                Load();
            }
        }

        public bool IsLocalSecurityFile(string file)
        {
            return string.Equals(Path.GetFullPath(file), _file, StringComparison.OrdinalIgnoreCase);
        }

        public SecurityPermissionCollection GetCurrentUserEffectivePermissions()
        {
            return new SecurityPermissionCollection(Permissions(FindAccount(_security, WindowsIdentity.GetCurrent().Name), "Allow"));
        }

        public SecurityPermissionCollection GetAllPermissionsForApplication(SecurityApplication application, bool omitHidden = true, bool includeDynamic = true)
        {
            IEnumerable<SecurityPermission> all = SecurityPermissions.PermissionNames.Keys;
            if (includeDynamic)
            {
                all = all.Concat(GetDynamicPermissionTextForApplications().Keys);
            }
            return new SecurityPermissionCollection(all
                .Where(p => SecurityPermissions.GetSecurityApplication(p) == application)
                .Where(p => !omitHidden || !SecurityPermissions.HiddenPermissions.Contains(p))
                .Distinct());
        }

        public SecurityPermissionDictionary GetDynamicPermissionTextForApplications()
        {
            var names = new SecurityPermissionDictionary();
            foreach (XElement dynamic in _security.Elements("Dynamic"))
            {
                var application = (SecurityApplication)Enum.Parse(typeof(SecurityApplication), (string)dynamic.Attribute("Application"));
                names[SecurityPermissions.GetSecurityPermission(application, (uint)dynamic.Attribute("Id"))] = (string)dynamic.Attribute("Name");
            }
            return names;
        }
    }
}
