/*
 * Relays print job groups between an MQTT broker and the shared DataCache. A 15-second connection
 * timer reconnects when the client is down, subscribes to the print topic for the configured
 * username and queues each received group in IncomingPrintJobGroups. A 2-second timer drains
 * OutgoingPrintJobGroups and publishes each group as JSON on the matching printrsp topic. Both
 * lists are read or changed here only inside the cache's message lock.
 */
using TellaVio.Entities.Libs.Printing;
using TellaVio.PrintServer.Libs.Extensions;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using Newtonsoft.Json;
using System;
using System.Security.Authentication;
using System.Text;
using System.Threading;

namespace TellaVio.PrintServer.Libs.Workers
{
    public class MqttClientWorker
    {
        private readonly DataCache dataCache;
        private readonly ILogger<MqttClientWorker> logger;
        private readonly ConfigSettings configSettings;

        //ref class that holds client
        MqttFactory factory;
        IMqttClient mqttClient;
        private Timer connectionTimer;
        /// <summary>
        /// Unlike connectionTimer, this timer is never paused during a call.
        /// </summary>
        private Timer messageTimer;
        public const int PROCESSTAGSTIMEMS = 2000;
        public const int CONNECTIONTIMEMS = 15000;

        public MqttClientWorker(DataCache dataCache, ILogger<MqttClientWorker> logger, ConfigSettings configSettings)
        {
            this.dataCache = dataCache;
            this.logger = logger;
            this.configSettings = configSettings;
        }
        /// <summary>
        /// Creates the client once and arms both timers with one shared random first delay of 500
        /// to 4999 ms. A failure is logged and printed to the console, and the timers stay unarmed.
        /// </summary>
        public void Start()
        {
            try
            {
                factory = new MqttFactory();
                mqttClient = factory.CreateMqttClient();

                //Spread these over 0.5 - 5
                var rand = new Random();
                var dueTime = rand.Next(500, 5000);
                this.connectionTimer = new Timer(this.HandleConnectionProcessTags, null, dueTime, CONNECTIONTIMEMS);
                this.messageTimer = new Timer(this.ProcessOutgoingMessages, null, dueTime, PROCESSTAGSTIMEMS);
            }
            catch (Exception ex)
            {
                string msg = ex.FullMessage();
                logger.LogError("Start Exc " + msg);
                Console.WriteLine("MqttClientWorker Start err " + msg);
            }
        }
        /// <summary>
        /// Takes the whole outgoing list under the lock and leaves an empty one in its place.
        /// Groups queued during sending go to the new list, and the lock is not held across network
        /// calls.
        /// </summary>
        async void ProcessOutgoingMessages(object state)
        {
            var printJobGroups = new System.Collections.Generic.List<PrintJobGroup>();
            try
            {
                await this.dataCache.GetMessageLock();
                printJobGroups = this.dataCache.OutgoingPrintJobGroups;
                this.dataCache.OutgoingPrintJobGroups = new System.Collections.Generic.List<PrintJobGroup>();
            }
            finally
            {
                this.dataCache.ReleaseMessageLock();
            }
            var failedGroups = new System.Collections.Generic.List<PrintJobGroup>();
            foreach (var pj in printJobGroups)
            {
                try
                {
                    string topic = "torlezo/printrsp/" + this.configSettings.PrintClientUsername;
                    var payload = JsonConvert.SerializeObject(pj,Formatting.Indented);
                    this.logger.LogInformation("Sending out topic {0} with payload {1}",topic,payload);

                    var mqttMsg = new MqttApplicationMessageBuilder()
                                .WithTopic(topic)
                                .WithPayload(payload)
                                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce)
                                .Build();
                    // AtMostOnce brings no broker acknowledgement. Only an exception from
                    // PublishAsync, such as when disconnected, counts as a failure here.
                    await mqttClient.PublishAsync(mqttMsg);
                }
                catch (Exception e)
                {
                    this.logger.LogError("MqttClientWorker.ProcessOutgoingMessage: got error " + e.FullMessage());
                    failedGroups.Add(pj);
                }
            }
            // Failed groups are reinserted at the front in their original order, ahead of anything
            // queued meanwhile, so the next tick retries them first.
            if (failedGroups.Count > 0)
            {
                try
                {
                    await this.dataCache.GetMessageLock();
                    this.dataCache.OutgoingPrintJobGroups.InsertRange(0, failedGroups);
                }
                finally
                {
                    this.dataCache.ReleaseMessageLock();
                }
            }
        }

