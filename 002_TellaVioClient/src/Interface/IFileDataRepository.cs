/*
 * A standalone contract for file records held as strings under long IDs: Insert returns the new
 * ID, and GetMostRecent returns a nullable long.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Stored files such as images (FileDataClient).
    /// </summary>
    public interface IFileDataRepository
    {
        Task Delete(long id);
        Task<string> Get(long id);
        Task<string> GetImageSize(long id);
        Task<long?> GetMostRecent();
        Task<long> Insert(string data);
        Task Update(long id, string data);
        Task RemoveUnassociated();
    }
}
