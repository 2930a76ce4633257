/*
 * Adds print job calls to the generic table calls. Print and Prints take one job or a list and
 * return long values. GetNew takes a lastId, with either a company and AMS name or a computer
 * name. UpdateStatus takes a completed flag and a message.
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
    /// The calls of PrintJobRepository, declared from its public methods.
    /// </summary>
    public interface IPrintJobRepository : IRepository<PrintJob>
    {
        Task UpdateStatus(long printJobId, bool completed, string message);
        Task<long> Print(long companyId, PrintJob printJob);
        Task<List<long>> Prints(long companyId, List<PrintJob> printJobs);
        Task<List<PrintJob>> GetNew(long companyId, string amsName, long lastId);
        Task<List<PrintJob>> GetNew(string computerName, long lastId);
        Task<string> GenerateRfid(long companyId);
    }
}
