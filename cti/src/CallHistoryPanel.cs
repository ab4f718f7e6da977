/*
 * Shows the incoming and outgoing call history in two tabs, each with a sort bar above a virtual
 * list of rows built from web-service call records. init clears the two row lists, wraps every
 * record in an InCall or OutCall row, sorts the rows newest first and pushes their grids into the
 * virtual lists. Each row looks up a contact name and counts unseen missed calls as it is built.
 * Each SortBar holds a reference to one of those same List objects, so the lists are emptied and
 * refilled, never replaced. Refreshes run on BackgroundWorkers: refresh_btn rebuilds through the
 * UI dispatcher once a first init has completed, and focus starts a worker that compares the
 * server's unseen calls with the panel's count. editTab must run before init, because init and the
 * row click handler update the badge on that menu tab.
 */
using log4net;
using mcms;
using mcms.WebServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.VisualBasic;

namespace cti
{
    /// <summary>
    /// Owns both tabs, both row lists, the contact list used for name lookup and three background
    /// workers; tab_panel and the left and right body grids are what the host displays.
    /// </summary>
    internal class CallHistoryPanel : IDoublePanel
    {
        /// <summary>
        /// grid_content_left is the incoming tab's body and grid_content_right the outgoing one;
        /// each holds a sort bar in row 0 and a virtual list in row 1.
        /// </summary>
        public Grid grid_content_left { get { return _grid_content_left; } set { _grid_content_left = value; } }
        public Grid grid_content_right { get { return _grid_content_right; } set { _grid_content_right = value; } }
        public TabPanel tab_panel { get { return _tab_panel; } set { _tab_panel = value; } }
        public Grid grid_content { get { return _grid_content; } set { _grid_content = value; } }

        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(CallHistoryPanel));
        public Grid _grid_content;
        public Grid _grid_content_left;
        public Grid _grid_content_right;
        public TabPanel _tab_panel;
        /// <summary>
        /// Filled by create_incoming_call and then create_outgoing_call, in that order, before
        /// tab_panel.init receives it.
        /// </summary>
        private List<TabPanel.Tab> lst_tab = new List<TabPanel.Tab>();


        /// <summary>
        /// Static, so every CallHistoryPanel shares one incoming row list. The incoming SortBar
        /// holds this same List object, which is why clear() empties it in place instead of
        /// assigning a new list.
        /// </summary>
        private static List<InCall> lst_incoming_call = new List<InCall>();

        /// <summary>
        /// Outgoing rows; handed by reference to the outgoing SortBar, which sorts it in place and
        /// rebuilds lst_virtual_out from it.
        /// </summary>
        private List<OutCall> lst_outgoing_call = new List<OutCall>();
        /// <summary>
        /// Set by DoWork when it has started a refresh because the unseen count changed; the next
        /// DoWork run marks the unseen calls seen on the server, refreshes again and resets it.
        /// </summary>
        public bool to_refresh = false;
        /// <summary>
        /// Number of displayed incoming rows that are unseen missed calls: init resets it to zero
        /// and each InCall constructor adds one for such a call.
        /// </summary>
        public int nb_not_seen;

        private TextBlock title_tab_incoming_call;
        private SortBar sort_bar_incoming_call;
        private ListVirtual lst_virtual_inc;

        private TextBlock title_tab_outgoing_call;
        private SortBar sort_bar_outgoing_call;
        private ListVirtual lst_virtual_out;

        /// <summary>
        /// Menu entry whose badge shows the unseen missed-call count; set by editTab and
        /// dereferenced without a null check by init and by row clicks.
        /// </summary>
        public MenuLeft.Tab tab;
        private ButtonImage btn_img_refresh_left;
        private ButtonImage btn_img_refresh_right;

        /// <summary>
        /// False until init has finished, and set back to false by clear(); refresh_btn does
        /// nothing while it is false.
        /// </summary>
        private bool is_connected = false;

        /// <summary>
        /// Interval is read in whole seconds from the user parameter
        /// history_call_set_seen_incoming_call_time; DoWork starts the timer.
        /// </summary>
        private DispatcherTimer timer_seen = new DispatcherTimer();

        private AddContactPopup m_addContactPopup;
        /// <summary>
        /// Contacts used by the InCall and OutCall constructors to fill in a missing caller or
        /// callee name. init and DoWork reload it, and a failed fetch keeps the previous list.
        /// </summary>
        private List<DataContactUser> contacts = new List<DataContactUser>();

        /// <summary>
        /// Runs Background_DoWork, which marks every incoming call seen before rebuilding both
        /// tabs.
        /// </summary>
        public BackgroundWorker background = new BackgroundWorker();
        /// <summary>
        /// Runs DoWork; focus() starts it when it is not already busy.
        /// </summary>
        public BackgroundWorker messageWorker = new BackgroundWorker();
        /// <summary>
        /// Runs Refresh_without_marker_DoWork; refresh_btn starts it.
        /// </summary>
        public BackgroundWorker refresh_without_marker = new BackgroundWorker();
        /// <summary>
        /// Used by focus() to move the disconnect stack between grid columns.
        /// </summary>
        public ManagePanel manage;

        /// <summary>
        /// Order matters here. Both create_ methods must run before tab_panel.init, which receives
        /// lst_tab, and before resize(), which sets fonts and row heights on the controls they
        /// build. Both tab headers route clicks to tab_panel.click_tab_manage_event.
        /// </summary>
        public CallHistoryPanel(AddContactPopup p_addContactPopup)
        {
            m_addContactPopup = p_addContactPopup;
            tab_panel = new TabPanel();

            create_incoming_call(new MouseButtonEventHandler(tab_panel.click_tab_manage_event));
            create_outgoing_call(new MouseButtonEventHandler(tab_panel.click_tab_manage_event));

            tab_panel.init(lst_tab);

            grid_content = new Grid();

            // Convert.ToInt32 rounds the stored double to the nearest integer, with halves going
            // to the even neighbour, so a stored 2.5 gives a 2-second interval and 3.5 gives 4
            // seconds.
            timer_seen.Interval = new TimeSpan(0, 0, Convert.ToInt32(Tools.Inst.get_double_db(Tools.table.user_param, "history_call_set_seen_incoming_call_time")));

            resize();
            // Only the work handlers are attached here; refresh_btn starts refresh_without_marker
            // and focus starts messageWorker.
            messageWorker.DoWork += new DoWorkEventHandler(DoWork);
            this.background.DoWork += new DoWorkEventHandler(Background_DoWork);
            this.refresh_without_marker.DoWork += new DoWorkEventHandler(Refresh_without_marker_DoWork);
        }


