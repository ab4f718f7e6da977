// Stand-in for the M2Mqtt event arguments (uPLibrary.Networking.M2Mqtt.Messages), which are not
// served on NuGet: the members mcms reads, filled by the MqttClient stand-in.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Carries only Topic and Message, while the M2Mqtt class also exposes DupFlag, QosLevel and
    /// Retain.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public string Topic { get; private set; }
        public byte[] Message { get; private set; }
        public MqttMsgPublishEventArgs(string topic, byte[] message) { Topic = topic; Message = message; }
    }

    public class MqttMsgPublishedEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }
        public bool IsPublished { get; private set; }
        public MqttMsgPublishedEventArgs(ushort messageId, bool isPublished) { MessageId = messageId; IsPublished = isPublished; }
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }
        public MqttMsgSubscribedEventArgs(ushort messageId) { MessageId = messageId; }
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }
        public MqttMsgUnsubscribedEventArgs(ushort messageId) { MessageId = messageId; }
    }
}
