namespace TellaVio.Entities
{
    /// <summary>
    /// Broker credentials of an MQTT subscriber and the message kinds it may read.
    /// </summary>
    public class MqttClient : TenantBusEntity
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool AccessTagObservations { get; set; }
        public bool AccessGatewayMessages { get; set; }
        public bool AccessTagMovements { get; set; }
        public bool AccessEvents { get; set; }
        public bool AccessAlarms { get; set; }
        public bool AccessValleVikSensors { get; set; }
    }
}
