using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;
using Seagull.Services.SecuritySettings.Contracts;
using Seagull.Services.SecuritySettings.Client.Properties;

namespace Seagull.Services.SecuritySettings.Client
{
    /// <summary>
    /// Client wrapper for the Security App
    ///
    /// </summary>
    public class SecuritySettingsClient : IDisposable, ISecuritySettings
    {
        private bool _disposed;

        private SecuritySettingsServiceProxy _controlProxy;

        private static bool _haveReadConfigurationSettings = false;

        //this is the value from the server-side configuration: system.serviceModel/bindings/netTcpBinding, receiveTimeout
        private static TimeSpan _serverSideRecieveTimeout = new TimeSpan(0, 10, 0);

        //80 percent of the server-side receiveTimeout
        private static TimeSpan _clientSideChannelRecycle = new TimeSpan(0, 8, 0);

        private static string _endPointControlName = string.Empty;

        // ReSharper disable InconsistentNaming
        private static string _serverNameControl = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
        private static int _portNumberControl = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Gets the name of the machine
        /// </summary>
        /// <value>
        /// The name of the machine
        /// </value>
        public string MachineName { get { return _serverNameControl; } }

        /// <summary>
        /// Gets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port { get { return _portNumberControl; } }

        /// <summary>
        /// Starts at construction time, so the first access within the recycle window just creates
        /// the proxy.
        /// </summary>
        private DateTime _lastChannelUse = DateTime.Now;

        // This client's own endpoint; the static above holds only the configured one.
        private readonly string _endPoint;

        private SecuritySettingsClient(string endpointControl)
        {
            _endPoint = endpointControl;
        }

        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <returns></returns>
        public static SecuritySettingsClient CreateClient()
        {
            ReadConfiguration();
            var endpointControl = _endPointControlName;

            // Without a configured endpoint, the address is built from the default server and
            // port.
            if (string.IsNullOrWhiteSpace(endpointControl))
            {
                endpointControl = string.Format("net.tcp://{0}:{1}/SecuritySettings"
                    , _serverNameControl, _portNumberControl);
            }

            return new SecuritySettingsClient(endpointControl);
        }

        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <returns></returns>
        public static SecuritySettingsClient CreateClient(string serverName)
        {
            return CreateClient(serverName, _portNumberControl);
        }

        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="portNumber">The port number.</param>
        /// <returns></returns>
        public static SecuritySettingsClient CreateClient(string serverName, int portNumber)
        {
            // These overloads do not call ReadConfiguration. The fallbacks come from app settings
            // unless CreateClient() has already run and read the configuration.
            var controlServerName = _serverNameControl;
            var port = _portNumberControl;

            // A null, empty or whitespace server name keeps the default server.
            if (!string.IsNullOrWhiteSpace(serverName))
            {
                controlServerName = serverName;
            }
            // Zero or a negative port keeps the default port.
            if (portNumber > 0)
            {
                port = portNumber;
            }

            var endpointControl = string.Format("net.tcp://{0}:{1}/SecuritySettings"
                    , controlServerName, port);

            return new SecuritySettingsClient(endpointControl);
        }

