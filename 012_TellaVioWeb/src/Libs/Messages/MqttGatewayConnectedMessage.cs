/*
 * Carries the ConnectedMqttClientReader describing a gateway connection, as the payload of an MQTT
 * connected message.
 */
using TellaVio.Web.Libs.Mqtt;

namespace TellaVio.Web.Libs.Messages;

public class MqttGatewayConnectedMessage
{
    public MqttGatewayConnectedMessage(ConnectedMqttClientReader connectedMqttClient)
    {
        ConnectedMqttClient = connectedMqttClient;
    }

    public ConnectedMqttClientReader ConnectedMqttClient { get; }
}
