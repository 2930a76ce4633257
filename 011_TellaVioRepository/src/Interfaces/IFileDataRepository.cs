/*
 * Stores file data as strings, without the generic IRepository calls. Insert returns a long, and
 * Get, Update and Delete address an entry by company and long id. GetImageSize and GetImageType
 * take the id alone, without a company.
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
    /// The calls of FileDataRepository, declared from its public methods.
    /// </summary>
    public interface IFileDataRepository
    {
        Task Delete(long companyID, long id);
        Task<string> Get(long? companyID, long id);
        Task<string> GetImageSize(long id);
        Task<string> GetImageType(long id);
        Task<long> Insert(long companyID, string data);
        Task Update(long companyID, long id, string data);
        Task<long?> GetMostRecent(long? companyID);
        Task RemoveUnassociated();
    }
}
