/*
 * Holds the Ethernet and WiFi MAC address strings in two fields.
 */
namespace GatewayConfigShared.Entities
{
    public class MacAddresses
    {
        public string EthernetMac;
        public string WiFiMac;
    }

}
