/*
 * Client for readers and gateways. It covers lookups by name, site, physical id and service,
 * connection status updates, and bulk uploads of observations, movements, alarms, sensor data and
 * security indications. Reader queries use ServiceName or ServicesName, but gateway lists and
 * uploads go to the literal service names Gateways and Gateway. Uploads are PUTs that carry an
 * array, or one entity, as the body with no query parameters.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class ReaderClient : BaseClient<Reader>, IReaderRepository
    {
        public ReaderClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "Reader";
        protected override string ServicesName => "Readers";

        /// <summary>
        /// Sends a POST with a null body in which the physical id, username and password all travel
        /// as query parameters, and no result is read back.
        /// </summary>
        public async Task AddOrUpdateGatewayV2(string physicalId, string username, string password)
        {
            var queryParams = new[]
            {
                new QueryParam("physicalId", physicalId),
                new QueryParam("username", username),
                new QueryParam("password", password),
            };
            await DoPost(ServiceName, "GatewayV2", null, queryParams);
        }

        public async Task<List<Reader>> GetAllByService(string serviceName)
        {
            var queryParams = new[]
            {
                new QueryParam("serviceName", serviceName),
            };

            return await DoGet<List<Reader>>(ServicesName, "Service", queryParams);
        }

        /// <summary>
        /// The lastCheck argument is sent under the query name lastChecked, the same key
        /// GetChangedBySite uses.
        /// </summary>
        public async Task<List<Reader>> GetAllByServiceModified(string serviceName, DateTimeOffset lastCheck)
        {
            var queryParams = new[]
            {
                new QueryParam("serviceName", serviceName),
                new QueryParam("lastChecked", lastCheck),
            };

            return await DoGet<List<Reader>>(ServicesName, "ServiceModified", queryParams);
        }

        /// <summary>
        /// Uses the same Name route and name query key as LocationClient.GetByName, but under the
        /// reader service name.
        /// </summary>
        public async Task<Reader> GetByName(string name)
        {
            var queryParams = new[]
            {
                new QueryParam("name", name),
            };
            return await DoGet<Reader>(ServiceName, "Name", queryParams);
        }

        /// <summary>
        /// Unlike MapAreaClient.GetBySite, this sends the site id as a query parameter, not in the
        /// route.
        /// </summary>
        public async Task<List<Reader>> GetBySite(long siteId)
        {
            var queryParams = new[]
            {
                new QueryParam("siteId", siteId),
            };

            return await DoGet<List<Reader>>(ServicesName, "Site", queryParams);
        }

        public async Task<List<Reader>> GetChangedBySite(long siteId, DateTimeOffset lastChecked)
        {
            var queryParams = new[]
            {
                new QueryParam("siteId", siteId),
                new QueryParam("lastChecked", lastChecked),
            };

            return await DoGet<List<Reader>>(ServicesName, "Changed", queryParams);
        }

        public async Task<Reader> GetByPhysicalID(string physicalId)
        {
            var queryParams = new[]
            {
                new QueryParam("physicalId", physicalId),
            };

            return await DoGet<Reader>(ServiceName, "PhysicalId", queryParams);
        }

        /// <summary>
        /// Sends the literal Gateways name with an empty route segment instead of ServicesName, so
        /// the request is not addressed under the reader names.
        /// </summary>
        public async Task<List<Reader>> GetGateways()
        {
            return await DoGet<List<Reader>>("Gateways", "", new QueryParam[] { });
        }

        public async Task<List<Reader>> GetPassiveReaders()
        {
            return await DoGet<List<Reader>>(ServicesName, "Passive", new QueryParam[] { });
        }

        public async Task<List<Reader>> GetGatewaysByService(string serviceName)
        {
            var queryParams = new[]
            {
                new QueryParam("serviceName", serviceName),
            };

            return await DoGet<List<Reader>>("Gateways", "Service", queryParams);
        }

        public async Task<List<Reader>> GetServerReaders()
        {
            return await DoGet<List<Reader>>(ServicesName, "Server", new QueryParam[] { });
        }

        /// <summary>
        /// Sends readerId, serviceName and up as query parameters on a PUT with no body, and
        /// returns the bool the service answers with.
        /// </summary>
        public async Task<bool> UpdateConnectionStatus(long readerId, bool up, string serviceName)
        {
            var queryParams = new[]
            {
                new QueryParam("readerId", readerId),
                new QueryParam("serviceName", serviceName),
                new QueryParam("up", up),
            };

            return await DoPut<bool>(ServiceName, "ConnectionStatus", null, queryParams);
        }

        /// <summary>
        /// Sends only the reader id, with no service name or state flag as UpdateConnectionStatus
        /// has, and returns nothing.
        /// </summary>
        public async Task ReaderDisconnected(long readerId)
        {
            var queryParams = new[]
            {
                new QueryParam("readerId", readerId),
            };

            await DoPut(ServiceName, "Disconnected", null, queryParams);
        }

        /// <summary>
        /// BatchTagObservations and TagObservations take the same TagObservation array and differ
        /// only in their route segment.
        /// </summary>
        public async Task AddBatchTagObservations(TagObservation[] tagObservations)
        {
            await DoPut(ServiceName, "BatchTagObservations", tagObservations, new QueryParam[] { });
        }

        public async Task AddTagObservations(TagObservation[] tagObservations)
        {
            await DoPut(ServiceName, "TagObservations", tagObservations, new QueryParam[] { });
        }

        /// <summary>
        /// This method and the uploads after it address the literal Gateway service name rather
        /// than the reader names.
        /// </summary>
        public async Task AddTagMovements(TagMovement[] tagMovements)
        {
            await DoPut("Gateway", "TagMovements", tagMovements, new QueryParam[] { });
        }

        public async Task AddAlarmIndications(AlarmIndication[] entities)
        {
            await DoPut("Gateway", "Alarms", entities, new QueryParam[] { });
        }

        public async Task AddSensorReadings(SensorReading[] entities)
        {
            await DoPut("Gateway", "SensorReadings", entities, new QueryParam[] { });
        }

        public async Task AddSensorStatistics(SensorStat[] entities)
        {
            await DoPut("Gateway", "SensorStatistics", entities, new QueryParam[] { });
        }

        public async Task AddSecurityIndications(SecurityIndication[] entities)
        {
            await DoPut("Gateway", "SecurityIndications", entities, new QueryParam[] { });
        }

        /// <summary>
        /// Single-entity counterpart of AddSecurityIndications, sent to the singular
        /// SecurityIndication route.
        /// </summary>
        public async Task AddSecurityIndication(SecurityIndication entity)
        {
            await DoPut("Gateway", "SecurityIndication", entity, new QueryParam[] { });
        }

        /// <summary>
        /// readerModel is the only filter sent to the Unregistered route.
        /// </summary>
        public async Task<List<Reader>> GetUnRegistered(string readerModel)
        {
            var queryParams = new[]
            {
                new QueryParam("readerModel", readerModel),
            };

            return await DoGet<List<Reader>>(ServicesName, "Unregistered", queryParams);
        }
    }
}
