using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Plugins (PluginClient).
    /// </summary>
    public interface IPluginRepository : IRepository<Plugin>
    {
    }
}
