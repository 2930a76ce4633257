/*
 * Holds the remoting channel settings shared by the client and the service. The TCP port and two
 * network options are stored under the "Root:Network" registry key. They are read lazily on first
 * access under one shared lock and written back when a setter changes them. GetURL uses these
 * settings to choose an IPC address for the local machine or a TCP address for any other server.
 * When the registry cannot be read, the values fall back to the defaults defined here.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Net;
using System.Security.Principal;

using Microsoft.Win32;

using Seagull.Framework;
using Seagull.Framework.Utility;

namespace Maestro.Library.Networking
{
    public static class Channel
    {
        #region Name

        public static string Name
        {
            get { return "PrintManagerService"; }
        }

        #endregion


        #region Secure

        /// <summary>
        /// Returns true unconditionally; nothing is read from the registry.
        /// </summary>
        public static bool Secure
        {
            get { return true; }
        }

        #endregion


        #region DefaultPort

        public static int DefaultPort
        {
            get { return Maestro.Identity.Network.DefaultPort; }
        }

        #endregion


        #region Port

        /// <summary>
        /// A port of 0 marks "not yet loaded". The first read triggers InitializePort, and after
        /// that the cached value is returned without locking.
        /// </summary>
        public static int Port
        {
            get
            {
                if (_port == 0)
                    InitializePort();

                return _port;
            }
        }

        /// <summary>
        /// Uses double-checked locking, so concurrent first reads load the registry once. A missing
        /// key, a read failure (including a non-integer value failing the cast) or a stored 0 all
        /// end in the finally block, which sets DefaultPort. The port is therefore never 0 after
        /// this runs.
        /// </summary>
        private static void InitializePort()
        {
            lock (_portSyncObject)
            {
                if (_port == 0)
                {
                    try
                    {
                        using (RegistryKey key = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, "Root:Network"))
                        {
                            if (key != null)
                                _port = (int)key.GetValue("TCP Port", DefaultPort);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Channel.InitializePort    Exception message: {0}\n", ex.Message);
                    }
                    finally
                    {
                        if (_port == 0)
                            _port = DefaultPort;
                    }
                }
            }
        }

        /// <summary>
        /// The in-memory port changes before the registry write. A failed write is only traced, so
        /// the new port still applies for this process. Passing 0 resets the cache, so the next
        /// Port read reloads the registry and falls back to DefaultPort.
        /// </summary>
        public static void SetPort(int port)
        {
            if (_port != port)
            {
                _port = port;

                lock (_portSyncObject)
                {
                    try
                    {
                        using (RegistryKey key = RegistryUtility.CreateKey(Storage.Registry.RootName, "Root:Network"))
                        {
                            if (key != null)
                                key.SetValue("TCP Port", port, RegistryValueKind.DWord);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Channel.SetPort    Exception message: {0}\n", ex.Message);
                    }
                }
            }
        }

        #endregion


        #region IsLocal / GetUrl / Channel Security

        /// <summary>
        /// Matches "localhost" or this machine's host name, ignoring case. Any other string,
        /// including an IP address, is treated as remote.
        /// </summary>
        public static bool IsLocal(string server)
        {
            if (StringUtility.EqualInvariantCultureIgnoreCase(server, "localhost"))
                return true;

            if (StringUtility.EqualInvariantCultureIgnoreCase(server, _hostName))
                return true;

            return false;
        }

        public static string GetURL(string server)
        {
            if (IsLocal(server))
                return String.Format("ipc://{0}/{1}", Pipe, Name);
            else
                return String.Format("tcp://{0}:{1}/{2}", server, Port, Name);
        }
        #endregion


        #region SharePrinterStatus

        /// <summary>
        /// Both network options share one lazy load, so reading either one initializes both.
        /// </summary>
        public static bool SharePrinterStatus
        {
            get
            {
                if (_NetworkOptionsInit == false)
                    InitializeNetworkOptions();

                return _sharePrinterStatus;
            }
        }

        private static bool DefaultSharePrinterStatus
        {
            get { return false; }
        }
        static private bool _NetworkOptionsInit = false;

        static private bool _sharePrinterStatus = false;

        /// <summary>
        /// Loads the stored options first, so the comparison against the current value is
        /// meaningful. The new value is stored as DWORD 1 or 0, and a failed write is only traced.
        /// </summary>
        public static void SetSharePrinterStatus(bool shareStatus)
        {
            if (_NetworkOptionsInit == false)
                InitializeNetworkOptions();

            if (_sharePrinterStatus != shareStatus)
            {
                _sharePrinterStatus = shareStatus;

                lock (_portSyncObject)
                {
                    try
                    {
                        using (RegistryKey key = RegistryUtility.CreateKey(Storage.Registry.RootName, "Root:Network"))
                        {
                            if (key != null)
                                key.SetValue("SharePrinterStatus", _sharePrinterStatus ? 1 : 0, RegistryValueKind.DWord);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Channel.SetShareStatus    Exception message: {0}\n", ex.Message);
                    }
                }
            }
        }

        #endregion


        #region Add Computers Automatically

        public static bool AddComputersAutomatically
        {
            get
            {
                if (_NetworkOptionsInit == false)
                    InitializeNetworkOptions();

                return _addComputersAutomatically;
            }
        }
        
        private static bool DefaultAddComputersAutomatically
        {
            get { return false; }
        }

        static private bool _addComputersAutomatically = false;

        public static void SetAddComputersAutomatically(bool addAutomatically)
        {
            if (_NetworkOptionsInit == false)
                InitializeNetworkOptions();

            if (_addComputersAutomatically != addAutomatically)
            {
                _addComputersAutomatically = addAutomatically;

                lock (_portSyncObject)
                {
                    try
                    {
                        using (RegistryKey key = RegistryUtility.CreateKey(Storage.Registry.RootName, "Root:Network"))
                        {
                            if (key != null)
                                key.SetValue("AddComputersAutomatically", _addComputersAutomatically ? 1 : 0, RegistryValueKind.DWord);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Channel.SetAddComputersAutomatically    Exception message: {0}\n", ex.Message);
                    }
                }
            }
        }
        #endregion


        #region Pipe

        public static string Pipe
        {
            get { return Maestro.Identity.Network.PipeName; }
        }

        #endregion


        #region InitializeNetworkOptions

        /// <summary>
        /// Reads both options under the port lock. Only a stored value of exactly 1 counts as true.
        /// The flag is set only after a successful read; if the key is missing or the read throws,
        /// the finally block applies the defaults (both false), so later calls never retry.
        /// </summary>
        private static void InitializeNetworkOptions()
        {
            lock (_portSyncObject)
            {
                if (_NetworkOptionsInit == false)
                {
                    try
                    {
                        using (RegistryKey key = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, "Root:Network"))
                        {
                            if (key != null)
                            {
                                _sharePrinterStatus = ((int)key.GetValue("SharePrinterStatus", 0)) == 1;
                                _addComputersAutomatically = ((int)key.GetValue("AddComputersAutomatically", 0)) == 1;
                                _NetworkOptionsInit = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Channel.InitializeNetworkOptions    Exception message: {0}\n", ex.Message);
                    }
                    finally
                    {
                        if (_NetworkOptionsInit == false)
                        {
                            _sharePrinterStatus = DefaultSharePrinterStatus;
                            _addComputersAutomatically = DefaultAddComputersAutomatically;
                            _NetworkOptionsInit = true;
                        }
                    }
                }
            }
        }

        #endregion


        #region Private Members

        /// <summary>
        /// Captured once at type initialization and lowercased; IsLocal compares it
        /// case-insensitively.
        /// </summary>
        private static string _hostName = System.Net.Dns.GetHostName().ToLowerInvariant();

        private static int _port = 0;
        /// <summary>
        /// One lock guards the port and both network options, for loading and for writes alike.
        /// </summary>
        private static object _portSyncObject = new object();

        #endregion
    }
}
