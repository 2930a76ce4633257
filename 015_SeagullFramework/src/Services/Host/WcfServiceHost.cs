using System;
using System.ServiceModel;

namespace Seagull.Framework.Services.Host
{
    /// <summary>
    ///     WCF Service host implemention used in standalone executable
    /// </summary>
    public class WcfServiceHost : MarshalByRefObject, IWcfServiceHost
    {
        private ServiceHost _serviceHost;

        /// <summary>
        ///     Default Constructor
        /// </summary>
        public WcfServiceHost()
        {
        }

        #region IServiceHost Members

        /// <summary>
        ///     Object that instantiates a WCF service host
        ///     for hosting a service
        /// </summary>
        public void CreateHost(Type serviceType, string baseAddress, string instanceName, object serviceData)
        {
            _serviceHost = new ServiceHost(serviceType);
            _serviceHost.Faulted += ServiceHost_Faulted;
        }

        private void ServiceHost_Faulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        ///     Open the connection for the service host
        /// </summary>
        public void Open()
        {
            if (_serviceHost != null)
            {
                _serviceHost.Open();
            }
        }

        /// <summary>
        ///     Close the connection for the service host
        /// </summary>
        public void Close()
        {
            if (_serviceHost != null)
            {
                _serviceHost.Close();
            }
        }

        /// <summary>
        ///     Abort the Connection for the service host
        /// </summary>
        public void Abort()
        {
            if (_serviceHost != null)
            {
                _serviceHost.Abort();
            }
        }

        #endregion
    }
}
