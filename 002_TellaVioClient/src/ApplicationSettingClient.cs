/*
 * Wraps application-wide settings and licensing calls. Most methods go through the base client's
 * helpers on the singular "ApplicationSetting" root and send scalars as query parameters with a
 * null body. The two authentication lookups work differently. Each builds its own short-lived
 * HttpClient from a caller-supplied base address and calls a fixed relative path. They therefore
 * use neither the service options nor the token held by the base client.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using Newtonsoft.Json;
using PubSub;

namespace TellaVio.Client
{
    public class ApplicationSettingClient : BaseClient<ApplicationSetting>, IApplicationSettingRepository
    {
        public ApplicationSettingClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "ApplicationSetting";
        protected override string ServicesName => "ApplicationSettings";

        /// <summary>
        /// This overload targets "AdvanceAssetSerialTo" with a serialNumber query parameter. The
        /// parameterless overload below targets "AdvanceAssetSerial" and sends nothing extra.
        /// </summary>
        public async Task AdvanceAssetNameSerial(int newSerial)
        {
            await DoPost(ServiceName, "AdvanceAssetSerialTo", null, new QueryParam("serialNumber", newSerial));
        }

        public async Task AdvanceAssetNameSerial()
        {
            await DoPost(ServiceName, "AdvanceAssetSerial");
        }

        public async Task<string> GetAuthenticationServer(string baseAddress)
        {
            // The client is disposed when the block ends, and the response body is handed back as
            // raw text without any parsing.
            using (var tempClient = new System.Net.Http.HttpClient { BaseAddress = new Uri(baseAddress) })
            {
                var response = await tempClient.GetAsync("api/applicationsetting/authenticationserver");
                return await response.Content.ReadAsStringAsync();
            }
        }
        public async Task<AuthenticationData> GetAuthenticationData(string baseAddress)
        {
            using (var tempClient = new System.Net.Http.HttpClient { BaseAddress = new Uri(baseAddress) })
            {
                var response = await tempClient.GetAsync("api/applicationsetting/authenticationdata");
                var info = await response.Content.ReadAsStringAsync();
                // An empty or whitespace-only body returns null instead of reaching the JSON
                // deserializer.
                if (!string.IsNullOrWhiteSpace(info))
                {
                    return JsonConvert.DeserializeObject<AuthenticationData>(info);
                }
                return null;
            }
        }

        public async Task<string> GetAppVersion()
        {
            return await DoGet(ServiceName, "AppVersion");
        }

        public async Task<bool> GetEvaluation()
        {
            return await DoGet<bool>(ServiceName, "Evaluation");
        }

        public async Task<int> GetLicenseReaders()
        {
            return await DoGet<int>(ServiceName, "LicenseReaders");
        }

        public async Task<int> GetLicenseSeats()
        {
            return await DoGet<int>(ServiceName, "LicenseSeats");
        }

        public async Task<string> GetLicenseSummary()
        {
            return await DoGet(ServiceName, "LicenseSummary");
        }

        /// <summary>
        /// The license key travels as the licenseKey query parameter, and the PUT body is null.
        /// </summary>
        public async Task UpdateLicense(string newLicense)
        {
            await DoPut(ServiceName, "License", null, new QueryParam("licenseKey", newLicense));
        }

        /// <summary>
        /// The mode string goes out as the mode query parameter on the "PositionReportingMode"
        /// sub-route, with a null body.
        /// </summary>
        public async Task UpdateValleVikPositionReportingMode(string mode)
        {
            await DoPut(ServiceName, "PositionReportingMode", null, new QueryParam("mode", mode));
        }
    }
}
