/*
 * Plain data holder for one gateway entry: its Name and Rssi reading.
 */
namespace GatewayConfigShared.Entities
{
    public class AdvertizedGateway
    {
        public string Name { get; set; }
        public int Rssi { get; set; }
    }
}
