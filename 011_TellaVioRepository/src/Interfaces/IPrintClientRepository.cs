/*
 * Declares print client calls apart from IRepository, with their own signatures. Reads take a
 * nullable company ID or none at all, and Insert returns a long. Clients are found by ID, by
 * username, or by username and password, and UpdateLastSeen takes a machine name with the ID.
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
    /// The calls of PrintClientRepository, declared from its public methods.
    /// </summary>
    public interface IPrintClientRepository
    {
        Task<List<PrintClient>> GetAll(long? companyID);
        Task<List<PrintClient>> GetAllExtended(long? companyID);
        Task<long> Insert(PrintClient printClient);
        Task Delete(long id);
        Task<PrintClient> GetByUsernamePassword(string username, string password);
        Task<PrintClient> Get(long ID);
        Task UpdateLastSeen(long ID, string machineName);
        Task Update(PrintClient printClient);
        Task<PrintClient> GetByUsername(string username);
    }
}
