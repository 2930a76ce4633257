/*
 * Builds one channel factory in the constructor and hands out a lazily created channel through
 * Channel, which derived proxies use for each request. The factory and the current channel are the
 * shared state. Channel swaps out a faulted channel, while Dispose shuts down the channel first
 * and the factory second, after which Channel throws. Every shutdown goes through one helper that
 * aborts whenever a graceful close is impossible or fails.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Seagull.Services.SecuritySettings.Client
{
    /// <summary>
    /// Base of a WCF service proxy for contract T at one endpoint address. The binding is the one
    /// the application configuration names for T (system.serviceModel/client); without such an
    /// endpoint it follows the address scheme (net.tcp or http). The channel opens on first use.
    /// </summary>
    public abstract class ServiceProxyBase<T> : IDisposable where T : class
    {
        private readonly ChannelFactory<T> _factory;
        private T _channel;
        private bool _disposed;

        protected ServiceProxyBase(string serviceEndpointUri)
        {
            var address = new EndpointAddress(serviceEndpointUri);
            // The "*" name lets WCF take the configured client endpoint for T, while the address
            // given here replaces the configured one.
            _factory = HasConfiguredEndpoint()
                ? new ChannelFactory<T>("*", address)
                : new ChannelFactory<T>(DefaultBinding(address.Uri), address);
        }

        /// <summary>
        /// The channel to the service; a faulted channel is replaced on the next use.
        /// </summary>
        protected T Channel
        {
            get
            {
                // Once disposed, the factory is closed and no new channel may be created from it.
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                var communication = _channel as ICommunicationObject;
                if (communication != null && communication.State == CommunicationState.Faulted)
                {
                    // A faulted channel cannot be closed or reused, so it is aborted and dropped,
                    // and the next line creates a fresh one.
                    communication.Abort();
                    _channel = null;
                }
                return _channel ?? (_channel = _factory.CreateChannel());
            }
        }

        private static bool HasConfiguredEndpoint()
        {
            var client = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
            if (client == null)
            {
                return false;
            }
            foreach (ChannelEndpointElement endpoint in client.Endpoints)
            {
                // This matches only when the configured contract attribute equals the
                // namespace-qualified type name; any other spelling makes the proxy fall back to
                // the scheme binding.
                if (endpoint.Contract == typeof(T).FullName)
                {
                    return true;
                }
            }
            return false;
        }

        private static Binding DefaultBinding(Uri uri)
        {
            if (uri.Scheme == Uri.UriSchemeNetTcp)
            {
                return new NetTcpBinding();
            }
            return new BasicHttpBinding();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Close(_channel as ICommunicationObject);
            Close(_factory);
            GC.SuppressFinalize(this);
        }

        private static void Close(ICommunicationObject communication)
        {
            if (communication == null)
            {
                return;
            }
            try
            {
                // Close on a faulted object throws, so aborting is the only way to release it.
                if (communication.State == CommunicationState.Faulted)
                {
                    communication.Abort();
                }
                else
                {
                    communication.Close();
                }
            }
            catch (Exception)
            {
                // Close can throw on timeouts or communication errors; Abort then releases the
                // object without waiting.
                communication.Abort();
            }
        }
    }
}
