/*
 * Declares async operations on a gateway device reached by an address string. It can read the
 * model, name, ID, connected Wi-Fi and GPS discovery mode. It can configure Wi-Fi or wired
 * networking with optional static IP settings, plus the device name, cloud credentials and
 * security mode, and it can reset the device. Tag finding, command status lookup and connection
 * tests also take a username and password.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.Services
{
    public interface IGatewayService
    {
        Task FindTag(string gatewayAddress, string gatewayUsername, string gatewayPassword, string commandId, string tagId);

        Task<TagCommand> GetCommandStatus(string gatewayAddress, string gatewayUsername, string gatewayPassword, string commandId);

        Task<List<Wifi>> GetWifis(string gatewayAddress);

        Task SetGpsDiscoveryMode(string gatewayAddress, string mode);
        Task<string> GetModelNumber(string gatewayAddress);
        Task<string> GetGpsDiscoveryMode(string gatewayAddress);
        /// <summary>
        /// Parameters after name are optional: password defaults to an empty string and each static
        /// address setting to null.
        /// </summary>
        Task TestWifi(string gatewayAddress, string name, string password = "", string staticIp = null, string staticSubnet = null, string staticGateway = null, string staticPreferredDns = null, string alternativeDns = null);

        Task SetDeviceName(string gatewayAddress, string name);

        Task SetCloudCredentials(string gatewayAddress, string username, string password);

        Task<string> GetDeviceName(string gatewayAddress);

        Task<string> GetDeviceID(string gatewayAddress);

        Task SetSecurityMode(string gatewayAddress, bool on);

        Task SetWifiNetwork(string gatewayAddress, string name, string password = "", string staticIp = null, string staticSubnet = null, string staticGateway = null, string staticPreferredDns = null, string alternativeDns = null);

        Task SetWiredNetwork(string gatewayAddress, string staticIp = null, string staticSubnet = null, string staticGateway = null, string staticPreferredDns = null, string alternativeDns = null);

        Task<string> GetConnWifi(string gatewayAddress);

        Task ResetDevice(string gatewayAddress);

        Task<bool> TestConnection(string gatewayAddress, string gatewayUsername, string gatewayPassword);
    }
}
