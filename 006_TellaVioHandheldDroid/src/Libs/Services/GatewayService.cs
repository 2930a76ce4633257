/*
 * Implements IGatewayService with one working call. TestConnection sends a GET to the gateway
 * address through a shared HttpClient and turns every outcome into a bool, never an exception.
 * Every other member throws a NotSupportedException built by Unknown as soon as it is called, not
 * when its task is awaited, so callers need the call itself inside their try.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Services;

namespace TellaVio.Handheld.Droid.Libs.Services
{
    /// <summary>
    /// Talks to a gateway's web server at gatewayAddress. The gateway's HTTP commands (find tag,
    /// Wi-Fi, naming, GPS discovery, reset …) are not described anywhere in this tree, so only the
    /// reachability check is made; the others say so.
    /// </summary>
    public class GatewayService : IGatewayService
    {
        /// <summary>
        /// One client serves every instance and request; the 10-second timeout ends a call to a
        /// gateway that does not answer.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>True when the gateway's web server answers a signed-in request with success.</summary>
        public async Task<bool> TestConnection(string gatewayAddress, string gatewayUsername, string gatewayPassword)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Url(gatewayAddress));
            // Basic auth is added only when a username is given, e.g. "admin" and "pw" encode
            // "admin:pw". A null password adds just "admin:", and an empty username sends no
            // header.
            if (!string.IsNullOrEmpty(gatewayUsername))
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(gatewayUsername + ":" + gatewayPassword)));
            try
            {
                // Any status from 200 to 299 counts as reachable; 401 or 500 gives false.
                using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                    return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                // Timeouts, refused connections, bad addresses and DNS failures all land here and
                // report false.
                return false;
            }
        }

        /// <summary>
        /// The check is only for "://" anywhere in the text, so a string holding it is used
        /// unchanged.
        /// </summary>
        static string Url(string gatewayAddress) => gatewayAddress.Contains("://") ? gatewayAddress : "http://" + gatewayAddress;

        /// <summary>
        /// Builds, without throwing, the exception every unsupported member throws; the command
        /// text names it in the message.
        /// </summary>
        static Exception Unknown(string command) => new NotSupportedException($"The gateway's {command} command is not known here");

        public Task FindTag(string gatewayAddress, string gatewayUsername, string gatewayPassword, string commandId, string tagId) => throw Unknown("find tag");
        public Task<TagCommand> GetCommandStatus(string gatewayAddress, string gatewayUsername, string gatewayPassword, string commandId) => throw Unknown("command status");
        public Task<List<Wifi>> GetWifis(string gatewayAddress) => throw Unknown("Wi-Fi list");
        public Task SetGpsDiscoveryMode(string gatewayAddress, string mode) => throw Unknown("GPS discovery mode");
        public Task<string> GetModelNumber(string gatewayAddress) => throw Unknown("model number");
        public Task<string> GetGpsDiscoveryMode(string gatewayAddress) => throw Unknown("GPS discovery mode");
        public Task TestWifi(string gatewayAddress, string name, string password = "", string staticIp = null, string staticSubnet = null, string staticGateway = null, string staticPreferredDns = null, string alternativeDns = null) => throw Unknown("Wi-Fi test");
        public Task SetDeviceName(string gatewayAddress, string name) => throw Unknown("device name");
        public Task SetCloudCredentials(string gatewayAddress, string username, string password) => throw Unknown("cloud credentials");
        public Task<string> GetDeviceName(string gatewayAddress) => throw Unknown("device name");
        public Task<string> GetDeviceID(string gatewayAddress) => throw Unknown("device id");
        public Task SetSecurityMode(string gatewayAddress, bool on) => throw Unknown("security mode");
        public Task SetWifiNetwork(string gatewayAddress, string name, string password = "", string staticIp = null, string staticSubnet = null, string staticGateway = null, string staticPreferredDns = null, string alternativeDns = null) => throw Unknown("Wi-Fi network");
        public Task SetWiredNetwork(string gatewayAddress, string staticIp = null, string staticSubnet = null, string staticGateway = null, string staticPreferredDns = null, string alternativeDns = null) => throw Unknown("wired network");
        public Task<string> GetConnWifi(string gatewayAddress) => throw Unknown("connected Wi-Fi");
        public Task ResetDevice(string gatewayAddress) => throw Unknown("reset");
    }
}
