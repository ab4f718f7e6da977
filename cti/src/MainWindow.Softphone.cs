using System.Linq;
using mcms;

namespace cti
{
    // Softphone (activCTI): starts ManagePanel.amsip with the SIP account of the configuration and
    // turns its call events into the CallInfos of active_call / hold_call / wait_call, as the MQTT
    // path does for the desk line. amsipapi calls these handlers on the UI thread.
    public partial class MainWindow
    {
        private static readonly log4net.ILog log_softphone = log4net.LogManager.GetLogger("MainWindow.Softphone");

        // Softphone call ids, apart from the server's.
        private static ulong sip_call_id = 1UL << 62;

        partial void start_softphone()
        {
            Amsip amsip = ManagePanel.amsip;
            amsip.mainWindow = this;
            amsip.OnAmsipStatusObj = on_sip_status;
            amsip.OnAmsipRegistrationStatusObj = on_sip_registration;
            amsip.OnAmsipEventCallNewObj = on_sip_call_new;
            amsip.OnAmsipEventCallRemoveObj = on_sip_call_remove;
            amsip.OnAmsipEventCallInitial1xxAnswerReceivedObj = on_sip_call_ringback;
            amsip.OnAmsipEventCallInitial2xxAnswerReceivedObj = on_sip_call_answered;
            amsip.OnAmsipEventCallInitial2xxAnswerSentObj = on_sip_call_answered;
            amsip.OnAmsipEventCallMediaUpdate2xxAnswerReceivedObj = on_sip_call_media;
            amsip.OnAmsipEventCallMediaUpdate2xxAnswerSentObj = on_sip_call_media;

            WindowsApi.SipAccount sip = Tools.Inst.jmcms.sip;
            amsip.newAmsip(sip.uuid, sip.ident, sip.password, sip.stun, sip.domain, sip.proxy, sip.codecs);

            // The devices saved by AudioPopup; -1 (nothing saved) keeps the stack's own.
            double sound_in = Tools.Inst.get_double_registry("sound_in");
            double sound_out = Tools.Inst.get_double_registry("sound_out");
            if (sound_in != -1 || sound_out != -1)
                amsip.saveAudioInOut((int)sound_in, (int)sound_out);
        }

        private void on_sip_status(string username, bool network_started, string error)
        {
            log_softphone.Info("(MainWindow::on_sip_status) [" + username + "] started [" + network_started + "] " + error);
        }

        private void on_sip_registration(string username, int code, string reason)
        {
            log_softphone.Info("(MainWindow::on_sip_registration) [" + username + "] " + code + " " + reason);
        }

        private static WindowsApi.CallInfo find_call_info(SipCall call)
        {
            return active_call.Concat(hold_call).Concat(wait_call).FirstOrDefault(c => c != null && c.otherInfoNumber == call.RemoteCallerNumber);
        }

        // A new incoming call rings in active_call, or in wait_call when another call is there.
        private void on_sip_call_new(SipCall call)
        {
            WindowsApi.CallInfo info = new WindowsApi.CallInfo();
            info.callId = ++sip_call_id;
            info.otherInfoNumber = call.RemoteCallerNumber;
            info.otherInfoIscaller = call.isIncomingCall;
            info.state = call.isIncomingCall ? WindowsApi.CallInfo.State.RINGING : WindowsApi.CallInfo.State.CALLING;
            call_sip = ManagePanel.amsip.sip_call_collection.Count;
            if (call.isIncomingCall && active_call.Count + hold_call.Count > 0)
            {
                wait_call.Add(info);
                ManagePanel.amsip.double_call = true;
            }
            else
                active_call.Add(info);
            if (call.isIncomingCall)
            {
                IncomingCallRinger.StartRinging_file();
                show_incoming_toast(info);
                open_call_link(info.otherInfoNumber);
            }
            refresh_calls();
        }

        private void on_sip_call_ringback(SipCall call)
        {
            IncomingCallRinger.StartRingback_file();
        }

        private void on_sip_call_answered(SipCall call)
        {
            WindowsApi.CallInfo info = find_call_info(call);
            if (info == null)
                return;
            IncomingCallRinger.StopRinging_file();
            if (info.state == WindowsApi.CallInfo.State.RINGING)
                close_incoming_toast(info.callId);
            wait_call.Remove(info);
            if (!active_call.Contains(info))
                active_call.Add(info);
            info.state = WindowsApi.CallInfo.State.PICKED_UP;
            if (wait_call.Count == 0)
                ManagePanel.amsip.double_call = false;
            refresh_calls();
        }

        // Hold / off hold done: a held call keeps its streams (eStreamsRunning), which HoldCall offers
        // to retrieve and transfer.
        private void on_sip_call_media(SipCall call)
        {
            WindowsApi.CallInfo info = find_call_info(call);
            if (info == null)
                return;
            if (call.audio_isonhold == 1 && !hold_call.Contains(info))
            {
                active_call.Remove(info);
                hold_call.Add(info);
                // The hold beep, as on the desk line, unless a ring or ringback is playing.
                if (!active_call.Concat(wait_call).Any(c => c.state == WindowsApi.CallInfo.State.RINGING || c.state == WindowsApi.CallInfo.State.CALLING))
                    IncomingCallRinger.StartBeep_file();
            }
            else if (call.audio_isonhold == 0 && !active_call.Contains(info))
            {
                hold_call.Remove(info);
                active_call.Add(info);
            }
            info.state = call.audio_isonhold == 1 ? WindowsApi.CallInfo.State.eStreamsRunning : WindowsApi.CallInfo.State.PICKED_UP;
            refresh_calls();
        }

        private void on_sip_call_remove(SipCall call)
        {
            call_sip = ManagePanel.amsip.sip_call_collection.Count;
            WindowsApi.CallInfo info = find_call_info(call);
            if (info != null)
            {
                active_call.Remove(info);
                hold_call.Remove(info);
                wait_call.Remove(info);
                if (info.state == WindowsApi.CallInfo.State.RINGING || info.state == WindowsApi.CallInfo.State.CALLING)
                    IncomingCallRinger.StopRinging_file();
                if (info.state == WindowsApi.CallInfo.State.RINGING)
                    close_incoming_toast(info.callId);
            }
            if (wait_call.Count == 0)
                ManagePanel.amsip.double_call = false;
            refresh_calls();
        }
    }
}
