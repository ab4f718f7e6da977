using log4net;
using mcms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace cti
{
    /// <summary>
    /// Main window: a header (company, name, numbers, audio and disconnect buttons) over the panels
    /// of ManagePanel. It shows the login when it opens; after the login it reads the
    /// configuration, builds the panels and connects MQTT, whose call events fill the three call
    /// lists that the call panels show.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// True when the calls run on the built-in softphone (the user's "CTI" line).
        /// </summary>
        public static bool activCTI = false;
        /// <summary>
        /// Number of calls in progress, ringing, active, held or waiting.
        /// </summary>
        public static int call_sip = 0;
        public static bool callAccepted = false;
        public static List<WindowsApi.CallInfo> active_call = new List<WindowsApi.CallInfo>();
        public static List<WindowsApi.CallInfo> hold_call = new List<WindowsApi.CallInfo>();
        /// <summary>
        /// A second call that rings while another call is active or held.
        /// </summary>
        public static List<WindowsApi.CallInfo> wait_call = new List<WindowsApi.CallInfo>();

        public LoginWindow loginWindow;
        internal ManagePanel manage;

        Grid grid_main;
        Label company;
        Label name;
        Label number;
        Grid grid_number;
        Grid grid_disconnect;
        StackPanel stack_disconnect;

        /// <summary>
        /// MQTT state of each listed call (the lists hold the states the panels switch on), for
        /// the ringer: ring while a call rings, ringback while an own call rings at the other end.
        /// </summary>
        private Dictionary<ulong, WindowsApi.CallInfo.State> mqtt_state = new Dictionary<ulong, WindowsApi.CallInfo.State>();
        private string ringer = "";
        private bool hold_beep = false;

        partial void start_softphone();
        partial void show_incoming_toast(WindowsApi.CallInfo call);
        partial void close_incoming_toast(ulong call_id);

        public MainWindow()
        {
            // At first start "zoom" was never written and get_zoom gives -1, which makes every
            // size negative.
            if (Tools.Inst.get_zoom() == -1)
            {
                Tools.Inst.set_registry("zoom", 1d);
            }
            Title = "CTI";
            Width = 1200;
            Height = 750;
            MinWidth = 800;
            MinHeight = 650;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            create_interface();
            Loaded += MainWindow_Loaded;
            SizeChanged += MainWindow_SizeChanged;
            Closing += MainWindow_Closing;
        }

        /// <summary>
        /// grid_main: column 0 the left menu (MenuLeft sets its width), 2 the panels, 1 and 3
        /// spaces; CallPanel adds 4 (calls, bookmarks) and 5. Row 0 is the header, 1 the panels.
        /// The disconnect buttons go in column 2, or 4 while calls are shown (the panels' focus).
        /// </summary>
        private void create_interface()
        {
            grid_main = new Grid();
            grid_main.ColumnDefinitions.Add(new ColumnDefinition());
            grid_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            grid_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1580, GridUnitType.Star) });
            grid_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(92, GridUnitType.Star), MinWidth = 20 });
            grid_main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid_main.RowDefinitions.Add(new RowDefinition());
            grid_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Pixel) });

            StackPanel stack_user = new StackPanel { Margin = new Thickness(0, 5, 0, 5) };
            Grid.SetColumn(stack_user, 2);
            company = new Label { FontSize = 16, FontWeight = FontWeights.Bold, Padding = new Thickness(0) };
            name = new Label { FontSize = 14, Padding = new Thickness(0) };
            number = new Label { FontSize = 14, Padding = new Thickness(5, 0, 15, 0) };
            // The phone icon (column 0), the numbers, the fax icon and the fax number (on_online).
            grid_number = new Grid();
            for (int i = 0; i < 4; i++)
            {
                grid_number.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            grid_number.Children.Add(number);
            Grid.SetColumn(number, 1);
            stack_user.Children.Add(company);
            stack_user.Children.Add(name);
            stack_user.Children.Add(grid_number);
            grid_main.Children.Add(stack_user);

            // The audio (column 0) and disconnect (column 2) buttons (on_online).
            grid_disconnect = new Grid();
            grid_disconnect.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Pixel) });
            grid_disconnect.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            grid_disconnect.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Pixel) });
            stack_disconnect = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            stack_disconnect.Children.Add(grid_disconnect);
            Grid.SetColumn(stack_disconnect, 2);
            grid_main.Children.Add(stack_disconnect);

            Content = grid_main;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (loginWindow == null)
            {
                // After a logout (ManagePanel's disconnect restarts the program) the next user
                // starts with an empty login and no bookmarks, as SettingPanelOthers' logout does.
                bool from_disconnect = Tools.Inst.get_double_registry("fromDisconnect") == 1;
                loginWindow = new LoginWindow(!from_disconnect);
                if (from_disconnect)
                {
                    loginWindow.reset_bookmarks();
                    Tools.Inst.set_registry("fromDisconnect", 0d);
                }
            }
            loginWindow.Owner = this;
            if (loginWindow.ShowDialog() == true)
            {
                on_login(loginWindow.jmcms);
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// After the login: configuration and line, the panels, the softphone on a "CTI" line,
        /// the user's data (on_online), then MQTT.
        /// </summary>
        private void on_login(WindowsApi jmcms)
        {
            try
            {
                Tools.Inst.jmcms = jmcms;
                jmcms.getConf(Tools.Inst.get_telephone_activation());
                Tools.Inst.my_line_info = jmcms.getMyLineInfo();
                Tools.Inst.popupMessage = new Tools.PopupMessage("", "", false);
                activCTI = Tools.Inst.validateToCallCTI(Tools.Inst.my_line_info.line_id_select);
                log.Info("(MainWindow::on_login) Line [" + Tools.Inst.my_line_info.full_line_id_select + "] softphone [" + activCTI + "]");

                manage = new ManagePanel(grid_main, company, name, number);
                manage.main = this;
                manage.grid_number = grid_number;
                manage.grid_disconnect = grid_disconnect;
                manage.stack_disconnect = stack_disconnect;
                if (activCTI)
                {
                    start_softphone();
                }
                manage.on_online();
                manage.resize();
                connect_mqtt(jmcms);
            }
            catch (Exception ex)
            {
                log.Error("(MainWindow::on_login) Exception : " + ex.ToString());
                Tools.Inst.GetPopupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save_title"), Tools.Inst.get_string_db(Tools.table.language, "main_error_start") + ex.Message, false);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The MqttMcms events come on MQTT threads: each handler goes on to the UI thread.
        /// </summary>
        private void connect_mqtt(WindowsApi jmcms)
        {
            jmcms.mqtt = new MqttMcms { m_win_api = jmcms, LineId = Tools.Inst.my_line_info.line_id_select, UserId = jmcms.web_services.info_auth.user_id };
            jmcms.mqtt.OnConnect += () => Dispatcher.BeginInvoke((Action)(() => manage.on_connect()));
            jmcms.mqtt.OnDisconnect += () => Dispatcher.BeginInvoke((Action)(() => manage.on_disconnect()));
            jmcms.mqtt.OnConnectionError += () => Dispatcher.BeginInvoke((Action)(() =>
            {
                log.Error("(MainWindow::connect_mqtt) No connection to the MQTT broker [" + jmcms.MqttBroker + "]");
                manage.lost_connection_popup.show(default(mcms.WebServices.BUTTON));
            }));
            jmcms.mqtt.OnOffline += () => Dispatcher.BeginInvoke((Action)(() =>
            {
                manage.lost_connection_popup.show(default(mcms.WebServices.BUTTON));
                manage.on_offline();
            }));
            jmcms.mqtt.OnOnline += () => Dispatcher.BeginInvoke((Action)(() =>
            {
                manage.lost_connection_popup.hide();
                manage.on_online();
                jmcms.mqtt.rcGetCallInfo(Tools.Inst.my_line_info.line_id_select);
            }));
            jmcms.mqtt.OnCallEvent += (line_id, call) => Dispatcher.BeginInvoke((Action)(() => on_calls(new WindowsApi.CallInfo[] { call }, false)));
            jmcms.mqtt.OnCallsInfo += (line_id, calls) => Dispatcher.BeginInvoke((Action)(() => on_calls(calls, true)));
            jmcms.mqtt.OnMevoInfo += (info) => Dispatcher.BeginInvoke((Action)(() => manage.mevo.refresh()));
            jmcms.mqtt.OnFaxInfo += (info) => Dispatcher.BeginInvoke((Action)(() => manage.fax_history.refresh_btn(null)));
            jmcms.mqtt.OnCallInfo += (info) => Dispatcher.BeginInvoke((Action)(() => manage.call_history.refresh_btn(null)));
            jmcms.mqtt.Init(new MqttMcms.MqttMcmsSettings { brokerHostName = jmcms.MqttBroker, forceReconnection = true });
            jmcms.mqtt.Connect();
            // The calls already in progress on the line (CALLSINFO).
            jmcms.mqtt.rcGetCallInfo(Tools.Inst.my_line_info.line_id_select);
        }

        /// <summary>
        /// A call event (one call) or the calls info (every call of the line: the others are
        /// gone). On the softphone the SIP events fill the lists instead.
        /// </summary>
        private void on_calls(WindowsApi.CallInfo[] calls, bool all_calls)
        {
            if (activCTI)
                return;
            if (all_calls)
            {
                List<ulong> ids = calls.Where(c => c != null).Select(c => c.callId).ToList();
                active_call.Concat(hold_call).Concat(wait_call).Where(c => !ids.Contains(c.callId)).ToList()
                    .ForEach(c => update_call(new WindowsApi.CallInfo { callId = c.callId, state = WindowsApi.CallInfo.State.e_sClose }));
            }
            foreach (WindowsApi.CallInfo call in calls.Where(c => c != null))
            {
                update_call(call);
            }
            // A waiting call left alone rings as the call of the panel.
            if (active_call.Count + hold_call.Count == 0 && wait_call.Count > 0)
            {
                active_call.AddRange(wait_call);
                wait_call.Clear();
            }
            call_sip = active_call.Count + hold_call.Count + wait_call.Count;
            refresh_ringer();
            refresh_calls();
        }

        /// <summary>
        /// Puts the call in the list of its MQTT state, with the state the panels switch on:
        /// ringing (RINGING) in active_call, or in wait_call when another call is there; dialled
        /// (CALLING) or connected (PICKED_UP) in active_call; held in hold_call, its state kept;
        /// closed, idle, busy or in error out of every list.
        /// </summary>
        private void update_call(WindowsApi.CallInfo call)
        {
            WindowsApi.CallInfo old = active_call.Concat(hold_call).Concat(wait_call).FirstOrDefault(c => c.callId == call.callId);
            WindowsApi.CallInfo.State state = call.state;
            List<WindowsApi.CallInfo> list = null;
            switch (state)
            {
                case WindowsApi.CallInfo.State.e_sRing:
                case WindowsApi.CallInfo.State.e_sPreRing:
                    call.state = WindowsApi.CallInfo.State.RINGING;
                    bool waiting = old != null ? wait_call.Contains(old) : active_call.Count + hold_call.Count > 0;
                    list = waiting ? wait_call : active_call;
                    break;
                case WindowsApi.CallInfo.State.e_sProcess:
                case WindowsApi.CallInfo.State.e_sRingback:
                    call.state = WindowsApi.CallInfo.State.CALLING;
                    list = active_call;
                    break;
                case WindowsApi.CallInfo.State.e_sConnected:
                    call.state = WindowsApi.CallInfo.State.PICKED_UP;
                    list = active_call;
                    break;
                case WindowsApi.CallInfo.State.e_sHold:
                    call.state = old != null ? old.state : WindowsApi.CallInfo.State.PICKED_UP;
                    list = hold_call;
                    hold_beep = old == null || !hold_call.Contains(old);
                    break;
                case WindowsApi.CallInfo.State.e_sTransfer:
                    return;
            }
            if (old != null)
            {
                active_call.Remove(old);
                hold_call.Remove(old);
                wait_call.Remove(old);
                mqtt_state.Remove(old.callId);
            }
            if (list != null)
            {
                list.Add(call);
                mqtt_state[call.callId] = state;
            }
            bool was_ringing = old != null && old.state == WindowsApi.CallInfo.State.RINGING;
            bool ringing = list != null && call.state == WindowsApi.CallInfo.State.RINGING;
            if (ringing && !was_ringing)
            {
                show_incoming_toast(call);
                open_call_link(call.otherInfoNumber);
            }
            if (was_ringing && !ringing)
                close_incoming_toast(call.callId);
        }

        /// <summary>
        /// Opens the call link of the settings, url_call followed by the caller's number, with the
        /// shell when link_activate is "true" and url_call is set.
        /// </summary>
        private void open_call_link(string number)
        {
            string url = Tools.Inst.get_str_registry("url_call");
            if (Tools.Inst.get_str_registry("link_activate").Equals("true") && url != "")
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url + number) { UseShellExecute = true });
        }

        /// <summary>
        /// The ring while a call rings, else the ringback while an own call rings at the other
        /// end, else silence, and the beep once when a call was put on hold.
        /// </summary>
        private void refresh_ringer()
        {
            string ringer_new = "";
            if (mqtt_state.Values.Any(s => s == WindowsApi.CallInfo.State.e_sRing || s == WindowsApi.CallInfo.State.e_sPreRing))
                ringer_new = "ring";
            else if (mqtt_state.Values.Contains(WindowsApi.CallInfo.State.e_sRingback))
                ringer_new = "ringback";
            if (ringer_new != ringer)
            {
                IncomingCallRinger.StopRinging_file();
                if (ringer_new == "ring")
                    IncomingCallRinger.StartRinging_file();
                else if (ringer_new == "ringback")
                    IncomingCallRinger.StartRingback_file();
                ringer = ringer_new;
            }
            if (hold_beep && ringer == "")
                IncomingCallRinger.StartBeep_file();
            hold_beep = false;
        }

        /// <summary>
        /// Shows the three call lists in the call panel, on the UI thread.
        /// </summary>
        public void refresh_calls()
        {
            Dispatcher.BeginInvoke((Action)(() => manage.refresh(active_call, hold_call, wait_call)));
        }

        /// <summary>
        /// Closes the MQTT connection; it throws when it is already closed, which is only logged.
        /// </summary>
        public void disconnect()
        {
            try
            {
                Tools.Inst.jmcms.mqtt.Disconnect();
            }
            catch (Exception ex)
            {
                log.Error("(MainWindow::disconnect) " + ex.Message);
            }
        }

        /// <summary>
        /// What closing the window does: "taskbar" (minimise) or "exit".
        /// </summary>
        public void edit_closing(string mode)
        {
            Tools.Inst.set_registry("closing", mode);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (manage != null)
            {
                manage.resize();
            }
        }

        /// <summary>
        /// Anything but "exit" minimises, as the setting panel shows it. Application.Shutdown
        /// closes the window whatever this does.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!Tools.Inst.get_str_registry("closing").Equals("exit"))
            {
                e.Cancel = true;
                WindowState = WindowState.Minimized;
            }
        }
    }
}