        /// <summary>
        /// Rebuilds both tabs from the given web-service records. It creates and edits WPF
        /// controls, which is why Refresh_without_marker_DoWork calls it through Dispatcher.Invoke.
        /// tab must already be set by editTab, since the badge is updated before any row is built.
        /// </summary>
        public void init(List<mcms.WebServices.InCall> incoming_call, List<mcms.WebServices.OutCall> outgoing_call)
        {
            // A failed contact fetch is only printed to the console; contacts keeps its previous
            // value, so rows still get names from the last successful fetch.
            try
            {
                contacts = Tools.Inst.jmcms.web_services.GetContactUser().datas; 
            }
            catch (Exception e)
            {
                Console.WriteLine("GetContactUser Crash " + e.Message);
            }
            // Reset before the rows are rebuilt, because each InCall constructor below increments
            // it.
            nb_not_seen = 0;
            int unseen_incoming_call = 0;
            // The badge counts only calls that are both unseen and in state noanswer. Example:
            // records {noanswer, unseen}, {connected, unseen} and {noanswer, seen} give a badge of
            // 1.
            incoming_call.ForEach(item =>
            {
                if (!Convert.ToBoolean(item.seen) && item.state.Equals("noanswer"))
                {
                    unseen_incoming_call++;
                }
            });
            tab.refresh_badge(unseen_incoming_call);
            // Empties both row lists and both virtual lists and sets is_connected to false, so
            // refresh_btn is ignored until the end of this method.
            clear();
            incoming_call.ForEach(item => {
                lst_incoming_call.Add(new InCall(item, m_addContactPopup, this));
            });
            // With ascending, sort_date puts the newest call first and already rebuilds the
            // virtual list. Setting the first column's state afterwards shows its arrow, so the
            // header matches the order on screen.
            sort_bar_incoming_call.sort_date(state_col.ascending);
            sort_bar_incoming_call.col_sort_bar.ElementAt(0).state_sort = state_col.ascending;
            sort_bar_incoming_call.refresh_incoming_call();

            outgoing_call.ForEach(item => {
                lst_outgoing_call.Add(new OutCall(item, m_addContactPopup, this));
            });
            sort_bar_outgoing_call.sort_date(state_col.ascending);
            sort_bar_outgoing_call.col_sort_bar.ElementAt(0).state_sort = state_col.ascending;
            sort_bar_outgoing_call.refresh_outgoing_call();
            
            // Only from here on does refresh_btn start refreshes.
            is_connected = true;
        }

