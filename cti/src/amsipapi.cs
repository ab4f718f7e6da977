/*
 * Holds the plain call and dialog records with their status text, and the amsipapi adapter that
 * Amsip calls for every stack action. Each adapter method takes a SipCall or a dialog id, picks
 * the cid, tid or did the stack expects, and mostly returns the stack's result as it is. The
 * transfer helpers read call slots from Amsip.sip_call_collection, and event handling writes to
 * that same collection, so both sides share that list as their state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using amsip;

namespace cti
{
    public class AM_CALL
    {
        public int cid;
        public int tid;
        public int did;
        public string remote_address;
        public int transfer_cid;
        public int transfer_did;

        public int state;    /* state of the dialog*/

        public int cid_code;

        public string cid_status;

        // Position in call_list
        public int call_idx;


        /// <summary>
        /// Maps state to text by threshold: 0 or below is waiting, 1 is contacting, 2 is
        /// established and 3 is terminated, while 4 or above keeps the default text. For example,
        /// state 2 with remote_address 100 gives "&lt;--&gt; 100 //  Call established".
        /// </summary>
        public override String ToString()
        {
            string state_msg = "no call pending...";
            if (state < 1)
                state_msg = "---? "
                        + remote_address + " //  Waiting for answer from remote party";
            else if (state < 2)
                state_msg = "---> "
                        + remote_address + " //  Remote party is being contacted";
            else if (state < 3)
                state_msg = "<--> "
                        + remote_address + " //  Call established";
            else if (state < 4)
                state_msg = "---- "
                        + remote_address + " //  Call terminated";
            return state_msg;
        }
    }

    public class AM_DIALOG
    {
        public int cid;
        public int tid;
        public int did;
        public string remote_address;
        public int state;    /* state of the dialog*/

        public int cid_code;

        public string cid_status;
        public int audio_sendrecv = -1;
        public int video_sendrecv = -1;
        public int muted;

        public int refer_cid = -1; /* CID of the SUBSCRIBE negotiation. */
        public int refer_did = -1; /* DID of the SUBSCRIBE negotiation. */


        /// <summary>
        /// Uses the same thresholds as AM_CALL, but the first two states show the SIP status code
        /// and text instead of a fixed phrase. For example, state 0 with code 180 and status
        /// Ringing gives "---&gt; 100 // 180 Ringing".
        /// </summary>
        public override String ToString()
        {
            string state_msg = "no dialog pending...";
            if (state < 1)
                state_msg = "---> "
                        + remote_address + " // " + cid_code.ToString() + " " + cid_status;
            else if (state < 2)
                state_msg = "<---> "
                        + remote_address + " // " + cid_code.ToString() + " " + cid_status;
            else if (state < 3)
                state_msg = "<--> "
                        + remote_address + " //  Call established";
            else if (state < 4)
                state_msg = "---- "
                        + remote_address + " //  Call terminated";
            return state_msg;
        }
    }

    /// <summary>
    /// Drives the SIP stack (stand-in: stubs/amsip) for Amsip. Results below 0 are failures and
    /// rid_status is the stack's last status text. API_process_events takes one stack event on the
    /// UI thread, keeps Amsip.sip_call_collection in step and calls the matching Amsip delegate.
    /// </summary>
    public class amsipapi
    {
        /// <summary>
        /// Both are saved by API_am_init. ident is passed back with every registration result, and
        /// domain completes bare numbers in uri().
        /// </summary>
        private string ident;
        private string domain;

        /// <summary>
        /// Reads the stack's status on each access, so it shows the latest text rather than a
        /// stored copy.
        /// </summary>
        public string rid_status { get { return am.status; } }

        // A bare number becomes sip:number@domain; URIs are left as they are.
        private string uri(string to)
        {
            // For example, 200 becomes sip:200@ followed by the saved domain, while strings
            // starting with < or sip: pass through unchanged. domain must already have been set by
            // API_am_init.
            return to.StartsWith("<") || to.StartsWith("sip:") ? to : "sip:" + to + "@" + domain;
        }

        /// <summary>
        /// Extracts the user part of a SIP URI, which becomes RemoteCallerNumber for display and
        /// transfer matching. It takes the text after the first sip: and cuts it at @, ; or &gt;.
        /// For example, &lt;sip:100@host;tag=1&gt; gives 100, and a plain 100@host also gives 100.
        /// </summary>
        private static string number(string uri)
        {
            int at = uri.IndexOf("sip:");
            return (at < 0 ? uri : uri.Substring(at + 4)).Split('@', ';', '>')[0];
        }

        /// <summary>
        /// ident and domain are stored even when init fails, so uri() can still build URIs
        /// afterwards.
        /// </summary>
        public int API_am_init(Amsip amsip, string uuid, string ident, string passw, string domain, string proxy, string stun, string[] codecs)
        {
            this.ident = ident;
            this.domain = domain;
            return am.init(uuid, ident, passw, domain, proxy, stun, codecs);
        }

        public int API_am_reset() { return am.reset(); }

        public int API_am_register(Amsip amsip) { return am.register(); }

        public int API_am_session_start(Amsip amsip, string uri, int flags) { return am.session_start(uri); }

        /// <summary>
        /// Answers with status 200 using the transaction id and the dialog id.
        /// </summary>
        public int API_am_session_answer(Amsip amsip, SipCall call) { return am.session_answer(call.tid, call.did, 200); }

        public int API_am_session_stop(Amsip amsip, SipCall call, int code) { return am.session_stop(call.cid, call.did, code); }

        // Toggles: puts the call on hold, or off hold when it is held.
        public int API_am_session_hold(Amsip amsip, SipCall call)
        {
            // Chooses the request from the call's own flag: audio_isonhold 0 sends a hold and, on
            // success, becomes 1. A failed request leaves the flag unchanged. Each later 2xx
            // answer in API_process_events also resets the flag from the stack.
            int res = call.audio_isonhold == 0 ? am.session_hold(call.did) : am.session_off_hold(call.did);
            if (res >= 0)
                call.audio_isonhold = 1 - call.audio_isonhold;
            return res;
        }

        // Toggles mute.
        public int API_am_session_mute(Amsip amsip, SipCall call)
        {
            // Mute state is read from the stack for the dialog and is not stored on the SipCall.
            return am.is_muted(call.did) ? am.session_unmute(call.did) : am.session_mute(call.did);
        }

        public int API_am_session_send_rtp_dtmf(Amsip amsip, SipCall call, char key) { return am.session_send_dtmf(call.did, key); }

        /// <summary>
        /// Both REFER helpers pass their targets through uri(), so they accept bare numbers as well
        /// as full URIs.
        /// </summary>
        public int API_am_session_refer(int did, string refer_to) { return am.session_refer(did, uri(refer_to)); }

        public int API_am_session_refer_out_of_call(string dest_to, string refer_to) { return am.refer_out_of_call(uri(dest_to), uri(refer_to)); }

        public string API_am_session_get_referto(int did) { return am.get_referto(did); }

        /// <summary>
        /// Media 0 to 3 are audio, video, screensharing and data events, as the four wrappers below
        /// pass them. When the stack has no figures for that dialog and media, this returns -1
        /// without touching stats. Otherwise it copies all nine fields and returns 0.
        /// </summary>
        private int get_bandwidth(int did, int media, ref AM_BANDWIDTH_STATS stats)
        {
            am_bandwidth b = am.get_bandwidth(did, media);
            if (b == null)
                return -1;
            stats.upload_rate = b.upload_rate;
            stats.download_rate = b.download_rate;
            stats.incoming_received = b.incoming_received;
            stats.outgoing_sent = b.outgoing_sent;
            stats.incoming_packetloss = b.incoming_packetloss;
            stats.incoming_outoftime = b.incoming_outoftime;
            stats.incoming_average_jitter = b.incoming_average_jitter;
            stats.rtcp_upload_rate = b.rtcp_upload_rate;
            stats.rtcp_download_rate = b.rtcp_download_rate;
            return 0;
        }

        public int API_am_session_get_audio_bandwidth(int did, ref AM_BANDWIDTH_STATS stats) { return get_bandwidth(did, 0, ref stats); }

        public int API_am_session_get_video_bandwidth(int did, ref AM_BANDWIDTH_STATS stats) { return get_bandwidth(did, 1, ref stats); }

        public int API_am_session_get_screensharing_bandwidth(int did, ref AM_BANDWIDTH_STATS stats) { return get_bandwidth(did, 2, ref stats); }

        public int API_am_session_get_dataevents_bandwidth(int did, ref AM_BANDWIDTH_STATS stats) { return get_bandwidth(did, 3, ref stats); }

        public List<string> API_get_sound_in() { return am.sound_cards(true); }

        public List<string> API_get_sound_out() { return am.sound_cards(false); }

        // -1 gives the current device.
        public string API_get_sound_in(int i) { return am.sound_card(true, i); }

        public string API_get_sound_out(int i) { return am.sound_card(false, i); }

        public int API_am_select_audios(int indexIn, int indexOut) { return am.select_sound_cards(indexIn, indexOut); }

        public int API_am_option_set_volume_out_sound_card() { return am.set_volume_out(100); }

        // Call slots 1 to 3 are the calls in sip_call_collection order; the call index is the cid.
        public int GetCallIndex(Amsip amsip, int i)
        {
            // Example: with two open calls, slots 1 and 2 give their cids and slot 3 gives 0,
            // which Amsip skips.
            return i >= 1 && i <= amsip.sip_call_collection.Count ? amsip.sip_call_collection[i - 1].cid : 0;
        }

        public int GetActiveDialog(Amsip amsip, int call_index)
        {
            // Returns 0 when no open call has that cid, and also when the call exists but has no
            // dialog yet.
            SipCall call = amsip.sip_call_collection.FirstOrDefault(c => c.cid == call_index);
            return call == null ? 0 : call.did;
        }

        /// <summary>
        /// Returns 1 when an event was handled, 0 when none was waiting. Runs on the UI thread, where
        /// the panels read sip_call_collection, so the delegates may touch the window.
        /// </summary>
        public int API_process_events(Amsip amsip)
        {
            // When called from the timer thread, the method re-runs itself synchronously on the UI
            // thread and returns that result, so the timer thread waits for it. Without a WPF
            // application it runs on the calling thread.
            System.Windows.Threading.Dispatcher ui = System.Windows.Application.Current?.Dispatcher;
            if (ui != null && !ui.CheckAccess())
                return ui.Invoke(() => API_process_events(amsip));

            // Only one event is taken per call. The cid lookup happens before the type is checked
            // because most branches need the call.
            am_event e = am.get_event();
            if (e == null)
                return 0;
            EXOSIP_EVENT_TYPE type = (EXOSIP_EVENT_TYPE)e.type;
            SipCall call = amsip.sip_call_collection.FirstOrDefault(c => c.cid == e.cid);
            // Registration events carry no call, so they are handled before the lookup result is
            // used.
            if (type == EXOSIP_EVENT_TYPE.EXOSIP_REGISTRATION_SUCCESS || type == EXOSIP_EVENT_TYPE.EXOSIP_REGISTRATION_FAILURE)
            {
                amsip.OnAmsipRegistrationStatusObj?.Invoke(ident, e.code, e.reason);
                return 1;
            }
            // An incoming INVITE and the proceeding answer to an outgoing call both create a new
            // SipCall at the end of the collection. isIncomingCall tells the two apart, and
            // RemoteCallerNumber holds the user part of the remote URI.
            if (type == EXOSIP_EVENT_TYPE.EXOSIP_CALL_INVITE || type == EXOSIP_EVENT_TYPE.EXOSIP_CALL_PROCEEDING)
            {
                call = new SipCall { cid = e.cid, tid = e.tid, did = e.did, id_call = e.cid, RemoteCallerNumber = number(e.remote_uri),
                    isIncomingCall = type == EXOSIP_EVENT_TYPE.EXOSIP_CALL_INVITE };
                amsip.sip_call_collection.Add(call);
                amsip.OnAmsipEventCallNewObj?.Invoke(call);
                return 1;
            }
            // An event whose cid matches no open call is consumed and still counts as handled.
            // This includes a second close event after the call has already been moved out.
            if (call == null)
                return 1;
            switch (type)
            {
                case EXOSIP_EVENT_TYPE.EXOSIP_CALL_RINGING:
                    amsip.OnAmsipEventCallInitial1xxAnswerReceivedObj?.Invoke(call);
                    break;
                case EXOSIP_EVENT_TYPE.EXOSIP_CALL_ANSWERED:
                    // The first 2xx gives the dialog; later ones answer our hold / off hold re-INVITEs.
                    if (call.did > 0)
                    {
                        call.audio_isonhold = e.onhold ? 1 : 0;
                        amsip.OnAmsipEventCallMediaUpdate2xxAnswerReceivedObj?.Invoke(call);
                    }
                    else
                    {
                        // transfer_did is set together with did so that AmsipSessionTransfer can
                        // find this call as the transfer source.
                        call.did = call.transfer_did = e.did;
                        amsip.OnAmsipEventCallInitial2xxAnswerReceivedObj?.Invoke(call);
                    }
                    break;
                case EXOSIP_EVENT_TYPE.EXOSIP_CALL_ACK:
                    // Once our 2xx is acknowledged, transfer_did is tied to the dialog, as the
                    // first 2xx does for outgoing calls.
                    call.transfer_did = call.did;
                    amsip.OnAmsipEventCallInitial2xxAnswerSentObj?.Invoke(call);
                    break;
                case EXOSIP_EVENT_TYPE.EXOSIP_CALL_MESSAGE_ANSWERED:
                    // REFER accepted: the call it replaces, none for a blind transfer.
                    call.refer_cid = e.refer_cid;
                    call.refer_did = e.refer_did;
                    amsip.OnAmsipEventCallOtherAnswerReceivedObj?.Invoke(call);
                    break;
                case EXOSIP_EVENT_TYPE.EXOSIP_CALL_CLOSED:
                case EXOSIP_EVENT_TYPE.EXOSIP_CALL_RELEASED:
                    // The call leaves the open list before the remove delegate runs. Handlers
                    // therefore see sip_call_collection without it, and GetActiveCall moves on to
                    // the next call.
                    amsip.sip_call_collection.Remove(call);
                    amsip.sip_terminated_call_collection.Add(call);
                    amsip.OnAmsipEventCallRemoveObj?.Invoke(call);
                    break;
            }
            return 1;
        }
    }
}
