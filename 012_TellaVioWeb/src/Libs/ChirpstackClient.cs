using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TellaVio.Web.Libs
{
    /// <summary>
    /// Calls the REST API of the LoRaWAN network server (ChirpStack v3) that ValleVik GPS tags and
    /// gateways are registered with: it signs in with the server's user and password and sends its
    /// token with every call. A refused call throws with the server's error text.
    /// </summary>
    public class ChirpstackClient
    {
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly ILogger<ChirpstackClient> logger;
        private ServiceOptions options;
        private string jwt;

        public ChirpstackClient(ILogger<ChirpstackClient> logger)
        {
            this.logger = logger;
        }

        public class ServiceOptions
        {
            public string BaseUrl { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
        }

        public class Organization
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        public class Gateway
        {
            public string id { get; set; }
            public string name { get; set; }
            public DateTimeOffset? lastSeenAt { get; set; }
        }

        public class Device
        {
            public string applicationID { get; set; }
            public string description { get; set; }
            public string devEUI { get; set; }
            public string deviceProfileID { get; set; }
            public string name { get; set; }
        }

        /// <summary>New options take effect with a new sign-in on the next call.</summary>
        public void SetServiceOptions(ServiceOptions serviceOptions)
        {
            if (options == null || options.BaseUrl != serviceOptions.BaseUrl || options.Username != serviceOptions.Username || options.Password != serviceOptions.Password)
            {
                jwt = null;
            }
            options = serviceOptions;
        }

        /// <summary>The first organization the user sees, else null.</summary>
        public async Task<Organization> GetOrganization()
        {
            var result = await Send(HttpMethod.Get, "api/organizations?limit=10", null);
            return result["result"]?.ToObject<List<Organization>>()?.FirstOrDefault();
        }

        public async Task<List<Gateway>> GetGateways(string organizationID)
        {
            var result = await Send(HttpMethod.Get, $"api/gateways?limit=1000&organizationID={Uri.EscapeDataString(organizationID ?? "")}", null);
            return result["result"]?.ToObject<List<Gateway>>() ?? new List<Gateway>();
        }

        /// <summary>The id of the first item of a list call (applications, device-profiles, network-servers), else null.</summary>
        public async Task<string> GetFirstID(string list, string organizationID)
        {
            var query = organizationID == null ? "" : "&organizationID=" + Uri.EscapeDataString(organizationID);
            var result = await Send(HttpMethod.Get, $"api/{list}?limit=10{query}", null);
            return (string)result["result"]?.FirstOrDefault()?["id"];
        }

        /// <summary>Creates the device and sets its LoRaWAN 1.0 application key.</summary>
        public async Task RegisterDevice(Device device, string appKey)
        {
            await Send(HttpMethod.Post, "api/devices", new { device });
            await Send(HttpMethod.Post, $"api/devices/{device.devEUI}/keys", new { deviceKeys = new { nwkKey = appKey, appKey } });
        }

        public async Task RegisterGateway(string name, string gatewayID, string organizationID)
        {
            var networkServerID = await GetFirstID("network-servers", null);
            var gateway = new { id = gatewayID, name, description = name, organizationID, networkServerID, location = new { } };
            await Send(HttpMethod.Post, "api/gateways", new { gateway });
        }

        private async Task<JObject> Send(HttpMethod method, string path, object body, bool retry = true)
        {
            if (options == null || string.IsNullOrWhiteSpace(options.BaseUrl))
            {
                throw new InvalidOperationException("The LoRaWAN server is not set.");
            }
            if (jwt == null)
            {
                var login = await Call(HttpMethod.Post, "api/internal/login", new { email = options.Username, password = options.Password }, null);
                jwt = (string)login["jwt"];
            }
            try
            {
                return await Call(method, path, body, jwt);
            }
            catch (UnauthorizedAccessException) when (retry)
            {
                jwt = null;
                return await Send(method, path, body, false);
            }
        }

        private async Task<JObject> Call(HttpMethod method, string path, object body, string token)
        {
            using var request = new HttpRequestMessage(method, options.BaseUrl.TrimEnd('/') + "/" + path);
            if (token != null)
            {
                request.Headers.Add("Grpc-Metadata-Authorization", "Bearer " + token);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            using var response = await httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException(content);
            }
            if (!response.IsSuccessStatusCode)
            {
                string error = null;
                try { error = (string)JObject.Parse(content)["error"]; } catch (JsonException) { }
                logger.LogError("LoRaWAN server {0} {1}: {2} {3}", method, path, (int)response.StatusCode, content);
                throw new HttpRequestException(error ?? $"{(int)response.StatusCode} {content}");
            }
            return string.IsNullOrWhiteSpace(content) ? new JObject() : JObject.Parse(content);
        }
    }
}
