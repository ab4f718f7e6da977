// Stand-in for the native amsip SIP/RTP stack that cti.amsipapi drives (the real library is not to
// be had). No network: the account, the calls and their dialogs, hold, mute, DTMF, refer and the
// sound-card choice are kept in memory, and each signalling step goes into an event queue as the
// far end would answer it. A started call rings, then is answered after answer_delay_ms;
// incoming_call makes a call arrive: once registered, each datagram on the loopback port of the
// program's "sip_port" setting (sent by the server stand-in) is a caller's URI that calls in.
// Event types follow the eXosip numbering (cti.EXOSIP_EVENT_TYPE).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace amsip
{
    public class am_event
    {
        public int type, cid, tid, did, code, refer_cid, refer_did;
        public string reason, remote_uri;
        public bool onhold;
        internal DateTime due;
    }

    public class am_bandwidth
    {
        public float upload_rate, download_rate, incoming_average_jitter, rtcp_upload_rate, rtcp_download_rate;
        public int incoming_received, outgoing_sent, incoming_packetloss, incoming_outoftime;
    }

    public static class am
    {
        public const int REGISTRATION_SUCCESS = 0, REGISTRATION_FAILURE = 1, CALL_INVITE = 2, CALL_PROCEEDING = 5,
            CALL_RINGING = 6, CALL_ANSWERED = 7, CALL_ACK = 12, CALL_MESSAGE_ANSWERED = 16, CALL_CLOSED = 21, CALL_RELEASED = 22;

        class call
        {
            public int cid, tid, did;
            public string remote, dtmf = "";
            public bool incoming, answered, onhold, muted;
            public DateTime answered_at;
        }

        static readonly object sync = new object();
        static readonly List<call> calls = new List<call>();
        static readonly List<am_event> events = new List<am_event>();
        static int last_id, sound_in, sound_out, volume_out = 100;
        static bool initialized;
        static UdpClient listener;
        static string ident, password, domain;
        public static int answer_delay_ms = 2000;
        public static string status = "";

        static int fail(string why)
        {
            status = why;
            return -1;
        }

        static void push(int type, call c, int code, string reason, int delay_ms)
        {
            am_event e = new am_event { type = type, code = code, reason = reason, due = DateTime.Now.AddMilliseconds(delay_ms) };
            if (c != null)
            {
                e.cid = c.cid; e.tid = c.tid; e.did = c.did; e.remote_uri = c.remote; e.onhold = c.onhold;
            }
            events.Add(e);
            status = code + " " + reason;
        }

        static call answered(int did)
        {
            return calls.Find(c => c.did == did && c.did > 0 && c.answered);
        }

        /// <summary>
        /// In this stub, uuid, proxy, stun and codecs are ignored and nothing is contacted: init
        /// only checks that ident and domain are non-empty and stores the account. A real SIP stack
        /// uses the proxy and STUN server to reach the network.
        /// </summary>
        public static int init(string uuid, string ident, string password, string domain, string proxy, string stun, string[] codecs)
        {
            lock (sync)
            {
                if (string.IsNullOrEmpty(ident) || string.IsNullOrEmpty(domain))
                    return fail("init: no identity or domain");
                am.ident = ident; am.password = password; am.domain = domain;
                initialized = true;
                status = "initialized sip:" + ident + "@" + domain;
                return 0;
            }
        }

        public static int reset()
        {
            lock (sync)
            {
                calls.Clear();
                events.Clear();
                initialized = false;
                status = "reset";
                return 0;
            }
        }

        /// <summary>The registrar answers 200 when a password is set, 401 otherwise.</summary>
        public static int register()
        {
            lock (sync)
            {
                if (!initialized)
                    return fail("register: not initialized");
                bool ok = !string.IsNullOrEmpty(password);
                push(ok ? REGISTRATION_SUCCESS : REGISTRATION_FAILURE, null, ok ? 200 : 401, ok ? "OK" : "Unauthorized", 0);
                if (ok)
                    listen();
                return ++last_id;
            }
        }

        static void listen()
        {
            string port = ConfigurationManager.AppSettings["sip_port"];
            if (listener != null || string.IsNullOrEmpty(port))
                return;
            try
            {
                listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(port)));
            }
            catch (SocketException e)
            {
                status = "listen: " + e.Message;
                return;
            }
            Task.Run(async () =>
            {
                while (true)
                    incoming_call(Encoding.UTF8.GetString((await listener.ReceiveAsync()).Buffer));
            });
        }

        public static int session_start(string uri)
        {
            lock (sync)
            {
                if (!initialized)
                    return fail("session_start: not initialized");
                call c = new call { cid = ++last_id, tid = ++last_id, remote = uri };
                calls.Add(c);
                push(CALL_PROCEEDING, c, 100, "Trying", 0);
                push(CALL_RINGING, c, 180, "Ringing", 0);
                push(CALL_ANSWERED, c, 200, "OK", answer_delay_ms);
                return c.cid;
            }
        }

        public static int incoming_call(string uri)
        {
            lock (sync)
            {
                if (!initialized)
                    return fail("incoming_call: not initialized");
                call c = new call { cid = ++last_id, tid = ++last_id, did = ++last_id, remote = uri, incoming = true };
                calls.Add(c);
                push(CALL_INVITE, c, 0, "INVITE", 0);
                return c.cid;
            }
        }

        public static int session_answer(int tid, int did, int code)
        {
            lock (sync)
            {
                call c = calls.Find(x => x.incoming && !x.answered && x.did == did);
                if (c == null)
                    return fail("answer: no such ringing call");
                c.answered = true;
                c.answered_at = DateTime.Now;
                push(CALL_ACK, c, code, "ACK", 0);
                return 0;
            }
        }

        /// <summary>An answered call is ended with BYE, a ringing one is declined or cancelled with code.</summary>
        public static int session_stop(int cid, int did, int code)
        {
            lock (sync)
            {
                call c = calls.Find(x => x.cid == cid);
                if (c == null)
                    return fail("stop: no such call");
                calls.Remove(c);
                push(CALL_RELEASED, c, c.answered ? 200 : code, c.answered ? "BYE" : "terminated", 0);
                return 0;
            }
        }

        static int set_hold(int did, bool hold)
        {
            lock (sync)
            {
                call c = answered(did);
                if (c == null || c.onhold == hold)
                    return fail("hold: no such answered call in that state");
                c.onhold = hold;
                push(CALL_ANSWERED, c, 200, hold ? "OK (hold)" : "OK (off hold)", 0);
                return 0;
            }
        }

        public static int session_hold(int did) { return set_hold(did, true); }

        public static int session_off_hold(int did) { return set_hold(did, false); }

        /// <summary>
        /// Here muting only sets a flag, which is_muted and get_bandwidth read. This stub captures
        /// and sends no audio in either state, whereas a real RTP stack stops sending the
        /// microphone's sound.
        /// </summary>
        static int set_mute(int did, bool mute)
        {
            lock (sync)
            {
                call c = answered(did);
                if (c == null)
                    return fail("mute: no such answered call");
                c.muted = mute;
                return 0;
            }
        }

        public static int session_mute(int did) { return set_mute(did, true); }

        public static int session_unmute(int did) { return set_mute(did, false); }

        public static bool is_muted(int did)
        {
            lock (sync) { call c = answered(did); return c != null && c.muted; }
        }

        /// <summary>
        /// In this stub an accepted key is only appended to the call's dtmf string, and nothing
        /// reaches the far end. A real RTP stack transmits the tone over the call.
        /// </summary>
        public static int session_send_dtmf(int did, char key)
        {
            lock (sync)
            {
                call c = answered(did);
                if (c == null || c.onhold || "0123456789*#ABCD".IndexOf(char.ToUpperInvariant(key)) < 0)
                    return fail("dtmf: no running call or not a DTMF key");
                c.dtmf += key;
                return 0;
            }
        }

        /// <summary>Refer-To of an answered call: its URI with a Replaces naming the dialog.</summary>
        public static string get_referto(int did)
        {
            lock (sync)
            {
                call c = answered(did);
                return c == null ? null : "<" + c.remote + "?Replaces=" + c.cid + ">";
            }
        }

        /// <summary>
        /// The far end accepts (202), calls refer_to and leaves: the call is closed, and so is a
        /// call of ours that refer_to replaces (attended transfer).
        /// </summary>
        public static int session_refer(int did, string refer_to)
        {
            lock (sync)
            {
                call c = answered(did);
                if (c == null || string.IsNullOrEmpty(refer_to))
                    return fail("refer: no such answered call");
                int at = refer_to.IndexOf("Replaces=");
                call replaced = null;
                if (at >= 0)
                {
                    string id = refer_to.Substring(at + 9).Split('>', ';', '%', '&')[0];
                    replaced = calls.Find(x => x != c && x.cid.ToString() == id);
                }
                push(CALL_MESSAGE_ANSWERED, c, 202, "Accepted", 0);
                events[events.Count - 1].refer_cid = replaced == null ? 0 : replaced.cid;
                events[events.Count - 1].refer_did = replaced == null ? 0 : replaced.did;
                foreach (call x in new[] { c, replaced })
                {
                    if (x == null)
                        continue;
                    calls.Remove(x);
                    push(CALL_CLOSED, x, 200, "BYE", 0);
                }
                return 0;
            }
        }

        public static int refer_out_of_call(string dest_uri, string refer_to)
        {
            lock (sync)
            {
                if (!initialized || string.IsNullOrEmpty(dest_uri) || string.IsNullOrEmpty(refer_to))
                    return fail("refer: not initialized or no target");
                status = "REFER " + dest_uri + " to " + refer_to;
                return ++last_id;
            }
        }

        /// <summary>
        /// media 0 is audio, the only stream here: 50 packets a second each way since the answer,
        /// G.711 with RTP headers (80 kbit/s), nothing while on hold; RTCP is 5% of that.
        /// </summary>
        public static am_bandwidth get_bandwidth(int did, int media)
        {
            lock (sync)
            {
                call c = answered(did);
                if (c == null || media != 0)
                    return null;
                int packets = (int)((DateTime.Now - c.answered_at).TotalSeconds * 50);
                float rate = c.onhold ? 0 : 80000;
                return new am_bandwidth { incoming_received = packets, outgoing_sent = c.muted ? 0 : packets, upload_rate = c.muted ? 0 : rate,
                    download_rate = rate, rtcp_upload_rate = rate / 20, rtcp_download_rate = rate / 20 };
            }
        }

        /// <summary>
        /// Pops the first event that is due, or null. Events of a call that has ended meanwhile are
        /// dropped; an answer taken from the queue gives the call its dialog id.
        /// </summary>
        public static am_event get_event()
        {
            lock (sync)
            {
                am_event e = events.Find(x => x.due <= DateTime.Now);
                if (e == null)
                    return null;
                events.Remove(e);
                call c = calls.Find(x => x.cid == e.cid);
                if (c == null && e.cid != 0 && e.type != CALL_CLOSED && e.type != CALL_RELEASED)
                    return get_event();
                if (e.type == CALL_ANSWERED && !c.answered)
                {
                    c.answered = true;
                    c.answered_at = DateTime.Now;
                    c.did = e.did = ++last_id;
                }
                return e;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct wave_caps
        {
            public ushort mid, pid;
            public uint driver_version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string name;
            public uint formats;
            public ushort channels, reserved;
            public uint support;
        }

        [DllImport("winmm.dll")] static extern int waveInGetNumDevs();
        [DllImport("winmm.dll")] static extern int waveOutGetNumDevs();
        [DllImport("winmm.dll", CharSet = CharSet.Unicode)] static extern int waveInGetDevCapsW(IntPtr id, ref wave_caps caps, int size);
        [DllImport("winmm.dll", CharSet = CharSet.Unicode)] static extern int waveOutGetDevCapsW(IntPtr id, ref wave_caps caps, int size);

        /// <summary>The system's wave devices (winmm), or one "default" device where there is no winmm.</summary>
        public static List<string> sound_cards(bool input)
        {
            List<string> list = new List<string>();
            try
            {
                int n = input ? waveInGetNumDevs() : waveOutGetNumDevs();
                for (int i = 0; i < n; i++)
                {
                    wave_caps caps = new wave_caps();
                    int res = input ? waveInGetDevCapsW((IntPtr)i, ref caps, Marshal.SizeOf(caps)) : waveOutGetDevCapsW((IntPtr)i, ref caps, Marshal.SizeOf(caps));
                    if (res == 0)
                        list.Add(caps.name);
                }
            }
            catch (Exception) { }
            if (list.Count == 0)
                list.Add("default");
            return list;
        }

        /// <summary>Name of card i, or of the selected card when i is negative; null past the list.</summary>
        public static string sound_card(bool input, int i)
        {
            List<string> list = sound_cards(input);
            if (i < 0)
                i = input ? sound_in : sound_out;
            return i < list.Count ? list[i] : null;
        }

        /// <summary>A negative index keeps that side's current card.</summary>
        public static int select_sound_cards(int index_in, int index_out)
        {
            if (index_in >= sound_cards(true).Count || index_out >= sound_cards(false).Count)
                return fail("select: no such sound card");
            if (index_in >= 0) sound_in = index_in;
            if (index_out >= 0) sound_out = index_out;
            return 0;
        }

        /// <summary>
        /// This stub only stores the percentage and plays no sound, so the volume changes nothing
        /// audible. A real stack applies it to the call's playback.
        /// </summary>
        public static int set_volume_out(int percent)
        {
            if (percent < 0 || percent > 100)
                return fail("volume out of range");
            volume_out = percent;
            return 0;
        }
    }
}
