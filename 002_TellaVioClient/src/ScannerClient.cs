/*
 * Client for scanners that handles registration, activation, deactivation and lookup by device id.
 * Each of these calls sends deviceId as its one query parameter, and the posts carry a null body.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class ScannerClient : BaseClient<Scanner>, IScannerRepository
    {
        public ScannerClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "Scanner";
        protected override string ServicesName => "Scanners";

        /// <summary>
        /// Calls DoPost&lt;bool&gt; but discards the bool the service answers with, so Activate
        /// itself returns no value.
        /// </summary>
        public async Task Activate(string deviceId)
        {
            var queryParams = new[]
            {
                new QueryParam("deviceId", deviceId),
            };
            await DoPost<bool>(ServiceName, "Activate", null, queryParams);
        }

        /// <summary>
        /// Has the same shape as Activate, on the DeActivate route.
        /// </summary>
        public async Task DeActivate(string deviceId)
        {
            var queryParams = new[]
            {
                new QueryParam("deviceId", deviceId),
            };

            await DoPost<bool>(ServiceName, "DeActivate", null, queryParams);
        }

        /// <summary>
        /// The route segment is GetAll under ServicesName, unlike PrintClientClient.GetAll, which
        /// sends an empty segment.
        /// </summary>
        public async Task<List<Scanner>> GetAll()
        {
            return await DoGet<List<Scanner>>(ServicesName, "GetAll", new QueryParam[] { });
        }

        public async Task<Scanner> GetByDeviceID(string deviceId)
        {
            var queryParams = new[]
            {
                new QueryParam("deviceId", deviceId),
            };

            return await DoGet<Scanner>(ServiceName, "DeviceID", queryParams);
        }

        /// <summary>
        /// Posts with no body and returns the service's answer as ScannerRegisterResults.
        /// </summary>
        public async Task<ScannerRegisterResults> Register(string deviceId)
        {
            var queryParams = new[]
            {
                new QueryParam("deviceId", deviceId),
            };

            return await DoPost<ScannerRegisterResults>(ServiceName, "Register", null, queryParams);
        }
    }
}
