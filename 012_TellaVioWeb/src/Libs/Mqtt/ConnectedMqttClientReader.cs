/*
 * Immutable pairing of an MQTT client ID string with a Reader entity; both values are set once in
 * the constructor and exposed only through getters.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Serilog;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace TellaVio.Web.Libs.Mqtt
{
    public class ConnectedMqttClientReader
    {
        public ConnectedMqttClientReader(string clientId, Entities.Reader reader)
        {
            this.ClientId = clientId;
            this.Reader = reader;
        }

        public string ClientId { get; }

        public Entities.Reader Reader { get; }
    }

}
