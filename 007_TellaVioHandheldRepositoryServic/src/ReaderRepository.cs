/*
 * Reads reader records from the local SQLite store. Each query method takes Repository.Mutex, runs
 * a parameterized SQL select on a connection obtained by name, and returns either all matching
 * rows or the first one. Gateways are picked out by comparing readermodel against two fixed model
 * strings. The table, column and ordering overrides give the base class the metadata for its
 * generic operations.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.HandheldRepository.Services
{
    public class ReaderRepository : RepositoryBase<Reader>, IReaderRepository
    {
        public ReaderRepository(ISQLite connection, ISqlFormatter sqlFormatter): base(connection, sqlFormatter)
        {
        }

        public async Task DirectGatewayUpdate(string physicalID, string readerModel)
        {
        }

        public async Task InsertBleGateway(string physicalID, bool createdByAms)
        {
        }

        /// <summary>
        /// Text columns handed to the base class for searching.
        /// </summary>
        public override string[] SearchColumns => new[] { "name", "readermodel", "physicalid" };

        public override string TableName => "reader";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        /// <summary>
        /// Lower-case column names for the reader entity; besides identity, network and location
        /// fields, they include one id column per alerting action.
        /// </summary>
        public override string[] Columns => new[] { "name", "readermodel", "radsmodeenabled", "ipaddress", "port", "username", "password", "devicesettings", "connectionstatus", "usewithservice", "vtagx", "vtagy", "vtagz", "vtaggpsgatewayid", "locationid", "assetmovedalertingactionid", "securityindicationalertingactionid", "lowbatteryalertingactionid", "sensorthresholdalertingactionid", "innerdirectionalertingactionid", "outerdirectionalertingactionid", "readerdisconnectedalertingactionid", "mapsiteid", "deviceregistered", "lastmodifiedby", "physicalid", "lastseen", "lastmodified" };

        /// <summary>
        /// Returns every reader whose servicename equals serviceName. A null serviceName binds
        /// NULL, and in SQL servicename=NULL matches no rows.
        /// </summary>
        public async Task<List<Reader>> GetAllByService(string serviceName)
        {
            try
            {
                // Held for the whole query, so the read is serialized with the other methods here
                // that lock Repository.Mutex.
                using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
                {
                    return await iSqlLite.GetConnection("GetAllByService").QueryAsync<Reader>("select * from reader WHERE servicename=?", serviceName).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<Reader> GetByName(string name)
        {
            try
            {
                using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
                {
                    // When several readers share a name, FirstOrDefault takes whichever row SQLite
                    // returns first, since the query has no ORDER BY; no match yields null.
                    return (await iSqlLite.GetConnection("GetByName").QueryAsync<Reader>("select * from reader WHERE name=?", name).ConfigureAwait(false)).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<Reader> GetByPhysicalID(string physicalId)
        {
            try
            {
                using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
                {
                    // SQLite treats column names case-insensitively, so physicalId here refers to
                    // the physicalid column listed in Columns.
                    return (await iSqlLite.GetConnection("GetByPhysicalID").QueryAsync<Reader>("select * from reader WHERE physicalId=?", physicalId).ConfigureAwait(false)).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<List<Reader>> GetGateways()
        {
            try
            {
                using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
                {
                    // Only an exact match on one of the two model strings counts as a gateway;
                    // SQLite's default text comparison is case-sensitive, so a model with
                    // different case is left out.
                    return await iSqlLite.GetConnection("GetGateways").QueryAsync<Reader>("select * from reader WHERE readermodel='InfinID VG100-1' or readermodel='InfinID VGGPS100-1'").ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<List<Reader>> GetGatewaysByService(string serviceName)
        {
            try
            {
                using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
                {
                    // The parentheses keep the model test and the service test separate; without
                    // them AND would bind tighter than OR. A gateway whose usewithservice is null
                    // is returned for every service: serviceName "A" matches rows with
                    // usewithservice "A" or null.
                    return await iSqlLite.GetConnection("GetGatewaysByService").QueryAsync<Reader>("select * from reader WHERE (readermodel='InfinID VG100-1' or readermodel='InfinID VGGPS100-1') AND (usewithservice=? OR usewithservice is null)", serviceName).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<List<Reader>> GetServerReaders()
        {
            return new List<Reader>();
        }

        public async Task UpdateConnectionStatus(long readerId, bool up, string serviceName)
        {
        }

        public Task<List<Reader>> GetBySite(long siteId)
        {
            throw new NotImplementedException();
        }

        public Task<List<Reader>> GetChangedBySite(long siteId, DateTimeOffset lastChecked)
        {
            throw new NotImplementedException();
        }

        public Task<List<Reader>> GetUnRegistered(string readerModel)
        {
            throw new NotImplementedException();
        }

        public Task<Reader> GetByValleVikGPSGatewayID(string name)
        {
            throw new NotImplementedException();
        }

        public Task AddTagObservations(TagObservation[] tagObservations)
        {
            throw new NotImplementedException();
        }

        public Task AddTagMovements(TagMovement[] tagMovements)
        {
            throw new NotImplementedException();
        }

        public Task AddAlarmIndications(AlarmIndication[] entities)
        {
            throw new NotImplementedException();
        }

        public Task AddSensorReadings(SensorReading[] entities)
        {
            throw new NotImplementedException();
        }

        public Task AddSecurityIndications(SecurityIndication[] entities)
        {
            throw new NotImplementedException();
        }

        public Task AddSecurityIndication(SecurityIndication entity)
        {
            throw new NotImplementedException();
        }

        Task<bool> IReaderRepository.UpdateConnectionStatus(long readerId, bool up, string serviceName)
        {
            throw new NotImplementedException();
        }

        public Task ReaderDisconnected(long readerId)
        {
            throw new NotImplementedException();
        }

        public Task AddBatchTagObservations(TagObservation[] tagObservations)
        {
            throw new NotImplementedException();
        }

        public Task AddSensorStatistics(SensorStat[] entities)
        {
            throw new NotImplementedException();
        }

        public Task<List<Reader>> GetAllByServiceModified(string serviceName, DateTimeOffset lastCheck)
        {
            throw new NotImplementedException();
        }

        public Task<List<Reader>> GetPassiveReaders()
        {
            throw new NotImplementedException();
        }
    }
}
