/*
 * Decodes each MQTT payload as UTF-8 JSON and turns it into one of the class's events. The topic
 * prefix picks the message kind. For line event topics, the "event" field then picks the converter
 * and the event to raise. The convertJson… methods map the deserialized JSON classes to WindowsApi
 * types, and the line id comes from GetLineIdFromExternalId applied to the topic's last segment.
 * Handlers run inside this method, so any exception from parsing, conversion or a handler is
 * logged and not rethrown.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace mcms
{
    public partial class MqttMcms
    {
        /// <summary>
        /// Handles every message of the subscribed topics: keep-alive messages are ignored, the
        /// phone topic gives OnPhoneCallInfo, the softphone topic OnSession, and the event topic of
        /// a line gives, by its "event" field, OnCallEvent (CALL), OnCallsInfo (CALLSINFO),
        /// OnMevoInfo (MEVO), OnFaxInfo (FAX) or OnCallInfo (CALLMISSED), for the line whose
        /// external id ends the topic. A malformed message is logged and dropped.
        /// </summary>
        private void MqttClient_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                string json = Encoding.UTF8.GetString(e.Message);
                log.Debug("(MqttMcms::mqttClient_MqttMsgPublishReceived) Message received in topic [" + e.Topic + "] json [" + json + "]");
                // Replacing the #lineid# placeholder with nothing leaves the template's text
                // around it, so StartsWith matches every line's topic only when the placeholder
                // ends the template. Keep-alive messages are dropped before parsing, so their
                // payload never has to be JSON.
                if (e.Topic.StartsWith(TopicMqtt.topicKeepMcms.Replace("#lineid#", "")))
                    return;

                // A payload that is not a JSON object throws here and ends in the catch below.
                JObject message = JObject.Parse(json);
                if (e.Topic.StartsWith(TopicMqtt.topicPhone.Replace("#lineid#", "")))
                {
                    WindowsApi.PhoneCallInfo phone_info = convertJsonEventToCallPhoneInfo(message.ToObject<PhoneJsonEvent>());
                    // Each event is raised only when it has a subscriber; otherwise the converted
                    // value is dropped.
                    if (OnPhoneCallInfo != null)
                        OnPhoneCallInfo(phone_info);
                    return;
                }
                if (e.Topic.StartsWith(TopicMqtt.topicSoftphone.Replace("#userid#", "")))
                {
                    WindowsApi.SoftphoneSession session = convertJsonEventToSoftphoneSession(message.ToObject<SoftphoneSessionJsonEvent>());
                    log.Debug("(MqttMcms::mqttClient_MqttMsgPublishReceived) Softphone session [" + session.id + "] state [" + session.state + "]");
                    // OnSession carries no data; the converted session is used only for the log
                    // line.
                    if (OnSession != null)
                        OnSession();
                    return;
                }
                // The event topic is matched with Contains rather than StartsWith; a topic that
                // matches none of the three kinds is ignored without logging.
                if (!e.Topic.Contains(TopicMqtt.topicEventMcms.Replace("#lineid#", "")))
                    return;

                // The external id is the text after the last '/': a topic ending in "/event/ABC"
                // gives "ABC".
                string line_id = GetLineIdFromExternalId(e.Topic.Substring(e.Topic.LastIndexOf('/') + 1));
                // A message without "event" gives null here, which falls to the default branch and
                // is logged as unknown.
                string event_name = (string)message["event"];
                // "event" is removed so that it cannot be read as the "Event" member.
                message.Remove("event");
                switch (event_name)
                {
                    case "CALL":
                        WindowsApi.CallInfo call_info = convertJsonEventToCallInfo(message.ToObject<CallJsonEvent>());
                        if (OnCallEvent != null)
                            OnCallEvent(line_id, call_info);
                        break;
                    case "CALLSINFO":
                        WindowsApi.CallInfo[] calls_info = convertJsonInfoToCallInfo(message.ToObject<CallJsonInfo>());
                        if (OnCallsInfo != null)
                            OnCallsInfo(line_id, calls_info);
                        break;
                    case "MEVO":
                        WindowsApi.MevoInfo mevo_info = convertJsonEventToMevoInfo(message.ToObject<MevoJsonEvent>());
                        // MEVO, FAX and CALLMISSED handlers get no line id, unlike CALL and
                        // CALLSINFO.
                        if (OnMevoInfo != null)
                            OnMevoInfo(mevo_info);
                        break;
                    case "FAX":
                        WindowsApi.FaxInfo fax_info = convertJsonEventToFaxInfo(message.ToObject<FaxJsonEvent>());
                        if (OnFaxInfo != null)
                            OnFaxInfo(fax_info);
                        break;
                    case "CALLMISSED":
                        WindowsApi.CallMissingInfo missing_info = convertJsonEventToCallMissingInfo(message.ToObject<CallMissedJsonEvent>());
                        if (OnCallInfo != null)
                            OnCallInfo(missing_info);
                        break;
                    default:
                        log.Debug("(MqttMcms::mqttClient_MqttMsgPublishReceived) Unknown event [" + event_name + "] in topic [" + e.Topic + "]");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so a failure inside a subscriber's handler
                // shows up here under this topic.
                log.Error("(MqttMcms::mqttClient_MqttMsgPublishReceived) Exception occured when reading message of topic [" + e.Topic + "] : " + ex.Message);
            }
        }
    }
}
