/*
 * Plain field bag for Ethernet addressing: a DHCP flag, then address, mask, gateway and two DNS
 * strings.
 */
namespace GatewayConfigShared.Entities
{
    public class EthernetConfiguration
    {
        public bool dhcpEnabled;
        public string ipAddress;
        public string mask;
        public string ipGateway;
        public string primaryDns;
        public string secondaryDns;
    }
}
