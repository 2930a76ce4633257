using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Map sites (MapSiteClient).
    /// </summary>
    public interface IMapSiteRepository : IRepository<MapSite>
    {
    }
}
