/*
 * Declares server status calls apart from IRepository, with a nullable company ID on every call
 * except DeleteOld. Servers are read all together, active only, by name, or by server type and
 * name. UpdateLastSeen takes the server name, version and server type.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of ServerStatusRepository, declared from its public methods.
    /// </summary>
    public interface IServerStatusRepository
    {
        Task<List<ServerStatus>> GetAll(long? companyID);
        Task<List<ServerStatus>> GetActiveServers(long? companyID);
        Task<ServerStatus> GetByName(long? companyID, string name);
        Task<ServerStatus> GetByNameServerType(long? companyID, string serverType, string name);
        Task UpdateLastSeen(long? companyID, string servername, string version, string serverType);
        Task DeleteOld();
    }
}
