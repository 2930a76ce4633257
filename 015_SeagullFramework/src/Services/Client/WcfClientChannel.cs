using System.Linq;
using System.ServiceModel;
using System.Security.Principal;
using System.ServiceModel.Channels;

namespace Seagull.Framework.Services.Client
{
    /// <summary>
    /// Common WCF Client Channel Proxy;

    /// Sample configuration:

    ///    <configuration>
    ///        <system.serviceModel>
    ///            <client>
    ///                <endpoint name="loggerServiceEndpoint" 
    ///                          address="http://localhost:8732/LoggerSvc/NetTcp/"
    ///                          binding="netTcpBinding"
    ///                          contract="Seagull.Framework.Services.ILoggerService" />
    ///                </endpoint>
    ///            </client>
    ///        </system.serviceModel>
    ///    </configuration>

    /// </summary>
    public static class WcfClientChannel
    {
        /// <summary>
        /// Creates a WCF Proxy Channel
        /// </summary>
        /// <returns> WCF proxy channel</returns>
        public static T GetChannel<T>()
        {
            // Passes no configuration name, binding or address. The impersonation level is
            // Identification.
            return WcfClientChannelFactoryCache<T>.GetChannel(null, null, null, TokenImpersonationLevel.Identification);
        }

        /// <summary>
        /// Creates a WCF Proxy Channel using on-the-fly binding and endpoint parameters.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="endpoint"></param>
        /// <param name="binding"></param>
        /// <returns></returns>
        public static T GetChannel<T>(EndpointAddress endpoint, Binding binding = null, TokenImpersonationLevel impersonationLevel = TokenImpersonationLevel.Identification)
        {
            // No configuration name is passed on this path, so only the given binding, address and
            // impersonation level reach the cache.
            Binding channelBinding = binding;
            EndpointAddress channelEndpoint = endpoint;
            TokenImpersonationLevel channelImpersonationLevel = impersonationLevel;

            return WcfClientChannelFactoryCache<T>.GetChannel(null, channelBinding, channelEndpoint, channelImpersonationLevel);
        }

        /// <summary>
        /// Translates endpoint and binding from client config file and creates a WCF Proxy Channel.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="endPointConfigurationName"></param>
        /// <param name="endpoint">Client secuity will override value specified in client config file.</param>
        /// <returns></returns>
        public static T GetChannel<T>(string endPointConfigurationName = null, EndpointAddress endpoint = null, TokenImpersonationLevel impersonationLevel = TokenImpersonationLevel.Identification)
        {
            // No binding is passed on this path. A bare null first argument is ambiguous with the
            // EndpointAddress overload, so cast it to string.
            EndpointAddress channelEndpoint = endpoint;
            TokenImpersonationLevel channelImpersonationLevel = impersonationLevel;

            return WcfClientChannelFactoryCache<T>.GetChannel(endPointConfigurationName, null, channelEndpoint, channelImpersonationLevel);
        }
    }
}
