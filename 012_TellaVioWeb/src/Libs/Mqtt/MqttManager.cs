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
    private IMqttServer mqttServer;

    public MqttManager()
    {
    }

    public void Dispose()
    {
    }

    public async Task Start()
    {
        var options = new MqttServerOptionsBuilder()
            .WithConnectionBacklog(100)
            .WithDefaultEndpointPort(1884)
            ;

        var factory = new MqttFactory();
        mqttServer = factory.CreateMqttServer();

        await mqttServer.StartAsync(options.Build());
    }

    public async Task Stop()
    {
    }
}
