// Stand-in for a ValleVik BLE gateway (a device): a Wi-Fi network within the gateway's reach.
using Melsarel;

namespace BleGatewayStandIn
{
    public class AccessPoint
    {
        public string Ssid { get; set; }
        /// <summary>Null for an open network.</summary>
        public string Passphrase { get; set; }
        public int Rssi { get; set; } = -50;
        public WifiAuthMode Auth { get; set; } = WifiAuthMode.Wpa2Psk;
        /// <summary>The address this network's DHCP server leases to the gateway.</summary>
        public string Lease { get; set; }
    }
}
