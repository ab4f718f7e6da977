// Stand-in for the M2Mqtt client (uPLibrary.Networking.M2Mqtt.MqttClient), which is not served on
// NuGet: only the members mcms calls, with the MQTT protocol handed on to MQTTnet 5 (MQTT 3.1.1,
// port 1883 unless given, TLS when asked). Calls are synchronous; the events are raised once the
// broker has answered.
using System;
using System.Buffers;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols { None, SSLv3, TLSv1_0, TLSv1_1, TLSv1_2 }

    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);
        public delegate void MqttMsgPublishedEventHandler(object sender, MqttMsgPublishedEventArgs e);
        public delegate void MqttMsgSubscribedEventHandler(object sender, MqttMsgSubscribedEventArgs e);
        public delegate void MqttMsgUnsubscribedEventHandler(object sender, MqttMsgUnsubscribedEventArgs e);
        public delegate void ConnectionClosedEventHandler(object sender, EventArgs e);

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;
        public event MqttMsgPublishedEventHandler MqttMsgPublished;
        public event MqttMsgSubscribedEventHandler MqttMsgSubscribed;
        public event MqttMsgUnsubscribedEventHandler MqttMsgUnsubscribed;
        /// <summary>Raised when the link drops or after Disconnect.</summary>
        public event ConnectionClosedEventHandler ConnectionClosed;

        private readonly string m_host;
        private readonly int m_port = 1883;
        private readonly bool m_secure;
        private readonly IMqttClient m_client = new MqttClientFactory().CreateMqttClient();
        private int m_message_id;

        /// <summary>
        /// A secure link uses TLS with the system's certificate checks; the certificates and the
        /// protocol given are not used (mcms passes none, and TLS 1.2 or later is negotiated).
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
            : this(brokerHostName)
        {
            m_port = brokerPort;
            m_secure = secure;
        }

        public MqttClient(string brokerHostName)
        {
            m_host = brokerHostName;
            m_client.ApplicationMessageReceivedAsync += e =>
            {
                MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
                return Task.CompletedTask;
            };
            m_client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected)
                    ConnectionClosed?.Invoke(this, EventArgs.Empty);
                return Task.CompletedTask;
            };
        }

        public bool IsConnected { get { return m_client.IsConnected; } }

        /// <summary>Returns 0 when the broker accepts the connection; a refusal or an unreachable broker throws.</summary>
        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            MqttClientOptions options = new MqttClientOptionsBuilder().WithTcpServer(m_host, m_port).WithTlsOptions(o => o.UseTls(m_secure)).WithProtocolVersion(MqttProtocolVersion.V311)
                .WithClientId(clientId).WithCredentials(username, password).WithCleanSession(cleanSession)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlivePeriod)).Build();
            // Unlike M2Mqtt's own Connect, which returns the broker's CONNACK code even for a
            // refusal, this stub throws on any refusal and only ever returns 0.
            MqttClientConnectResultCode code = m_client.ConnectAsync(options, CancellationToken.None).GetAwaiter().GetResult().ResultCode;
            if (code != MqttClientConnectResultCode.Success)
                throw new Exception("MQTT connection refused: " + code);
            return 0;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = next_id();
            MqttClientSubscribeOptionsBuilder builder = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
                builder.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            m_client.SubscribeAsync(builder.Build(), CancellationToken.None).GetAwaiter().GetResult();
            MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(id));
            return id;
        }

        public ushort Unsubscribe(string[] topics)
        {
            ushort id = next_id();
            MqttClientUnsubscribeOptionsBuilder builder = new MqttClientUnsubscribeOptionsBuilder();
            foreach (string topic in topics)
                builder.WithTopicFilter(topic);
            m_client.UnsubscribeAsync(builder.Build(), CancellationToken.None).GetAwaiter().GetResult();
            MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs(id));
            return id;
        }

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort id = next_id();
            MqttApplicationMessage msg = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(message)
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qosLevel).WithRetainFlag(retain).Build();
            MqttClientPublishResult res = m_client.PublishAsync(msg, CancellationToken.None).GetAwaiter().GetResult();
            MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(id, res.IsSuccess));
            return id;
        }

        public void Disconnect()
        {
            m_client.DisconnectAsync(new MqttClientDisconnectOptionsBuilder().Build(), CancellationToken.None).GetAwaiter().GetResult();
        }

        // Message ids run from 1 to 65535, as MQTT packet identifiers do.
        private ushort next_id()
        {
            return (ushort)(Interlocked.Increment(ref m_message_id) % 65535 + 1);
        }
    }
}
