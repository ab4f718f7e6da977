using System.Collections.Generic;
using ToastNotifications;

namespace cti
{
    // Incoming-call toast: shown while a call rings; Accept / Refuse take the call panel's answer /
    // close buttons' paths (tagged as gen_gp_btn_img tags them), Ignore only closes the toast.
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
                notifier.ShowCustomCommand(Tools.Inst.get_string_db(Tools.table.language, "toast_incoming_call"), string.IsNullOrEmpty(call.otherInfoName) ? call.otherInfoNumber : call.otherInfoName, activCTI,
                    n => { n.Close(); ManagePanel.call_panel.active_call.on_click_answer(call.callId); },
                    n => { n.Close(); ManagePanel.call_panel.active_call.on_click_close(activCTI && Tools.Inst.get_telephone_activation() ? (object)call.otherInfoNumber : call.callId); },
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
    }
}
