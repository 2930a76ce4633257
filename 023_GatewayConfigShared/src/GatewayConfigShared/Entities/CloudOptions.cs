/*
 * Two public flags recording whether the HTTP and MQTT cloud modes are enabled.
 */
namespace GatewayConfigShared.Entities
{
    public class CloudOptions
    {
        public bool httpEnabled;
        public bool mqttEnabled;
    }

}
