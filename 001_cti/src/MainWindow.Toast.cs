using System.Collections.Generic;
using System.Linq;
using ToastNotifications;

namespace cti
{
    // Incoming-call toast: shown while a call rings; Accept / Refuse take the call panel's answer /
    // close paths, Ignore only closes the toast.
    public partial class MainWindow
    {
        // One Notifier per ringing call, disposed (toast closed) when the call stops ringing.
        private readonly Dictionary<ulong, Notifier> incoming_toast = new Dictionary<ulong, Notifier>();

        partial void show_incoming_toast(mcms.WindowsApi.CallInfo call)
        {
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (incoming_toast.ContainsKey(call.callId)) return;
                Notifier notifier = new Notifier();
                incoming_toast[call.callId] = notifier;
                notifier.ShowCustomCommand("Appel entrant", string.IsNullOrEmpty(call.otherInfoName) ? call.otherInfoNumber : call.otherInfoName, activCTI,
                    n => { n.Close(); toast_answer(); },
                    n => { n.Close(); toast_refuse(call); },
                    n => n.Close());
            }));
        }

        partial void close_incoming_toast(ulong call_id)
        {
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (incoming_toast.TryGetValue(call_id, out Notifier notifier))
                {
                    incoming_toast.Remove(call_id);
                    notifier.Dispose();
                }
            }));
        }

        // As ActiveCall.on_click_answer.
        private void toast_answer()
        {
            if (activCTI && Tools.Inst.get_telephone_activation())
                ManagePanel.call_panel.active_call.answer_call();
            else
                Tools.Inst.jmcms.rcAnswer(Tools.Inst.my_line_info.line_id_select);
        }

        // As ActiveCall.on_click_close on a ringing call.
        private void toast_refuse(mcms.WindowsApi.CallInfo call)
        {
            if (activCTI && Tools.Inst.get_telephone_activation())
            {
                SipCall sc = ManagePanel.amsip.sip_call_collection.FirstOrDefault(s => s.RemoteCallerNumber == call.otherInfoNumber);
                if (sc != null)
                    ManagePanel.amsip.AmsipSessionReject(sc);
            }
            else
                Tools.Inst.jmcms.rcClose(Tools.Inst.my_line_info.line_id_select, call.callId);
            ManagePanel.amsip.double_call = false;
        }
    }
}
