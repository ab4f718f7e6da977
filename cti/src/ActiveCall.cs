/*
 * Builds and maintains a WPF panel that shows the calls in progress, keeping one Call entry per
 * call id with a caller label, a duration clock and a group of action buttons. manage_list
 * reconciles those entries with a list of CallInfo: it creates controls through gen_gp_btn_img and
 * removes them when a call disappears or changes state. The button handlers take the SIP path
 * through ManagePanel.amsip when MainWindow.activCTI and telephone activation are both set, and
 * otherwise act on the selected line through Tools.Inst.jmcms. Button tags differ between the two
 * paths. Held and active calls live in the shared MainWindow.active_call and hold_call lists, and
 * one static timer, counter and target text block drive the displayed duration.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using mcms;
using static mcms.WindowsApi;
using mcms.WebServices;
using TextBox = System.Windows.Controls.TextBox;
using TextBlock = System.Windows.Controls.TextBlock;

namespace cti
{

    // Request to the user interface when there is any active communication or calls in display
    internal class ActiveCall
    {

        /// <summary>
        /// Logger named after the declaring type; used by the handlers and by start_call for
        /// errors.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Root grid with four star rows: the profile image in row 0, caller text in row 1,
        /// duration in row 2 and the button group in row 3. It is created hidden.
        /// </summary>
        public Grid grid_content;
        /// <summary>
        /// Rounded background rectangle, added first so later children draw above it.
        /// </summary>
        private Rectangle border;
        /// <summary>
        /// True when no call is displayed; set in the constructor and recomputed only at the end of
        /// manage_list.
        /// </summary>
        private bool is_empty_b;
        /// <summary>
        /// Profile image in row 0; resize recomputes its height from that row's actual height.
        /// </summary>
        private Viewbox img;
        // dictionary of group buttons with controllers by active communication IDs
        public Dictionary<ulong, Call> dico_active_call = new Dictionary<ulong, Call>();
        /// <summary>
        /// Popup shown by the divert button on the line path.
        /// </summary>
        private PopUpGeneric divert_popup;
        /// <summary>
        /// Whole seconds counted by the shared clock. It is static, so every Call and ActiveCall
        /// instance reads and resets the same value.
        /// </summary>
        public static int _startTime = 0;

        public ManagePanel manage;
        /// <summary>
        /// Refreshed after a close or a SIP hold change. It is not assigned in the constructor, so
        /// it must be set before those handlers run.
        /// </summary>
        public CallPanel callpanel;
        /// <summary>
        /// The one-second WinForms timer shared by all calls; StartTimerEdit assigns it only while
        /// it is null.
        /// </summary>
        public static System.Windows.Forms.Timer tmrClock = null;
        /// <summary>
        /// Handler passed to the constructor and bound to the transfer button on the line path.
        /// </summary>
        private delegate_on_click on_click_transfer;
        /// <summary>
        /// Text block the shared timer writes to; the most recent picked-up Call to run
        /// StartTimerEdit sets it.
        /// </summary>
        public static TextBlock textBlock;
        /// <summary>
        /// Controls and state for one displayed call. The constructor assigns each control a row of
        /// the parent grid, and manage_list adds them to that grid.
        /// </summary>
        public class Call
        {
            public TextBlock text;

            public TextBlock minutes;

            private string EstablishedDuration = "00:00";

            /// <summary>
            /// Button group for row 3; its button count sets its maximum width in resize and
            /// decides rebuilds in manage_list.
            /// </summary>
            public GroupButtonImage g_btn_img;

            /// <summary>
            /// State at creation; when the state changes, manage_list rebuilds the Call instead of
            /// updating this field.
            /// </summary>
            public CallInfo.State state;

            public string number;


            /// <summary>
            /// Builds the label and starts the clock for picked-up calls. A null g_btn_img makes
            /// the first grid call throw, and a null number throws inside the contact search
            /// whenever a lookup is needed.
            /// </summary>
            public Call(string name, string number, GroupButtonImage g_btn_img, CallInfo.State state)
            {
                this.state = state;
                this.number = number;
                this.g_btn_img = g_btn_img;

               

                Grid.SetRow(this.g_btn_img.grid_content, 3);

                text = new TextBlock();
                text.VerticalAlignment = VerticalAlignment.Center;
                // A missing name, or a name equal to the number, triggers a contact lookup, which
                // returns the formatted number when nothing matches.
                if (name == null || name == "" || name == number)
                {
                    name = searchNameContact(number);
                }
                // Example: with no contact for "0612" and formatting leaving it unchanged, name
                // equals number and the label is "0612" plus a line break. If formatting changes
                // it, the last branch shows the formatted value above the raw one.
                if (name == number)
                {
                    text.Text = name + "\n";
                }
                else if (name == null || name == "")
                {
                    text.Text = number + "\n";
                }
                else
                {
                    text.Text = name + "\n" + number;
                }
                
                text.TextAlignment = TextAlignment.Center;
                Grid.SetRow(text, 1);

                // Duration block for row 2; it stays empty until the shared timer ticks with it as
                // target.
                minutes = new TextBlock();
                minutes.Background = new SolidColorBrush(Colors.White);
                minutes.VerticalAlignment = VerticalAlignment.Center;
                minutes.TextAlignment = TextAlignment.Center;
                minutes.Visibility = System.Windows.Visibility.Visible;
                Grid.SetRow(minutes, 2);
                // Only picked-up calls start the clock; other states leave the duration blank.
                if (state == CallInfo.State.PICKED_UP)
                {
                    StartTimerEdit(minutes);
                }

                resize();
            }
            /// <summary>
            /// The tick handler is attached only when the timer is first created, so it stays bound
            /// to the Call instance that created it. Every later call only changes the static
            /// target and counter.
            /// </summary>
            public void StartTimerEdit(TextBlock _textBlock)// Création d'un Timer
            {
                Console.WriteLine("StartTimerEdit " + (ActiveCall.tmrClock == null).ToString());
                ActiveCall.textBlock = _textBlock;
                // The timer is only created when none exists yet. Later calls take over the
                // display, and the counter restarts from zero for each of them.
                _startTime = 0;
                if (ActiveCall.tmrClock == null)
                {
                    
                    tmrClock = new System.Windows.Forms.Timer();               
                    if (!tmrClock.Enabled)
                    {
                        tmrClock.Tick += new EventHandler(tmrClock_Tick);
                    }              
                    // 1000 ms interval, so each tick adds one second.
                    tmrClock.Interval = 1000;
                    tmrClock.Enabled = true;

                }
            }
            /// <summary>
            /// Formats the shared counter and writes it to the shared text block. It runs on the
            /// thread that created the WinForms timer.
            /// </summary>
            private void tmrClock_Tick(object sender, EventArgs e)
            {

                // _startTime counts whole seconds since the current call took over the timer, one
                // per one-second tick.
                _startTime += 1;
                // Example: 3725 seconds gives 1 hour, 2 minutes and 5 seconds; 125 seconds gives
                // 0, 2 and 5.
                int _hours = (_startTime / 60) / 60;
                int _minutes = (_startTime / 60) % 60;
                int _seconds = _startTime % 60;
                String _depart = "";
                if (_hours > 0)
                {
                    _depart = _depart + _hours.ToString("00") + ":" + _minutes.ToString("00") + ":" + _seconds.ToString("00");
                }
                else
                {
                    _depart = _depart + _minutes.ToString("00") + ":" + _seconds.ToString("00");
                }
                EstablishedDuration = _depart;

                // Only the five-character mm:ss form is written. At 125 seconds "02:05" is shown;
                // at 3725 seconds the value is "01:02:05", eight characters, so from one hour on
                // the display keeps its last value.
                if (EstablishedDuration.Length < 6)
                {
                    textBlock.Text = EstablishedDuration;
                }
            }

            /**
             * Retourne 'number' s'il n'y a pas de correspondance.
             */
            public string searchNameContact(string number)
            {
                // Compares the trimmed, formatted number with formatted contact numbers: telephone
                // and mobile for user contacts, plus e164 and s164 for company contacts. Failures
                // in the user lookup are printed and skipped, while failures in the company lookup
                // reach the caller.
                string number_format = Tools.Inst.format_number(number.Trim());
                
                // on cherche d'abord dans les contacts utilisateurs.
                try
                {
                    // A matching user contact is returned; otherwise the company contacts are
                    // searched below.
                    DataContactUser c = Tools.Inst.jmcms.web_services.GetContactUser().datas.Find(x =>
                        (((x.telephone == null ? "" : Tools.Inst.format_number(x.telephone.Trim())).Equals(number_format))
                        || ((x.mobile == null ? "" : Tools.Inst.format_number(x.mobile)).Equals(number_format))));

                    // List.Find gives null when no user contact matches, so the search moves on to
                    // the company contacts.
                    if (c != null)
                    {
                        return c.firstname + " " + c.lastname;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("GetContactUser Crash " + e.Message);
                }

                // on cherche ensuite dans les contacts entreprises.
                DataContactCompany contactCompany = Tools.Inst.jmcms.web_services.GetContactCompany().datas.Find(x =>
                  (((x.telephone == null ? "" : Tools.Inst.format_number(x.telephone.Trim())).Equals(number_format))
                || ((x.mobile == null ? "" : Tools.Inst.format_number(x.mobile)).Equals(number_format))
                || ((x.e164 == null ? "" : Tools.Inst.format_number(x.e164)).Equals(number_format))
                || ((x.s164 == null ? "" : Tools.Inst.format_number(x.s164)).Equals(number_format))));

                if (contactCompany != null)
                {
                    return contactCompany.firstname + " " + contactCompany.lastname;
                }
                else
                {
                    // With no match it returns the formatted number, never null; the constructor
                    // then compares this with the raw number.
                    return number_format;
                }
            }


            /// <summary>
            /// Scales the configured font size by the zoom for both text blocks and sizes the
            /// button group.
            /// </summary>
            public void resize()
            {
                text.FontSize = Tools.Inst.get_double_db("active_call_font_size") * Tools.Inst.get_zoom();
                if (minutes != null)
                {
                    minutes.FontSize = Tools.Inst.get_double_db("active_call_font_size") * Tools.Inst.get_zoom();
                }

                g_btn_img.grid_content.Margin = Tools.Inst.get_thickness_db("active_call_group_btn_maring");
                // The configured maximum width is split into thirds, one per button. With 300 and
                // zoom 1, a two-button group gets 200 and a three-button group 300.
                g_btn_img.grid_content.MaxWidth = Tools.Inst.get_double_db("active_call_group_bnt_max_width") / 3 * g_btn_img.nb_btn * Tools.Inst.get_zoom();
            }
        }

        /// <summary>
        /// Builds the empty, hidden panel. callpanel is left for the caller to set.
        /// </summary>
        public ActiveCall(PopUpGeneric divert_popup, delegate_on_click _on_click_transfer)
        {
            this.on_click_transfer = _on_click_transfer;
            this.divert_popup = divert_popup;
            is_empty_b = true;
            create_interface();
        }

        private void create_interface()
        {
            grid_content = new Grid();
            grid_content.Visibility = Visibility.Hidden;
            grid_content.SizeChanged += Grid_content_SizeChanged;
            // Star heights are relative: in a 200-pixel grid the rows get about 91, 45, 18 and 45
            // pixels.
            grid_content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });
            grid_content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Star) });
            grid_content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10, GridUnitType.Star) });
            grid_content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Star) });

            border = new Rectangle();
            border.Fill = Tools.Inst.get_color_db("active_call_grid_bg_color");
            border.RadiusX = Tools.Inst.get_double_db("active_call_border_radius");
            border.RadiusY = Tools.Inst.get_double_db("active_call_border_radius");
            border.Stroke = Tools.Inst.get_color_db("active_call_border_color");

            // Spanning all four rows lets the background cover the whole panel.
            Grid.SetRowSpan(border, 4);
            grid_content.Children.Add(border);

            img = Tools.Inst.get_viewbox("profile_call");
            img.Margin = Tools.Inst.get_thickness_db("active_call_img_margin");
            grid_content.Children.Add(img);

            resize();
        }


        /**
         * If there is no active call, it returns 0. Otherwise, returns the IDs of
         * the group buttons of the active call by the time it entered .
         * @return
         */
        public ulong get_first_call_id()
        {
            if (this.dico_active_call.Count() > 0)
            {
                return dico_active_call.First().Key;
            }
            return 0;
        }

        /**
         * if there is no active call, it returns 0. Otherwise, returns the
         * first call number (chronological).
         * @return
         */
        public string get_first_number()
        {
            // Returns the empty string, not 0, when no call is listed.
            if (this.dico_active_call.Count() > 0)
            {
                return dico_active_call.First().Value.number;
            }
            return "";
        }

        public int count()
        {
            return dico_active_call.Count();
        }

        /// <summary>
        /// Re-running resize on every size change keeps the image and text in step with the window.
        /// </summary>
        private void Grid_content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resize();
        }

        /// <summary>
        /// The tag is not used. On the SIP path it answers through the call panel's own ActiveCall
        /// instance, which need not be this one; otherwise it answers on the selected line.
        /// </summary>
        internal void on_click_answer(object tag)
        {
            log.Debug("(ActiveCall::on_click_answer) rcAnser for lineId [" + Tools.Inst.my_line_info.full_line_id_select + "]");
            // The SIP path needs both the CTI flag and telephone activation; every handler here
            // makes the same check.
            bool telActivation = Tools.Inst.get_telephone_activation();
            if (MainWindow.activCTI && telActivation)
            {
                ManagePanel.call_panel.active_call.answer_call();
            }
            else
            {
                Console.WriteLine("Accept Line" );
                Tools.Inst.jmcms.rcAnswer(Tools.Inst.my_line_info.line_id_select);
            }
        }


        /// <summary>
        /// Rejects the SIP session whose remote number matches the tag, or closes the tagged call
        /// id on the selected line. It then refreshes the call panel from the shared MainWindow
        /// lists.
        /// </summary>
        internal void on_click_close(object tag)
        {
            log.Debug("(ActiveCall::on_click_close) rcClose for lineId [" + Tools.Inst.my_line_info.line_id_select + "]");
            bool telActivation = Tools.Inst.get_telephone_activation();
            
            if (MainWindow.activCTI && telActivation)
            {
                // On the SIP path the button tag is the remote number as a string, and on the line
                // path it is the ulong callId. Each cast must match the tag gen_gp_btn_img gave
                // that button. sc is null when no SIP call has that number.
                SipCall sc = ManagePanel.amsip.sip_call_collection.FirstOrDefault(s => s.RemoteCallerNumber == (string)tag);
     
                if (sc != null)
                {
                    log.Debug("(ActiveCall::on_click_close) rcClose for lineId [" + Tools.Inst.my_line_info.line_id_select + "] with call_id [" + (string)tag + "]");
                    ManagePanel.amsip.AmsipSessionReject(sc);
                    ManagePanel.amsip.double_call = false;
                }
            }
            else
            {
                log.Debug("(ActiveCall::on_click_close) rcClose for lineId [" + Tools.Inst.my_line_info.line_id_select + "] with call_id [" + (ulong)tag + "]");
                Tools.Inst.jmcms.rcClose(Tools.Inst.my_line_info.line_id_select, (ulong)tag);
                ManagePanel.amsip.double_call = false;

            }
            // Runs on both paths, even when no SIP session matched; callpanel must already be set.
            callpanel.manage_list_call(MainWindow.active_call, MainWindow.hold_call, MainWindow.wait_call);

        }


        /// <summary>
        /// On the SIP path the shared MainWindow lists follow each successful session change, and
        /// the call panel is then rebuilt. On the line path only rcHold is sent, with the tag cast
        /// to a ulong call id.
        /// </summary>
        public void set_hold_retrieve(object tag)
        {
            log.Debug("(ActiveCall::set_hold_retrieve) rcHold for lineId [" + Tools.Inst.my_line_info.line_id_select + "]");
            bool telActivation = Tools.Inst.get_telephone_activation();

            if (MainWindow.activCTI && telActivation)
            {
                // Calls not on hold are put on hold and held calls are retrieved; when a SipCall
                // is passed, only that held call is retrieved. AmsipSessionHold is used for both
                // directions.
                foreach (SipCall sc in ManagePanel.amsip.sip_call_collection)
                {
                    // Matching is by number against RemoteCallerNumber; when several CallInfo
                    // entries share that number, the last one found is used.
                    CallInfo  p_callsInfo = default(CallInfo);
                    // audio_isonhold of 0 means the session is not on hold.
                    if (sc.audio_isonhold == 0)
                    {

                        foreach (CallInfo active_call_info in MainWindow.active_call)
                        {
                            if (active_call_info.otherInfoNumber ==sc.RemoteCallerNumber)
                            {
                                p_callsInfo = active_call_info;
                            }
                        }
                        // Hold
                        if (ManagePanel.amsip.AmsipSessionHold(sc) != -1)
                        {

                            // A return of -1 from AmsipSessionHold leaves both lists unchanged.
                            MainWindow.hold_call.Add(p_callsInfo);
                            // Every active entry with that number is removed, not only the one
                            // added to hold_call.
                            MainWindow.active_call.RemoveAll(item => item.otherInfoNumber == p_callsInfo.otherInfoNumber);
                        }

                    }
                    else if (!(tag is SipCall) || tag == sc)
                    {
                        foreach (CallInfo hold_call_info in MainWindow.hold_call)
                        {
                            if (hold_call_info.otherInfoNumber == sc.RemoteCallerNumber)
                            {
                                p_callsInfo = hold_call_info;
                            }
                        }
                        // Retrieve
                        if (ManagePanel.amsip.AmsipSessionHold(sc) != -1)
                        {
                           
                            // Mirrors the hold step: the call moves from hold_call back to
                            // active_call.
                            MainWindow.active_call.Add(p_callsInfo);
                            MainWindow.hold_call.RemoveAll(item => item.otherInfoNumber == p_callsInfo.otherInfoNumber);
                        }
                    }



                }



                // Invoke runs synchronously on the UI thread, so the panel is rebuilt before this
                // method returns.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    callpanel.refresh("dial");
                    callpanel.manage_list_call(MainWindow.active_call, MainWindow.hold_call, MainWindow.wait_call);
                }));
            }
            else
            {
                Tools.Inst.jmcms.rcHold(Tools.Inst.my_line_info.line_id_select, (ulong)tag);


            }


        }

        /// <summary>
        /// Places an outgoing call unless num is empty or the call count has reached the configured
        /// limit. The SIP path first holds the first session if it is active; the line path dials
        /// only while connected. Exceptions are logged.
        /// </summary>
        public void start_call(string num)
        {
            try
            {
                // Limit on simultaneous calls, read from the user parameters. With a limit of 2
                // and call_sip at 2, the request is dropped without any message.
                double nb = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");
               
                if (num != null && num != "" && MainWindow.call_sip < nb) 
                {
                    bool telActivation = Tools.Inst.get_telephone_activation();
                    if (MainWindow.activCTI && telActivation)
                    {
                        /* si besoin de mettre en pause la session en cours
                         *  effectuer l'appel avec la procedure 
                         *  param session sip 
                         */
                        if (ManagePanel.amsip.sip_call_collection.Count > 0 && ManagePanel.amsip.sip_call_collection.First().audio_isonhold == 0)
                        {
                            // Passing the SipCall itself means no held session is retrieved: every
                            // active session is put on hold before the new one starts.
                            ManagePanel.call_panel.active_call.set_hold_retrieve(ManagePanel.amsip.sip_call_collection.First());
                        }

                        Console.WriteLine("Call CTI");
                        ManagePanel.amsip.AmsipSessionStart(num);

                    }

                    else if ( MainWindow.call_sip < nb)
                    {
                        Console.WriteLine("Call Line");

                        if (Tools.Inst.jmcms.IsConnected() )
                        {
                            log.Debug("( DialPanel::action_call) Mylineid [" + Tools.Inst.my_line_info.full_line_id_select + "] dest phonenumber [" + num + "]");


                            Tools.Inst.jmcms.rcDial(Tools.Inst.my_line_info.line_id_select, num);

                        }

                    }
                }
            }
            catch (Exception exc)
            {
                // Only the exception is logged; the caller gets no sign that the call was not
                // placed.
                log.Error(exc);
                // Error messages are always traced (even if logging is off) because they mean that something prevents 
                // the application from working normally.
            }

        }

        /// <summary>
        /// Answers the incoming call under the same limit as start_call, first holding SIP sessions
        /// when the first one is active.
        /// </summary>
        public void answer_call()
        {
            try
            {
                double nb = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");

                if ( MainWindow.call_sip < nb)
                {
                    bool telActivation = Tools.Inst.get_telephone_activation();
                    if (MainWindow.activCTI && telActivation)
                    {
                        /* si besoin de mettre en pause l'appel en cours
                         *  faire le hold et prendre l;appel entrant...
                         */

                        if (ManagePanel.amsip.sip_call_collection.Count > 0 && ManagePanel.amsip.sip_call_collection.First().audio_isonhold == 0)
                        {
                            // On the SIP path an argument that is not a SipCall makes
                            // set_hold_retrieve toggle every call.
                            set_hold_retrieve(ManagePanel.amsip.sip_call_collection.First().id_call);
                        }
                        

                        // Only the most recent session is answered, and only if it is incoming.
                        // With no sessions LastOrDefault gives null, and the resulting exception
                        // lands in the catch below.
                        if (ManagePanel.amsip.sip_call_collection.LastOrDefault().isIncomingCall)
                        {
                            ManagePanel.amsip.AmsipSessionAnswer(ManagePanel.amsip.sip_call_collection.LastOrDefault());
                        }

                    }

                    else if ( MainWindow.call_sip < nb)
                    {
                        Console.WriteLine("Call Line");

                        if (Tools.Inst.jmcms.IsConnected() )
                        {
                            log.Debug("( DialPanel::answer_call) Mylineid [" + Tools.Inst.my_line_info.full_line_id_select + "]");
                            Tools.Inst.jmcms.rcAnswer(Tools.Inst.my_line_info.line_id_select);

                        }

                    }
                }
               
            }
            catch (Exception exc)
            {
                // Errors here are printed to the console, not logged.
                Console.WriteLine("answer_call " + exc.Message);

            }
        }


        /// <summary>
        /// The tag is the remote number; every session with that number is passed to
        /// AmsipSessionMute.
        /// </summary>
        private void on_click_mute(object tag)
        {
            log.Debug("(ActiveCall::on_click_mute) rcMute for lineId [" + Tools.Inst.my_line_info.full_line_id_select + "] with call_id [" + (string)tag + "]");
            foreach (SipCall sc in ManagePanel.amsip.sip_call_collection)
            {
                if (sc.RemoteCallerNumber == (string)tag)
                {
                    ManagePanel.amsip.AmsipSessionMute(sc);
                }
            }
        }


        private void on_click_divert(object tag)
        {
            // The tag, a ulong call id from the line-path buttons, is only logged before the popup
            // is shown.
            log.Debug("(ActiveCall::on_click_divert) rcDivert for lineId [" + Tools.Inst.my_line_info.full_line_id_select + "] with call_id [" + (ulong)tag + "]");
            divert_popup.show();
        }


        /// <summary>
        /// Reflects the state after the last manage_list call, not the live dictionary.
        /// </summary>
        public bool is_empty()
        {
            return is_empty_b;
        }


        /**
         * Knowing that the user is the call recipient, this function returns true
         * if one of the five possibles states corresponds to a ringing state for
         * the user, and false otherwise.
         * @return
         */
        public bool is_ringing()
        {
            // Uses each entry's state at creation; manage_list rebuilds an entry when its state
            // changes, so this follows the last list given.
            foreach (KeyValuePair<ulong, Call> active_call in dico_active_call)
            {
                if (active_call.Value.state == CallInfo.State.RINGING)
                {
                    return true;

                }
            }
            return false;
        }




        public void resize()
        {
            // The two whole-grid heights cancel, so the height is the configured percentage of row
            // 0: ratio 80 and a 200-pixel row give 160. Before layout both heights are zero and
            // the result is NaN, which WPF treats as automatic height.
            img.Height = (Tools.Inst.get_double_db("active_call_img_height_ratio") * (grid_content.ActualHeight * (grid_content.RowDefinitions.ElementAt(0).ActualHeight / grid_content.ActualHeight))) / 100;

            foreach (KeyValuePair<ulong, Call> active_call in dico_active_call)
            {
                active_call.Value.resize();
            }

        }

        /// <summary>
        /// Reconciles the displayed calls with the given list by callId. It removes vanished or
        /// changed entries with their controls, creates missing ones with buttons for their current
        /// state, rebuilds some existing ones, and then updates is_empty_b and the layout.
        /// </summary>
        public void manage_list(List<CallInfo> lst_active_call)
        {
            // Keys are collected and removed after the loop because a Dictionary cannot be changed
            // while it is enumerated.
            List<ulong> lst_key_rm = new List<ulong>();
            foreach (KeyValuePair<ulong, Call> active_call in dico_active_call)
            {
                // A state change counts as a removal, so the next loop recreates the entry with
                // buttons for the new state.
                if (!lst_active_call.Exists(item => item.callId == active_call.Key) || (active_call.Value.state != lst_active_call.Find(item => item.callId == active_call.Key).state))
                {

                    // All three controls leave the grid so nothing stays on screen once the entry
                    // is gone.
                    grid_content.Children.Remove(active_call.Value.g_btn_img.grid_content);
                    grid_content.Children.Remove(active_call.Value.text);
                    if (active_call.Value.minutes != null)
                        grid_content.Children.Remove(active_call.Value.minutes);
                    
                    
                    lst_key_rm.Add(active_call.Key);
                }
            }

            lst_key_rm.ForEach(key =>
            {
                dico_active_call.Remove(key);
            });

            lst_active_call.ForEach(active_call =>
            {
                // Each listed call must be in a state gen_gp_btn_img handles; for any other state
                // it returns null and building the Call throws.
                if (!dico_active_call.ContainsKey(active_call.callId))  // le numéro appelé n'existe pas
                {
                    if (active_call.state == CallInfo.State.CALLING)
                    {
                        dico_active_call.Add(active_call.callId, new Call(active_call.otherInfoName, active_call.otherInfoNumber, gen_gp_btn_img(active_call), active_call.state));
                    }
                    else
                    {
                        dico_active_call.Add(active_call.callId, new Call(active_call.otherInfoName, active_call.otherInfoNumber, gen_gp_btn_img(active_call), active_call.state));
                    }
                    grid_content.Children.Add(dico_active_call[active_call.callId].g_btn_img.grid_content);
                    grid_content.Children.Add(dico_active_call[active_call.callId].text);
                    // CALLING calls get no duration block.
                    if (active_call.state != CallInfo.State.CALLING && dico_active_call[active_call.callId].minutes != null)
                    {
                        grid_content.Children.Add(dico_active_call[active_call.callId].minutes);
                    }
                }
                else                                                     // le numero appelé existe
                {
                    Call existing_call = dico_active_call[active_call.callId];

                    // Rebuilds two-button entries while calls are active and none are held.
                    // Example on the SIP path: a picked-up call created alongside a second call
                    // got only mute and close; once the other ends, 0 held plus 1 active is below
                    // 2, so the rebuilt group adds hold. A rebuilt picked-up call reruns
                    // StartTimerEdit, which zeroes the shared counter.
                    if ((MainWindow.active_call.Count>0 && MainWindow.hold_call.Count == 0) && existing_call.g_btn_img.nb_btn == 2)
                    {
                            if (existing_call != null) {
                                grid_content.Children.Remove(dico_active_call[active_call.callId].g_btn_img.grid_content);
                                if (active_call.state != CallInfo.State.CALLING && dico_active_call[active_call.callId].minutes != null) {
                                    grid_content.Children.Remove(dico_active_call[active_call.callId].minutes);
                                }
                                grid_content.Children.Remove(dico_active_call[active_call.callId].text);

                                // The old controls are detached first, then the entry is replaced
                                // and its new controls are added.
                                dico_active_call[active_call.callId] = new Call(active_call.otherInfoName, active_call.otherInfoNumber, gen_gp_btn_img(active_call), active_call.state);

                                grid_content.Children.Add(dico_active_call[active_call.callId].g_btn_img.grid_content);
                                grid_content.Children.Add(dico_active_call[active_call.callId].text);
                                if (active_call.state != CallInfo.State.CALLING && dico_active_call[active_call.callId].minutes != null) {
                                    grid_content.Children.Add(dico_active_call[active_call.callId].minutes);
                                }
                            }
                    }
                }

            });
            if (dico_active_call.Count > 0)
            {
                is_empty_b = false;
            }
            else
            {
                is_empty_b = true;
            }
            resize();
        }


        /// <summary>
        /// Picks buttons by state and path. On the SIP path close and mute carry the remote number
        /// string while answer and hold carry the callId; on the line path every button carries the
        /// callId. States without a case return null.
        /// </summary>
        private GroupButtonImage gen_gp_btn_img(CallInfo active_call)
        {
            bool telActivation = Tools.Inst.get_telephone_activation();
            
            if (MainWindow.activCTI && telActivation)
            {
                switch (active_call.state)
                {
                    case CallInfo.State.RINGING:
                        return new GroupButtonImage(new List<ButtonImage> {
                            new ButtonImage("answer",        new delegate_on_click(on_click_answer),    active_call.callId),
                            new ButtonImage("close",         new delegate_on_click(on_click_close),     active_call.otherInfoNumber)
                         });

                    case CallInfo.State.eStreamsRunning:
                    case CallInfo.State.PICKED_UP:
                        // Hold is offered only while hold_call and active_call hold fewer than two
                        // calls in total: 1 active and 0 held give hold, mute and close, while 1
                        // active and 1 held give mute and close.
                        if (MainWindow.hold_call.Count() + MainWindow.active_call.Count < 2)
                        {
                            return new GroupButtonImage(new List<ButtonImage> {
                            new ButtonImage("hold",          new delegate_on_click(set_hold_retrieve),  active_call.callId),
                            new ButtonImage("muet",          new delegate_on_click(on_click_mute),      active_call.otherInfoNumber),
                            new ButtonImage("close",         new delegate_on_click(on_click_close),     active_call.otherInfoNumber)
                             });
                        }
                        else
                        {
                            return new GroupButtonImage(new List<ButtonImage> {
                            new ButtonImage("muet",          new delegate_on_click(on_click_mute),      active_call.otherInfoNumber),
                            new ButtonImage("close",         new delegate_on_click(on_click_close),     active_call.otherInfoNumber)
                             });
                        }


                    case CallInfo.State.CALLING:
                    case CallInfo.State.DIALING:
                        //Pendant la phase de numérotation seul la possibilité de Raccrocher est env. a l'user.
                        return new GroupButtonImage(new List<ButtonImage> {

                        new ButtonImage("close",         new delegate_on_click(on_click_close),     active_call.otherInfoNumber)


                        });



                    default:
                        return null;
                }
            }
            else
            {

             
            switch (active_call.state)
            {
                case CallInfo.State.RINGING:
                    return new GroupButtonImage(new List<ButtonImage> {
                        new ButtonImage("answer",        new delegate_on_click(on_click_answer),    active_call.callId),
                        new ButtonImage("close",         new delegate_on_click(on_click_close),     active_call.callId),
                        new ButtonImage("divert",        new delegate_on_click(on_click_divert),    active_call.callId)
                    });

                // On the line path only PICKED_UP offers hold and transfer; transfer uses the
                // handler passed to the constructor.
                case CallInfo.State.PICKED_UP:
                    return new GroupButtonImage(new List<ButtonImage> {
                        new ButtonImage("hold",          new delegate_on_click(set_hold_retrieve),  active_call.callId),
                        new ButtonImage("close",         new delegate_on_click(on_click_close),     active_call.callId),
                        new ButtonImage("transfer",      on_click_transfer,                         active_call.callId)
                    });

                // On the line path, dialing calls also get a divert button; both buttons carry the
                // callId.
                case CallInfo.State.CALLING:
                case CallInfo.State.DIALING:
                    //Pendant la phase de numérotation seul la possibilité de Raccrocher est envisagée pour l'user.
                    return new GroupButtonImage(new List<ButtonImage> {
                        new ButtonImage("close",         new delegate_on_click(on_click_close),     active_call.callId),
                        new ButtonImage("divert",        new delegate_on_click(on_click_divert),    active_call.callId)
                    });


                default:
                    return null;
            }
          }

        }
        //recherche num correspondant dans la base de donnée pour le retour d'un nom correspond au rapline id envoyé sous forme d'entier.
        public string searchNameContact(string number)
        {
            // Compares number as given, without formatting it, against formatted telephone and
            // mobile numbers of user contacts, then of company contacts. Unlike the Call version,
            // it returns null when nothing matches and skips e164 and s164.
            try
            {
                // First throws when no user contact matches; the catch prints the message and the
                // company search below runs.
                DataContactUser c = Tools.Inst.jmcms.web_services.GetContactUser().datas.Where(x => ((x.telephone == null ? "" : Tools.Inst.format_number(x.telephone.Trim())) == number || (x.mobile == null ? "" : Tools.Inst.format_number(x.mobile)) == number)).First();

                if (c != null)
                {
                    return c.firstname + " " + c.lastname;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e) {
                Console.WriteLine("GetContactUser Crash " + e.Message);
            }


            // FirstOrDefault gives null when nothing matches; exceptions raised here are not
            // caught in this method.
            DataContactCompany contactCompany = Tools.Inst.jmcms.web_services.GetContactCompany().datas.Where(x => ((x.telephone == null ? "" : Tools.Inst.format_number(x.telephone.Trim())) == number || (x.mobile == null ? "" : Tools.Inst.format_number(x.mobile)) == number)).FirstOrDefault();


            if (contactCompany != null)
            {
                return contactCompany.firstname + " " + contactCompany.lastname;
            }
            else
            {
                return null;
            }
        }


    }


}
