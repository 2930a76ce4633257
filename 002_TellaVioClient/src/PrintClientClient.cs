/*
 * Client for print-client records, built on EntityClient rather than BaseClient, giving list,
 * insert, update and delete. Each call is sent to the plural ServicesName with an empty route
 * segment.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class PrintClientClient : EntityClient<PrintClient>, IPrintClientRepository
    {
        public PrintClientClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        /// <summary>
        /// These are declared as ordinary protected properties, not overrides, so base-class code
        /// cannot reach them and they serve only the calls in this class.
        /// </summary>
        protected string ServiceName => "PrintClient";
        protected string ServicesName => "PrintClients";

        public async Task<List<PrintClient>> GetAll()
        {
            return await DoGet<List<PrintClient>>(ServicesName, "", new QueryParam[] { });
        }

        /// <summary>
        /// Posts the whole entity as the body and returns the long the service answers with.
        /// </summary>
        public async Task<long> Insert(PrintClient printClient)
        {
            return await DoPost<long>(ServicesName, "", printClient, new QueryParam[] { });
        }

        public async Task Update(PrintClient printClient)
        {
            await DoPut(ServicesName, "", printClient, new QueryParam[] { });
        }

        /// <summary>
        /// Sends the id as a query parameter with a null body, unlike Insert and Update, which send
        /// the entity itself as the body.
        /// </summary>
        public async Task Delete(long id)
        {
            var queryParams = new[]
            {
                new QueryParam("id", id),
            };

            await DoDelete(ServicesName, "", null, queryParams);
        }
    }
}