        /// <summary>
        /// Builds the incoming tab. The header grid holds the title and a refresh button and
        /// becomes the tab's clickable header. grid_content_left becomes its body, with the sort
        /// bar in row 0 and the virtual list in row 1. The local grid_content hides the panel
        /// property of the same name.
        /// </summary>
        private void create_incoming_call(MouseButtonEventHandler on_click_up)
        {
            Grid grid_content = new Grid();

            title_tab_incoming_call = new TextBlock();
            title_tab_incoming_call.HorizontalAlignment = HorizontalAlignment.Center;
            title_tab_incoming_call.VerticalAlignment = VerticalAlignment.Center;
            title_tab_incoming_call.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title_tab_incoming_call.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_incoming_call_tab");

            grid_content.Children.Add(title_tab_incoming_call);




            grid_content_left = new Grid();
            // Row 0 gets its pixel height in resize(); row 1 keeps the default star height and
            // takes the remaining space.
            grid_content_left.RowDefinitions.Add(new RowDefinition());
            grid_content_left.RowDefinitions.Add(new RowDefinition());

            // The refresh button sits in the tab header, not in the body, and both tabs' buttons
            // call refresh_btn.
            btn_img_refresh_left = new ButtonImage("refresh", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_refresh"), refresh_btn, null, true);
            btn_img_refresh_left.grid_content.HorizontalAlignment = HorizontalAlignment.Right;
            btn_img_refresh_left.grid_content.Margin = Tools.Inst.get_thickness_db("history_panel_btn_refresh_margin");
            grid_content.Children.Add(btn_img_refresh_left.grid_content);


            // The virtual list displays the rows' grids and is filled only through
            // SortBar.refresh_incoming_call.
            lst_virtual_inc = new ListVirtual();
            lst_virtual_inc.grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_scroll_margin");

            Grid.SetRow(lst_virtual_inc.grid_content, 1);
            grid_content_left.Children.Add(lst_virtual_inc.grid_content);

            // The sort bar keeps references to lst_incoming_call, lst_virtual_inc and this panel;
            // delete-all uses the panel to update the badge. It is added after the list but stays
            // in row 0 by default, so the two do not overlap.
            sort_bar_incoming_call = new SortBar(true, lst_incoming_call, lst_virtual_inc, this);
            grid_content_left.Children.Add(sort_bar_incoming_call.grid_content);

            // Registers the header grid and the body grid as one tab with the shared click
            // handler.
            lst_tab.Add(new TabPanel.Tab(true, grid_content, grid_content_left, "incoming call", on_click_up, null));
        }

        /// <summary>
        /// Same layout as the incoming tab, built for grid_content_right, lst_virtual_out and
        /// lst_outgoing_call.
        /// </summary>
        private void create_outgoing_call(MouseButtonEventHandler on_click_up)
        {
            Grid grid_content = new Grid();

            title_tab_outgoing_call = new TextBlock();
            title_tab_outgoing_call.HorizontalAlignment = HorizontalAlignment.Center;
            title_tab_outgoing_call.VerticalAlignment = VerticalAlignment.Center;
            title_tab_outgoing_call.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title_tab_outgoing_call.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_outgoing_call_tab");

            grid_content.Children.Add(title_tab_outgoing_call);




            grid_content_right = new Grid();
            grid_content_right.RowDefinitions.Add(new RowDefinition());
            grid_content_right.RowDefinitions.Add(new RowDefinition());

            btn_img_refresh_right = new ButtonImage("refresh", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_refresh"), refresh_btn, null, true);
            btn_img_refresh_right.grid_content.Margin = Tools.Inst.get_thickness_db("history_panel_btn_refresh_margin");
            btn_img_refresh_right.grid_content.HorizontalAlignment = HorizontalAlignment.Right;
            grid_content.Children.Add(btn_img_refresh_right.grid_content);


            lst_virtual_out = new ListVirtual();
            lst_virtual_out.grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_scroll_margin");


            Grid.SetRow(lst_virtual_out.grid_content, 1);
            grid_content_right.Children.Add(lst_virtual_out.grid_content);

            // This SortBar overload takes no panel reference, so its callhistory stays null;
            // delete_all_call checks for that before touching the badge.
            sort_bar_outgoing_call = new SortBar(false, lst_outgoing_call, lst_virtual_out);
            grid_content_right.Children.Add(sort_bar_outgoing_call.grid_content);


            lst_tab.Add(new TabPanel.Tab(false, grid_content, grid_content_right, "outgoing call", on_click_up, null));
        }

        /// <summary>
        /// Reads both histories from the web-service client and marks every incoming call id seen
        /// on the server, whatever its state or current seen flag. It then rebuilds both tabs
        /// through init.
        /// </summary>
        private void Background_DoWork(object sender, DoWorkEventArgs e)
        {
            log.Debug("(refresh_btn) refresh incoming and outgoing calls with webservices");
            List<mcms.WebServices.InCall> incoming_calls = Tools.Inst.jmcms.web_services.incoming_call.data;
            List<mcms.WebServices.OutCall> outgoing_calls = Tools.Inst.jmcms.web_services.outgoing_call.data;

            List<string> tmp = new List<string>();
            foreach (var item in incoming_calls)
            {
                tmp.Add(item.id);
            }
            Tools.Inst.jmcms.web_services.mark_as_seen_incoming_call(tmp);

            init(incoming_calls, outgoing_calls);
        }

        /// <summary>
        /// Button callback, whose tag is ignored; DoWork also calls it with null. It runs the
        /// refresh asynchronously, and only after a first init. While the worker is still busy,
        /// RunWorkerAsync throws InvalidOperationException, which the general catch logs, so
        /// overlapping requests are dropped.
        /// </summary>
        public void refresh_btn(object tag)
        {
            try
            {
                if (is_connected)
                {
                    refresh_without_marker.RunWorkerAsync();
                }
            }
            catch (WindowsApiException e)
            {
                log.Error("(refresh_btn) JMCMS exception occured when refreshing incoming and outgoing calls with webservices" + e.Message);
            }
            catch (Exception e)
            {
                log.Error("(refresh_btn) Exception occured when refreshing incoming and outgoing calls with webservices" + e.Message);
            }
        }



        /// <summary>
        /// Moves the manage panel's disconnect stack to column 4 when at least one SIP call is
        /// counted and to column 2 otherwise. Then, only if an internet connection is found and
        /// messageWorker is idle, it starts DoWork to reconcile unseen calls.
        /// </summary>
        public void focus()
        {

            if (MainWindow.call_sip >= 1)
            {
                manage.stack_disconnect.SetValue(Grid.ColumnProperty, 4);
            }
            else
            {
                manage.stack_disconnect.SetValue(Grid.ColumnProperty, 2);
            }


            if (Tools.CheckForInternetConnection())
            {
                if (!messageWorker.IsBusy)
                    messageWorker.RunWorkerAsync();
            }
            
        }

        /// <summary>
        /// Runs on a worker thread. It fetches both lists there and hands them to init on the UI
        /// dispatcher; Invoke blocks the worker until init returns, so IsBusy stays true for the
        /// whole rebuild. Unlike Background_DoWork, nothing is marked seen. Any failure is only
        /// printed to the console.
        /// </summary>
        private void Refresh_without_marker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<mcms.WebServices.InCall> incoming_calls;
            List<mcms.WebServices.OutCall> outgoing_calls;
            try
            {
                incoming_calls = Tools.Inst.jmcms.web_services.incoming_call.data;
                outgoing_calls = Tools.Inst.jmcms.web_services.outgoing_call.data;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    init(incoming_calls, outgoing_calls);
                }
                );
                    
                
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on messageWorker. It collects the ids of every unseen incoming call regardless of
        /// state, so its count can exceed nb_not_seen, which covers only unseen missed calls. It
        /// then reloads contacts, applies a pending mark-as-seen and decides whether a refresh is
        /// due.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // timer_seen is started on every DoWork run.
                timer_seen.Start();
                List<string> tmp = new List<string>();
                foreach (var item in Tools.Inst.jmcms.web_services.incoming_call.data)
                {
                    if (!Convert.ToBoolean(item.seen))
                    {
                        tmp.Add(item.id);
                    }
                }

                try
                {
                    ContactUserEntity tmpEntity = Tools.Inst.jmcms.web_services.GetContactUser();
                    // A null result keeps the previous contacts instead of clearing them.
                    if(tmpEntity != null)
                    {
                        contacts = tmpEntity.datas;
                    }
                    
                }
                catch (Exception ex)
                {
                    Console.WriteLine("GetContactUser Crash " + ex.Message);
                }

                // Second step of the two-run cycle: the unseen calls found on this run, including
                // any new since the last run, are marked seen on the server. A refresh follows so
                // that bold rows turn normal.
                if (to_refresh)
                {
                    Tools.Inst.jmcms.web_services.mark_as_seen_incoming_call(tmp);
                    refresh_btn(null);
                    to_refresh = false;
                }

                
                // First step: the server's unseen count differs from the panel's, so the list is
                // refreshed without marking and to_refresh is set for the next run. Example:
                // nb_not_seen is 2 and the server reports 3 unseen calls, so a refresh starts and
                // the next focus marks all 3 seen. nb_not_seen still holds the value from the last
                // completed init. If both steps run in one pass, the second refresh_btn finds the
                // worker busy and is only logged.
                if (tmp.Count > 0)
                {
                    

                    if (this.nb_not_seen != tmp.Count)
                    {
                       
                        refresh_btn(null);
                        to_refresh = true;
                    }
                }

                
            }
            catch (Exception ex)
            {
                Console.WriteLine("error : " + ex.ToString());
            }

        }

        /// <summary>
        /// Stores the menu tab whose badge shows the unseen missed-call count; init, delete-all and
        /// row clicks dereference it, so it must be set before init runs.
        /// </summary>
        public void editTab(MenuLeft.Tab _tab)
        {
            tab = _tab;
        }

        /// <summary>
        /// Multiplies every size read from the database by the current zoom: tab title fonts, each
        /// tab's sort bar row height, every row, both sort bars and both virtual lists. Example: a
        /// sort bar height of 30 at zoom 1.5 gives a 45-pixel row. It must run after the create_
        /// methods, which build every control it touches.
        /// </summary>
        public void resize()
        {
            title_tab_outgoing_call.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();
            title_tab_incoming_call.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();

            grid_content_left.RowDefinitions.ElementAt(0).Height = new GridLength((Tools.Inst.get_double_db("call_history_panel_sort_bar_height") * Tools.Inst.get_zoom()), GridUnitType.Pixel);
            grid_content_right.RowDefinitions.ElementAt(0).Height = new GridLength((Tools.Inst.get_double_db("call_history_panel_sort_bar_height") * Tools.Inst.get_zoom()), GridUnitType.Pixel);

            lst_incoming_call.ForEach(item => {
                item.resize();
            });

            lst_outgoing_call.ForEach(item =>
            {
                item.resize();
            });

            sort_bar_incoming_call.resize();
            sort_bar_outgoing_call.resize();
            lst_virtual_inc.resize();
            lst_virtual_out.resize();
        }

        public void hide()
        {
        }

        /// <summary>
        /// Empties each virtual list before the row list it displays. List.Clear keeps the same
        /// List objects that the two SortBars still reference; new lists would leave the sort bars
        /// working on stale rows.
        /// </summary>
        public void clear()
        {
            lst_virtual_inc.clear();
            lst_incoming_call.Clear();
            lst_virtual_out.clear();
            lst_outgoing_call.Clear();
            is_connected = false;
        }

        public void show()
        {
        }

        /// <summary>
        /// Returns the record with the latest date from the web-service outgoing list, or null on
        /// any failure. An empty list makes Max throw InvalidOperationException, which is caught
        /// and logged, so that case also yields null. When several records share the latest date,
        /// Find returns the first in list order.
        /// </summary>
        public mcms.WebServices.OutCall getLastOutgoingCall()
        {
            try
            {
                log.Debug("(CallHistoryPanel::getLastOutgoingCall) Getting last outgoingCall from webcas");
                mcms.WebServices.OutgoingCall outgoingObjectCall = Tools.Inst.jmcms.web_services.outgoing_call;

                DateTime maxDate = outgoingObjectCall.data.Max(t => t.date);
                mcms.WebServices.OutCall result = outgoingObjectCall.data.Find(item => item.date == maxDate);

                log.Debug("(CallHistoryPanel::getLastOutgoingCall) Last outgoingCall with dest number [" + result.dst_number + "] date [" + result.date.ToString() + "] destName [" + result.dst_name +"]");
                return result;
            }
            catch(Exception e)
            {
                log.Error("(CallHistoryPanel::getLastOutgoingCall) Exception occured when getting last outgoing call : " + e.ToString());
                return null;
            }
          

        }

        /// <summary>
        /// Base row for both histories: a five-column grid (date, number, duration, state, action
        /// buttons) above a separator row. Subclasses fill the four texts and add their buttons in
        /// column 4. The star weights 1, 1, 0.4 and 0.8 are the same ones SortBar gives its first
        /// four columns.
        /// </summary>
        public class Call
        {
            public Grid grid_content;

            public TextBlock text_date;
            public TextBlock text_number;
            public TextBlock text_duration;
            public TextBlock text_state;

            public Grid separator;

            public Call()
            {
                grid_content = new Grid();
                grid_content.Background = Tools.Inst.get_color_db("call_history_panel_call_background_color");
                grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_grid_content_margin");
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Star);

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.8, GridUnitType.Star);

                // The fifth column gets its pixel width in resize(), from
                // call_history_panel_col_3_width times zoom, the same value SortBar gives its
                // fifth column.
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());

                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Add(new RowDefinition());
                // The separator row height comes from the database in pixels and is not scaled by
                // zoom, unlike the row height set in resize().
                grid_content.RowDefinitions.Last().Height = new GridLength(Tools.Inst.get_double_db("call_history_panel_call_separator_height"), GridUnitType.Pixel);

                // Hovering swaps between two database colours; MouseLeave always restores the
                // normal colour.
                grid_content.MouseEnter += Grid_content_MouseEnter;
                grid_content.MouseLeave += Grid_content_MouseLeave;

                separator = new Grid();
                separator.Background = Tools.Inst.get_color_db("call_history_panel_separator_background_color");
                // Spans all five columns, so the line runs under the whole row.
                Grid.SetColumnSpan(separator, 5);
                Grid.SetRow(separator, 1);
                grid_content.Children.Add(separator);


                text_date = new TextBlock();
                text_date.TextWrapping = TextWrapping.Wrap;
                text_date.HorizontalAlignment = HorizontalAlignment.Center;
                text_date.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(text_date, 0);
                grid_content.Children.Add(text_date);


                text_number = new TextBlock();
                text_number.TextWrapping = TextWrapping.Wrap;
                text_number.VerticalAlignment = VerticalAlignment.Center;
                text_number.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetColumn(text_number, 1);
                grid_content.Children.Add(text_number);


                text_duration = new TextBlock();
                text_duration.VerticalAlignment = VerticalAlignment.Center;
                text_duration.HorizontalAlignment = HorizontalAlignment.Center;
                text_duration.HorizontalAlignment = HorizontalAlignment.Center;
                text_duration.TextTrimming = TextTrimming.CharacterEllipsis;
                Grid.SetColumn(text_duration, 2);
                grid_content.Children.Add(text_duration);


                text_state = new TextBlock();
                text_state.VerticalAlignment = VerticalAlignment.Center;
                text_state.HorizontalAlignment = HorizontalAlignment.Center;
                text_state.TextTrimming = TextTrimming.CharacterEllipsis;
                Grid.SetColumn(text_state, 3);
                grid_content.Children.Add(text_state);

                // Applies sizes once at creation; the panel's resize() repeats this for every row
                // when the zoom changes.
                resize();
            }

            private void Grid_content_MouseLeave(object sender, MouseEventArgs e)
            {
                grid_content.Background = Tools.Inst.get_color_db("call_history_panel_call_background_color");
            }

            private void Grid_content_MouseEnter(object sender, MouseEventArgs e)
            {
                grid_content.Background = Tools.Inst.get_color_db("call_history_panel_call_mouse_hover_color");
            }

            /// <summary>
            /// Static so it can be passed as a button callback; the tag is the OutCall row. The row
            /// is collapsed before the server call and shown again only if that call throws
            /// WindowsApiException, which also shows an error popup naming the number. Any other
            /// exception leaves the row collapsed and leaves this method. The row stays in
            /// lst_outgoing_call until the next rebuild.
            /// </summary>
            public static void remove_outgoing_call(object tag)
            {
                // Continues only when the popup returns DialogResult.None, the value this code
                // treats as the confirming answer.
                if (Tools.Inst.popupMessage.show("Confirmation", "Voulez vous supprimer cet appel ? ", true) == System.Windows.Forms.DialogResult.None)
                {
                    ((OutCall)tag).grid_content.Visibility = Visibility.Collapsed;

                    try
                    {
                        Tools.Inst.jmcms.web_services.del_outgoing_call(((OutCall)tag).out_call_info.id);
                        log.Debug("(removing_outgoing_call) removing outgoing call with id [" + ((OutCall)tag).out_call_info.id + "]");
                    }
                    catch (WindowsApiException e)
                    {
                        ((OutCall)tag).grid_content.Visibility = Visibility.Visible;
                        log.Error("(removing_outgoing_call) removing outgoing call failed with callid [" + ((OutCall)tag).out_call_info.id + "]" + e.Message);
                        Tools.Inst.popupMessage.show("Erreur", "Erreur lors de l'effacement du contact " + ((OutCall)tag).out_call_info.dst_number, false);
                    }
                }

            }

            /// <summary>
            /// Same flow as remove_outgoing_call for an InCall tag, except that a failure is only
            /// logged, with no popup. The badge and nb_not_seen are not changed, even when the
            /// deleted call was an unseen missed call.
            /// </summary>
            public static void remove_incoming_call(object tag)
            {
                if (Tools.Inst.popupMessage.show("Confirmation", "Voulez vous supprimer cet appel ? ", true) == System.Windows.Forms.DialogResult.None)
                {
                    ((InCall)tag).grid_content.Visibility = Visibility.Collapsed;

                    try
                    {
                        Tools.Inst.jmcms.web_services.del_incoming_call(((InCall)tag).in_call_info.id);
                        log.Debug("remove_incoming_call) removing incoming call with id [" + ((InCall)tag).in_call_info.id + "]");
                    }
                    catch (WindowsApiException e)
                    {
                        ((InCall)tag).grid_content.Visibility = Visibility.Visible;
                        log.Error("(remove_incoming_call) removing incomingcall failed with call id [" + ((InCall)tag).in_call_info.id + "]" + e.Message);

                    }
                }

            }

            /// <summary>
            /// Deletes without asking for confirmation; otherwise it behaves like
            /// remove_incoming_call.
            /// </summary>
            public static void remove_incoming_call_to_delegate(object tag)
            {
                ((InCall)tag).grid_content.Visibility = Visibility.Collapsed;

                try
                {
                    Tools.Inst.jmcms.web_services.del_incoming_call(((InCall)tag).in_call_info.id);
                    log.Debug("remove_incoming_call) removing incoming call with id [" + ((InCall)tag).in_call_info.id + "]");
                }
                catch (WindowsApiException e)
                {
                    ((InCall)tag).grid_content.Visibility = Visibility.Visible;
                    log.Error("(remove_incoming_call) removing incomingcall failed with call id [" + ((InCall)tag).in_call_info.id + "]" + e.Message);

                }


            }

            /// <summary>
            /// Scales the row height and the four text font sizes by zoom; for example, a stored
            /// font size of 12 at zoom 1.25 gives 15. Last() is the fifth column, since the
            /// constructor adds exactly five.
            /// </summary>
            public void resize()
            {
                grid_content.Height = Tools.Inst.get_double_db("call_history_panel_call_height") * Tools.Inst.get_zoom();

                text_date.FontSize = Tools.Inst.get_double_db("call_history_panel_call_font_size") * Tools.Inst.get_zoom();
                text_number.FontSize = Tools.Inst.get_double_db("call_history_panel_call_font_size") * Tools.Inst.get_zoom();
                text_duration.FontSize = Tools.Inst.get_double_db("call_history_panel_call_font_size") * Tools.Inst.get_zoom();
                text_state.FontSize = Tools.Inst.get_double_db("call_history_panel_call_font_size") * Tools.Inst.get_zoom();

                grid_content.ColumnDefinitions.Last().Width = new GridLength(Tools.Inst.get_double_db("call_history_panel_col_3_width") * Tools.Inst.get_zoom(), GridUnitType.Pixel);

            }

        }

        /// <summary>
        /// Incoming row. It keeps the web-service record and changes it in place, converting the
        /// date and filling in the caller name. The constructor reads the panel's contacts and
        /// increments its nb_not_seen.
        /// </summary>
        public class InCall : Call
        {
            public mcms.WebServices.InCall in_call_info;
            public GroupButtonImage gp_btn_img;
            public AddContactPopup m_addContactPopup;
            public CallHistoryPanel callhistory;

            public InCall(mcms.WebServices.InCall _call_info, AddContactPopup p_addContactPopup,CallHistoryPanel callhistory)
            {
                this.callhistory = callhistory;
                m_addContactPopup = p_addContactPopup;
                in_call_info = _call_info;
                // The record's own date is converted to local time, and both sort_date and the
                // date text use the converted value.
                in_call_info.date = in_call_info.date.ToLocalTime();

                // Shows day/month/two-digit year, then hours and minutes on a 24-hour clock.
                text_date.Text = string.Format("{0:dd/MM/yy HH:mm}", in_call_info.date);
                // A click anywhere on the row can mark it seen; see Grid_content_MouseDown.
                grid_content.MouseDown += Grid_content_MouseDown;

                // Name lookup runs only when there is a caller number. A contact matches when its
                // trimmed telephone, or its untrimmed mobile, passed through format_number, equals
                // src_number exactly. A name sent by the server is kept. Otherwise the first match
                // fills it with first and last name, and Trim removes the space when one part is
                // empty.
                if (in_call_info.src_number != null && in_call_info.src_number != "")
                {
                    var filteredUser = callhistory.contacts.Where(x => ((x.telephone == null ? "" : Tools.Inst.format_number(x.telephone.Trim())) == in_call_info.src_number) || ((x.mobile == null ? "" : Tools.Inst.format_number(x.mobile)) == in_call_info.src_number));
                    if (filteredUser.FirstOrDefault() != null && string.IsNullOrEmpty(in_call_info.src_name))
                    {
                        in_call_info.src_name = (filteredUser.FirstOrDefault().firstname + " " + filteredUser.FirstOrDefault().lastname).Trim();
                    }
                }

                // Display order: the name with the number as its tooltip, else the bare number,
                // else the localized anonymous label.
                if (!string.IsNullOrEmpty(in_call_info.src_name))
                {
                    text_number.Text = in_call_info.src_name;
                    text_number.ToolTip = in_call_info.src_number;
                }
                else if (!string.IsNullOrEmpty(in_call_info.src_number))
                {
                    text_number.Text = in_call_info.src_number;
                }
                else
                {
                    text_number.Text = Tools.Inst.get_string_db(Tools.table.language, "caller_anonymous");
                }

                // The duration is a DateTime whose time of day is the call length. A time of day
                // of two minutes five seconds shows as 00:02:05, and TimeOfDay drops any date
                // part.
                TimeSpan duration = in_call_info.duration.TimeOfDay;
                text_duration.Text = duration.ToString(@"hh\:mm\:ss");

                // The three known state codes get localized labels; any other code is shown raw.
                if (in_call_info.state.Equals("connected"))
                {
                    text_state.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_incoming_state_connected");

                }
                else if (in_call_info.state.Equals("noanswer"))
                {
                    text_state.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_incoming_state_noanswer");

                }
                else if (in_call_info.state.Equals("divert"))
                {
                    text_state.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_incoming_state_divert");

                }
                else
                {
                    text_state.Text = in_call_info.state;
                }

                // Each button's tag is what its callback receives: the number for call, the whole
                // record for save, and this row for remove_incoming_call, which casts it back to
                // InCall.
                gp_btn_img = new GroupButtonImage(new List<ButtonImage>
            {
                new ButtonImage("answer", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call") + " " + in_call_info.src_number, call, in_call_info.src_number),
                new ButtonImage("save", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_save"), save, in_call_info),
                new ButtonImage("remove", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_remove"), remove_incoming_call, this),
            });
                gp_btn_img.grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_gp_btn_incoming_call_margin");
                Grid.SetColumn(gp_btn_img.grid_content, 4);
                grid_content.Children.Add(gp_btn_img.grid_content);

                // Only unseen missed calls are shown bold and counted in nb_not_seen; init and
                // Grid_content_MouseDown apply the same test.
                if (!Convert.ToBoolean(in_call_info.seen) && in_call_info.state.Equals("noanswer"))
                {
                    callhistory.nb_not_seen++;
                    set_to_unseen();
                }
                else
                {
                    set_to_seen();
                }
            }

            /// <summary>
            /// First selects the dial tab with the number. With CTI on (activCTI and telephone
            /// activation both true) and fewer SIP calls than count_double_call, it starts a
            /// softphone call, unless two or more SIP calls exist or the tag is null. Otherwise it
            /// dials through jmcms rcDial on the selected line, but only if still under the limit
            /// and connected. Example: with a limit of 2 and call_sip at 2, neither branch dials.
            /// </summary>
            public void call(object tag)
            {
                ManagePanel.menu_left.select_dial_tab((string)tag);
                double double_number = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");

                bool telephone_activ = Tools.Inst.get_telephone_activation();
                bool is_CTI = MainWindow.activCTI && telephone_activ;

                if (is_CTI && (MainWindow.call_sip < double_number))
                {
                    System.Console.WriteLine("Call CTI");

                    if (ManagePanel.amsip.sip_call_collection.Count > 1)
                    {
                        return;
                    }

                    if (tag == null)
                    {
                        return;
                    }

                    ManagePanel.call_panel.active_call.start_call((string)tag);
                }
                else
                {
                    if ((MainWindow.call_sip < double_number) && Tools.Inst.jmcms.IsConnected())
                    {
                        // A WindowsApiException is only logged; any other exception is also
                        // reported to the user in a popup that names the number.
                        try
                        {
                            Tools.Inst.jmcms.rcDial(Tools.Inst.my_line_info.line_id_select, (string)tag);
                            log.Debug("(CallHistoryPanel::Call) Dial number [" + (string)tag + "]");
                        }
                        catch (WindowsApiException e)
                        {
                            log.Error("(CallHistoryPanel::Call) Jmcms occured when calling number [" + (string)tag + "] : " + e.Message);
                        }
                        catch (Exception e)
                        {
                            log.Error("(CallHistoryPanel::Call) Exception occured when calling number [" + (string)tag + "] : " + e.Message);
                            Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de l'appel vers" + (string)tag, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Bold text on all four fields marks an unseen missed call; set_to_seen restores
            /// normal weight. The buttons are not affected.
            /// </summary>
            public void set_to_unseen()
            {
                text_date.FontWeight = FontWeights.Bold;
                text_number.FontWeight = FontWeights.Bold;
                text_duration.FontWeight = FontWeights.Bold;
                text_state.FontWeight = FontWeights.Bold;
            }

            public void set_to_seen()
            {
                text_date.FontWeight = FontWeights.Normal;
                text_number.FontWeight = FontWeights.Normal;
                text_duration.FontWeight = FontWeights.Normal;
                text_state.FontWeight = FontWeights.Normal;
            }

            /// <summary>
            /// Clicking an unseen missed call lowers the badge by one and marks only this call as
            /// seen, here and on the server.
            /// </summary>
            private void Grid_content_MouseDown(object sender, MouseEventArgs e)
            {


                // seen is set only after the server call, and then a second click does nothing.
                // The badge is lowered from its current value rather than recounted. nb_not_seen
                // is not lowered, so DoWork's next comparison may find the counts different and
                // start a refresh.
                if (!Convert.ToBoolean(in_call_info.seen) && in_call_info.state.Equals("noanswer"))
                {
                    callhistory.tab.refresh_badge(callhistory.tab.get_badge() - 1);
                    List<string> tmp = new List<string>();
                    set_to_seen();
                    tmp.Add(in_call_info.id);
                    Tools.Inst.jmcms.web_services.mark_as_seen_incoming_call(tmp);
                    in_call_info.seen = true;


                }
            }

            /// <summary>
            /// The tag is the web-service record. Its caller number pre-fills the add-contact popup
            /// when present; otherwise the popup opens empty. Any exception from the popup is shown
            /// to the user and logged.
            /// </summary>
            public void save(object tag)
            {
                string call_number = ((mcms.WebServices.InCall)tag).src_number;
                try
                {
                    if (!string.IsNullOrEmpty(call_number))
                    {
                        m_addContactPopup.show(call_number);
                        log.Debug("(Call::save) Add contact from number [" + call_number + "] ok");
                    }
                    else
                    {
                        m_addContactPopup.show();
                        log.Debug("(Call::save) Add contact from number [" + call_number + "] failed");

                    }
                }
                catch(Exception e)
                {
                    Tools.Inst.popupMessage.show("Erreur", "Echec de l'affichage du popup d'ajout ", false);
                    log.Error("(OutCall::save) Error while showing addcontactpopup :" + e.Message);
                }
            }

            
        }

        /// <summary>
        /// Outgoing row: built like InCall but never bold, never counted as unseen, and with no
        /// anonymous fallback text.
        /// </summary>
        public class OutCall : Call
        {
            public mcms.WebServices.OutCall out_call_info;
            public GroupButtonImage gp_btn_img;
            public AddContactPopup m_addContactPopup;
            public CallHistoryPanel callhistory;
            public OutCall(mcms.WebServices.OutCall _call_info,AddContactPopup p_addContactPopup,CallHistoryPanel callHis)
            {
                callhistory = callHis;
                m_addContactPopup = p_addContactPopup;
                out_call_info = _call_info;
                out_call_info.date = out_call_info.date.ToLocalTime();

                text_date.Text = string.Format("{0:dd/MM/yy HH:mm}", out_call_info.date);
                
                if (out_call_info.dst_number != "" && out_call_info.dst_number != null)
                {

   

                    // Unlike the incoming lookup, numbers are compared raw, without trimming or
                    // format_number, so a contact stored in another format does not match.
                    var filteredUser = callhistory.contacts.Where(x => (x.telephone == out_call_info.dst_number) || (x.mobile == out_call_info.dst_number));
                    if (filteredUser.FirstOrDefault() != null && string.IsNullOrEmpty(out_call_info.dst_name))
                    {
                        out_call_info.dst_name = (filteredUser.FirstOrDefault().firstname + " " + filteredUser.FirstOrDefault().lastname).Trim();
                    }
                }

                if (!string.IsNullOrEmpty(out_call_info.dst_name))
                {
                    text_number.Text = out_call_info.dst_name;
                    text_number.ToolTip = out_call_info.dst_number;
                }
                else
                {
                    // With no name, the number is shown as is, even when it is empty or null.
                    text_number.Text = out_call_info.dst_number;
                }

                TimeSpan duration = out_call_info.duration.TimeOfDay;
                text_duration.Text = duration.ToString(@"hh\:mm\:ss");

                if (out_call_info.state.Equals("connected"))
                {
                    text_state.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_outgoing_state_connected");
                }
                else if (out_call_info.state.Equals("noanswer"))
                {
                    text_state.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_outgoing_state_noanswer");
                }
                else if (out_call_info.state.Equals("divert"))
                {
                    text_state.Text = Tools.Inst.get_string_db(Tools.table.language, "call_history_outgoing_state_divert");
                }
                else
                {
                    text_state.Text = out_call_info.state;
                }

                // save receives the destination number string here, not the whole record as for
                // incoming rows.
                gp_btn_img = new GroupButtonImage(new List<ButtonImage>
            {
                new ButtonImage("answer", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call") + " " + out_call_info.dst_number, call, out_call_info.dst_number),
                new ButtonImage("save", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_save"), save, out_call_info.dst_number),
                new ButtonImage("remove", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_remove"), remove_outgoing_call, this),
            });
                gp_btn_img.grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_gp_btn_outgoing_call_margin");
                Grid.SetColumn(gp_btn_img.grid_content, 4);
                grid_content.Children.Add(gp_btn_img.grid_content);
            }

            /// <summary>
            /// Same dialing rules as InCall.call, applied to the destination number.
            /// </summary>
            public void call(object tag)
            {
                ManagePanel.menu_left.select_dial_tab((string)tag);
                double double_number = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");

                bool telephone_activ = Tools.Inst.get_telephone_activation();
                bool is_CTI = MainWindow.activCTI && telephone_activ;

                if (is_CTI && (MainWindow.call_sip < double_number))
                {
                    System.Console.WriteLine("Call CTI");

                    if (ManagePanel.amsip.sip_call_collection.Count > 1)
                    {
                        return;
                    }

                    if (tag == null)
                    {
                        return;
                    }

                    ManagePanel.call_panel.active_call.start_call((string)tag);
                }
                else
                {
                    if ((MainWindow.call_sip < double_number) && Tools.Inst.jmcms.IsConnected())
                    {
                        try
                        {
                            Tools.Inst.jmcms.rcDial(Tools.Inst.my_line_info.line_id_select, (string)tag);
                            log.Debug("(CallHistoryPanel::Call) Dial number [" + (string)tag + "]");
                        }
                        catch (WindowsApiException e)
                        {
                            log.Error("(CallHistoryPanel::Call) Jmcms occured when calling number [" + (string)tag + "] : " + e.Message);
                        }
                        catch (Exception e)
                        {
                            log.Error("(CallHistoryPanel::Call) Exception occured when calling number [" + (string)tag + "] : " + e.Message);
                            Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de l'appel vers" + (string)tag, false);
                        }
                    }
                }
            }

            /// <summary>
            /// The tag is the destination number; a null tag leaves call_number empty, so the popup
            /// opens without a number.
            /// </summary>
            public void save(object tag)
            {
                string call_number = "";
                try
                {

                    if (tag != null)
                    {
                        call_number = (string)tag;
                    }
                    if (!string.IsNullOrEmpty(call_number))
                    {
                        m_addContactPopup.show(call_number);
                        log.Debug("(Call::save) Add contact from number [" + call_number + "] ok");
                    }
                    else
                    {
                        m_addContactPopup.show();
                        log.Debug("(Call::save) Add contact from number [" + call_number + "] failed");

                    }
                }
                catch (Exception e)
                {
                    Tools.Inst.popupMessage.show("Erreur", "Echec de l'affichage du popup d'ajout ", false);
                    log.Error("(OutCall::save) Error while showing addcontactpopup :" + e.Message);
                }
            }
        }

        /// <summary>
        /// Header bar above one list. for_incoming chooses the incoming or the outgoing list pair;
        /// the other pair stays null. Each of the five headers is a Col bound to one action. Every
        /// sort reorders the shared row list in place, then rebuilds the virtual list from it.
        /// </summary>
        private class SortBar
        {
            public Grid grid_content;
            /// <summary>
            /// Column headings in column order. The fifth, the literal Supprimer tout, is also the
            /// text Col checks to treat a column as the delete-all button.
            /// </summary>
            public List<string> name;
            private List<InCall> lst_incoming_call;
            private List<OutCall> lst_outgoing_call;
            private ListVirtual stack_incoming_call;
            private ListVirtual stack_outgoing_call;
            private bool for_incoming;
            public CallHistoryPanel callhistory;

            public List<Col> col_sort_bar = new List<Col>();
            public BackgroundWorker worker = new BackgroundWorker();

            /// <summary>
            /// Incoming overload; it keeps the panel reference that delete_all_call uses for the
            /// badge.
            /// </summary>
            public SortBar(bool _for_incoming, List<InCall> _lst_incoming_call, ListVirtual _stack_incoming_call,CallHistoryPanel _callhistory)
            {
                callhistory = _callhistory;
                for_incoming = _for_incoming;
                lst_incoming_call = _lst_incoming_call;
                stack_incoming_call = _stack_incoming_call;
                worker.WorkerReportsProgress = false;
                worker.WorkerSupportsCancellation = false;
                

                name = new List<string>
            {
                Tools.Inst.get_string_db(Tools.table.language, "sort_bar_date"),
                for_incoming? Tools.Inst.get_string_db(Tools.table.language, "sort_bar_caller"): Tools.Inst.get_string_db(Tools.table.language, "sort_bar_called"),
                Tools.Inst.get_string_db(Tools.table.language, "sort_bar_duration"),
                Tools.Inst.get_string_db(Tools.table.language, "sort_bar_state"),
                "Supprimer tout"
            };

                common_interface();
            }

            /// <summary>
            /// Outgoing overload; callhistory stays null here.
            /// </summary>
            public SortBar(bool _for_incoming, List<OutCall> _lst_outgoing_call, ListVirtual _stack_outgoing_call)
            {
                for_incoming = _for_incoming;
                lst_outgoing_call = _lst_outgoing_call;
                stack_outgoing_call = _stack_outgoing_call;

                name = new List<string>
            {
                Tools.Inst.get_string_db(Tools.table.language, "sort_bar_date"),
                for_incoming? Tools.Inst.get_string_db(Tools.table.language, "sort_bar_caller"): Tools.Inst.get_string_db(Tools.table.language, "sort_bar_called"),
                Tools.Inst.get_string_db(Tools.table.language, "sort_bar_duration"),
                Tools.Inst.get_string_db(Tools.table.language, "sort_bar_state"),
                "Supprimer tout"
            };

                common_interface();

            }


            /// <summary>
            /// Builds six grid columns: four star columns weighted like a Call row, a fifth sized
            /// in resize(), and a sixth with a fixed, unzoomed width from
            /// call_history_panel_col_4_width that holds no header. Then creates five Col headers,
            /// pairing heading i with action i in column i.
            /// </summary>
            private void common_interface()
            {
                int i = 0;

                grid_content = new Grid();
                grid_content.Background = Tools.Inst.get_color_db("call_history_panel_sort_bar_background_color");
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Star);

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.8, GridUnitType.Star);

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(Tools.Inst.get_double_db("call_history_panel_col_4_width"), GridUnitType.Pixel);


                // Order must match name: date, number, duration, state, delete all. All five share
                // the fnct_sort signature, so they fit one array.
                fnct_sort[] for_delegate = new fnct_sort[]{ sort_date, sort_number , sort_duration , sort_state, delete_all_call};

                for (; i < 5; i++)
                {
                    col_sort_bar.Add(new Col(name.ElementAt(i), Grid_content_MouseLeftButtonUp, for_delegate[i]));
                    Grid.SetColumn(col_sort_bar.Last().grid_content, i);
                    grid_content.Children.Add(col_sort_bar.Last().grid_content);
                }

                resize();
            }

            /// <summary>
            /// Rebuilds the virtual list from the rows' grids in the list's current order, so it
            /// must follow every sort or change to the row list.
            /// </summary>
            public void refresh_outgoing_call()
            {
                List<Grid> lst_tmp = new List<Grid>();
                stack_outgoing_call.clear();

                lst_outgoing_call.ForEach(item =>
                {
                    lst_tmp.Add(item.grid_content);
                });

                // ListVirtual.init receives the grids in list order.
                stack_outgoing_call.init(lst_tmp);
            }

            public void refresh_incoming_call()
            {
                List<Grid> lst_tmp = new List<Grid>();
                stack_incoming_call.clear();

                lst_incoming_call.ForEach(item =>
                {
                    lst_tmp.Add(item.grid_content);
                });

                stack_incoming_call.init(lst_tmp);
            }

            /// <summary>
            /// The state argument only fits fnct_sort and is ignored. An empty list shows an
            /// information popup and returns before the badge recount. After confirmation, all row
            /// ids go in one request. WindowsApiException is reported as a server error and
            /// anything else as an application error.
            /// </summary>
            public void delete_all_call(state_col state_sort_col)
            {
                try
                {
                    if (for_incoming)
                    {
                        if (lst_incoming_call.Count == 0)
                        {
                            Tools.Inst.popupMessage.show("Information", "Il n'y a aucun appel entrant à effacer", false);
                            return;
                        }

                        if (Tools.Inst.popupMessage.show("Confirmation", "Etes-vous sur de vouloir supprimer tous les appels entrants ?", true) == System.Windows.Forms.DialogResult.None)
                        {
                            List<string> id_call = new List<string>();
                            log.Debug("(CallHistoryPanel::delete_all) delete all incoming call");
                            foreach (var item in lst_incoming_call)
                            {
                                id_call.Add(item.in_call_info.id);
                            }
                            Tools.Inst.jmcms.web_services.del_all_incoming_call(id_call);
                            // Reached only when the request returned without throwing, so a
                            // failure leaves every row in place.
                            lst_incoming_call.Clear();

                            refresh_incoming_call();
                            // Set to 0 at once; the recount below then replaces it with the
                            // server's current unseen count.
                            callhistory.tab.refresh_badge(0);
                        }
                    }
                    else
                    {
                        if (lst_outgoing_call.Count == 0)
                        {
                            Tools.Inst.popupMessage.show("Information", "Il n'y aucun appel sortant à effacer", false);
                            return;
                        }

                        if (Tools.Inst.popupMessage.show("Confirmation", "Etes-vous sur de vouloir supprimer tous les appels sortants ?", true) == System.Windows.Forms.DialogResult.None)
                        {
                            log.Debug("(CallHistoryPanel::delete_all) delete all outgoing call");
                            List<string> id_call = new List<string>();
                            foreach (var item in lst_outgoing_call)
                            {
                                id_call.Add(item.out_call_info.id);
                            }

                            Tools.Inst.jmcms.web_services.del_all_outgoing_call(id_call);
                            lst_outgoing_call.Clear();

                            refresh_outgoing_call();
                        }
                    }
                }
                catch (WindowsApiException e)
                {
                    if (for_incoming)
                    {
                        log.Error("(delete_all_incoming) JMCMS occured when deleting all incoming calls : " + e.Message);
                        Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a rencontré une erreur lors de la suppression des appels entrants", false);
                    }
                    else
                    {
                        log.Error("(delete_all_incoming) Exception occured when deleting all outgoing calls" + e.Message);
                        Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a rencontré une erreur lors de la suppression des appels sortant", false);
                    }

                }
                catch (Exception e)
                {
                    if (for_incoming)
                    {
                        log.Error("(delete_all_incoming) Exception occured when deleting all incoming calls : " + e.Message);
                        Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de la suppression des appels entrants", false);
                    }
                    else
                    {
                        log.Error("(delete_all_incoming) Exception occured when deleting all outgoing calls" + e.Message);
                        Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de la suppression des appels sortants", false);
                    }
                }

                // Runs on every path except the empty-list return, including a declined
                // confirmation or a failure, and counts unseen missed calls from the web-service
                // incoming data. For the outgoing bar, callhistory is null, so the count is
                // computed but not shown.
                List<mcms.WebServices.InCall> incoming_call = Tools.Inst.jmcms.web_services.incoming_call.data;
                int unseen_incoming_call = 0;
                incoming_call.ForEach(item =>
                {
                    if (!Convert.ToBoolean(item.seen) && item.state.Equals("noanswer"))
                    {
                        unseen_incoming_call++;
                    }
                });
                if (callhistory != null && callhistory.tab != null)
                {
                    callhistory.tab.refresh_badge(unseen_incoming_call);
                }

            }

            /// <summary>
            /// Here ascending means newest first, because the comparer compares b to a; init relies
            /// on this for its default order. List.Sort is not stable, so calls with identical
            /// dates may swap places between sorts.
            /// </summary>
            public void sort_date(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return b.in_call_info.date.CompareTo(a.in_call_info.date);
                        });
                    }
                    else
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return a.in_call_info.date.CompareTo(b.in_call_info.date);
                        });
                    }

                    refresh_incoming_call();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return b.out_call_info.date.CompareTo(a.out_call_info.date);
                        });
                    }
                    else
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return a.out_call_info.date.CompareTo(b.out_call_info.date);
                        });
                    }

                    refresh_outgoing_call();

                }

            }

            /// <summary>
            /// Sorts by number text, not numeric value, so 10 comes before 9 because comparison
            /// goes character by character. The incoming side uses the static string.Compare, which
            /// places a null number before any other; the outgoing side calls CompareTo on the
            /// first row's number.
            /// </summary>
            private void sort_number(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return string.Compare(a.in_call_info.src_number, b.in_call_info.src_number);
                        });
                    }
                    else
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return string.Compare(b.in_call_info.src_number, a.in_call_info.src_number);
                        });
                    }

                    refresh_incoming_call();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return a.out_call_info.dst_number.CompareTo(b.out_call_info.dst_number);
                        });
                    }
                    else
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return b.out_call_info.dst_number.CompareTo(a.out_call_info.dst_number);
                        });
                    }

                    refresh_outgoing_call();

                }
            }

            /// <summary>
            /// Compares the duration DateTime values, so ascending puts the smaller value first;
            /// for two values on the same date that is the shorter call, for example 00:00:30
            /// before 00:02:05.
            /// </summary>
            private void sort_duration(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return a.in_call_info.duration.CompareTo(b.in_call_info.duration);
                        });
                    }
                    else
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return b.in_call_info.duration.CompareTo(a.in_call_info.duration);
                        });
                    }

                    refresh_incoming_call();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return a.out_call_info.duration.CompareTo(b.out_call_info.duration);
                        });
                    }
                    else
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return b.out_call_info.duration.CompareTo(a.out_call_info.duration);
                        });
                    }

                    refresh_outgoing_call();

                }
            }

            /// <summary>
            /// Orders by the raw state code, not the localized label on screen, so ascending gives
            /// connected, divert, noanswer whatever the language.
            /// </summary>
            private void sort_state(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return a.in_call_info.state.CompareTo(b.in_call_info.state);
                        });
                    }
                    else
                    {
                        lst_incoming_call.Sort((a, b) =>
                        {
                            return b.in_call_info.state.CompareTo(a.in_call_info.state);
                        });
                    }

                    refresh_incoming_call();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return a.out_call_info.state.CompareTo(b.out_call_info.state);
                        });
                    }
                    else
                    {
                        lst_outgoing_call.Sort((a, b) =>
                        {
                            return b.out_call_info.state.CompareTo(a.out_call_info.state);
                        });
                    }

                    refresh_outgoing_call();

                }
            }

            /// <summary>
            /// Shared by all five headers; the Col comes from the grid's Tag. Every other column is
            /// reset, then the clicked one cycles from no_sort to ascending to descending and back.
            /// Its action runs only in the ascending or descending state. For the delete column,
            /// delete_all_call therefore runs on the first and second click of each three-click
            /// cycle.
            /// </summary>
            private void Grid_content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                Col col = (Col)(((Grid)sender).Tag);

                col_sort_bar.ForEach(item =>
                {
                    if (!item.Equals(col))
                    {
                        item.state_sort = state_col.no_sort;
                    }
                });

                if (col.state_sort == state_col.no_sort)
                {
                    col.state_sort = state_col.ascending;
                }
                else if (col.state_sort == state_col.descending)
                {
                    // Leaving descending restores init's newest-first date order and shows the
                    // date arrow. When the clicked column is the date column itself, it becomes
                    // ascending again and sort_date runs once more below.
                    col.state_sort = state_col.no_sort;
                    sort_date(state_col.ascending);
                    col_sort_bar.ElementAt(0).state_sort = state_col.ascending;
                }
                else
                {
                    col.state_sort = state_col.descending;
                }

                if (col.state_sort == state_col.descending || col.state_sort == state_col.ascending)
                {
                    col.sort(col.state_sort);
                }
            }

            /// <summary>
            /// Column 4 gets the same zoomed pixel width as a Call row's action column.
            /// </summary>
            public void resize()
            {
                col_sort_bar.ForEach(item =>
                {
                    item.resize();
                });

                grid_content.ColumnDefinitions.ElementAt(4).Width = new GridLength((Tools.Inst.get_double_db("call_history_panel_col_3_width") * Tools.Inst.get_zoom()), GridUnitType.Pixel);
            }

            /// <summary>
            /// One header cell: a title spanning both inner columns and a sort arrow in the second
            /// column. state_sort drives the arrow, and sort is the action the SortBar click
            /// handler runs.
            /// </summary>
            public class Col
            {
                public Grid grid_content;
                public TextBlock col_title;
                public fnct_sort sort;
                private Viewbox img_sort;
                private state_col _state_sort;
                /// <summary>
                /// no_sort hides the arrow; ascending shows it unrotated, and descending turns it
                /// 180 degrees about its centre. The setter dereferences img_sort, so the
                /// constructor creates it before anything can set the state.
                /// </summary>
                public state_col state_sort
                {
                    get
                    {
                        return _state_sort;
                    }
                    set
                    {
                        if (value == state_col.no_sort)
                        {
                            img_sort.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            RotateTransform rotation_up = new RotateTransform(0.0);
                            RotateTransform rotation_down = new RotateTransform(180.0);
                            img_sort.Visibility = Visibility.Visible;
                            img_sort.RenderTransformOrigin = new Point(0.5, 0.5);

                            if (value == state_col.ascending)
                            {
                                img_sort.RenderTransform = rotation_up;
                            }
                            else
                            {
                                img_sort.RenderTransform = rotation_down;
                            }
                        }

                        _state_sort = value;
                    }
                }

                /// <summary>
                /// The handler is the SortBar's shared one, and the Tag set below lets it recover
                /// this Col from the sender. The delete column is recognised by its label: it gets
                /// red bold text, and its arrow is never added to the grid.
                /// </summary>
                public Col(string col_name, MouseButtonEventHandler Grid_content_MouseLeftButtonUp, fnct_sort _sort)
                {
                    sort = _sort;
                    grid_content = new Grid();
                    grid_content.Background = Tools.Inst.get_color_db("call_history_panel_sort_bar_background_color");
                    grid_content.MouseEnter += Grid_content_MouseEnter;
                    grid_content.MouseLeave += Grid_content_MouseLeave;
                    grid_content.MouseLeftButtonUp += Grid_content_MouseLeftButtonUp;
                    grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                    grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                    // This width is computed once from the zoom at creation; resize() updates only
                    // the font size.
                    grid_content.ColumnDefinitions.Last().Width = new GridLength(30 * Tools.Inst.get_zoom(), GridUnitType.Pixel);
                    grid_content.Tag = this;

                    
                    img_sort = Tools.Inst.get_viewbox("sort");
                    img_sort.Visibility = Visibility.Hidden;
                    img_sort.Margin = Tools.Inst.get_thickness_db("call_history_panel_img_sort_margin");
                    Grid.SetColumn(img_sort, 1);
                    // This literal ties the check to the fifth entry of SortBar.name; renaming one
                    // without the other would give the delete column an arrow and plain text.
                    if (!col_name.Equals("Supprimer tout"))
                    {
                        grid_content.Children.Add(img_sort);
                    }



                    col_title = new TextBlock();
                    col_title.HorizontalAlignment = HorizontalAlignment.Center;
                    col_title.VerticalAlignment = VerticalAlignment.Center;
                    col_title.TextTrimming = TextTrimming.CharacterEllipsis;
                    Grid.SetColumnSpan(col_title, 2);

                    col_title.Text = col_name;

                    if (col_name.Equals("Supprimer tout"))
                    {
                        col_title.Foreground = Brushes.Red;
                        col_title.FontWeight = FontWeights.Bold;
                    }

                    grid_content.Children.Add(col_title);

                    resize();
                }

                private void Grid_content_MouseLeave(object sender, MouseEventArgs e)
                {
                    grid_content.Background = Tools.Inst.get_color_db("call_history_panel_sort_bar_background_color");
                }

                private void Grid_content_MouseEnter(object sender, MouseEventArgs e)
                {
                    grid_content.Background = Tools.Inst.get_color_db("call_history_panel_sort_bar_mouse_hover_color");
                }

                public void resize()
                {
                    col_title.FontSize = Tools.Inst.get_double_db("call_history_panel_sort_bar_title_font_size") * Tools.Inst.get_zoom();
                }
            }
        }

        /// <summary>
        /// Signature shared by the four sorts and delete_all_call, so Col can call any of them with
        /// its current state.
        /// </summary>
        private delegate void fnct_sort(state_col state_sort_col);

    }
}
