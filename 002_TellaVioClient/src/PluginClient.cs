/*
 * Client for plugins that only overrides the two service names from BaseClient and adds no
 * requests of its own.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class PluginClient : BaseClient<Plugin>, IPluginRepository
    {
        public PluginClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "Plugin";
        protected override string ServicesName => "Plugins";
    }
}
