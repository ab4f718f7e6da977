/*
 * Wraps one SIP softphone account for the window. newAmsip stores the account settings,
 * initialises the stack through amsipapi, enables the 20 ms poll timer when that succeeds, and
 * then asks for registration. Each timer tick has amsipapi handle one pending stack event, which
 * updates sip_call_collection and fires the matching delegate, and then points CurrentSipCall at
 * the first open call. Call actions (dial, answer, reject, stop, hold, mute, DTMF, transfer) take
 * or look up a SipCall and pass its identifiers to amsipapi, whose negative results mean failure.
 * OnAmsipStatusObj is called directly in AmsipInit; the other delegates are called through null
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;

namespace cti
{
    public class Amsip
    {
        /// <summary>
        /// Refreshed on each timer tick to the first entry of sip_call_collection. It is null while
        /// no call is open and moves to the next call once the first one is removed.
        /// </summary>
        public SipCall CurrentSipCall;

        /// <summary>
        /// Each call delegate receives the SipCall in sip_call_collection that the stack event
        /// concerns. amsipapi.API_process_events invokes them on the UI thread when a WPF
        /// application is running and skips any that are unassigned.
        /// </summary>
        public delegate void OnAmsipEventCallNew(SipCall call);
        public delegate void OnAmsipEventCallRemove(SipCall call);
        public delegate void OnAmsipEventCallInitial1xxAnswerReceived(SipCall call);
        public delegate void OnAmsipEventCallInitial2xxAnswerReceived(SipCall call);
        public delegate void OnAmsipEventCallInitial2xxAnswerSent(SipCall call);
        public delegate void OnAmsipEventCallMediaUpdate2xxAnswerReceived(SipCall call);
        public delegate void OnAmsipEventCallMediaUpdate2xxAnswerSent(SipCall call);
        public delegate void OnAmsipEventCallOtherRequestReceived(SipCall call);
        public delegate void OnAmsipEventCallOtherAnswerReceived(SipCall call);

        /// <summary>
        /// network_started is true only when the stack initialised. The last argument carries the
        /// stack's status text in both cases.
        /// </summary>
        public delegate void OnAmsipStatus(string username, bool network_started, string error);
        /// <summary>
        /// Raised for both registration success and failure, with code and reason taken from the
        /// stack event and username set to the identity given to newAmsip.
        /// </summary>
        public delegate void OnAmsipRegistrationStatus(string username, int code, string reason);

        public MainWindow mainWindow = null;

        // Local Member
        public Collection<SipCall> sip_call_collection = new Collection<SipCall>();
        /// <summary>
        /// sip_call_collection above holds the open calls in arrival order and is kept up to date
        /// by amsipapi. When the stack reports a call closed or released, amsipapi moves that call
        /// into this collection, in the order the calls ended.
        /// </summary>
        public Collection<SipCall> sip_terminated_call_collection = new Collection<SipCall>();

        #region Vars

        // Main AMSIP API object
        private amsipapi my_api = new amsipapi();
        /// <summary>
        /// Account settings saved by newAmsip and handed to the stack in AmsipInit. domain is also
        /// used to build the dial URI in AmsipSessionStart.
        /// </summary>
        private string uuid;
        private string ident;
        private string passw;
        private string stun;
        private string domain;
        private string proxy;
        private string[] codecs;
        public bool double_call = false;


        /// <summary>
        /// Polls the stack. The constructor leaves it disabled until AmsipInit succeeds. Elapsed
        /// runs on a thread-pool thread, so each tick relies on amsipapi to move the event work
        /// onto the UI thread.
        /// </summary>
        System.Timers.Timer aTimer = new System.Timers.Timer();

        #endregion

        #region All Delegate from API

        /// <summary>
        /// OnAmsipStatusObj must be assigned before newAmsip, because AmsipInit invokes it without
        /// a null check. The other callbacks may stay null.
        /// </summary>
        public OnAmsipStatus OnAmsipStatusObj;
        public OnAmsipRegistrationStatus OnAmsipRegistrationStatusObj;
        public OnAmsipEventCallNew OnAmsipEventCallNewObj;
        public OnAmsipEventCallRemove OnAmsipEventCallRemoveObj;
        public OnAmsipEventCallInitial1xxAnswerReceived OnAmsipEventCallInitial1xxAnswerReceivedObj;
        public OnAmsipEventCallInitial2xxAnswerReceived OnAmsipEventCallInitial2xxAnswerReceivedObj;
        public OnAmsipEventCallInitial2xxAnswerSent OnAmsipEventCallInitial2xxAnswerSentObj;
        public OnAmsipEventCallMediaUpdate2xxAnswerReceived OnAmsipEventCallMediaUpdate2xxAnswerReceivedObj;
        public OnAmsipEventCallMediaUpdate2xxAnswerSent OnAmsipEventCallMediaUpdate2xxAnswerSentObj;
        public OnAmsipEventCallOtherRequestReceived OnAmsipEventCallOtherRequestReceivedObj;
        public OnAmsipEventCallOtherAnswerReceived OnAmsipEventCallOtherAnswerReceivedObj;

        #endregion

        #region Constructor
        /// <summary>
        /// Removing the handler before adding it leaves a single Elapsed subscription. The timer
        /// stays off, so nothing polls the stack until AmsipInit turns it on.
        /// </summary>
        public Amsip() 
        {
            aTimer.Elapsed -= OnTimedEvent;
            aTimer.Elapsed += OnTimedEvent;
            aTimer.Interval = 20;
            aTimer.Enabled = false;
        }

        /// <summary>
        /// Settings must be stored first because AmsipInit reads them. StartRegister then runs
        /// after AmsipInit whatever its result.
        /// </summary>
        public void newAmsip(string uuid, string ident, string passw, string stun, string domain, string proxy, string[] codecs) 
        {
            this.uuid = uuid;
            this.ident = ident;
            this.passw = passw;
            this.stun = stun;
            this.domain = domain;
            this.proxy = proxy;
            this.codecs = codecs;

            AmsipInit();

            StartRegister();
        }
        #endregion

        #region Protected

        /// <summary>
        /// stopTimer and startTimer pause and resume event polling without touching the stack.
        /// While polling is stopped, no stack event is handled and no delegate fires.
        /// </summary>
        public void stopTimer()
        {
            aTimer.Enabled = false;
        }
        public void startTimer()
        {
            aTimer.Enabled = true;
        }

        /// <summary>
        /// Polling is turned off before the reset so that later ticks do not poll a reset stack. A
        /// tick already running can still finish. Returns the reset result, negative on failure.
        /// </summary>
        public int stopAmsip()
        {
            aTimer.Enabled = false;

            return my_api.API_am_reset();
        }

        /// <summary>
        /// Handles at most one stack event per tick, so at a 20 ms interval about fifty per second.
        /// The result is 0 when nothing was waiting and 1 otherwise, so CurrentSipCall is refreshed
        /// on every tick.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (my_api.API_process_events(this) >= 0)
            {
                SipCall call = GetActiveCall();
                if (call != CurrentSipCall)
                {
                    CurrentSipCall = call;
                }
            }
        }

        /// <summary>
        /// The outcome arrives later as a stack event and is reported through
        /// OnAmsipRegistrationStatusObj. The register call's own return value is not used here.
        /// </summary>
        public void StartRegister()
        {
            my_api.API_am_register(this);
        }

        /// <summary>
        /// Builds a text report of a call's media streams. If audio figures are available, video
        /// figures are appended when present. If audio figures are not available, screensharing and
        /// data-events figures are each tried on their own. Rates are divided by 1000 and printed
        /// as doubles, so an upload_rate of 64000 shows as 64.
        /// </summary>
        private String ClickGetStatistics(SipCall call)
        {
            // One stats value is reused for every stream. A successful query overwrites all nine
            // fields, while a failed one leaves them unchanged, which is why each block is printed
            // only inside its own success check.
            AM_BANDWIDTH_STATS bandwidth_stats = new AM_BANDWIDTH_STATS();

            string output = "call statistics: " + Environment.NewLine;

            if (my_api.API_am_session_get_audio_bandwidth(call.did, ref bandwidth_stats) >= 0)
            {
                output += "RTP -> IN: " + bandwidth_stats.incoming_received.ToString() + Environment.NewLine; ;
                output += "RTP -> OUT: " + bandwidth_stats.outgoing_sent.ToString() + Environment.NewLine;
                output += "RTP -> LOSS: " + bandwidth_stats.incoming_packetloss.ToString() + Environment.NewLine;
                output += "RTP -> LATE: " + bandwidth_stats.incoming_outoftime.ToString() + Environment.NewLine;
                output += "upload -> : " + ((double)bandwidth_stats.upload_rate / 1000).ToString() + Environment.NewLine;
                output += "download -> : " + ((double)bandwidth_stats.download_rate / 1000).ToString() + Environment.NewLine;
                output += "av. jitter: " + bandwidth_stats.incoming_average_jitter.ToString() + Environment.NewLine;
                output += "RTCP upload -> : " + ((double)bandwidth_stats.rtcp_upload_rate / 1000).ToString() + Environment.NewLine;
                output += "RTCP download -> : " + ((double)bandwidth_stats.rtcp_download_rate / 1000).ToString() + Environment.NewLine;
                if (my_api.API_am_session_get_video_bandwidth(call.did, ref bandwidth_stats) >= 0)
                {
                    output += "RTP VIDEO -> IN: " + bandwidth_stats.incoming_received.ToString() + Environment.NewLine; ;
                    output += "RTP VIDEO -> OUT: " + bandwidth_stats.outgoing_sent.ToString() + Environment.NewLine;
                    output += "RTP VIDEO -> LOSS: " + bandwidth_stats.incoming_packetloss.ToString() + Environment.NewLine;
                    output += "RTP VIDEO -> LATE: " + bandwidth_stats.incoming_outoftime.ToString() + Environment.NewLine;
                    output += "VIDEO upload -> : " + ((double)bandwidth_stats.upload_rate / 1000).ToString() + Environment.NewLine;
                    output += "VIDEO download -> : " + ((double)bandwidth_stats.download_rate / 1000).ToString() + Environment.NewLine;
                    output += "VIDEO av. jitter: " + bandwidth_stats.incoming_average_jitter.ToString() + Environment.NewLine;
                    output += "VIDEO RTCP upload -> : " + ((double)bandwidth_stats.rtcp_upload_rate / 1000).ToString() + Environment.NewLine;
                    output += "VIDEO RTCP download -> : " + ((double)bandwidth_stats.rtcp_download_rate / 1000).ToString() + Environment.NewLine;
                }
            }
            else
            {
                if (my_api.API_am_session_get_screensharing_bandwidth(call.did, ref bandwidth_stats) >= 0)
                {
                    output += "RTP SCREENSHARING -> IN: " + bandwidth_stats.incoming_received.ToString() + Environment.NewLine; ;
                    output += "RTP SCREENSHARING -> OUT: " + bandwidth_stats.outgoing_sent.ToString() + Environment.NewLine;
                    output += "RTP SCREENSHARING -> LOSS: " + bandwidth_stats.incoming_packetloss.ToString() + Environment.NewLine;
                    output += "RTP SCREENSHARING -> LATE: " + bandwidth_stats.incoming_outoftime.ToString() + Environment.NewLine;
                    output += "SCREENSHARING upload -> : " + ((double)bandwidth_stats.upload_rate / 1000).ToString() + Environment.NewLine;
                    output += "SCREENSHARING download -> : " + ((double)bandwidth_stats.download_rate / 1000).ToString() + Environment.NewLine;
                    output += "SCREENSHARING av. jitter: " + bandwidth_stats.incoming_average_jitter.ToString() + Environment.NewLine;
                    output += "SCREENSHARING RTCP upload -> : " + ((double)bandwidth_stats.rtcp_upload_rate / 1000).ToString() + Environment.NewLine;
                    output += "SCREENSHARING RTCP download -> : " + ((double)bandwidth_stats.rtcp_download_rate / 1000).ToString() + Environment.NewLine;
                }
                if (my_api.API_am_session_get_dataevents_bandwidth(call.did, ref bandwidth_stats) >= 0)
                {
                    output += "RTP DATAEVENTS -> IN: " + bandwidth_stats.incoming_received.ToString() + Environment.NewLine; ;
                    output += "RTP DATAEVENTS -> OUT: " + bandwidth_stats.outgoing_sent.ToString() + Environment.NewLine;
                    output += "RTP DATAEVENTS -> LOSS: " + bandwidth_stats.incoming_packetloss.ToString() + Environment.NewLine;
                    output += "RTP DATAEVENTS -> LATE: " + bandwidth_stats.incoming_outoftime.ToString() + Environment.NewLine;
                    output += "DATAEVENTS upload -> : " + ((double)bandwidth_stats.upload_rate / 1000).ToString() + Environment.NewLine;
                    output += "DATAEVENTS download -> : " + ((double)bandwidth_stats.download_rate / 1000).ToString() + Environment.NewLine;
                    output += "DATAEVENTS av. jitter: " + bandwidth_stats.incoming_average_jitter.ToString() + Environment.NewLine;
                    output += "DATAEVENTS RTCP upload -> : " + ((double)bandwidth_stats.rtcp_upload_rate / 1000).ToString() + Environment.NewLine;
                    output += "DATAEVENTS RTCP download -> : " + ((double)bandwidth_stats.rtcp_download_rate / 1000).ToString() + Environment.NewLine;
                }
            }
            return output;
        }

        /// <summary>
        /// Prints the stack's latest status text to the console between marker lines.
        /// </summary>
        public void verifStatus() 
        {
            Console.WriteLine("**********************");
            Console.WriteLine(my_api.rid_status);
            Console.WriteLine("**********************");
        }

        /// <summary>
        /// Returns the oldest open call, because amsipapi appends new calls and removes ended ones.
        /// Returns null when no call is open.
        /// </summary>
        public SipCall GetActiveCall()
        {
            if (sip_call_collection.Count > 0)
            {
                return sip_call_collection.ElementAt<SipCall>(0);
            }
            return null;
        }

        /// <summary>
        /// Sets the output sound card volume to 100.
        /// </summary>
        public void setSound100() 
        {
            my_api.API_am_option_set_volume_out_sound_card();
        }

        public List<string> getListSoundIn() 
        {
            return my_api.API_get_sound_in();
        }

        public List<string> getListSoundOut() 
        {
            return my_api.API_get_sound_out();
        }

        public string getSoundOut(int i) 
        {
            return my_api.API_get_sound_out(i);
        }

        public string getSoundIn(int i)
        {
            return my_api.API_get_sound_in(i);
        }
        #endregion

        #region AmSip
        /// <summary>
        /// On failure the timer stays off and OnAmsipStatusObj receives false with the stack's
        /// status text. On success polling is enabled before the callback runs.
        /// </summary>
        public void AmsipInit()
        {
            if (my_api.API_am_init(this, uuid, ident, passw, domain, proxy, stun, codecs) < 0)
            {
                OnAmsipStatusObj(ident, false, my_api.rid_status);
            }
            else
            {
                aTimer.Enabled = true;

                OnAmsipStatusObj(ident, true, my_api.rid_status);
            }
        }

        public void AmsipReset()
        {

        }

        /// <summary>
        /// Unlike GetActiveCall, this also returns null while the first call has no dialog yet,
        /// that is while its did is 0 or less, which lasts until the stack gives the call a dialog.
        /// </summary>
        public SipCall AmsipGetCurrentCall()
        {
            SipCall call = GetActiveCall();
            if (call == null)
                return null;
            if (call.did <= 0)
                return null;
            return call;
        }

        /// <summary>
        /// Sets the static MainWindow.callAccepted flag before dialing. The number is wrapped as a
        /// SIP URI, so 1234 becomes sip:1234@ followed by the configured domain. The stack's result
        /// is returned, negative on failure.
        /// </summary>
        public int AmsipSessionStart(string number)
        {
            MainWindow.callAccepted = true;
            return my_api.API_am_session_start(this, "sip:" + number + "@" + domain, 0);
        }

        /// <summary>
        /// Sends the key as an RTP DTMF tone on the call's dialog.
        /// </summary>
        public void AmsipSessionSendDTMF(SipCall call, char key)
        {
            my_api.API_am_session_send_rtp_dtmf(this, call, key);
        }
        /// <summary>
        /// Transfers the call whose remote number is dest_to to refer_to; only the first three open
        /// calls are searched. If neither number is found, an out-of-call REFER is sent between the
        /// two. If only dest_to is found, a blind REFER is sent on its dialog. If refer_to is
        /// found, the stack's refer-to URI for that call replaces the bare number, and it is sent
        /// out of call when dest_to is not found, or as an attended REFER on dest_to's dialog when
        /// it is.
        /// </summary>
        public void AmsipSessionTransfer(string dest_to, string refer_to)
        {
            Console.WriteLine("Transfert (SIP)");
            Console.WriteLine("Appel 1 : " + dest_to + " | Appel 2 : " + refer_to);
            int i;
            int did;
            int did_transfer = 0;
            int did_refer = 0, cid_refer = 0;
            string referTo;
            SipCall callTransfer;
            // A null number on either side returns without sending anything.
            if (dest_to == null)
                return;

            if (refer_to == null)
                return;

            // Slots 1 to 3 map to the first three calls in sip_call_collection, and a slot beyond
            // the count yields 0 and is skipped. This loop has no break, so when two calls share
            // dest_to the later slot wins. The comparison is case- and culture-sensitive and must
            // match RemoteCallerNumber exactly.
            for (i = 1; i < 4; i++)
            {
                int j = my_api.GetCallIndex(this, i);
                if (j <= 0)
                    continue;

                did = 0;

                // GetActiveDialog gives 0 for a call without a dialog, so such a call can never
                // become the transfer source.
                if (my_api.GetActiveDialog(this, j) > 0)
                    did = my_api.GetActiveDialog(this, j);

                if (did > 0)
                {
                    // Find returns null when the dialog has no SipCall in the collection; such a
                    // dialog matches nothing.
                    SipCall call = sip_call_collection.ToList().Find(e => e.did == did);
                    if (call != null && string.Compare(dest_to, call.RemoteCallerNumber) == 0)
                    {
                        did_transfer = did;
                    }
                }
            }

            // The loop stops at the slot whose dialog matched, so cid_refer keeps that slot's call
            // index for the attended transfer below.
            for (i = 1; i < 4; i++)
            {
                cid_refer = my_api.GetCallIndex(this, i);
                if (cid_refer <= 0)
                    continue;

                did = 0;

                if (my_api.GetActiveDialog(this, cid_refer) > 0)
                    did = my_api.GetActiveDialog(this, cid_refer);

                if (did > 0)
                {
                    SipCall call = sip_call_collection.ToList().Find(e => e.did == did);
                    if (call != null && string.Compare(refer_to, call.RemoteCallerNumber) == 0)
                    {
                        did_refer = did;
                        break;
                    }
                }
            }

            // Recupere le call qui est transfert de l'autre a chaud
            callTransfer = sip_call_collection.ToList().Find(e => e.transfer_did == did_transfer);

            // callTransfer is the call whose transfer_did equals the source dialog; amsipapi sets
            // transfer_did on the first 2xx or on the ACK. Example: with open calls to 100 and
            // 200, dest_to 100 and refer_to 200 give the first call's did and the second call's
            // did. The second call's refer-to URI is then sent on the first call's dialog, and the
            // second call's cid and did are recorded on the first call.
            if (did_refer == 0)
            {
                if (did_transfer == 0)
                {
                    my_api.API_am_session_refer_out_of_call(dest_to, refer_to);
                }
                else
                {
                    // Clearing refer_cid and refer_did marks this as a blind transfer with no
                    // replaced call.
                    if (callTransfer != null)
                    {
                        callTransfer.refer_cid = 0;
                        callTransfer.refer_did = 0;
                    }
                    my_api.API_am_session_refer(did_transfer, refer_to);
                }
            }
            else
            {
                // The stack's refer-to string for the second call is sent instead of the bare
                // number. If the stack returns none, nothing is sent.
                referTo = my_api.API_am_session_get_referto(did_refer);
                if (referTo == null)
                    return;
                if (did_transfer == 0)
                {
                    my_api.API_am_session_refer_out_of_call(dest_to, referTo);
                }
                else
                {
                    if (callTransfer != null)
                    {
                        // Recording the second call's cid and did links the two calls for the
                        // attended transfer. The REFER-accepted event later overwrites these
                        // fields with the values from the stack.
                        callTransfer.refer_cid = cid_refer;
                        callTransfer.refer_did = did_refer;
                    }
                    my_api.API_am_session_refer(did_transfer, referTo);
                }
            }
        }

        /// <summary>
        /// Hands both device indexes to the stack in a single call.
        /// </summary>
        internal void saveAudioInOut(int indexIn, int indexOut)
        {
            my_api.API_am_select_audios(indexIn, indexOut);
        }

        /// <summary>
        /// Toggles hold. amsipapi flips the call's audio_isonhold only when the stack accepts the
        /// request.
        /// </summary>
        public int AmsipSessionHold(SipCall call)
        {
            Console.WriteLine("Hold (SIP)");
            return my_api.API_am_session_hold(this, call);
        }

        /// <summary>
        /// Toggles mute based on the stack's own mute state for the dialog.
        /// </summary>
        public int AmsipSessionMute(SipCall call)
        {
            Console.WriteLine("Mute");
            return my_api.API_am_session_mute(this, call);
        }

        /// <summary>
        /// Sets MainWindow.callAccepted, then answers with status 200 using the call's tid and did.
        /// </summary>
        public int AmsipSessionAnswer(SipCall call)
        {
            Console.WriteLine("Accepter l'appel entrant");
            MainWindow.callAccepted = true;
            return my_api.API_am_session_answer(this, call);
        }

        /// <summary>
        /// Reject and stop both end the call through the same stack request, with status 486 on the
        /// call's cid and did.
        /// </summary>
        public int AmsipSessionReject(SipCall call)
        {
            Console.WriteLine("Rejeter l'appel entrant");
            return my_api.API_am_session_stop(this, call, 486);
        }

        public int AmsipSessionStop(SipCall call)
        {
            Console.WriteLine("Terminer l'appel actif");
            return my_api.API_am_session_stop(this, call, 486);
        }
        #endregion
    }
}