        public void Stop()
        {
        }
        /// <summary>
        /// Copies the client's connected state into the cache on each run. When disconnected, it
        /// sets up handlers, connects and subscribes. Errors from connect or subscribe are logged,
        /// and the re-armed timer tries again.
        /// </summary>
        public async void HandleConnectionProcessTags(object state)
        {
            try
            {
                // Stops the timer during a connect attempt so attempts cannot overlap. The finally
                // block re-arms it at CONNECTIONTIMEMS (15 s).
                this.connectionTimer.Change(-1, -1);
                //Set the connection status in the cache
                this.dataCache.ChirpstackConnected = this.mqttClient.IsConnected;
                // The client id joins the username, machine name and the first 10 hex digits of a
                // new GUID with ~, so each attempt uses a fresh id.
                if (!this.mqttClient.IsConnected)
                {
                    //Setup the connection worker
                    var options = new MqttClientOptionsBuilder()
                        .WithTcpServer(this.configSettings.MqttServer, this.configSettings.MqttServerPort)
                        .WithCredentials(this.configSettings.PrintClientUsername, this.configSettings.PrintClientPassword)
                        .WithClientId($"{this.configSettings.PrintClientUsername}~{Environment.MachineName}~{Guid.NewGuid().ToString("N").Substring(0,10)}")
                        .WithCleanSession(true);
                    // TLS 1.2 is enabled only for port 8883; any other port connects over plain
                    // TCP.
                    if (this.configSettings.MqttServerPort == 8883)
                    {

                        options.WithTls(o =>
                        {
                            o.SslProtocol = SslProtocols.Tls12;
                        });
                    }
                    var mqttOptions = options.Build();
                    mqttClient.UseDisconnectedHandler(async message =>
                    {
                        logger.LogInformation("**************************************Got Disconnect");

                        await mqttClient.UnsubscribeAsync(String.Format("{0}{1}", "torlezo/print/", this.configSettings.PrintClientUsername));
                    });
                    mqttClient.UseConnectedHandler(async message =>
                    {
                        logger.LogInformation("**************************************Got GPS MQTT Connect");
                    });
                    // The payload is parsed as UTF-8 JSON before the lock is taken, so the lock
                    // covers only the append.
                    mqttClient.UseApplicationMessageReceivedHandler(async message =>
                    {
                        byte[] payload = message.ApplicationMessage.Payload;

                        string receivedPacketAsString = Encoding.UTF8.GetString(payload);
                        PrintJobGroup appMessage = JsonConvert.DeserializeObject<PrintJobGroup>(receivedPacketAsString);
                        logger.LogInformation("***************Got message " + receivedPacketAsString);
                        try
                        {
                            await this.dataCache.GetMessageLock();
                            this.dataCache.IncomingPrintJobGroups.Add(appMessage);
                        }
                        finally
                        {
                            this.dataCache.ReleaseMessageLock();
                        }
                    });

                    // A non-success result code clears the connected flag. Otherwise the flag
                    // keeps the value read at the top of this run until the next run.
                    var response = await mqttClient.ConnectAsync(mqttOptions, CancellationToken.None);
                    if (response.ResultCode != MqttClientConnectResultCode.Success)
                    {
                        this.dataCache.ChirpstackConnected = false;
                    }
                    logger.LogError("************MQTT Client connected?" + mqttClient.IsConnected.ToString());
                    // Runs after every reconnect, because with a clean session the broker keeps no
                    // earlier subscription.
                    await mqttClient.SubscribeAsync(String.Format("{0}{1}", "torlezo/print/", this.configSettings.PrintClientUsername));
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Got error in MQTT Handle Connection Messages: " + ex.FullMessage());
            }
            finally
            {
                this.connectionTimer.Change(CONNECTIONTIMEMS, CONNECTIONTIMEMS);

            }
        }

    }
}
