/*
 * Adds scanner calls keyed by device ID to the generic table calls. Register takes a company name
 * rather than an ID and returns a bool. Activate and DeActivate take only a device ID, and GetAll
 * here takes no company.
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
    /// The calls of ScannerRepository, declared from its public methods.
    /// </summary>
    public interface IScannerRepository : IRepository<Scanner>
    {
        Task<bool> Register(string companyName, string deviceId);
        Task<Scanner> GetByDeviceID(string deviceId);
        Task<List<Scanner>> GetAll();
        Task DeActivate(string deviceId);
        Task Activate(string deviceId);
    }
}
