/*
 * Adds reader and gateway calls to the generic table calls. Readers are found by login, gateway
 * serial, physical ID, name or ValleVik GPS gateway ID. They are listed by kind, by service or by
 * site, and listed again by service or site with a lastChecked time. UpdateConnectionStatus takes
 * the up state with a service name.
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
    /// The calls of ReaderRepository, declared from its public methods.
    /// </summary>
    public interface IReaderRepository : IRepository<Reader>
    {
        Task<List<Reader>> GetAllByService(long companyId, string serviceName);
        Task<Reader> GetByUsernamePassword(string username, string password);
        /// <summary>
        /// This call takes the same arguments as GetAllByService, plus a lastChecked time.
        /// </summary>
        Task<List<Reader>> GetAllByServiceModified(long companyId, string serviceName, DateTimeOffset lastChecked);
        Task<Reader> GetByGatewaySerial(string serialNumber);
        Task<Reader> GetByPhysicalID(long companyId, string physicalId);
        Task<Reader> GetByName(long companyId, string name);
        Task<List<Reader>> GetGateways(long? companyId);
        Task<List<Reader>> GetPassiveReaders(long? companyId);
        Task<List<Reader>> GetGatewaysByService(long companyId, string serviceName);
        Task<List<Reader>> GetServerReaders(long? companyId);
        Task<int> UpdateConnectionStatus(long readerId, bool up, string serviceName);
        /// <summary>
        /// The overload takes either a physical ID with a reader model, or a reader ID.
        /// </summary>
        Task DirectGatewayUpdate(long companyId, string physicalID, string readerModel);
        Task DirectGatewayUpdate(long companyId, long readerId);
        Task AddOrUpdateGatewayV2(long companyId, string physicalId, string username, string password);
        Task InsertBleGateway(long companyId, string physicalID, bool createdByAms);
        Task<List<Reader>> GetBySite(long mapSiteId);
        Task<List<Reader>> GetChangedBySite(long mapSiteId, DateTimeOffset lastChecked);
        Task<List<Reader>> GetUnRegistered(string readerModel);
        Task<Reader> GetByValleVikGPSGatewayID(long? companyId, string valleVikGPSGatewayID);
        /// <summary>
        /// This call names its company parameter company, as getRenumberableFixedTags does in the
        /// fixed ValleVik calls.
        /// </summary>
        Task<List<Reader>> getRenumberableReaders(long company, long mapSiteID, int oldNumber);
    }
}
