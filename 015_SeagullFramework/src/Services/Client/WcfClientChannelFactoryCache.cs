/*
 * Caches one ChannelFactory per contract and connection settings and returns a new channel from it
 * on each call. The first call for a given settings combination builds the factory and sets its
 * Windows impersonation level. Later calls reuse that factory, so only the channel is created each
 * time. A caller that passes an endpoint name takes precedence over a binding, which in turn takes
 * precedence over the default endpoint.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;

#endregion

namespace Seagull.Framework.Services.Client
{
    /// <summary>
    /// Creates ChannelFactory if it doesn't exist for the current endpoint and return the channel
    /// </summary>
    public static class WcfClientChannelFactoryCache<TContract>
    {
        /// <summary>
        /// Keyed by contract full name plus the settings, compared ordinally; the dictionary is
        /// static per closed generic type, so each TContract has its own cache.
        /// </summary>
        private static ConcurrentDictionary<string, ChannelFactory<TContract>> _channelFactoryDictionary = new ConcurrentDictionary<string, ChannelFactory<TContract>>(StringComparer.Ordinal);

        public static TContract GetChannel(string endpointConfigurationName = null, Binding binding = null,
            EndpointAddress remoteAddress = null, TokenImpersonationLevel impersonationLevel = TokenImpersonationLevel.Identification)
        {
            // cache channel factory
            ChannelFactory<TContract> factory = null;
            // Key example: contract My.IFoo with endpoint name Basic, no address and
            // Identification becomes "My.IFoo:Basic:Identification".
            var key = typeof (TContract).FullName;
            var exists = false;

            if (!String.IsNullOrWhiteSpace(endpointConfigurationName))
            {
                key += ":" + endpointConfigurationName;

                if (remoteAddress != null)
                {
                    key += ":" + remoteAddress;
                }

                key += ":" + impersonationLevel;

                // Checked before GetOrAdd so the code knows whether this call is the one that
                // added the factory.
                exists = _channelFactoryDictionary.ContainsKey(key);
                factory = _channelFactoryDictionary.GetOrAdd(key,
                    member => WcfClientChannelFactory<TContract>.Create(endpointConfigurationName, remoteAddress));
            }
            else if (binding != null)
            {
                // The binding branch needs an address because the key and the factory are both
                // built from the pair.
                if (remoteAddress == null)
                {
                    throw new ArgumentException("Can not specify a binding without an EndpointAddress");
                }

                // Only binding.Name enters the key, so two bindings sharing a name and address map
                // to one cached factory.
                key += ":" + binding.Name +
                    ":" + remoteAddress +
                    ":" + impersonationLevel;

                exists = _channelFactoryDictionary.ContainsKey(key);
                factory = _channelFactoryDictionary.GetOrAdd(key,
                    member => WcfClientChannelFactory<TContract>.Create(binding, remoteAddress));
            }
            else
            {
                // No name or binding: the configuration's endpoint for the contract, at the given address if any.
                key += ":" + remoteAddress + ":" + impersonationLevel;
                // With no address the key ends in "::" plus the level, for example
                // "My.IFoo::Identification".
                exists = _channelFactoryDictionary.ContainsKey(key);
                factory = _channelFactoryDictionary.GetOrAdd(key,
                    member => WcfClientChannelFactory<TContract>.Create("*", remoteAddress));
            }

            // Credentials are set once, on a newly added factory; the impersonation level is part
            // of the key, so a reused factory already carries the requested level.
            if (!exists)
            {
                factory.Credentials.Windows.AllowedImpersonationLevel = impersonationLevel;
            }

            return factory.CreateChannel();
        }
    }
}
