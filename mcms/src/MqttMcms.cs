/*
 * Connects to an MQTT broker with an M2Mqtt client, keeps per-line topic subscriptions, publishes
 * JSON call-control commands such as hold, dial and transfer, and turns parsed JSON events into
 * WindowsApi info objects. Callers assign m_win_api and the settings, call one of the Init
 * overloads, then call Connect. The rc and monitor methods publish through the same client and
 * build their topics from m_line_id, which RefreshSub can move to another line. Connect,
 * Disconnect, the ConnectionClosed handler and the timer callback share m_cnxstate,
 * m_manual_disconnection and the reconnection timer. Together they retry a lost link every
 * retryAfter seconds when forceReconnection is set, and they report changes through the events in
 * the Events region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using log4net;
using Newtonsoft.Json;
using System.IO;
using System.Timers;

namespace mcms
{
    public partial class MqttMcms
    {
        /// <summary>
        /// String forms of call states. They match the case labels of getStateFromString, but that
        /// switch compares against literal copies rather than these constants, so a change here
        /// must be made there as well.
        /// </summary>
        public class State
        {
            public const string idle = "sIdle";
            public const string process = "sProcess";
            public const string busy = "sBusy";
            public const string ringback = "sRingback";
            public const string prering = "sPrering";
            public const string ring = "sRing";
            public const string connected = "sConnected";
            public const string hold = "sHold";
            public const string transfer = "sTransfer";
            public const string close = "sClose";
            public const string error = "sError";
        }

        /// <summary>
        /// One static logger for the class, configured by the constructor from log4net.config.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(MqttMcms));

        /// <summary>
        /// Supplies the user, company, SSO login, mini token, server name and external line ids.
        /// Connect, RefreshSub and every publish method dereference it, so it must be assigned
        /// before any of them runs.
        /// </summary>
        public WindowsApi m_win_api;
        /// <summary>
        /// Null until an Init overload creates it. IsConnected guards against null, while Connect
        /// and Disconnect rely on m_initialized to know that Init ran.
        /// </summary>
        public MqttClient m_mqtt_client = null;
        /// <summary>
        /// Its defaults come from the MqttMcmsSettings constructor. Init() reads this instance as
        /// it is, and Init(settings) replaces it.
        /// </summary>
        public MqttMcmsSettings m_settings = new MqttMcmsSettings();
        /// <summary>
        /// Every topic builder passes this id through getExternalIdForRC to get the external id.
        /// RefreshSub replaces it with the line selected after a configuration reload.
        /// </summary>
        public string LineId { get { return m_line_id; } set { m_line_id = value; } }
        /// <summary>
        /// Read by RefreshSub for the user topic; a null or blank value means no user topic is
        /// subscribed there.
        /// </summary>
        public string UserId { get { return m_userId; } set { m_userId = value; } }

        /// <summary>
        /// Set at the end of a successful Init. Connect and Disconnect throw while it is false.
        /// </summary>
        private bool m_initialized = false;
        /// <summary>
        /// Disconnect sets it before the link closes, so MqttClient_ConnectionClosed takes the
        /// non-retry branch. A successful Connect clears it, so later drops are retried again.
        /// </summary>
        private bool m_manual_disconnection = false;
        private string m_line_id;
        private string m_userId;
        /// <summary>
        /// Client id sent to the broker. Init seeds it with a bare GUID, and Connect replaces it
        /// with "user@GUID" on every attempt, so each connection uses a new id.
        /// </summary>
        private string m_guid;
        /// <summary>
        /// Drives Connect's error path: only a failure seen while Disconnected raises
        /// OnConnectionError. The state then becomes Offline, and repeated retry failures raise
        /// nothing until a success or a non-retried close moves it again.
        /// </summary>
        private CnxStates m_cnxstate = CnxStates.Disconnected;
        /// <summary>
        /// Replaced in both Init overloads with the configured interval, and its Elapsed is
        /// subscribed there to ReconnectionTimer_Elapsed.
        /// </summary>
        private System.Timers.Timer m_reconnection_timer = new System.Timers.Timer();
        /// <summary>
        /// False before Init has created the client; otherwise the client's own connection flag.
        /// </summary>
        public bool IsConnected {
            get {
                bool res = false;
                if (m_mqtt_client != null)
                    res = m_mqtt_client.IsConnected;
                return res;
            }
        }

        /// <summary>
        /// Only configures logging; settings, client and timer are set up by Init.
        /// </summary>
        public MqttMcms()
        {
            try
            {
                // The relative path is resolved against the process working directory, so the
                // config file must sit there.
                log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo("log4net.config"));
            }
            catch (Exception e)
            {
                // A logging setup failure is written to the console and swallowed, so construction
                // still succeeds.
                Console.WriteLine("(MqttMcms:MqttMcms) Cannot configure log4net : " + e.Message);
            }
        }       

        /// <summary>
        /// Prepares a connection from the current m_settings without connecting: it resets the
        /// state to Disconnected, builds a new reconnection timer and client, and attaches the
        /// handlers. Any failure is logged and rethrown, and m_initialized is then left as it was.
        /// </summary>
        public void Init()
        {
            try
            {
                m_cnxstate = CnxStates.Disconnected;
                m_guid = Guid.NewGuid().ToString();
                // retryAfter is in seconds, so the default 30 gives a 30000 ms interval. The timer
                // starts out stopped and is started by the failure paths of Connect,
                // ReconnectionTimer_Elapsed and MqttClient_ConnectionClosed.
                m_reconnection_timer = new System.Timers.Timer(m_settings.retryAfter * 1000);
                // The lambda drops the sender and arguments. System.Timers.Timer resets itself
                // automatically by default, so Elapsed keeps firing every interval until
                // ReconnectionTimer_Elapsed stops it after a success.
                m_reconnection_timer.Elapsed += (sender, e) => ReconnectionTimer_Elapsed();

                // This check runs after the timer is replaced, so a failed Init still leaves a
                // new, stopped timer in m_reconnection_timer.
                if (String.IsNullOrEmpty(m_settings.brokerHostName))
                {
                    log.Error("(MqttMcms:init) You must set brokerHostName");
                    throw new Exception("m_settings.brokerHostName can't be null");
                }

                // No CA or client certificate is passed. The TLS 1.2 setting matters only when
                // useSecureConnection is true, and the port is not changed with it, so a secure
                // setup must set port itself.
                m_mqtt_client = new MqttClient(m_settings.brokerHostName, m_settings.port, m_settings.useSecureConnection, null, null, MqttSslProtocols.TLSv1_2);
                // On a freshly built client the removals find nothing to remove; pairing -= with
                // += keeps each handler attached once per client.
                m_mqtt_client.MqttMsgSubscribed -= Mqttmcms_MqttMsgSubscribed;
                m_mqtt_client.MqttMsgSubscribed += Mqttmcms_MqttMsgSubscribed;
                m_mqtt_client.MqttMsgUnsubscribed -= Mqttmcms_MqttMsgUnsubscribed;
                m_mqtt_client.MqttMsgUnsubscribed += Mqttmcms_MqttMsgUnsubscribed;
                m_mqtt_client.MqttMsgPublished -= Mqttmcms_MqttMsgPublished;
                m_mqtt_client.MqttMsgPublished += Mqttmcms_MqttMsgPublished;
                m_mqtt_client.ConnectionClosed -= MqttClient_ConnectionClosed;
                m_mqtt_client.ConnectionClosed += MqttClient_ConnectionClosed;
                m_mqtt_client.MqttMsgPublishReceived -= MqttClient_MqttMsgPublishReceived;
                m_mqtt_client.MqttMsgPublishReceived += MqttClient_MqttMsgPublishReceived;

                // Set only after every step above succeeded, so Connect and Disconnect never see a
                // half-built client.
                m_initialized = true;
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::init) Error during initialization : " + e.Message);
                // throw; rethrows the original exception with its stack, so the caller sees the
                // real cause, such as the missing host name.
                throw;
            }
        } //init

        /// <summary>
        /// Does the same setup as Init(), but first takes the given settings object. A null
        /// argument throws before any field changes, so the previous settings, timer and client
        /// stay in place.
        /// </summary>
        public void Init(MqttMcmsSettings p_settings)
        {
            try
            {
                if (p_settings == null)
                {
                    log.Error("(MqttMcms::Init) Settings is null");
                    throw new Exception("Settings is null");
                }

                m_cnxstate = CnxStates.Disconnected;
                // The caller's object is kept by reference, so later changes to forceReconnection
                // or retryAfter are seen by the retry paths and logs. The timer interval, however,
                // is fixed when the timer is created just below.
                m_settings = p_settings;
                m_guid = Guid.NewGuid().ToString();
                m_reconnection_timer = new System.Timers.Timer(m_settings.retryAfter * 1000);
                m_reconnection_timer.Elapsed += (sender, e) => ReconnectionTimer_Elapsed();

                if (String.IsNullOrEmpty(m_settings.brokerHostName))
                {
                    log.Error("(MqttMcms:init) You must set brokerHostName");
                    throw new Exception("m_settings.brokerHostName can't be null");
                }

                m_mqtt_client = new MqttClient(m_settings.brokerHostName, m_settings.port, m_settings.useSecureConnection, null, null, MqttSslProtocols.TLSv1_2);
                // Handlers are added without a prior removal because the client was just created.
                m_mqtt_client.MqttMsgSubscribed += Mqttmcms_MqttMsgSubscribed;
                m_mqtt_client.MqttMsgUnsubscribed += Mqttmcms_MqttMsgUnsubscribed;
                m_mqtt_client.MqttMsgPublished += Mqttmcms_MqttMsgPublished;
                m_mqtt_client.ConnectionClosed += MqttClient_ConnectionClosed;
                m_mqtt_client.MqttMsgPublishReceived += MqttClient_MqttMsgPublishReceived;

                m_initialized = true;
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::init) Error during initialization : " + e.Message);
                throw;
            }
        } //init

        /// <summary>
        /// Runs on each timer tick, on a thread-pool thread because the timer has no synchronizing
        /// object. On success it stops the timer, marks the state Connected and raises OnOnline. On
        /// failure it restarts the timer and marks the state Offline.
        /// </summary>
        public void ReconnectionTimer_Elapsed()
        {
            try
            {
                // Connect blocks for up to about three seconds while it waits for the link, all
                // inside this tick.
                Connect();

                if (IsConnected)
                {
                    log.Debug("(MqttMcms::reconnectionTimer_Elasped) Mqtt reconnected to broker");
                    // Stopping the timer here ends the retry cycle. Without it, the auto-resetting
                    // timer would call Connect again on an open connection every interval.
                    m_reconnection_timer.Stop();
                    m_cnxstate = CnxStates.Connected;
                    // OnOnline and OnOffline (in the catch below) are null-checked, so they need
                    // no subscriber.
                    if (OnOnline != null)
                        OnOnline();

                    
                }
                else
                {
                    // retryAfter is logged as a bare number of seconds, for example [30].
                    log.Debug("(MqttMcms::reconnectionTimer_Elasped) Mqtt didn't succeeed to reconnect, next try in [" + m_settings.retryAfter.ToString() + "]");

                    // Calling Start on a timer that is already running leaves it running, so this
                    // only matters if something stopped it.
                    m_reconnection_timer.Start();
                    m_cnxstate = CnxStates.Offline;
                }
            }
            catch (Exception e)
            {
                // Reached when Connect or an event handler throws. OnOffline is raised but the
                // state and timer are left as they were, so the next tick retries if the timer is
                // still running.
                if (OnOffline != null)
                    OnOffline();
                
                log.Error("(MqttMcms::reconnectionTimer) Exception : " + e.Message);
                log.Debug("(MqttMcms::reconnectionTimer_Elasped) Mqtt didn't try to reconnect, next try in [" + m_settings.retryAfter.ToString() + "]");
            }
        }

        /// <summary>
        /// Logging only. MessageId matches the id that Publish returned for the same message.
        /// </summary>
        private void Mqttmcms_MqttMsgPublished(object sender, MqttMsgPublishedEventArgs e)
        {

            log.Debug("(MqttMcms::mqttmcms_MqttMsgPublished) Message published with id [" + e.MessageId.ToString() + "] is published [" + e.IsPublished.ToString() + "]");

        }

        /// <summary>
        /// Logging only; nothing records which subscriptions the broker granted.
        /// </summary>
        private void Mqttmcms_MqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {
            log.Debug("(MqttMcms::mqttmcms_MqttMsgSubscribed) Subscribe topic for id [" + e.MessageId.ToString() + "] ");
        }

        /// <summary>
        /// Logging only; the unsubscribe requests sent by RefreshSub are confirmed here.
        /// </summary>
        private void Mqttmcms_MqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e)
        {
            log.Debug("(MqttMcms::mqttmcms_MqttMsgUnsubscribed) Unsuscribed topic for id [" + e.MessageId.ToString() + "]");
        }
        
        /// <summary>
        /// Runs when the client reports a closed link. If IsConnected is already true again, the
        /// event is ignored. A lost link is retried only when forceReconnection is set and
        /// Disconnect did not cause the close; otherwise the state becomes Disconnected and
        /// OnDisconnect is raised.
        /// </summary>
        private void MqttClient_ConnectionClosed(object sender, EventArgs e)
        {
            if (!m_mqtt_client.IsConnected)
            {
                log.Error("(MqttMcms::mqttClient_ConnectionClosed) Connection closed event : reconnection configured to [" + m_settings.forceReconnection.ToString() + "]");
                if (m_settings.forceReconnection && !m_manual_disconnection)
                {
                    log.Debug("(MqttMcms::mqttClient_ConnectionClosed) Retry to connect in [" + m_settings.retryAfter.ToString() + "]");
                    // The first retry comes one full interval later, for example 30 s with the
                    // default settings, not immediately.
                    m_reconnection_timer.Start();
                    m_cnxstate = CnxStates.Offline;
                    // OnOffline is null-checked. OnDisconnect below is not, so it needs a
                    // subscriber or this handler throws.
                    if (OnOffline != null)
                        OnOffline();
                }
                else
                {
                    // A close that follows a Disconnect call also lands here, because Disconnect
                    // sets m_manual_disconnection first.
                    m_cnxstate = CnxStates.Disconnected;
                    OnDisconnect();
                    log.Debug("(MqttMcms::mqttClient_ConnectionClosed) Connection successfully closed");
                }
            }
        }

        /// <summary>
        /// Connects with "user@guid" as client id, the SSO login as username and the mini token as
        /// password, with clean session on and the keep-alive of the settings. It then subscribes to
        /// the keep-alive, event and phone topics of the current line. Any exception is logged and
        /// scheduled for retry only when forceReconnection is set. Otherwise it raises
        /// OnConnectionError.
        /// </summary>
        public void Connect()
        {
            try
            {
                
                // The throw goes to the catch below, so an uninitialized call is logged and
                // reported like any other connection failure rather than reaching the caller.
                if (!m_initialized)
                    throw new Exception("MqttMcms not initiliazed");
                // A new GUID on every attempt gives each connection its own client id, in the form
                // user@<guid>.
                m_guid = m_win_api.user + "@" + Guid.NewGuid().ToString();


                // A null anywhere in this chain throws, and the throw is handled as a failed
                // connection.
                string username =   m_win_api.m_currentUser.data.sso.login.ToString();
                log.Debug("(MqttMcms::connect) New login [" + username + "] (" + m_settings.brokerHostName + ")");

                // The arguments are client id, username, password, clean session and keep-alive in
                // seconds. With clean session on, the broker keeps no subscriptions between
                // sessions, which is why the topics are subscribed again below on every connect.
                // The cast leaves the default 20 unchanged but wraps large values: 70000 becomes
                // 4464 in the default unchecked context.
                m_mqtt_client.Connect(m_guid, username, m_win_api.mini_token.data.mini_token, true, (ushort)m_settings.keepAlive);

                // Wait counter: IsConnected is checked before each sleep, with at most three
                // sleeps of one second each. A link that comes up within about three seconds is
                // therefore accepted.
                int cpt = 0;

                while (!m_mqtt_client.IsConnected && cpt < 3)
                {
                    System.Threading.Thread.Sleep(1000);
                    log.Debug("(MqttMcms::Connect) Waiting for connection... " + cpt);

                    cpt++;
                }

                // A timeout is a failed connection: the catch below reports it and schedules the
                // retry.
                if(!m_mqtt_client.IsConnected)
                {
                    // The rebuilt name is used only in the log line below, not for the connection.
                    username = m_win_api.user + "@" + m_win_api.company;
                    log.Debug("(MqttMcms::connect) New login [" + username + "] (" + m_settings.brokerHostName + ")");
                    throw new Exception("Mqtt connection timeout");
                }



                // Raised before the state is set and before any topic is subscribed. It is called
                // without a null check, so a missing subscriber throws into the catch below.
                OnConnect();
                m_cnxstate = CnxStates.Connected;

                // All three topics come from the external id of the current line. For server "srv"
                // and external id "42" they are "/srv/event/42", "/phone/rc/42" and
                // "/keepalive/42"; only the event topic carries the server prefix.
                string external_line_id = m_win_api.getExternalIdForRC(m_line_id);
                String topic_event = "/" + m_win_api.ServerMcms + TopicMqtt.topicEventMcms.Replace("#lineid#", external_line_id);
                String topic_phone = TopicMqtt.topicPhone.Replace("#lineid#", external_line_id);
                String topic_keep = TopicMqtt.topicKeepMcms.Replace("#lineid#", external_line_id);
                log.Debug("(MqttMcms::Connect) Subscribing topic [" + topic_keep + "]");
                log.Debug("(MqttMcms::Connect) Subscribing topic [" + topic_event + "]");
                log.Debug("(MqttMcms::Connect) Subscribing topic [" + topic_phone + "]");
                // Each topic is subscribed with its own QoS 1 request. The user topic is not
                // subscribed here; RefreshSub adds it.
                m_mqtt_client.Subscribe(new String[] { topic_keep }, new byte[] { 1 });
                m_mqtt_client.Subscribe(new String[] { topic_event }, new byte[] { 1 });
                m_mqtt_client.Subscribe(new String[] { topic_phone }, new byte[] { 1 });

                // Cleared only after all subscriptions are sent, so a failure part way through
                // leaves an earlier manual flag in place.
                m_manual_disconnection = false;
            }
            catch (Exception e)
            {
                // With forceReconnection, a failure while Offline only restarts the timer. Without
                // it, nothing is retried, and every failure raises OnConnectionError when it has a
                // subscriber.
                log.Error("(MqttMcms::Connect) Exception during connection : " + e.Message);
                if (m_settings.forceReconnection)
                {
                    if (m_cnxstate == CnxStates.Disconnected)
                    {
                        m_cnxstate = CnxStates.Offline;
                        // Invoked here without a null check, so with forceReconnection a
                        // subscriber is needed for the first failure. Otherwise the throw escapes
                        // this catch before the timer is started.
                        OnConnectionError();
                    }

                    m_reconnection_timer.Start();
                }
                else if (OnConnectionError != null)
                    OnConnectionError();
            }
        } //Connect

        public void start()
        {
            

        }


        /// <summary>
        /// Moves the subscriptions to the line selected after a configuration reload. It
        /// unsubscribes the current line's keep-alive, event, user and phone topics, calls getConf,
        /// reads the selected line into m_line_id, then subscribes the new line's topics and, when
        /// set, the user topic. It contains no await, so every step runs on the calling thread
        /// before it returns.
        /// </summary>
        public async void RefreshSub(bool do_cti)
        {
            // The old topics are computed before getConf, so they name the line that is currently
            // subscribed.
            string external_line_id = m_win_api.getExternalIdForRC(m_line_id);
            String topic_event = "/" + m_win_api.ServerMcms + TopicMqtt.topicEventMcms.Replace("#lineid#", external_line_id);
            String topic_phone = TopicMqtt.topicPhone.Replace("#lineid#", external_line_id);
            // Built from m_userId whether or not it is set, and unsubscribed below in either case.
            String topic_user = TopicMqtt.topicUser.Replace("#userid#", m_userId);
            String topic_keep = TopicMqtt.topicKeepMcms.Replace("#lineid#", external_line_id);

            // The keep-alive topic of the old line is unsubscribed too, and topic_keep is
            // recomputed below for the new line.
            m_mqtt_client.Unsubscribe(new String[] { topic_keep });
            m_mqtt_client.Unsubscribe(new String[] { topic_event });
            m_mqtt_client.Unsubscribe(new String[] { topic_user });
            m_mqtt_client.Unsubscribe(new String[] { topic_phone });
            

            // The new line id is read only after getConf, and every topic below is rebuilt from
            // it. Later publishes and monitorLineSet then use the new line.
            m_win_api.getConf(do_cti);

            m_line_id = m_win_api.getMyLineInfo().line_id_select;

            external_line_id = m_win_api.getExternalIdForRC(m_line_id);
            topic_event = "/" + m_win_api.ServerMcms + TopicMqtt.topicEventMcms.Replace("#lineid#", external_line_id);
            topic_phone = TopicMqtt.topicPhone.Replace("#lineid#", external_line_id);
            topic_keep = TopicMqtt.topicKeepMcms.Replace("#lineid#", external_line_id);
            // A null, empty or whitespace-only user id, such as "  ", skips the user topic. The
            // event, phone and keep-alive topics are subscribed in every case.
            if (m_userId != null  && !m_userId.Trim().Equals(""))
            {
                // "/user/#userid#/#" becomes, for example, "/user/7/#". Only the named placeholder
                // is replaced, and the trailing # stays as the MQTT multi-level wildcard that
                // covers every subtopic of that user.
                topic_user = TopicMqtt.topicUser.Replace("#userid#", m_userId);
                m_mqtt_client.Subscribe(new String[] { topic_user }, new Byte[] { 1 });
                log.Debug("(MqttMcms::Connect) Subscribing topic [" + topic_user + "]");
            }
            log.Debug("(MqttMcms::Connect) Subscribing topic [" + topic_event + "]");

            m_mqtt_client.Subscribe(new String[] { topic_event }, new Byte[] { 1 });
            m_mqtt_client.Subscribe(new String[] { topic_phone }, new Byte[] { 1 });
            
            // Each subscription is a separate QoS 1 request; the keep-alive topic comes last here,
            // whereas Connect subscribes it first.
            m_mqtt_client.Subscribe(new String[] { topic_keep }, new Byte[] { 1 });
            


        }

        /// <summary>
        /// Topic templates whose "#lineid#" and "#userid#" placeholders are filled with
        /// string.Replace where they are used. Event and rc topics get "/" plus the server name
        /// prepended there, while the phone, keep-alive and user topics are used as written.
        /// </summary>
        public class TopicMqtt {

            public const string topicEventMcms = "/event/#lineid#";
            public const string topicKeepMcms = "/keepalive/#lineid#";
            public const string topicUser = "/user/#userid#/#";
            public const string topicUserPublish = "/user/#userid#/";
            public const string topicSoftphone = "/softphone/#userid#";
            public const string topicRcMcms = "/rc/#lineid#";
            public const string topicPhone = "/phone/rc/#lineid#";

        }

        /// <summary>
        /// Disconnect from the current connected broker
        /// <exception cref="Exception">Exception in general</exception>
        /// </summary>
        public void Disconnect()
        {
            // Stops retries and marks the close as manual before any check, so no automatic
            // reconnection follows even if this method throws. If the client then raises
            // ConnectionClosed, the handler sets Disconnected and raises OnDisconnect.
            try
            {
                m_reconnection_timer.Stop();
                m_manual_disconnection = true;
                log.Debug("(Mqtt::Disconnect) Disconnection of MqttMcms ");


                // The timer stop and the manual flag set above have already taken effect when this
                // throws.
                if (!m_initialized)
                    throw new Exception("MqttMcms not initialized, cannot disconnect");

                // Disconnecting a link that is already closed sets the state to Disconnected and
                // then reports an exception to the caller.
                if (!m_mqtt_client.IsConnected)
                {

                    m_cnxstate = CnxStates.Disconnected;
                    throw new Exception("MqttMcms client is already disconnected");
                }

                m_mqtt_client.Disconnect();
                


            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::Disconnect) Exception occured during disconnection: " + e.Message);
                // Every failure, including the two thrown above, reaches the caller after logging.
                throw;
            }


        } //Disconnect


        public class EventMcmsBridge
        {
            public const string mcmsBridgeStop = "STOP";
            public const string mcmsBridgeRestart = "RESTART";
            public const string mcmsBridgeStart = "START";
        }

        /// <summary>
        /// Values for the "command" field of the JSON built by WriteJson. Each rc method picks one;
        /// for example, rcHold sends "HOLD" and rcGetCallInfo sends "CALLSINFO".
        /// </summary>
        public class RcMcms
        {
            public const string rcMcmsNone = "NONE";
            public const string rcMcmsFlashHook = "FLASHOOK";
            public const string rcMcmsHold = "HOLD";
            public const string rcMcmsRetrieve = "RETRIEVE";
            public const string rcMcmsAnswer = "ANSWER";
            public const string rcMcmsDial = "DIAL";
            public const string rcMcmsRefuse = "REFUSE";
            public const string rcMcmsClose = "CLOSE";
            public const string rcMcmsDivert = "DIVERT";
            public const string rcMcmsTransfer = "TRANSFER";
            public const string rcMcmsSStransfer = "SSTRANSFER";
            public const string rcMcmsConference = "CONFERENCE";
            public const string rcMcmsCallsInfo = "CALLSINFO";
        }

        /// <summary>
        /// States kept in m_cnxstate; the explicit numbers fix each value's integer.
        /// </summary>
        private enum CnxStates
        {
            Disconnected = 0,
            Connected = 1,
            Online = 2,
            Offline = 3,
            ManualDisconnect = 4
        }

        /// <summary>
        /// Settings bag. username and password are not read by this class; Connect takes its
        /// credentials from m_win_api. port defaults to 1883, the plain MQTT port.
        /// </summary>
        public class MqttMcmsSettings
        {
            public string brokerHostName { get; set; }
            public bool useSecureConnection { get; set; }
            public string username { get; set; }
            public string password { get; set; }
            public int keepAlive { get; set; }
            public bool forceReconnection { get; set; }
            public int retryAfter { get; set; }
            public int port { get; set; }

            /// <summary>
            /// The defaults give a retry every 30 seconds, a 20-second keep-alive, no automatic
            /// reconnection and no TLS. brokerHostName stays null, so Init throws until it is set.
            /// </summary>
            public MqttMcmsSettings()
            {
                this.port = 1883;
                this.forceReconnection = false;
                this.retryAfter = 30;
                this.keepAlive = 20;
                this.useSecureConnection = false;
            }
        }

        #region Events
        /// <summary>
        /// Raised from MqttClient_ConnectionClosed when a close is not retried.
        /// </summary>
        public event disconnected OnDisconnect;
        public delegate void disconnected();

        /// <summary>
        /// Raised from Connect once the broker link is up, before the topics are subscribed.
        /// </summary>
        public event connected OnConnect;
        public delegate void connected();

        public event authenticateError OnAuthenticateError;
        public delegate void authenticateError();

        /// <summary>
        /// Raised from Connect's failure path under the conditions described there.
        /// </summary>
        public event connectionError OnConnectionError;
        public delegate void connectionError();
        public event rcCallsInfo OnCallsInfo;
        public delegate void rcCallsInfo(string p_line_id, WindowsApi.CallInfo[] p_callsInfo);
        public event rcMevoInfo OnMevoInfo;
        public delegate void rcMevoInfo(WindowsApi.MevoInfo p_mevoInfo);
        public event rcFaxInfo OnFaxInfo;
        public delegate void rcFaxInfo(WindowsApi.FaxInfo p_faxInfo);
        public event rcSession OnSession;
        public delegate void rcSession();
        public event rcPhoneCallInfo OnPhoneCallInfo;
        public delegate void rcPhoneCallInfo(WindowsApi.PhoneCallInfo p_callphoneInfo);
        public event rcForwardInfo OnForwardInfo;
        public delegate void rcForwardInfo();

        public event rcCallInfo OnCallInfo;
        public delegate void rcCallInfo(WindowsApi.CallMissingInfo p_callsInfo);

        public event callEvent OnCallEvent;
        public delegate void callEvent(String p_line_id, WindowsApi.CallInfo p_callsInfo);

        public event mcmsBridgeRestart OnMCMSBridgeRestart;
        public delegate void mcmsBridgeRestart();

        /// <summary>
        /// OnOffline and OnOnline are declared with the parameterless mcmsBridgeRestart delegate
        /// type, so handlers must match that signature. OnOffline is raised when a lost link is
        /// queued for retry or when a timer retry throws. OnOnline is raised when a timer retry
        /// succeeds.
        /// </summary>
        public event mcmsBridgeRestart OnOffline;
        public delegate void offLine();

        public event mcmsBridgeRestart OnOnline;
        public delegate void onLine();


        #endregion

        #region Logic
        /// <summary>
        /// Indexes m_win_api.ExternalLineId with the external id and returns the value as text. Any
        /// exception is logged and yields null, so callers must check for null.
        /// </summary>
        public string GetLineIdFromExternalId(string p_externalLineId)
        {
            String res = null;

            try
            {
                  res = m_win_api.ExternalLineId[p_externalLineId].ToString();
            }
            catch(Exception e)
            {
                log.Error("(MqttMcms::GetLineIdFromExternalId) Exception occured when getting lineId from ExternalLineId [" + p_externalLineId + "]" + e.Message);
            }

            return res;
        }



        /// <summary>
        /// An exact, case-sensitive match on the strings of the State class. Anything else,
        /// including null or "SRING", falls to the default and becomes e_sIdle, so an unknown state
        /// reads as an idle call.
        /// </summary>
        public WindowsApi.CallInfo.State getStateFromString(string p_state)
        {
            switch (p_state)
            {
                case "sIdle":
                    {
                        return WindowsApi.CallInfo.State.e_sIdle;
                    }
                case "sProcess":
                    {
                        return WindowsApi.CallInfo.State.e_sProcess;
                    }
                case "sBusy":
                    {
                        return WindowsApi.CallInfo.State.e_sBusy;
                    }
                case "sRingback":
                    {
                        return WindowsApi.CallInfo.State.e_sRingback;
                    }
                case "sPrering":
                    {
                        return WindowsApi.CallInfo.State.e_sPreRing;
                    }
                case "sRing":
                    {
                        return WindowsApi.CallInfo.State.e_sRing;
                    }
                case "sConnected":
                    {
                        return WindowsApi.CallInfo.State.e_sConnected;
                    }
                case "sHold":
                    {
                        return WindowsApi.CallInfo.State.e_sHold;
                    }
                case "sTransfer":
                    {
                        return WindowsApi.CallInfo.State.e_sTransfer;
                    }
                case "sClose":
                    {
                        return WindowsApi.CallInfo.State.e_sClose;
                    }
                case "sError":
                    {
                        return WindowsApi.CallInfo.State.e_sError;
                    }
                default: //wrong format
                    return WindowsApi.CallInfo.State.e_sIdle;
            }
        }

        /// <summary>
        /// Copies one event's parameters into a new CallInfo. parameters, my_info and other_info
        /// are checked in that order, and the first null one returns an empty CallInfo with only a
        /// logged error. p_json_event itself must not be null.
        /// </summary>
        public WindowsApi.CallInfo convertJsonEventToCallInfo(CallJsonEvent p_json_event)
        {
            WindowsApi.CallInfo res = new WindowsApi.CallInfo();
            if (p_json_event.parameters == null)
            {
                log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters is null");
                return res;
            }

            if (p_json_event.parameters.my_info == null)
            {
                log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters.my_info is null");
                return res;
            }

            if (p_json_event.parameters.other_info == null)
            {
                log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters.other_info is null");
                return res;
            }
            res.myInfoNumber = p_json_event.parameters.my_info.number;
            res.myInfoDialed = p_json_event.parameters.my_info.dialed;
            res.myRedirectBy = p_json_event.parameters.my_info.has_redirect;
            res.myRedirectName = p_json_event.parameters.my_info.redirect_alpha;
            res.myRedirectNumber = p_json_event.parameters.my_info.redirect_number;
            res.otherInfoIscaller = p_json_event.parameters.other_info.is_caller;
            res.otherInfoName = p_json_event.parameters.other_info.alpha;
            res.otherInfoNumber = p_json_event.parameters.other_info.number;
            res.otherInfoDialed = p_json_event.parameters.other_info.dialed;
            res.otherRedirectBy = p_json_event.parameters.other_info.has_redirect;
            res.otherRedirectName = p_json_event.parameters.other_info.redirect_alpha;
            res.otherRedirectNumber = p_json_event.parameters.other_info.redirect_number;
            // The call ids are cast to ulong to fit the CallInfo fields.
            res.callId = (ulong)p_json_event.parameters.callid;
            res.oldCallId = (ulong)p_json_event.parameters.oldcallid;
            res.duration = p_json_event.parameters.duration;
            // An unknown state string arrives here as idle; see getStateFromString.
            res.state = getStateFromString(p_json_event.parameters.state);

            

            return res;


        }

        /// <summary>
        /// A null event returns an empty MevoInfo. Status is read without a check, so it must be
        /// present. Event is optional and fills the type, timestamp and sender only when present.
        /// </summary>
        public WindowsApi.MevoInfo convertJsonEventToMevoInfo(MevoJsonEvent p_json_event)
        {
            WindowsApi.MevoInfo res = new WindowsApi.MevoInfo();

            if (p_json_event == null)
            {
                log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters is null");
                return res;
            }

            res.nbNew = p_json_event.Status.New;
            res.nbOld = p_json_event.Status.Old;
            res.nbQuota = p_json_event.Status.Quota;
            if (p_json_event.Event != null)
            {
                res.typeEvent = p_json_event.Event.Type;
                res.timestampEvent = p_json_event.Event.Timestamp;
                res.fromEvent = p_json_event.Event.From;
            }
            return res;
        }

        /// <summary>
        /// The array length equals the number of parameters, and a null list gives an empty array.
        /// Only the first entry's my_info and other_info are checked; if either is null, the array
        /// comes back with every slot null, so three entries give three nulls.
        /// </summary>
        public WindowsApi.CallInfo[] convertJsonInfoToCallInfo(CallJsonInfo p_json_event)
        {
            WindowsApi.CallInfo[] res = new WindowsApi.CallInfo[p_json_event.parameters != null ? p_json_event.parameters.Count() : 0];
            if (p_json_event.parameters != null && p_json_event.parameters.Count() > 0)
            {
                if (p_json_event.parameters[0].my_info == null)
                {
                    log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters.my_info is null");
                    return res;
                }

                if (p_json_event.parameters[0].other_info == null)
                {
                    log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters.other_info is null");
                    return res;
                }

                for (int i = 0; i < p_json_event.parameters.Count(); i++)
                {
                    EventParams par = p_json_event.parameters[i];
                    WindowsApi.CallInfo tmp_res = new WindowsApi.CallInfo();
                    tmp_res.myInfoNumber = par.my_info.number;
                    tmp_res.myInfoDialed = par.my_info.dialed;
                    tmp_res.myRedirectBy = par.my_info.has_redirect;
                    tmp_res.myRedirectName = par.my_info.redirect_alpha;
                    tmp_res.myRedirectNumber = par.my_info.redirect_number;
                    tmp_res.otherInfoIscaller = par.other_info.is_caller;
                    tmp_res.otherInfoName = par.other_info.alpha;
                    tmp_res.otherInfoNumber = par.other_info.number;
                    tmp_res.otherInfoDialed = par.other_info.dialed;
                    tmp_res.otherRedirectBy = par.other_info.has_redirect;
                    tmp_res.otherRedirectName = par.other_info.redirect_alpha;
                    tmp_res.otherRedirectNumber = par.other_info.redirect_number;
                    tmp_res.callId = (ulong)par.callid;
                    tmp_res.oldCallId = (ulong)par.oldcallid;
                    tmp_res.duration = par.duration;
                    tmp_res.state = getStateFromString(par.state);
                    res[i] = tmp_res;
                }
            }
            return res;
        }

        /// <summary>
        /// A null event gives an empty PhoneCallInfo. The destination is copied only for "DIAL",
        /// the value of RcMcms.rcMcmsDial, so for other commands Parameters is not read and
        /// destination keeps its default.
        /// </summary>
        public WindowsApi.PhoneCallInfo convertJsonEventToCallPhoneInfo(PhoneJsonEvent p_json_event)
        {
            WindowsApi.PhoneCallInfo res = new WindowsApi.PhoneCallInfo();
            if (p_json_event == null)
            {
                log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters is null");
                return res;
            }
            res.command = p_json_event.Command;
            if (res.command.Equals("DIAL"))
            {
                res.destination = p_json_event.Parameters.Destination;

            }
            return res;
        }
        
        /// <summary>
        /// Converts a softphone session event. It returns an empty session when the event is null.
        /// </summary>
        public WindowsApi.SoftphoneSession convertJsonEventToSoftphoneSession(SoftphoneSessionJsonEvent p_json_event)
        {
            WindowsApi.SoftphoneSession res = new WindowsApi.SoftphoneSession();
            if (p_json_event == null)
            {
                log.Error("(MqttMcms::convertJsonEventToSoftphoneSession) p_json_event.parameters is null");
                return res;
            }
            res.id = p_json_event.Id;
            res.type = p_json_event.Type;
            res.name = p_json_event.Name;
            res.state = p_json_event.State;
            
            return res;
        }

        /// <summary>
        /// Only the Event part is read, so a missing Event gives the same default-filled object as
        /// a null event.
        /// </summary>
        public WindowsApi.CallMissingInfo convertJsonEventToCallMissingInfo(CallMissedJsonEvent p_json_event)
        {
            WindowsApi.CallMissingInfo res = new WindowsApi.CallMissingInfo();
            if (p_json_event == null)
            {
                log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters is null");
                return res;
            }
            if (p_json_event.Event != null)
            {
                res.typeEvent = p_json_event.Event.Type;
                res.timestampEvent = p_json_event.Event.Timestamp;
                res.numberEvent = p_json_event.Event.Number;
                res.alphaEvent = p_json_event.Event.Alpha;
                
            }
            return res;
        }

        /// <summary>
        /// Works like convertJsonEventToMevoInfo: Status is required and Event is optional. Event
        /// adds the page count, and no quota is read.
        /// </summary>
        public WindowsApi.FaxInfo convertJsonEventToFaxInfo(FaxJsonEvent p_json_event)
        {
            WindowsApi.FaxInfo res = new WindowsApi.FaxInfo();

            if (p_json_event == null)
            {
                log.Error("(MqttMcms::convertJsonEventToCallInfo) p_json_event.parameters is null");
                return res;
            }

            res.nbNew = p_json_event.Status.New;
            res.nbOld = p_json_event.Status.Old;
            if (p_json_event.Event != null) {
                res.typeEvent = p_json_event.Event.Type;
                res.timestampEvent = p_json_event.Event.Timestamp;
                res.fromEvent = p_json_event.Event.From;
                res.pages = p_json_event.Event.Pages;
            }
            return res;
        }





#endregion

        #region RCMcms

        /// <summary>
        /// MonitorLineSet Allow us to enable monitoring on a set of lines
        /// </summary>
        /// <param name="p_lines_ids"></param>
        public void monitorLineSet(String[] p_lines_ids)
        {
            try
            {
                // Builds {"command":"monitor","parameters":{"line_ids":[...]}} and, in the same
                // loop, subscribes to each line's event topic. For server "srv" and lines whose
                // external ids are "10" and "11", it subscribes "/srv/event/10" and
                // "/srv/event/11" and sends line_ids ["10","11"].
                StringBuilder sb = new StringBuilder();
                // The StringWriter writes into sb, and sb is read only after the using block has
                // disposed the JSON writer, so the text is complete by then.
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.None;

                    writer.WriteStartObject();
                    writer.WritePropertyName("command");
                    writer.WriteValue("monitor");

                    writer.WritePropertyName("parameters");
                    writer.WriteStartObject();

                    writer.WritePropertyName("line_ids");
                    writer.WriteStartArray();
                    // An empty array sends "line_ids":[] and subscribes nothing. A null array
                    // throws into the catch below.
                    foreach (String id in p_lines_ids)
                    {
                        String external_id = m_win_api.getExternalIdForRC(id);

                        writer.WriteValue(external_id);
                        String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicEventMcms.Replace("#lineid#", external_id);

                        log.Debug("(MqttMcms::monitorLineSet) Subscribe topic [" + topic + "] for administrated line [" + external_id +"]");
                        // Subscriptions are made before the command is published, so they stay in
                        // place even if the publish below fails.
                        m_mqtt_client.Subscribe(new String[] { topic }, new Byte[] { 1 });
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                }
                string json = sb.ToString();
                // The command goes to the rc topic of this client's own line, not to those of the
                // monitored lines.
                string external_line_id = m_win_api.getExternalIdForRC(m_line_id);

                string topicrc = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", external_line_id);


                log.Debug("(MqttMcms::monitorLineSet) Publishing in topic [" + topicrc + "] json : [" + json + "] ");

                // Sent with QoS 1 and no retain flag, so the broker does not hold the command for
                // clients that subscribe later.
                m_mqtt_client.Publish(topicrc, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (JsonException jsone)
            {
                log.Error("(MqttMcms::monitorLineSet) Exception occured when monitoring : " + jsone.Message);
                throw;
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::monitorLineSet) Exception occured when monitoring : " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// unMonitorLineSet Allow user to disable monitoring on a set of lines
        /// </summary>
        /// <param name="p_line_ids"></param>
        public void unmonitorLineSet(String[] p_line_ids)
        {
            try
            {
                // Builds the same JSON shape as monitorLineSet with the command "unmonitor". It
                // only publishes, so the event topics subscribed by monitorLineSet remain
                // subscribed.
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.None;

                    writer.WriteStartObject();
                    writer.WritePropertyName("command");
                    writer.WriteValue("unmonitor");
                    
                    writer.WritePropertyName("parameters");
                    writer.WriteStartObject();
                    writer.WritePropertyName("line_ids");
                    writer.WriteStartArray();
                    foreach (String id in p_line_ids) {
                        String external_id = m_win_api.getExternalIdForRC(id);
                        writer.WriteValue(external_id);
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                }
                string json = sb.ToString();
                string external_line_id = m_win_api.getExternalIdForRC(m_line_id);

                // Sent to the rc topic of this client's own line, as in monitorLineSet.
                String topicrc = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", external_line_id);
                log.Debug("(MqttMcms::monitorLineSet) Publishing in topic [" + topicrc + "] json : [" + json + "] ");
                m_mqtt_client.Publish(topicrc, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (JsonException jsone)
            {
                log.Error("(MqttMcms::unmonitorLineset) exception occured when unmonitoring lines : " + jsone.Message);
                throw;
            }catch(Exception e)
            {
                log.Debug("(MqttMcms::unmonitorLineset) exception occured when unmonitoing lines : " + e.Message);
                throw;
            }
        }


        /// <summary>
        /// rcHold put a call hold.
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_call_id"></param>
        public void rcHold(String p_line_id, ulong p_call_id)
        {
            // Publishes HOLD to the rc topic of the same line. For external id "42", call 7 and
            // server "srv", it sends {"command":"HOLD","parameters":{"lineid":"42","callid":"7"}}
            // on "/srv/rc/42". Failures are only logged, not rethrown.
            try
            {
                // p_line_id is overwritten with the external id, so the error log below shows the
                // converted value; the other rc methods do the same.
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsHold);
                Dictionary<String, String> parameters = new Dictionary<String, String>();
                parameters.Add("lineid", p_line_id);
                // The call id is sent as a decimal string, because WriteJson writes every value as
                // a string.
                parameters.Add("callid", Convert.ToString(p_call_id));

                json = WriteJson(command, parameters);
                
                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);
                log.Debug("(MqttMcms::rcHold) Publishing in topic [" + topic + "] json [" + json + "]");


                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch(Exception e)
            {
                log.Error("(MqttMcms::rcHold) Exception occured when rcHold lineId [" + p_line_id + "] callId [" + p_call_id.ToString() + "] : " + e.Message);
            }

        }


        /// <summary>
        /// rcHoldPhone put a call hold.
        /// </summary>
        /// <param name="p_line_id"></param>
        public void rcHoldPhone(String p_line_id)
        {
            // Sends HOLD with an empty parameters object to the phone topic, which already names
            // the line. It adds no server prefix, for example {"command":"HOLD","parameters":{}}
            // on "/phone/rc/42". Failures are only logged.
            try
            {
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsHold);
                Dictionary<String, String> parameters = new Dictionary<String, String>();
              
                json = WriteJson(command, parameters);

                String topic = TopicMqtt.topicPhone.Replace("#lineid#", p_line_id);
                log.Debug("(MqttMcms::rcHoldPhone) Publishing in topic [" + topic + "] json [" + json + "]");


                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::rcHold) Exception occured when rcHold lineId [" + p_line_id + "] : " + e.Message);
            }

        }

        /// <summary>
        /// rcRetrieve retrieve the call on hold
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_call_id"></param>
        public void rcRetrieve(String p_line_id, ulong p_call_id)
        {
            // Same shape as rcHold with RETRIEVE, but failures are rethrown to the caller after
            // logging.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsRetrieve);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                parameters.Add("lineid", p_line_id);
                parameters.Add("callid", Convert.ToString(p_call_id));
                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(mqttMcms::rcRetrieve) Publishing in topic [" + topic + "] json [" + json + "]");
                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::rcRetrieve) Exception occured when rcRetreive lineId [" + p_line_id + "] callId [" + p_call_id.ToString() + "] : " + e.Message);
                throw;
            }

        }

        /// <summary>
        /// rcRetrievePhone retrieve the phone on hold
        /// </summary>
        /// <param name="p_line_id"></param>
        public void rcRetrievePhone(String p_line_id)
        {
            // Phone-topic form of RETRIEVE with empty parameters. Unlike rcHoldPhone, it rethrows
            // failures.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsRetrieve);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                json = WriteJson(command, parameters);

                String topic = TopicMqtt.topicPhone.Replace("#lineid#", p_line_id);

                log.Debug("(mqttMcms::rcRetrieve) Publishing in topic [" + topic + "] json [" + json + "]");
                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::rcRetrieve) Exception occured when rcRetreive lineId [" + p_line_id + "]  : " + e.Message);
                throw;
            }

        }

        /// <summary>
        /// rcAnswer answer a call on the current line
        /// </summary>
        /// <param name="p_line_id"></param>
        public void rcAnswer(String p_line_id)
        {
            // Sends ANSWER with only the lineid, without any call id, to the line's rc topic.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsAnswer);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                parameters.Add("lineid", p_line_id);
                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(mqttMcms::rcAnswer) Publishing in topic [" + topic + "] json [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(mqttMcms::rcAnswer) Exception occured when rcAnswer with lineId [" + p_line_id + "] : " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// rcAnswerPhone answer a call on the current line
        /// </summary>
        /// <param name="p_line_id"></param>
        public void rcAnswerPhone(String p_line_id)
        {
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsAnswer);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
              
                // The JSON does not depend on the line, so it is built before the id is converted;
                // only the topic uses the id.
                json = WriteJson(command, parameters);
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                String topic = TopicMqtt.topicPhone.Replace("#lineid#", p_line_id);

                log.Debug("(mqttMcms::rcAnswerPhone) Publishing in topic [" + topic + "] json [" + json + "]");

                m_mqtt_client.Publish( topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(mqttMcms::rcAnswer) Exception occured when rcAnswer with lineId [" + p_line_id + "] : " + e.Message);
                throw;
            }
        }
        /// <summary>
        /// rcDial dial a phone number on a current line
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_num"></param>
        public void rcDial(String p_line_id, String p_num)
        {
            try
            {
                // A null line or number returns silently, with nothing published or logged.
                if (p_line_id == null || p_num == null)
                    return;

                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsDial);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);

                parameters.Add("lineid", p_line_id);
                // The number is sent as given under "number"; rcDialPhone uses the key
                // "destination" instead.
                parameters.Add("number", p_num);
                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcDial)  Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {

                log.Error("(MqttMcms::rcDial) Exception occured when rcDial lineId [" + p_line_id + "] number [" + p_num + "] : " + e.ToString());
                throw;
            }


        }

        /// <summary>
        /// rcDialPhone dial a phone number on a current line
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_num"></param>
        public void rcDialPhone(String p_line_id, String p_num)
        {
            // Sends DIAL to the phone topic with only "destination", since the topic names the
            // line. This is the field that convertJsonEventToCallPhoneInfo reads for DIAL events.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsDial);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);

                parameters.Add("destination", p_num);

                json = WriteJson(command, parameters);

                String topic = TopicMqtt.topicPhone.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcDialPhone)  Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {

                log.Error("(MqttMcms::rcDial) Exception occured when rcDial lineId [" + p_line_id + "] number [" + p_num + "] : " + e.ToString());
                throw;
            }


        }

        /// <summary>
        /// rcRefuse refuse a ringing call
        /// </summary>
        /// <param name="p_line_id"></param>
        public void rcRefuse(String p_line_id)
        {
            // Sends REFUSE with only the lineid, for example
            // {"command":"REFUSE","parameters":{"lineid":"42"}} on "/srv/rc/42".
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsRefuse);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);

                parameters.Add("lineid", p_line_id);

                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcRefuse) Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::rcRefuse) Exception occured when refusing call with lineId [" + p_line_id + "] : " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// rcClose close the current call
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_call_id"></param>
        public void rcClose(String p_line_id, ulong p_call_id)
        {
            // Sends CLOSE with lineid and callid; call 7 on line "42" gives
            // "parameters":{"lineid":"42","callid":"7"}.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsClose);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);

                parameters.Add("lineid", p_line_id);
                parameters.Add("callid", Convert.ToString(p_call_id));

                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcClose) Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::rcClose) Exception occured when closing call with lineId [" + p_line_id + "] callId [" + p_call_id.ToString() + "] : " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// rcDivert divert the current call on a number
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_num"></param>
        public void rcDivert(String p_line_id, String p_num)
        {
            // Sends DIVERT with lineid and the target under "destination" to the line's rc topic;
            // failures are rethrown.
            try
            {

                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsDivert);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);

                parameters.Add("lineid", p_line_id);
                // Convert.ToString on a string returns that string, so the number is sent as
                // given.
                parameters.Add("destination", Convert.ToString(p_num));

                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcDivert)  Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::rcDivert) Exception occured when divert call with lineId [" + p_line_id + "] and number [" + p_num +"] " + e.Message);
                throw;
            }

        }

        /// <summary>
        /// rcTransfert 
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_call_id1"></param>
        /// <param name="p_call_id2"></param>
        public void rcTransfer(String p_line_id, ulong p_call_id1, ulong p_call_id2)
        {
            // Sends TRANSFER with two call ids; calls 7 and 8 give "callid":"7","callid2":"8" next
            // to the lineid.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsTransfer);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);

                parameters.Add("lineid", p_line_id);
                parameters.Add("callid", Convert.ToString(p_call_id1));
                parameters.Add("callid2", Convert.ToString(p_call_id2));
                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcTransfer)  Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {

                log.Error("(MqttMcms::rcTransfer) Exception occured when transfering with p_line_id [" + p_line_id + "] callId1 [" + p_call_id1.ToString() + "] calldId2 [" + p_call_id2.ToString() + "] : " + e.Message);
                throw;
            }

        }

        /// <summary>
        /// rcSTransfer
        /// </summary>
        /// <param name="p_line_id"></param>
        /// <param name="p_call_id"></param>
        /// <param name="p_phone"></param>
        public void rcSSTransfer(String p_line_id, ulong p_call_id, String p_phone)
        {
            // Sends SSTRANSFER with lineid, callid and destination to the line's rc topic.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsSStransfer);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                // The phone value goes through the same external-id conversion as the line before
                // it is sent as the destination.
                p_phone = m_win_api.getExternalIdForRC(p_phone);
                parameters.Add("lineid", p_line_id);
                parameters.Add("callid", Convert.ToString(p_call_id));
                parameters.Add("destination", p_phone);

                json = WriteJson(command, parameters);
                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);
                log.Debug("(MqttMcms::rcTransfer)  Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("MqttMcms::rcSStransfer) Exception occured when rcSStranfer with lineId [" + p_line_id + "] callId [" + p_call_id.ToString() + "] phone [" + p_phone + "] : " + e.Message);
                throw;
            }

        }

        /// <summary>
        /// rcConf allow user to join his calls
        /// </summary>
        /// <param name="p_line_id"></param>
        public void rcConf(String p_line_id)
        {
            // Sends CONFERENCE with only the lineid; no call ids are passed.
            try
            {
                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsConference);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                parameters.Add("lineid", p_line_id);

                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcConf)  Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch (Exception e)
            {
                log.Error("(MqttMcms::rcConf) Exception during rcConf with lineId [" + p_line_id + "]  : " + e.Message);
                throw;
            }

        }

        /// <summary>
        /// rcGetCallInfo request the information of the calls on a line
        /// </summary>
        /// <param name="p_line_id"></param>
        public void rcGetCallInfo(String p_line_id)
        {
            // Asks for CALLSINFO on the line and returns nothing itself. Failures are only logged,
            // not rethrown.
            try
            {

                String json;
                var command = new KeyValuePair<String, String>("command", RcMcms.rcMcmsCallsInfo);

                Dictionary<String, String> parameters = new Dictionary<String, String>();
                p_line_id = m_win_api.getExternalIdForRC(p_line_id);
                parameters.Add("lineid", p_line_id);

                json = WriteJson(command, parameters);

                String topic = "/" + m_win_api.ServerMcms + TopicMqtt.topicRcMcms.Replace("#lineid#", p_line_id);

                log.Debug("(MqttMcms::rcGetCallInfo)  Publishing in topic [" + topic + "] \njson [" + json + "]");

                m_mqtt_client.Publish(topic, Encoding.UTF8.GetBytes(json), 1, false);
            }
            catch(Exception e)
            {
                log.Error("(McmsMqtt::rcGetCallInfo) Exception occured during rcGetCallInfo with lineId [" + p_line_id + "] : " + e.Message);
            }

        }




        /// <summary>
        /// Permit to ouput json string
        /// </summary>
        /// <param name="p_type"></param>
        /// <param name="p_params"></param>
        /// <returns></returns>
        public String WriteJson(KeyValuePair<String, String> p_type, Dictionary<String, String> p_params)
        {
            // Produces one line of JSON in the form {"<key>":"<value>","parameters":{...}},
            // writing each entry as a string property in the dictionary's enumeration order.
            // ("command","DIAL") with lineid "42" and number "100" gives
            // {"command":"DIAL","parameters":{"lineid":"42","number":"100"}}, and an empty
            // dictionary gives "parameters":{}.
            try
            {
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.None;

                    writer.WriteStartObject();
                    writer.WritePropertyName(p_type.Key);
                    writer.WriteValue(p_type.Value);


                    writer.WritePropertyName("parameters");
                    writer.WriteStartObject();
                    foreach (KeyValuePair<String, String> pair in p_params)
                    {
                        writer.WritePropertyName(pair.Key.ToString());
                        // ToString is called on every value, so no value may be null.
                        writer.WriteValue(pair.Value.ToString());

                    }
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                }
                return sb.ToString();
            }
            catch (JsonException e)
            {
                // A JsonException is rethrown as a base Exception carrying only its message, so
                // callers do not see the JSON-specific type.
                throw new Exception(e.Message);

            }
            catch (Exception)
            {
                // Any other exception passes through unchanged.
                throw;
            }




        } //writeJson
        #endregion


    }
}
