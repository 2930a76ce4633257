/*
 * Data holder for one Wi-Fi network entry: Name, IsOpen flag and Rssi.
 */
namespace GatewayConfigShared.Entities
{
    public class WifiNetwork
    {
        public string Name { get; set; }
        public bool IsOpen { get; set; }
        public int Rssi { get; set; }
    }
}
