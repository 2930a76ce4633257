/*
 * A standalone contract for print clients: a full list, an insert returning the new long ID, an
 * update and a single-ID delete, none taking a madeBy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Print clients (PrintClientClient).
    /// </summary>
    public interface IPrintClientRepository
    {
        Task<List<PrintClient>> GetAll();
        Task<long> Insert(PrintClient printClient);
        Task Update(PrintClient printClient);
        Task Delete(long id);
    }
}
