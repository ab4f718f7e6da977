using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using log4net;
using Newtonsoft.Json.Linq;

namespace mcms
{
    /// <summary>
    /// Session with the company's telephony server: login and configuration over its web
    /// services, then call control handed on to mqtt, which the caller creates after getConf.
    /// A failed request throws a WindowsApiException (SecurityError on bad credentials, HttpError
    /// otherwise).
    /// </summary>
    public class WindowsApi
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WindowsApi));

        public string user;
        public string company;
        public CurrentUserT m_currentUser;
        public MiniTokenT mini_token;
        public WebServices.WebServicesApi web_services;
        public MqttMcms mqtt;
        /// <summary>Name of the server, first level of its MQTT topics.</summary>
        public string ServerMcms;
        /// <summary>External line id (used in the MQTT topics) -> line id.</summary>
        public Dictionary<string, object> ExternalLineId = new Dictionary<string, object>();
        /// <summary>Host name of the MQTT broker.</summary>
        public string MqttBroker;
        public SipAccount sip;

        private string m_base_url;
        private PhoneInfo m_line_info;
        /// <summary>Line id -> external line id, the reverse of ExternalLineId.</summary>
        private Dictionary<string, string> m_external_id = new Dictionary<string, string>();

        public WindowsApi(string base_url)
        {
            m_base_url = base_url;
        }

        /// <summary>
        /// Logs in, then reads the current user and the mini token (the MQTT username and
        /// password). web_services is set only once every request has succeeded.
        /// </summary>
        public void login(string p_company, string p_user, string p_password)
        {
            WebServices.WebServicesApi ws = new WebServices.WebServicesApi(m_base_url);
            JObject auth = JObject.Parse(System.Text.Encoding.UTF8.GetString(ws.send(HttpMethod.Post, "login", new { company = p_company, user = p_user, password = p_password })));
            ws.token = (string)auth["token"];
            ws.info_auth.user_id = (string)auth["user_id"];
            m_currentUser = ws.get<CurrentUserT>("current_user");
            mini_token = ws.get<MiniTokenT>("mini_token");
            company = p_company;
            user = p_user;
            web_services = ws;
            log.Debug("(WindowsApi::login) [" + p_user + "@" + p_company + "] logged in, user id [" + ws.info_auth.user_id + "]");
        }

        /// <summary>
        /// Reads the configuration: server name, broker, SIP account, lines and user. The selected
        /// line is the "CTI" line when do_cti and the user has one, otherwise the other line.
        /// </summary>
        public void getConf(bool do_cti)
        {
            JObject conf = web_services.get<JObject>("conf");
            ServerMcms = (string)conf["server_mcms"];
            MqttBroker = (string)conf["mqtt_broker"];
            sip = conf["sip"].ToObject<SipAccount>();

            Dictionary<string, object> external_line_id = new Dictionary<string, object>();
            Dictionary<string, string> external_id = new Dictionary<string, string>();
            foreach (JToken line in conf["lines"])
            {
                external_line_id[(string)line["external_id"]] = (string)line["line_id"];
                external_id[(string)line["line_id"]] = (string)line["external_id"];
            }
            ExternalLineId = external_line_id;
            m_external_id = external_id;

            PhoneInfo info = new PhoneInfo();
            info.givenName = (string)conf["givenName"];
            info.lastName = (string)conf["lastName"];
            info.e164 = conf["e164"].ToObject<List<string>>();
            info.s164 = conf["s164"].ToObject<List<string>>();
            info.tty = conf["lines"].ToObject<Tty[]>();
            // A user with no "CTI" line keeps the other line.
            Tty select = (do_cti ? info.tty.FirstOrDefault(p => p.model == "CTI") : null) ?? info.tty.FirstOrDefault(p => p.model != "CTI");
            info.line_id_select = select?.line_id;
            info.full_line_id_select = select?.full_line_id;
            m_line_info = info;
            log.Debug("(WindowsApi::getConf) server [" + ServerMcms + "] broker [" + MqttBroker + "] line selected [" + info.full_line_id_select + "]");
        }

        /// <summary>The user and lines read by the last getConf.</summary>
        public PhoneInfo getMyLineInfo()
        {
            return m_line_info;
        }

        /// <summary>External id of a line, as the MQTT topics and commands use it. An unknown line throws RC_INVPARAM.</summary>
        public string getExternalIdForRC(string p_line_id)
        {
            string res;
            if (p_line_id == null || !m_external_id.TryGetValue(p_line_id, out res))
                throw new WindowsApiException("Unknown line id [" + p_line_id + "]", WindowsApiException.ExceptionType.RC_INVPARAM);
            return res;
        }

        /// <summary>True while the MQTT link used for call control is up.</summary>
        public bool IsConnected()
        {
            return mqtt != null && mqtt.IsConnected;
        }

        #region Call control (handed on to mqtt)
        public void rcDial(string p_line_id, string p_number) { mqtt.rcDial(p_line_id, p_number); }

        public void rcAnswer(string p_line_id) { mqtt.rcAnswer(p_line_id); }

        public void rcClose(string p_line_id, ulong p_call_id) { mqtt.rcClose(p_line_id, p_call_id); }

        public void rcHold(string p_line_id, ulong p_call_id) { mqtt.rcHold(p_line_id, p_call_id); }

        public void rcRetrieve(string p_line_id, ulong p_call_id) { mqtt.rcRetrieve(p_line_id, p_call_id); }

        public void rcDivert(string p_line_id, string p_number) { mqtt.rcDivert(p_line_id, p_number); }

        public void rcTransfer(string p_line_id, ulong p_call_id1, ulong p_call_id2) { mqtt.rcTransfer(p_line_id, p_call_id1, p_call_id2); }

        public void rcConf(string p_line_id) { mqtt.rcConf(p_line_id); }
        #endregion

        #region Types
        /// <summary>
        /// One call. The e_s* states come from the server's call events; RINGING, CALLING,
        /// DIALING, PICKED_UP and eStreamsRunning are the states the program's panels use.
        /// </summary>
        public class CallInfo
        {
            public enum State { e_sIdle, e_sProcess, e_sBusy, e_sRingback, e_sPreRing, e_sRing, e_sConnected, e_sHold, e_sTransfer, e_sClose, e_sError, RINGING, CALLING, DIALING, PICKED_UP, eStreamsRunning }

            public ulong callId;
            public ulong oldCallId;
            public int duration;
            public State state;
            public string myInfoNumber;
            public string myInfoDialed;
            public bool myRedirectBy;
            public string myRedirectName;
            public string myRedirectNumber;
            public bool otherInfoIscaller;
            public string otherInfoName;
            public string otherInfoNumber;
            public string otherInfoDialed;
            public bool otherRedirectBy;
            public string otherRedirectName;
            public string otherRedirectNumber;
        }

        public class MevoInfo
        {
            public int nbNew;
            public int nbOld;
            public int nbQuota;
            public string typeEvent;
            public string timestampEvent;
            public string fromEvent;
        }

        public class FaxInfo
        {
            public int nbNew;
            public int nbOld;
            public string typeEvent;
            public string timestampEvent;
            public string fromEvent;
            public int pages;
        }

        public class CallMissingInfo
        {
            public string typeEvent;
            public string timestampEvent;
            public string numberEvent;
            public string alphaEvent;
        }

        /// <summary>Command received on the phone topic of the line.</summary>
        public class PhoneCallInfo
        {
            public string command;
            public string destination;
        }

        public class SoftphoneSession
        {
            public string id;
            public string type;
            public string name;
            public string state;
        }

        /// <summary>The user, the lines (tty) and the line selected for calls.</summary>
        public class PhoneInfo
        {
            public string givenName;
            public string lastName;
            public List<string> e164;
            public List<string> s164;
            public Tty[] tty;
            public string line_id_select;
            public string full_line_id_select;
        }

        public class Tty
        {
            public string line_id;
            public string full_line_id;
            public string model;
        }

        public class DirectoryEntry
        {
            public string givenName;
            public string lastName;
            public string mobile;
            public string phoneNumber;
        }

        public class CurrentUserT
        {
            public CurrentUserDataT data;
        }

        public class CurrentUserDataT
        {
            public SsoT sso;
        }

        public class SsoT
        {
            /// <summary>"user@company", the MQTT username.</summary>
            public object login;
        }

        public class MiniTokenT
        {
            public MiniTokenDataT data;
        }

        public class MiniTokenDataT
        {
            /// <summary>The MQTT password.</summary>
            public string mini_token;
        }

        public class SipAccount
        {
            public string uuid;
            public string ident;
            public string password;
            public string stun;
            public string domain;
            public string proxy;
            public string[] codecs;
        }
        #endregion
    }
}
