/*
 * Adds to the shared Scanner record calls activation, lookup and registration by device ID string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Handheld scanners (ScannerClient).
    /// </summary>
    public interface IScannerRepository : IRepository<Scanner>
    {
        Task Activate(string deviceId);
        Task DeActivate(string deviceId);
        /// <summary>
        /// A call with no arguments picks this overload over the inherited GetAll, whose parameters
        /// are all optional.
        /// </summary>
        Task<List<Scanner>> GetAll();
        Task<Scanner> GetByDeviceID(string deviceId);
        Task<ScannerRegisterResults> Register(string deviceId);
    }
}
