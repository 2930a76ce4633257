/*
 * Antenna client on the shared base client that adds a delete and a lookup scoped to one reader.
 * Both build a "Reader/{id}" sub-route under the plural "Antennas" root and differ only in the
 * HTTP helper they call.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using PubSub;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class AntennaClient : BaseClient<Antenna>, IAntennaRepository
    {
        public AntennaClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "Antenna";

        protected override string ServicesName => "Antennas";

        public async Task DeleteByReader(long readerId)
        {
            await this.DoDelete(ServicesName, "Reader/" + readerId);
        }

        /// <summary>
        /// The reader ID is concatenated into the path, so reader 12 gives the sub-route
        /// "Reader/12".
        /// </summary>
        public async Task<List<Antenna>> GetByReader(long readerId)
        {
            return await this.DoGet<List<Antenna>>(ServicesName, "Reader/" + readerId);
        }
    }
}
