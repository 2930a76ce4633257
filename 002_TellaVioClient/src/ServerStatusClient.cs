/*
 * Typed client for server status records, built on the entity client base rather than the base
 * client used by the other clients. It lists all servers or the active ones, looks one up by name,
 * deletes old records and reports a server's last-seen state with its version and type. Route
 * roots come from two local properties and are passed into the base's DoGet, DoPut and DoDelete.
 */
using TellaVio.Client.Libs;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class ServerStatusClient : EntityClient<ServerStatus>, IServerStatusRepository
    {
        public ServerStatusClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        /// <summary>
        /// Declared without override; only this class's methods read these names.
        /// </summary>
        protected string ServiceName => "ServerStatus";

        protected string ServicesName => "ServerStatuses";

        public async Task DeleteOld()
        {
            await DoDelete(ServicesName, "Old");
        }

        public async Task<List<ServerStatus>> GetActiveServers()
        {
            return await DoGet<List<ServerStatus>>(ServicesName, "Active");
        }

        public async Task<List<ServerStatus>> GetAll()
        {
            // An empty action string targets the plural root itself.
            return await DoGet<List<ServerStatus>>(ServicesName, "");
        }

        public async Task<ServerStatus> GetByName(string name)
        {
            return await DoGet<ServerStatus>(ServiceName, $"Name/{name}");
        }

        public async Task UpdateLastSeen(string serverName, string version, string serverType)
        {
            // Sends a null body, so the server name, version and type travel only as query
            // parameters.
            await DoPut(ServiceName, "LastSeen", null, new QueryParam("serverName", serverName), new QueryParam("version", version), new QueryParam("serverType", serverType));
        }
    }
}
