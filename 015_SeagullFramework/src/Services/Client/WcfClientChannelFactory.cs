/*
 * Static helpers that build a WCF ChannelFactory for the contract type TContract; each overload
 * passes its arguments unchanged to the matching ChannelFactory constructor and returns a new
 * factory, keeping no state between calls.
 */
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace Seagull.Framework.Services.Client
{
    public class WcfClientChannelFactory<TContract>
    {
        public static ChannelFactory<TContract> Create()
        {
            return new ChannelFactory<TContract>();
        }

        public static ChannelFactory<TContract> Create(Binding binding, EndpointAddress endpoint)
        {
            return new ChannelFactory<TContract>(binding, endpoint);
        }

        /// <summary>
        /// The name selects an endpoint from the application's configuration.
        /// </summary>
        public static ChannelFactory<TContract> Create(string endpointConfigurationName)
        {
            return new ChannelFactory<TContract>(endpointConfigurationName);
        }

        public static ChannelFactory<TContract> Create(string endpointConfigurationName, EndpointAddress remoteAddress)
        {
            return new ChannelFactory<TContract>(endpointConfigurationName, remoteAddress);
        }
    }
}
