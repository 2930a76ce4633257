/*
 * Adds to the shared PrintJob record calls RFID generation, a query for new jobs by name and last
 * ID, and single or list printing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Print jobs (PrintJobClient).
    /// </summary>
    public interface IPrintJobRepository : IRepository<PrintJob>
    {
        Task<string> GenerateRfid();
        Task<List<PrintJob>> GetNew(string amsName, long lastId);
        Task<string> Print(PrintJob printJob);
        Task Prints(List<PrintJob> printJobs);
    }
}