        private static void ReadConfiguration()
        {
            // Configuration is read at most once per AppDomain. Edits to the config file after the
            // first read are not seen.
            if (!_haveReadConfigurationSettings)
            {
                var serviceGroup = System.Configuration.ConfigurationManager.GetSection("system.serviceModel/client")
                                   as System.ServiceModel.Configuration.ClientSection;

                if (serviceGroup != null)
                {
                    foreach (System.ServiceModel.Configuration.ChannelEndpointElement endpoint in serviceGroup.Endpoints)
                    {
                        // The contract name must match exactly, with case. The last matching
                        // endpoint wins. Its address replaces the default server and port from app
                        // settings, so CreateClient(serverName) also picks up this port after
                        // configuration has been read.
                        if (string.Equals("Seagull.Services.SecuritySettings.Contracts.ISecuritySettings", endpoint.Contract))
                        {
                            _endPointControlName = endpoint.Address.ToString();
                            _serverNameControl = endpoint.Address.Host;
                            _portNumberControl = endpoint.Address.Port;
                        }
                    }
                }

                var serviceBindingsGroup = System.Configuration.ConfigurationManager.GetSection("system.serviceModel/bindings")
                   as System.ServiceModel.Configuration.BindingsSection;

                if (serviceBindingsGroup != null)
                {
                    if (serviceBindingsGroup.NetTcpBinding != null)
                    {
                        foreach (System.ServiceModel.Configuration.NetTcpBindingElement item in serviceBindingsGroup.NetTcpBinding.Bindings)
                        {
                            // Only the binding named NetTcpBindingConfig is used, compared without
                            // regard to case. If no binding has that name, the 10 and 8 minute
                            // defaults remain. If several match, the last one wins.
                            if (String.Equals(item.Name, "NetTcpBindingConfig", StringComparison.InvariantCultureIgnoreCase))
                            {
                                _serverSideRecieveTimeout = item.ReceiveTimeout;
                                // Takes 80% of the server timeout, converted to whole
                                // milliseconds. For example, 10 minutes is 600000 ms, and 600000 *
                                // 0.8 = 480000 ms, which is 8 minutes. The product has to fit in
                                // an int, so the timeout must stay below about 24.8 days.
                                var milliseconds = (int) (_serverSideRecieveTimeout.TotalMilliseconds * 0.80f);
                                _clientSideChannelRecycle = new TimeSpan(0, 0, 0, 0, milliseconds);
                            }
                        }
                    }
                }

                // Set even when the sections are missing, so the defaults stand and the lookup is
                // not repeated.
                _haveReadConfigurationSettings = true;
            }
        }

        /// <summary>
        /// Finalize the object
        /// </summary>
        ~SecuritySettingsClient()
        {
            Dispose(false);
        }

