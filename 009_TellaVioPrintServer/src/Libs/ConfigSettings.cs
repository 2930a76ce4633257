/*
 * Holds the settings bound from the ConfigSettings configuration section: MQTT broker and port,
 * print client credentials, certificate handling flags and database options.
 */
using TellaVio.Repository;

namespace TellaVio.PrintServer.Libs
{
    public class ConfigSettings
    {
        public string MqttServer { get; set; }
        public int MqttServerPort { get; set; } = 8883;
        public string PrintClientUsername { get; set; }
        public string PrintClientPassword { get; set; }
        public bool AllowUntrustedCertificates = true;
        public bool IgnoreCertChains { get; set; }
        public DbOptions DbOptions { get; set; }
    }
}
