/*
 * Carries only the id of an MQTT client that was deleted.
 */
namespace TellaVio.Web.Libs.Messages;

public class MqttClientDeletedMessage
{
    public MqttClientDeletedMessage(long mqttClientID)
    {
        MqttClientID = mqttClientID;
    }

    public long MqttClientID { get; }
}