        ///<summary>
        ///Releases the instance.
        ///</summary>
        ///<param name="disposing">True if manually Disposing, false otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only an explicit Dispose releases the proxy. The finalizer path leaves it alone,
                // because the proxy may already have been finalized.
                if (disposing)
                {
                    ReleaseProxy();
                }
            }
            // Set on both paths, so a later call does nothing.
            _disposed = true;
        }

        private void ReleaseProxy()
        {
            if (_controlProxy != null)
            {
                // Any exception from disposing the proxy is swallowed, so neither recycling nor
                // Dispose throws from here.
                try
                {
                    _controlProxy.Dispose();
                }
                catch (Exception)
                {
                }
            }
            // Cleared even if Dispose threw, so the next access builds a fresh proxy.
            _controlProxy = null;
        }

        /// <summary>
        /// Gets the control proxy.
        /// </summary>
        /// <value>
        /// The control proxy.
        /// </value>
        protected SecuritySettingsServiceProxy ControlProxy
        {
            get
            {
                // Renews the proxy before the server's receiveTimeout closes an idle channel. The
                // timer resets on every access, so only the idle gap since the last call counts.
                // With the defaults (10 minute server timeout, 8 minute recycle), a call made 9
                // minutes after the previous one gets a new proxy.
                if (DateTime.Now > (_lastChannelUse.Add(_clientSideChannelRecycle)))
                {
                    ReleaseProxy();
                }
                if (_controlProxy == null)
                {
                    _controlProxy = new SecuritySettingsServiceProxy(_endPoint);
                }
                // Every access, not only every successful call, counts as use for the recycle
                // timer.
                _lastChannelUse = DateTime.Now;
                return _controlProxy;
            }
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Determines whether this instance can communicate with service.
        /// </summary>
        /// <returns>true if this instance can communicate with service; otherwise, false.</returns>
        public bool CanCommunicateWithService()
        {
            // Unlike the database checks below, exceptions from the service propagate to the
            // caller.
            return ControlProxy.CanCommunicateWithService();
        }

        /// <summary>
        /// Sets the state of the database configured.
        /// </summary>
        public void SetDatabaseConfiguredState()
        {
            ControlProxy.SetDatabaseConfiguredState();
        }

        /// <summary>
        /// Clears all caches.
        /// </summary>
        public void ClearAllCaches()
        {
            ControlProxy.ClearAllCaches();
        }

        /// <summary>
        /// Gets the encrypt label formats.
        /// </summary>
        /// <returns>
        /// The encrypt label formats
        /// </returns>
        public bool GetEncryptLabelFormats()
        {
            return ControlProxy.GetEncryptLabelFormats();
        }

        /// <summary>
        /// Gets the active format encryption key.
        /// </summary>
        /// <returns></returns>
        public EncryptionKey GetActiveFormatEncryptionKey()
        {
            return ControlProxy.GetActiveFormatEncryptionKey();
        }

        /// <summary>
        /// Gets the format encryption keys.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<EncryptionKey> GetFormatEncryptionKeys()
        {
            return ControlProxy.GetFormatEncryptionKeys();
        }

        /// <summary>
        /// Refreshes the dynamic permissions.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public void RefreshDynamicPermissions(bool force = true)
        {
            // Forces a refresh unless the caller passes false.
            ControlProxy.RefreshDynamicPermissions(force);
        }

        /// <summary>
        /// Refreshes the edition information.
        /// </summary>
        public void RefreshEditionInformation()
        {
            ControlProxy.RefreshEditionInformation();
        }

        /// <summary>
        /// Allows the login override.
        /// </summary>
        /// <returns></returns>
        public bool AllowLoginOverride()
        {
            return ControlProxy.AllowLoginOverride();
        }

        /// <summary>
        /// Determines whether [is security enabled].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is security enabled]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSecurityEnabled()
        {
            return ControlProxy.IsSecurityEnabled();
        }

        /// <summary>
        /// Logs the permission check.
        /// </summary>
        /// <param name="loggedInUser">The logged in user.</param>
        /// <param name="events">The events.</param>
        public void LogPermissionCheck(string loggedInUser, List<LogEventBunch> events)
        {
            ControlProxy.LogPermissionCheck(loggedInUser, events);
        }

        /// <summary>
        /// Permissions the check.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public SecurityResult PermissionCheck(SecurityQuery query)
        {
            return ControlProxy.PermissionCheck(query);
        }

        /// <summary>
        /// Gets the last lib file state last update.
        /// </summary>
        /// <returns></returns>
        public int GetLastLibFileStateLastUpdate()
        {
            return ControlProxy.GetLastLibFileStateLastUpdate();
        }

        /// <summary>
        /// Calls a method on the server that returns if the sys database is configured and can connect
        /// </summary>
        /// <returns></returns>
        public bool SystemDatabaseConfigured()
        {
            try
            {
                // Any failure, including an unreachable service, is reported as false. Callers
                // cannot tell a missing database from a lost connection.
                return ControlProxy.SystemDatabaseConfigured();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Systems the database can connect.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool SystemDatabaseCanConnect(out string errorMessage)
        {
            try
            {
                return ControlProxy.SystemDatabaseCanConnect(out errorMessage);
            }
            catch (Exception)
            {
                // The out parameter must be assigned on the failure path as well. It gets a
                // generic error text instead of the exception details.
                errorMessage = Resources.Error;
                return false;
            }
        }

        /// <summary>
        /// Gets the security XML document.
        /// </summary>
        /// <returns></returns>
        public string GetSecurityXmlDocument()
        {
            return ControlProxy.GetSecurityXmlDocument();
        }

        /// <summary>
        /// Writes the updated security XML document.
        /// </summary>
        /// <param name="oldXml">The old XML.</param>
        /// <param name="xmlString">The XML string.</param>
        public void WriteUpdatedSecurityXmlDocument(string oldXml, string xmlString)
        {
            ControlProxy.WriteUpdatedSecurityXmlDocument(oldXml, xmlString);
        }

        /// <summary>
        /// Determines whether [is local security file] [the specified file].
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public bool IsLocalSecurityFile(string file)
        {
            return ControlProxy.IsLocalSecurityFile(file);
        }

        /// <summary>
        /// Gets the current user effective permissions.
        /// </summary>
        /// <returns></returns>
        public SecurityPermissionCollection GetCurrentUserEffectivePermissions()
        {
            return ControlProxy.GetCurrentUserEffectivePermissions();
        }

        /// <summary>
        /// Gets all permissions for application.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="omitHidden">if set to <c>true</c> [omit hidden].</param>
        /// <param name="includeDynamic">if set to <c>true</c> [include dynamic].</param>
        /// <returns></returns>
        public SecurityPermissionCollection GetAllPermissionsForApplication(SecurityApplication application, bool omitHidden = true,
            bool includeDynamic = true)
        {
            return ControlProxy.GetAllPermissionsForApplication(application, omitHidden, includeDynamic);
        }

        /// <summary>
        /// Gets the dynamic permission text for applications.
        /// </summary>
        /// <returns></returns>
        public SecurityPermissionDictionary GetDynamicPermissionTextForApplications()
        {
            return ControlProxy.GetDynamicPermissionTextForApplications();
        }
    }
}
