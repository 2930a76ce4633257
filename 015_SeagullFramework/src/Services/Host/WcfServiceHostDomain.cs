namespace Seagull.Framework.Services.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using Seagull.Framework.Logging;

    using Seagull.Framework.Utility;
    using System.Collections.Concurrent;


    /// <summary>
    /// Hosts a WCF service host in a separate application domain.
    /// </summary>
    public class WcfServiceHostDomain<TServiceHost> : IWcfServiceHostDomain, IDisposable
    {
        private IWcfServiceHost _serviceHost;
        private Sponsor<IWcfServiceHost> _sponsor;
        private AppDomain _appDomain;
        private string _tempConfigfile = string.Empty;
        private static Log _log = new Log();
        #region Constructor ---------------------------------------------------
        /// <summary>
        /// Creates the application domain and the service host in it.
        /// </summary>
        /// <param name="serviceId">global unqiue id of the new service in the form of &lt;hosting service process name&gt;/&lt;service name&gt;
        /// </param>
        public WcfServiceHostDomain(string serviceId, Type serviceType, string baseAddress, string instanceName, object serviceData, Dictionary<string, string> configParameters) 
        {
            // The state stays Faulted unless the constructor reaches its end. Any failure is
            // rethrown.
            this.State = CommunicationState.Faulted;

            ServiceId = serviceId;

            AppDomainSetup domainSetup = new AppDomainSetup();
            // This property takes the string "true". Assemblies then load from copies, so the
            // originals are not locked.
            domainSetup.ShadowCopyFiles = "true";

            string configFile = string.Empty;
            string tempConfigfile = string.Empty;
           
            try
            {
                // Without parameters, the new domain uses this process's own config file name
                // unchanged.
                configFile = AppDomain.CurrentDomain.FriendlyName + ".config";

                //the new config file will be created in temporary directory.
                //- there is a scenario that during dev time, the host process is running as admin and it may create the temp config file with ownership of admin
                //- and later when the hosting process dies without proper cleanup, the temp config file will prevent subsquent run of hosting process
                //- avoid using temporary directory w/o cleanup, i.e. use win7 operating system Administrative Tool/Services/Seagull Service -- Stop) 
                //
                //
                //  ${InstanceName}, ${InstanceNameDot}, ${InstanceNameSlash} are systemwise key words
                //  Any custom key words must be prefixed with Service, e.g. ${ServiceHttpPort}
                //
                if( configParameters != null )
                {
                    // These three keys are written into the caller's dictionary, replacing any
                    // entries with the same key. For example, instance "Blue" gives "Blue",
                    // "Blue/" and "Blue.". A null or empty name gives empty strings for all three.
                    configParameters["InstanceName"] = (!string.IsNullOrEmpty(instanceName)) ? instanceName : string.Empty;
                    configParameters["InstanceNameSlash"] = (!string.IsNullOrEmpty(instanceName)) ? instanceName + "/" : string.Empty;
                    configParameters["InstanceNameDot"] = (!string.IsNullOrEmpty(instanceName)) ? instanceName + "." : string.Empty;
                    string instancedConfigFile = AppDomain.CurrentDomain.FriendlyName + ".Instance.config";
                    string configContent = string.Empty;
                    bool readInstanceConfig = false;
                    // The ".Instance.config" file is preferred, and any failure reading it falls
                    // back silently. A failure reading the normal config reaches the outer catch.
                    try
                    {
                        configContent = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + instancedConfigFile);
                        readInstanceConfig = true;
                    }
                    catch
                    {

                    }
                    if (!readInstanceConfig)
                    {
                        configContent = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + configFile);
                    }

                    foreach (KeyValuePair<string, string> parameter in configParameters)
                    {
                        // Values may contain environment variables such as %TEMP%, which are
                        // expanded before substitution.
                        string paramValue = Environment.ExpandEnvironmentVariables(parameter.Value);
                        string paramKey = string.Format("${{{0}}}", parameter.Key);
                        paramKey = Regex.Escape(paramKey); //just in case the key has some unsupported regx characters
                        // Matching ignores case, so ${instancename} is replaced the same as
                        // ${InstanceName}.
                        configContent = Regex.Replace(configContent, paramKey, paramValue, RegexOptions.IgnoreCase);
                    }
                    // The GUID keeps hosts running at the same time from sharing a file. For
                    // example, "App.exe.config" becomes "App.exe.<guid>.config".
                    tempConfigfile = Path.Combine(Path.GetTempPath(),
                        Path.GetFileNameWithoutExtension(configFile) + "." + Guid.NewGuid().ToString() + ".config");
                    File.WriteAllText(tempConfigfile, configContent);

                    configFile = tempConfigfile;
                    // The path is kept so that failure, Close, Abort and Dispose can delete the
                    // file.
                    _tempConfigfile = tempConfigfile;
                }

                domainSetup.ConfigurationFile = configFile;
                this._appDomain = AppDomain.CreateDomain(serviceId, null, domainSetup);

                // The delegate captures nothing, so it can run inside the new domain. It sets the
                // culture there, not in this domain.
                this._appDomain.DoCallBack(
                    delegate
                    {
                        CultureSupport.UpdateServiceCultureForAppDomain();
                    });


                string assemblyName = Assembly.GetAssembly(typeof(TServiceHost)).FullName;

                // The returned object is a cross-domain reference. The type is created by its full
                // name from TServiceHost's assembly.
                this._serviceHost = (IWcfServiceHost)this._appDomain.CreateInstanceAndUnwrap(assemblyName, typeof(TServiceHost).ToString());
                if (this._serviceHost == null)
                    throw new Exception(String.Format(Seagull.Framework.Properties.Resources.Msg_ServiceHost_AppDomainInstanceFailed, serviceType, this._appDomain.FriendlyName));

                this._sponsor = new Sponsor<IWcfServiceHost>(this._serviceHost);
                this._serviceHost.CreateHost(serviceType, baseAddress, instanceName, serviceData);

                this.State = CommunicationState.Created;
            }
            catch
            {
                // The temp file is removed before rethrowing. The field is emptied so later
                // cleanup does not try again.
                DeleteTempConfigFile(this._tempConfigfile);
                this._tempConfigfile = string.Empty;

                throw;
            }
        }

        #endregion ------------------------------------------------------------
        #region Public Properties ---------------------------------------------
        public string ServiceId
        {
            get;
            set;
        }
        public CommunicationState State
        {
            get;
            set;
        }
        public WcfServiceItem ServiceItem
        {
            get;
            set;
        }
        #endregion ------------------------------------------------------------
        #region Operators -----------------------------------------------------
        public void Open()
        {
            // Open acts only from Created. Any other state is ignored silently.
            if (this.State != CommunicationState.Created)
                return;
            try
            {
                this._serviceHost.Open();
                this.State = CommunicationState.Opened;
            }
            catch
            {
                this.State = CommunicationState.Faulted;
                throw;
            }
        }

        public void Close()
        {
            // Close acts only from Opened. In any other state it returns before the temp file
            // cleanup in finally.
            if (this.State != CommunicationState.Opened)
                return;

            try
            {
                this._serviceHost.Close();
                this.State = CommunicationState.Closed;
            }
            catch
            {
                this.State = CommunicationState.Faulted;
                throw;
            }
            finally
            {
                DeleteTempConfigFile(this._tempConfigfile);
                this._tempConfigfile = string.Empty;
            }
        }


        /// <summary>
        /// Abort runs in any state, unlike Open and Close.
        /// </summary>
        public void Abort()
        {
            try
            {
                this._serviceHost.Abort();
                this.State = CommunicationState.Closed;
            }
            catch
            {
                this.State = CommunicationState.Faulted;
                throw;
            }
            finally
            {
                DeleteTempConfigFile(this._tempConfigfile);
                this._tempConfigfile = string.Empty;
            }
        }
        public void DisposeDomain()
        {
            Dispose();
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The order matters. The host is closed before the sponsor is released and the domain
        /// unloaded, and the temp config is deleted only after the domain that read it is gone.
        /// </summary>
        public virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.Close();

                if (this._sponsor != null)
                    this._sponsor.Dispose();

                if (this._appDomain != null)
                    AppDomain.Unload(this._appDomain);

                DeleteTempConfigFile(this._tempConfigfile);
                this._tempConfigfile = string.Empty;
                
            }
        }

        private void DeleteTempConfigFile(string tempConfigFile)
        {
            // An empty path means there is no temp file. Delete failures are ignored.
            if (!string.IsNullOrEmpty(tempConfigFile))
            {
                try
                {
                    File.Delete(tempConfigFile);
                }
                catch
                {
                }
            }
        }
        #endregion ------------------------------------------------------------
    }



    /// <summary>
    /// Cache goes well with WcfServiceHostDomain in that WcfServiceHostDomain wraps
    /// object in another aapdomain and we provides another layer of wrapping/caching 
    /// in the WCF Service hosting AppDomain and thus all references to the cache are
    /// in the cache itself wihout leaking out of the domain.
    /// </summary>
    public static class WcfDomainCache
    {
        /// <summary>
        /// Statics are per application domain, so each hosting domain sees its own dictionary.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Data = new ConcurrentDictionary<string, object>();

        public static void SetValue(string key, object value)
        {
            Data[key] = value;
        }

        /// <summary>
        /// This returns null both for a missing key and for a stored null. TryGetValue tells them
        /// apart.
        /// </summary>
        public static object GetValue(string key)
        {
            object result;
            if (Data.TryGetValue(key, out result))
            {
                return result;
            }
            return null;
        }

        public static bool TryGetValue(string key, out object value)
        {
            return Data.TryGetValue(key, out value);
        }

        public static void Purge()
        {
            Data.Clear();
        }
    }
}
