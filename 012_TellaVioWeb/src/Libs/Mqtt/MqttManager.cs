/*
 * Hosts an embedded MQTT broker. Start builds a server on the default endpoint at port 1884 with a
 * connection backlog of 100, then hands it to MqttGatewayHandler before starting it.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Messages;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json;

namespace TellaVio.Web.Libs.Mqtt;

public class MqttManager : IDisposable
{
    private MqttServer mqttServer;
    private readonly MqttGatewayHandler mqttGatewayHandler;

    public MqttManager(MqttGatewayHandler mqttGatewayHandler)
    {
        this.mqttGatewayHandler = mqttGatewayHandler;
    }

    public void Dispose()
    {
    }

    public async Task Start()
    {
        var options = new MqttServerOptionsBuilder()
            .WithDefaultEndpoint()
            .WithConnectionBacklog(100)
            .WithDefaultEndpointPort(1884)
            ;

        var factory = new MqttServerFactory();
        mqttServer = factory.CreateMqttServer(options.Build());
        // Attaching before StartAsync puts the handler in place before any client can connect.
        mqttGatewayHandler.Attach(mqttServer);

        await mqttServer.StartAsync();
    }

    public async Task Stop()
    {
    }
}
