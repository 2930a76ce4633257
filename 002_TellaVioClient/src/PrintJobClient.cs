/*
 * Client for print jobs: generating an RFID value, polling for new jobs and submitting one or many
 * jobs for printing. Single-job calls use ServiceName and list calls use ServicesName. Both print
 * calls share the Print route segment, so only the singular or plural service name tells them
 * apart.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class PrintJobClient : BaseClient<PrintJob>, IPrintJobRepository
    {
        public PrintJobClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "PrintJob";
        protected override string ServicesName => "PrintJobs";

        public async Task<string> GenerateRfid()
        {
            // Uses the non-generic DoGet, and its result is the string returned.
            return await DoGet(ServiceName, "Rfid", new QueryParam[] { });
        }

        /// <summary>
        /// Sends amsName and lastId as query parameters to the New route and returns the jobs the
        /// service lists.
        /// </summary>
        public async Task<List<PrintJob>> GetNew(string amsName, long lastId)
        {
            var queryParams = new[]
            {
                new QueryParam("amsName", amsName),
                new QueryParam("lastId", lastId),
            };

            return await DoGet<List<PrintJob>>(ServicesName, "New", queryParams);
        }

        /// <summary>
        /// The printJob goes in the POST body, as the list does in Prints.
        /// </summary>
        public async Task<string> Print(PrintJob printJob)
        {
            return await DoPost(ServiceName, "Print", printJob, new QueryParam[] { });
        }

        /// <summary>
        /// Unlike Print, this discards the value the POST yields.
        /// </summary>
        public async Task Prints(List<PrintJob> printJobs)
        {
            await DoPost(ServicesName, "Print", printJobs, new QueryParam[] { });
        }
    }
}
