// Stand-in for the MQTTnet 3.x client (not served here): factory, application message and its
// builder, quality of service levels, options builder and the connect/disconnect event types.
using System;
using System.Security.Authentication;
using System.Text;
using MQTTnet.Client;
using MQTTnet.Protocol;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttClient CreateMqttClient()
        {
            return new MqttClient();
        }
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        /// <summary>
        /// Build hands back this one instance every time, so later With calls also change messages
        /// built before, whereas MQTTnet 3.x creates a new message on each Build.
        /// </summary>
        private readonly MqttApplicationMessage message = new MqttApplicationMessage { Payload = new byte[0] };

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            message.Topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            message.Payload = payload == null ? new byte[0] : Encoding.UTF8.GetBytes(payload);
            return this;
        }

        public MqttApplicationMessageBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel level)
        {
            message.QualityOfServiceLevel = level;
            return this;
        }

        public MqttApplicationMessage Build()
        {
            // MQTTnet 3.x throws MqttProtocolViolationException when neither a topic nor a topic
            // alias is set; this stub throws InvalidOperationException instead.
            if (string.IsNullOrEmpty(message.Topic))
            {
                throw new InvalidOperationException("The topic is not set.");
            }
            return message;
        }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        public MqttApplicationMessage ApplicationMessage { get; }
    }
}

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

namespace MQTTnet.Client.Options
{
    public class MqttClientOptionsBuilderTlsParameters
    {
        public SslProtocols SslProtocol { get; set; } = SslProtocols.Tls12;
    }

    public class MqttClientOptions
    {
        public string Server { get; set; }
        public int Port { get; set; } = 1883;
        public string Username { get; set; }
        public string Password { get; set; }
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
        public bool CleanSession { get; set; } = true;
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>Null for plain TCP.</summary>
        public MqttClientOptionsBuilderTlsParameters Tls { get; set; }
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions options = new MqttClientOptions();

        /// <summary>Without a port, 1883 (8883 with TLS) is used.</summary>
        public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null)
        {
            options.Server = server;
            options.Port = port ?? 0;
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string username, string password)
        {
            options.Username = username;
            options.Password = password;
            return this;
        }

        public MqttClientOptionsBuilder WithClientId(string clientId)
        {
            options.ClientId = clientId;
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool cleanSession = true)
        {
            options.CleanSession = cleanSession;
            return this;
        }

        public MqttClientOptionsBuilder WithTls(Action<MqttClientOptionsBuilderTlsParameters> configure)
        {
            options.Tls = new MqttClientOptionsBuilderTlsParameters();
            configure?.Invoke(options.Tls);
            return this;
        }

        public MqttClientOptions Build()
        {
            if (string.IsNullOrEmpty(options.Server))
            {
                throw new InvalidOperationException("The TCP server is not set.");
            }
            if (options.Port == 0)
            {
                options.Port = options.Tls != null ? 8883 : 1883;
            }
            return options;
        }
    }
}

namespace MQTTnet.Client.Connecting
{
    /// <summary>The CONNACK return codes of MQTT 3.1.1.</summary>
    public enum MqttClientConnectResultCode
    {
        Success = 0,
        UnsupportedProtocolVersion = 1,
        ClientIdentifierNotValid = 2,
        ServerUnavailable = 3,
        BadUserNameOrPassword = 4,
        NotAuthorized = 5
    }

    public class MqttClientAuthenticateResult
    {
        public MqttClientConnectResultCode ResultCode { get; set; }
    }

    public class MqttClientConnectedEventArgs : EventArgs
    {
    }
}

namespace MQTTnet.Client.Disconnecting
{
    public class MqttClientDisconnectedEventArgs : EventArgs
    {
    }
}
