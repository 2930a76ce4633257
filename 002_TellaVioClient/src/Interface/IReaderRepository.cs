/*
 * Extends the shared Reader record calls with lookups by service, name, site or physical ID, with
 * gateway lists and with connection updates. It also adds Add calls that take arrays of
 * observations, movements, alarms, sensor data and security indications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Readers and gateways, and the gateways' uploads (ReaderClient; the handheld's local ReaderRepository).
    /// </summary>
    public interface IReaderRepository : IRepository<Reader>
    {
        Task<List<Reader>> GetAllByService(string serviceName);
        /// <summary>
        /// Takes the same service name as GetAllByService plus a DateTimeOffset.
        /// </summary>
        Task<List<Reader>> GetAllByServiceModified(string serviceName, DateTimeOffset lastCheck);
        Task<Reader> GetByName(string name);
        Task<List<Reader>> GetBySite(long siteId);
        Task<List<Reader>> GetChangedBySite(long siteId, DateTimeOffset lastChecked);
        Task<Reader> GetByPhysicalID(string physicalId);
        Task<List<Reader>> GetGateways();
        Task<List<Reader>> GetPassiveReaders();
        Task<List<Reader>> GetGatewaysByService(string serviceName);
        Task<List<Reader>> GetServerReaders();
        /// <summary>
        /// Returns a bool, and takes the up flag and a service name along with the reader ID.
        /// </summary>
        Task<bool> UpdateConnectionStatus(long readerId, bool up, string serviceName);
        Task ReaderDisconnected(long readerId);
        /// <summary>
        /// AddBatchTagObservations and AddTagObservations take the same TagObservation array type.
        /// </summary>
        Task AddBatchTagObservations(TagObservation[] tagObservations);
        Task AddTagObservations(TagObservation[] tagObservations);
        Task AddTagMovements(TagMovement[] tagMovements);
        Task AddAlarmIndications(AlarmIndication[] entities);
        Task AddSensorReadings(SensorReading[] entities);
        Task AddSensorStatistics(SensorStat[] entities);
        Task AddSecurityIndications(SecurityIndication[] entities);
        /// <summary>
        /// Single-entity form of AddSecurityIndications above.
        /// </summary>
        Task AddSecurityIndication(SecurityIndication entity);
        Task<List<Reader>> GetUnRegistered(string readerModel);
    }
}
