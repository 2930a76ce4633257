// Stand-in for the MQTTnet 3.x client (not served here): an MQTT 3.1.1 client over TCP, optionally
// TLS. CONNECT with credentials, SUBSCRIBE/UNSUBSCRIBE at QoS 0, PUBLISH at QoS 0 or 1, PINGREQ
// every keep-alive period; incoming QoS 1 messages are acknowledged.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Protocol;

namespace MQTTnet.Client
{
    public interface IMqttClient
    {
        bool IsConnected { get; }
        Task<MqttClientAuthenticateResult> ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken);
        Task SubscribeAsync(string topic);
        Task UnsubscribeAsync(string topic);
        Task PublishAsync(MqttApplicationMessage message);
        /// <summary>Each Use… call replaces the handler set before.</summary>
        IMqttClient UseConnectedHandler(Func<MqttClientConnectedEventArgs, Task> handler);
        IMqttClient UseDisconnectedHandler(Func<MqttClientDisconnectedEventArgs, Task> handler);
        IMqttClient UseApplicationMessageReceivedHandler(Func<MqttApplicationMessageReceivedEventArgs, Task> handler);
    }

    public class MqttClient : IMqttClient
    {
        private const byte CONNECT = 0x10, CONNACK = 0x20, PUBLISH = 0x30, PUBACK = 0x40, SUBSCRIBE = 0x82, SUBACK = 0x90,
            UNSUBSCRIBE = 0xA2, UNSUBACK = 0xB0, PINGREQ = 0xC0;

        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<ushort, TaskCompletionSource<byte[]>> pending = new ConcurrentDictionary<ushort, TaskCompletionSource<byte[]>>();
        private Func<MqttClientConnectedEventArgs, Task> connectedHandler;
        private Func<MqttClientDisconnectedEventArgs, Task> disconnectedHandler;
        private Func<MqttApplicationMessageReceivedEventArgs, Task> receivedHandler;
        private MqttClientOptions options;
        private TcpClient tcp;
        private Stream stream;
        private TaskCompletionSource<byte[]> connAck;
        private Timer keepAliveTimer;
        private int lastPacketId;
        private volatile bool connected;

        public bool IsConnected => connected;

        public IMqttClient UseConnectedHandler(Func<MqttClientConnectedEventArgs, Task> handler)
        {
            connectedHandler = handler;
            return this;
        }

        public IMqttClient UseDisconnectedHandler(Func<MqttClientDisconnectedEventArgs, Task> handler)
        {
            disconnectedHandler = handler;
            return this;
        }

        public IMqttClient UseApplicationMessageReceivedHandler(Func<MqttApplicationMessageReceivedEventArgs, Task> handler)
        {
            receivedHandler = handler;
            return this;
        }

        public async Task<MqttClientAuthenticateResult> ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken)
        {
            if (connected)
            {
                throw new InvalidOperationException("The client is already connected.");
            }
            this.options = options;
            var client = new TcpClient();
            Stream s;
            try
            {
                await WithTimeout(client.ConnectAsync(options.Server, options.Port));
                s = client.GetStream();
                if (options.Tls != null)
                {
                    var ssl = new SslStream(s, false);
                    await WithTimeout(ssl.AuthenticateAsClientAsync(options.Server, null, options.Tls.SslProtocol, false));
                    s = ssl;
                }
            }
            catch
            {
                client.Close();
                throw;
            }
            tcp = client;
            stream = s;
            connAck = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            _ = Task.Run(() => ReadLoop(client, s));

            byte flags = (byte)(options.CleanSession ? 0x02 : 0);
            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4); // protocol level 3.1.1
            if (options.Username != null) flags |= 0x80;
            if (options.Password != null) flags |= 0x40;
            body.WriteByte(flags);
            WriteUInt16(body, (ushort)options.KeepAlivePeriod.TotalSeconds);
            WriteString(body, options.ClientId ?? "");
            if (options.Username != null) WriteString(body, options.Username);
            if (options.Password != null) WriteString(body, options.Password);
            MqttClientAuthenticateResult result;
            try
            {
                await Send(CONNECT, body.ToArray());
                var ack = await WithTimeout(connAck.Task);
                result = new MqttClientAuthenticateResult { ResultCode = (MqttClientConnectResultCode)ack[1] };
            }
            catch
            {
                client.Close();
                throw;
            }
            // A refused CONNACK is handed back as a result carrying its code, after the socket is
            // closed; MQTTnet 3.x instead throws MqttConnectingFailedException when the code is
            // not Success.
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                client.Close();
                return result;
            }
            connected = true;
            var period = options.KeepAlivePeriod;
            // The timer starts even for a zero keep-alive period, which for Timer means a single
            // PINGREQ sent at once; MQTTnet treats a zero keep-alive as no pinging at all.
            keepAliveTimer = new Timer(_ => Send(PINGREQ, new byte[0]).ContinueWith(t => t.Exception), null, period, period);
            await Invoke(connectedHandler, new MqttClientConnectedEventArgs());
            return result;
        }

        public async Task SubscribeAsync(string topic)
        {
            var body = new MemoryStream();
            ushort id = NextPacketId(body);
            WriteString(body, topic);
            body.WriteByte((byte)MqttQualityOfServiceLevel.AtMostOnce);
            var ack = await Request(SUBSCRIBE, id, body.ToArray());
            if (ack[2] == 0x80)
            {
                throw new IOException($"The broker refused the subscription to {topic}.");
            }
        }

        public async Task UnsubscribeAsync(string topic)
        {
            var body = new MemoryStream();
            ushort id = NextPacketId(body);
            WriteString(body, topic);
            await Request(UNSUBSCRIBE, id, body.ToArray());
        }

        public async Task PublishAsync(MqttApplicationMessage message)
        {
            var body = new MemoryStream();
            WriteString(body, message.Topic);
            var qos = message.QualityOfServiceLevel;
            ushort id = qos == MqttQualityOfServiceLevel.AtMostOnce ? (ushort)0 : NextPacketId(body);
            body.Write(message.Payload, 0, message.Payload.Length);
            byte header = (byte)(PUBLISH | ((int)qos << 1));
            switch (qos)
            {
                case MqttQualityOfServiceLevel.AtMostOnce:
                    EnsureConnected();
                    await Send(header, body.ToArray());
                    break;
                case MqttQualityOfServiceLevel.AtLeastOnce:
                    await Request(header, id, body.ToArray());
                    break;
                // Publishing at QoS 2 throws here, whereas MQTTnet supports exactly-once delivery.
                default:
                    throw new NotSupportedException("QoS 2 is not supported.");
            }
        }

        private ushort NextPacketId(MemoryStream body)
        {
            ushort id = (ushort)(Interlocked.Increment(ref lastPacketId) % 65535 + 1);
            WriteUInt16(body, id);
            return id;
        }

        private async Task<byte[]> Request(byte header, ushort id, byte[] body)
        {
            EnsureConnected();
            var tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = tcs;
            try
            {
                await Send(header, body);
                return await WithTimeout(tcs.Task);
            }
            finally
            {
                pending.TryRemove(id, out _);
            }
        }

        private void EnsureConnected()
        {
            if (!connected)
            {
                throw new IOException("The MQTT client is not connected.");
            }
        }

        private async Task Send(byte header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte b = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(b | 0x80) : b);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            var bytes = packet.ToArray();
            await writeLock.WaitAsync();
            try
            {
                await stream.WriteAsync(bytes, 0, bytes.Length);
                await stream.FlushAsync();
            }
            finally
            {
                writeLock.Release();
            }
        }

        private async Task ReadLoop(TcpClient client, Stream s)
        {
            try
            {
                var one = new byte[1];
                while (true)
                {
                    await ReadExactly(s, one);
                    byte header = one[0];
                    int length = 0, multiplier = 1;
                    do
                    {
                        await ReadExactly(s, one);
                        length += (one[0] & 0x7F) * multiplier;
                        multiplier *= 128;
                    } while ((one[0] & 0x80) != 0);
                    var body = new byte[length];
                    await ReadExactly(s, body);
                    await Dispatch(header, body);
                }
            }
            catch (Exception e)
            {
                connAck?.TrySetException(e);
            }
            finally
            {
                client.Close();
                bool wasConnected = connected && tcp == client;
                if (tcp == client)
                {
                    connected = false;
                    keepAliveTimer?.Dispose();
                    foreach (var p in pending.Values)
                    {
                        p.TrySetException(new IOException("The MQTT connection was closed."));
                    }
                }
                if (wasConnected)
                {
                    await Invoke(disconnectedHandler, new MqttClientDisconnectedEventArgs());
                }
            }
        }

        private async Task Dispatch(byte header, byte[] body)
        {
            switch (header & 0xF0)
            {
                case CONNACK:
                    connAck.TrySetResult(body);
                    break;
                case PUBLISH:
                    int qos = (header >> 1) & 0x03;
                    int topicLength = body[0] << 8 | body[1];
                    string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                    int offset = 2 + topicLength;
                    if (qos > 0)
                    {
                        var id = new byte[] { body[offset], body[offset + 1] };
                        offset += 2;
                        // An incoming QoS 2 message gets no PUBREC reply here and still reaches
                        // the handler; MQTTnet answers a QoS 2 publish with PUBREC.
                        if (qos == 1)
                        {
                            await Send(PUBACK, id);
                        }
                    }
                    var payload = new byte[body.Length - offset];
                    Array.Copy(body, offset, payload, 0, payload.Length);
                    var message = new MqttApplicationMessage { Topic = topic, Payload = payload, QualityOfServiceLevel = (MqttQualityOfServiceLevel)qos };
                    await Invoke(receivedHandler, new MqttApplicationMessageReceivedEventArgs(message));
                    break;
                case PUBACK:
                case SUBACK:
                case UNSUBACK:
                    if (pending.TryGetValue((ushort)(body[0] << 8 | body[1]), out var tcs))
                    {
                        tcs.TrySetResult(body);
                    }
                    break;
            }
        }

        /// <summary>A handler's failure is the handler's own: it never ends the connection.</summary>
        private static async Task Invoke<T>(Func<T, Task> handler, T args)
        {
            try
            {
                if (handler != null)
                {
                    await handler(args);
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task WithTimeout(Task task)
        {
            if (await Task.WhenAny(task, Task.Delay(options.CommunicationTimeout)) != task)
            {
                throw new TimeoutException("The MQTT broker did not answer in time.");
            }
            await task;
        }

        private async Task<T> WithTimeout<T>(Task<T> task)
        {
            await WithTimeout((Task)task);
            return task.Result;
        }

        private static async Task ReadExactly(Stream s, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = await s.ReadAsync(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("The MQTT broker closed the connection.");
                }
                read += n;
            }
        }

        private static void WriteUInt16(Stream s, ushort value)
        {
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        private static void WriteString(Stream s, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            WriteUInt16(s, (ushort)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
