/*
 * A standalone contract for server status: a delete, lists of all or active servers, a lookup by
 * name and an update from name, version and type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Server heartbeats (ServerStatusClient).
    /// </summary>
    public interface IServerStatusRepository
    {
        Task DeleteOld();
        Task<List<ServerStatus>> GetActiveServers();
        Task<List<ServerStatus>> GetAll();
        Task<ServerStatus> GetByName(string name);
        Task UpdateLastSeen(string serverName, string version, string serverType);
    }
}
