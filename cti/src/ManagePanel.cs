/*
 * Builds the CTI window's panels into one main grid and moves them between an online and an
 * offline state. The ManagePanel constructor creates each panel, wraps most of them in
 * SimplePanelGeneric or DoublePanelGeneric containers, and adds their grids to the main grid. It
 * hands the resulting tabs to MenuLeft and starts a timer that reloads the call history and mevo
 * lists while online. on_online fills the user labels and panels from web service data once per
 * offline/online cycle, guarded by is_online, and on_offline empties them. DoublePanelGeneric
 * switches a panel's first two tabs between a side-by-side two-column layout and a single tabbed
 * layout, based on width or the activeSimple flag.
 */
using amsip;
using log4net;
using mcms.WebServices;
using static mcms.WindowsApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace cti
{
    class ManagePanel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ManagePanel));

        /// <summary>
        /// Tabs handed to MenuLeft, in the order the constructor adds them: call history, mevo,
        /// fax, directory, dial, setting.
        /// </summary>
        List<MenuLeft.Tab> list_tab = new List<MenuLeft.Tab>();
        public MainWindow main;
        public DirectoryPanel directory;
        public MevoPanel mevo;
        public DialPanel dial;
        public CallHistoryPanel call_history;
        public SettingPanel setting;
        public FaxPanel fax_history;
        /// <summary>
        /// Static, so it is shared by all instances and replaced each time a ManagePanel is
        /// constructed; MenuLeft also receives it.
        /// </summary>
        public static CallPanel call_panel;
        public BookmarkPanel bookmark_panel;
        public static MenuLeft menu_left;
        /// <summary>
        /// Created when the type is first used, before any constructor runs; the constructor sets
        /// its main window and the disconnect handler stops it.
        /// </summary>
        public static Amsip amsip = new Amsip();
        public static bool activCTI = false;
        public DivertPopUp divert_panel;
        DoublePanelGeneric fax_panel;
        DoublePanelGeneric directory_panel;
        DoublePanelGeneric call_history_panel;
        SimplePanelGeneric mevo_panel;
        public SimplePanelGeneric dial_panel;
        public DoublePanelGeneric setting_panel;
        Grid grid_main;
        AddContactPopup addContactPopup;
        AudioPopup audioPopup;
        public LostConnectionPopUp lost_connection_popup;
        Label company;
        Label name;
        Label number;
        public Grid grid_number;
        public Grid grid_disconnect;
        public StackPanel stack_disconnect;
        /// <summary>
        /// The timer ticks on the thread that created it, here the UI thread; its interval is set
        /// and it is started at the end of the constructor.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// This builds a fresh settings panel in place of the previous one, which leaves the grid;
        /// the menu's setting tab then opens the new panel.
        /// </summary>
        public void updateSettingPanel()
        {
            // The old content grid must leave the main grid before the new one is added, or both
            // panels would stay in the layout; setting_panel must already exist, which the
            // constructor guarantees.
            grid_main.Children.Remove(setting_panel.grid_content);
            // The callback lets the settings panel trigger a resize of every container through
            // ManagePanel.resize.
            setting = new SettingPanel(() => { this.resize(); });
            setting.manage = this;
            setting_panel = new DoublePanelGeneric("tab_setting_new_2", false, "setting", setting);
            setting_panel.activeSimple = true;
            grid_main.Children.Add(setting_panel.grid_content);
            // The new container's own tab is not given to the menu; instead the existing "setting"
            // tab is repointed at the new panel, so later clicks open it. If that tab is currently
            // selected, the new panel is shown at once, because nothing else would display it.
            MenuLeft.Tab tab = menu_left.getTabByName("setting");
            tab.panel = setting_panel;
            if (tab.active) setting_panel.show();
        }

        /// <summary>
        /// The order of construction matters: shared popups exist before the panels that take them,
        /// the directory exists before addContactPopup is bound to it, call_history exists before
        /// dial takes its delegate, and MenuLeft is built only after all tabs exist. Any failure is
        /// logged in full and rethrown with its stack kept, so the caller cannot go on with a
        /// half-built manager.
        /// </summary>
        public ManagePanel(Grid grid_main_window, Label _company, Label _name, Label _number)
        {
            try
            {
                company = _company;
                name = _name;
                number = _number;
                is_online = false;
                grid_main = grid_main_window;
                // main is only assigned after this constructor, so amsip gets the application's
                // main window, which builds this manager.
                amsip.mainWindow = (MainWindow)Application.Current.MainWindow;
                // Message popups are centred on the main grid.
                Tools.Inst.popupMessage.setPlacementTarget(grid_main_window);
                Tools.Inst.popupMessage.setPlacementMode(System.Windows.Controls.Primitives.PlacementMode.Center);
                dial = new DialPanel(true);
                dial_panel = new SimplePanelGeneric("tab_dial_new_2", false, "dial", dial);
                dial.manage = this;
                grid_main.Children.Add(dial_panel.grid_content);
                setting = new SettingPanel(() => { this.resize(); });
                setting.manage = this;
                setting_panel = new DoublePanelGeneric("tab_setting_new_2", false, "setting", setting);
                setting_panel.activeSimple = true;
                grid_main.Children.Add(setting_panel.grid_content);
                // One add-contact popup is shared by the mevo, divert, call history and directory
                // panels.
                addContactPopup = new AddContactPopup();
                audioPopup = new AudioPopup();
                mevo = new MevoPanel(addContactPopup);
                mevo.manage = this;
                mevo_panel = new SimplePanelGeneric("tab_mevo_new_2", false, "mevo", mevo);
                mevo.tab = mevo_panel.tab_menu_left;
                grid_main.Children.Add(mevo_panel.grid_content);
                lost_connection_popup = new LostConnectionPopUp();
                divert_panel = new DivertPopUp(addContactPopup);
                // The call panel and the bookmark panel share the same divert popup instance.
                call_panel = new CallPanel(grid_main, this.divert_panel);
                call_panel.manage = this;
                grid_main.Children.Add(call_panel.grid_content);
                bookmark_panel = new BookmarkPanel(grid_main, this.divert_panel);
                grid_main.Children.Add(bookmark_panel.grid_content);
                call_history = new CallHistoryPanel(addContactPopup);
                call_history_panel = new DoublePanelGeneric("tab_call_history_new_2", false, "call_history", call_history);
                call_history.editTab(call_history_panel.tab_menu_left);
                call_history.manage = this;
                grid_main.Children.Add(call_history_panel.grid_content);
                directory = new DirectoryPanel(true, addContactPopup);
                directory_panel = new DoublePanelGeneric("tab_contact_new_2", true, "directory", directory);
                directory.manage = this;
                grid_main.Children.Add(directory_panel.grid_content);
                // After a contact is added, the popup refreshes the directory's personal list, so
                // this binding needs the directory panel created above.
                addContactPopup.refreshFunction = directory.refresh_list_perso;
                addContactPopup.directory = directory;
                directory_panel.show();
                fax_history = new FaxPanel();
                fax_panel = new DoublePanelGeneric("tab_fax", false, "fax", fax_history);
                fax_history.tab = fax_panel.tab_menu_left;
                fax_history.manage = this;
                grid_main.Children.Add(fax_panel.grid_content);
                fax_history.resize();
                // The dial panel reads the last outgoing call through call_history, so dial
                // depends on call_history being built first.
                dial.getLastOutgoingCall = call_history.getLastOutgoingCall;
                list_tab.Add(call_history_panel.tab_menu_left);
                list_tab.Add(mevo_panel.tab_menu_left);
                list_tab.Add(fax_panel.tab_menu_left);
                list_tab.Add(directory_panel.tab_menu_left);
                list_tab.Add(dial_panel.tab_menu_left);
                list_tab.Add(setting_panel.tab_menu_left);
                // MenuLeft receives the finished tab list together with the call panel and this
                // manager.
                menu_left = new MenuLeft(grid_main, list_tab, call_panel, this);
                grid_main.Children.Add(menu_left.grid_content);
                // The popup backgrounds are added last. Within the same grid cell and with no
                // ZIndex set, later children are drawn above earlier ones, so the popups overlay
                // the panels and the menu.
                grid_main.Children.Add(divert_panel.grid_backgroud);
                grid_main.Children.Add(addContactPopup.grid_backgroud);
                grid_main.Children.Add(audioPopup.grid_backgroud);
                grid_main.Children.Add(lost_connection_popup.grid_backgroud);
                // Only the audio popup's background is moved to column 1; the other popup
                // backgrounds stay in the default column 0.
                Grid.SetColumn(audioPopup.grid_backgroud, 1);
                // The directory tab is selected first, matching the directory_panel.show() call
                // above.
                menu_left.select_tab("directory");
                setting.SetComboBoxValue();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                // The seconds value comes from the user_param table as a double. Convert.ToInt32
                // rounds to the nearest integer, with halves going to even, so 2.5 becomes a
                // 2-second interval and 30.0 becomes 30 seconds.
                dispatcherTimer.Interval = new TimeSpan(0, 0, Convert.ToInt32(Tools.Inst.get_double_db(Tools.table.user_param, "refresh_mevo_history_time")));
                dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                // The message, the stack trace and the full exception text are logged before the
                // plain throw rethrows the exception with its original stack.
                log.Error("(ManagePanel::ManagePanel) Exception when initializing ManagePanel : " + ex.Message);
                log.Error("(ManagePanel::ManagePanel) Stacktrace " + ex.StackTrace);
                log.Error("Erreur " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs on the UI thread at each interval; refresh_mevo_history does nothing until
        /// is_online is true.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            refresh_mevo_history();
        }

        /// <summary>
        /// Set only at the very end of on_online and cleared by on_offline. It makes each of those
        /// methods act once per state change and gates the timed refresh.
        /// </summary>
        bool is_online;
        /// <summary>
        /// Go to on_line mode
        /// </summary>
        public void on_online()
        {
            // Clearing both grids first means that coming back online after on_offline, which
            // leaves the icons in place, does not stack a second set of icons and click handlers.
            if (!this.is_online)
            {
                // The icons of an earlier on_online are removed first, so coming back online
                // after on_offline does not add them, or their click handlers, a second time.
                grid_number.Children.Clear();
                // Clear() also removed the number label, so it is put back; its own row and column
                // settings are kept from before.
                grid_number.Children.Add(number);
                grid_disconnect.Children.Clear();
                company.Content = Tools.Inst.jmcms.company;
                name.Content = Tools.Inst.my_line_info.givenName + " " + Tools.Inst.my_line_info.lastName;
                Viewbox image_phone = Tools.Inst.get_viewbox("phone");
                image_phone.Height = 22;
                image_phone.Margin = new Thickness(0, -5, 0, 0);
                grid_number.Children.Add(image_phone);
                Grid.SetRow(image_phone, 0);
                Grid.SetColumn(image_phone, 0);
                // FirstOrDefault gives null for an empty list, which concatenates as empty text.
                // For example, an empty e164 list and an s164 list of ["100"] give " - 100".
                number.Content = Tools.Inst.my_line_info.e164.FirstOrDefault() + " - " + Tools.Inst.my_line_info.s164.FirstOrDefault();

                try
                {
                    UserEntity user = Tools.Inst.jmcms.web_services.getUser();
                    // The fax icon and label are shown only when the user has at least one fax
                    // entry and the first one is not the literal "NULL". If getUser or its data
                    // throws, the error is logged and the rest of on_online continues without the
                    // fax column.
                    string faxNumber = "NULL";
                    if (user.data.fax.Count > 0)
                        faxNumber = user.data.fax[0];
                    if (!faxNumber.Equals("NULL"))
                    {
                        Viewbox image_fax = Tools.Inst.get_viewbox("fax");
                        image_fax.Height = 22;
                        image_fax.Margin = new Thickness(0, -5, 0, 0);
                        grid_number.Children.Add(image_fax);
                        Grid.SetRow(image_fax, 0);
                        Grid.SetColumn(image_fax, 2);
                        Label fax = new Label { Content = faxNumber, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, FontSize = 18, Margin = new Thickness(0, -10, 0, 0) };
                        grid_number.Children.Add(fax);
                        Grid.SetRow(fax, 0);
                        Grid.SetColumn(fax, 3);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("ERROR " + ex.ToString());
                }
                // The audio icon goes in column 0 and the disconnect icon in column 2 of
                // grid_disconnect. Both react on left-button press, whatever their handler names
                // suggest.
                Viewbox image_audio = Tools.Inst.get_viewbox("audios");
                image_audio.Height = 40;
                image_audio.Margin = new Thickness(0, 0, 0, 0);
                image_audio.ToolTip = "Téléphonie";
                image_audio.MouseLeftButtonDown += Audio_MouseUp;
                this.grid_disconnect.Children.Add(image_audio);
                Grid.SetRow(image_audio, 0);
                Grid.SetColumn(image_audio, 0);

                Viewbox image_disconnect = Tools.Inst.get_viewbox("disconnect");
                image_disconnect.Height = 40;
                image_disconnect.Margin = new Thickness(0, 0, 0, 0);
                image_disconnect.ToolTip = "Se déconnecter";
                image_disconnect.MouseLeftButtonDown += Disconnect_MouseUp;
                this.grid_disconnect.Children.Add(image_disconnect);
                Grid.SetRow(image_disconnect, 0);
                Grid.SetColumn(image_disconnect, 2);

                // Each data source has its own try block, so a failing directory, call, fax or
                // mevo fetch is logged and the other panels are still filled.
                try
                {
                    log.Debug("(ManagePanel::on_online) let's call GetContactUser webservice");
                    ContactUserEntity user_contacts = Tools.Inst.jmcms.web_services.GetContactUser();
                    ContactCompanyEntity company_contacts = Tools.Inst.jmcms.web_services.GetContactCompany();
                    directory.init(user_contacts, company_contacts);
                }
                catch (Exception ex)
                {
                    log.Error("(ManagePanel::on_line) Exception occured when getting contact user : " + ex.Message);
                    log.Error("(ManagePanel::on_line) Stacktrace : " + ex.StackTrace);
                }
                try
                {
                    log.Debug("(ManagePanel::on_online) let's call get_incoming_call and get_outgoing_call webservice");
                    call_history.init(Tools.Inst.jmcms.web_services.incoming_call.data, Tools.Inst.jmcms.web_services.outgoing_call.data);
                }
                catch (Exception ex)
                {
                    log.Error("(ManagePanel::on_line) Exception occured when getting incoming calls and outgoing calls : " + ex.Message);
                    log.Error("(ManagePanel::on_line) Stacktrace : " + ex.StackTrace);
                }

                try
                {
                    log.Debug("(ManagePanel::on_online) let's get_incoming_fax and get_outgoing_fax webservice");
                    fax_history.init(Tools.Inst.jmcms.web_services.incoming_fax.data, Tools.Inst.jmcms.web_services.outgoing_fax.data);
                }
                catch (Exception ex)
                {
                    log.Error("(ManagePanel::on_online) Exception occured when getting faxes !!!" + ex.Message);
                    log.Error("(ManagePanel::on_line) Stacktrace : " + ex.StackTrace);
                }

                try
                {
                    log.Debug("(ManagePanel::refresh) let's call get_mevo webservice");
                    MEVO mevo_list = Tools.Inst.jmcms.web_services.mevo;
                    this.mevo.init(mevo_list);
                }
                catch (Exception ex)
                {
                    log.Error("(ManagePanel::on_online) Exception occured when getting mevo :" + ex.Message);
                    log.Error("(ManagePanel::on_line) Stacktrace : " + ex.StackTrace);
                    log.Error("Erreur " + ex.ToString());
                }
                // These calls sit outside any try block. If an exception escapes before this
                // point, is_online stays false, and the next on_online call redoes the whole
                // setup.
                setting.on_online();
                menu_left.select_tab("directory");
                is_online = true;
            }
        }

        private void Audio_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            audioPopup.show();
        }

        /// <summary>
        /// The steps run in this order: the main window disconnects, the jmcms instance is dropped,
        /// two registry values are written, the amsip instance is stopped, WPF shutdown is
        /// requested, and then the Windows Forms restart starts a new process.
        /// </summary>
        private void Disconnect_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).disconnect();
            Tools.Inst.jmcms = null;
            Tools.Inst.set_registry("fromDisconnect", 1d);
            Tools.Inst.set_registry("notReconnect", 0d);
            ManagePanel.amsip.stopAmsip();
            Application.Current.Shutdown();
            System.Windows.Forms.Application.Restart();
        }

        /// <summary>
        /// Reads the call lists, the mevo list and unseen_mevo on the calling thread, then updates
        /// both panels through Dispatcher.Invoke. That way the method also works off the UI thread:
        /// Invoke runs the updates on the UI thread and waits for them.
        /// </summary>
        public void refresh_mevo_history()
        {
            Console.WriteLine("Refresh mevo");
            if (this.is_online)
            {
                try
                {
                    List<InCall> in_call = Tools.Inst.jmcms.web_services.incoming_call.data;
                    List<OutCall> out_call = Tools.Inst.jmcms.web_services.outgoing_call.data;
                    MEVO mevo_list = Tools.Inst.jmcms.web_services.mevo;
                    _ = Tools.Inst.jmcms.web_services.unseen_mevo;

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.call_history.init(in_call, out_call);
                        this.mevo.init(mevo_list);
                    }));
                }
                catch (mcms.WindowsApiException ex)
                {
                    log.Error("(ManagePanel::refresh_mevo_history) JMCMS exception occured when getting informations about call and mevo : " + ex.Message);
                    log.Error("(ManagePanel::refresh_mevo_history) Stacktrace : " + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    log.Error("(ManagePanel::refresh_mevo_history) Exception occured when refreshing some APIs info : " + ex.ToString());
                    log.Error("(ManagePanel::refresh_mevo_history) Stacktrace : " + ex.StackTrace);
                }
            }
        }


        /// <summary>
        /// These only forward connection state to the settings panel; unlike on_offline, they do
        /// not touch the other panels.
        /// </summary>
        public void on_disconnect()
        {
            setting.on_disconnect();
        }
        public void on_connect()
        {
            setting.on_connect();
        }

        /// <summary>
        /// Go to off_line mode: user labels are emptied and the panels are cleared
        /// </summary>
        public void on_offline()
        {
            // Runs only when online. It empties the three labels, switches to the setting tab and
            // clears the data panels. The phone, fax, audio and disconnect icons stay in their
            // grids until the next on_online clears them.
            if (is_online)
            {
                company.Content = "";
                name.Content = "";
                number.Content = "";
                menu_left.select_tab("setting");
                setting.on_offline();
                this.directory.clear();
                this.call_history.clear();
                this.mevo.clear();
                this.fax_history.clear();
                this.divert_panel.clear();
                this.is_online = false;
            }
        }
        /// <summary>
        /// Reads the setting_panel field, so a panel that updateSettingPanel put in its place is
        /// the one resized.
        /// </summary>
        public void resize()
        {
            menu_left.resize();
            directory_panel.resize();
            mevo_panel.resize();
            dial_panel.resize();
            call_history_panel.resize();
            setting_panel.resize();
            call_panel.resize();
            fax_panel.resize();
            divert_panel.resize();
        }
        /// <summary>
        /// Passes the active, held and waiting calls to the call panel, refreshes it for the menu's
        /// current tab, and hides the divert popup once no call is ringing.
        /// </summary>
        public void refresh(List<CallInfo> active_call, List<CallInfo> hold_call, List<CallInfo> wait_call)
        {
            call_panel.manage_list_call(active_call, hold_call, wait_call);
            call_panel.refresh(menu_left.name_active_tab);
            if (!call_panel.is_ringing())
            {
                divert_panel.hide();
            }
        }
    }
    /// <summary>
    /// A panel container that shows its IDoublePanel's first two tabs either side by side in two
    /// columns with a separator, or as a single tab strip above a shared content area. The panel
    /// must have at least two tabs, because ElementAt(1) is used in both layouts.
    /// </summary>
    class DoublePanelGeneric : SimplePanelGeneric
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DoublePanelGeneric));

        /// <summary>
        /// True while the two-column layout is applied. to_simple and to_double check it, so each
        /// only acts when the layout actually changes and columns are never added or removed twice.
        /// </summary>
        public bool double_panel;
        Grid separator;
        public IDoublePanel i_double_panel;
        /// <summary>
        /// When true, every size change forces the simple layout whatever the width; ManagePanel
        /// sets it for the settings container.
        /// </summary>
        public bool activeSimple;
        /// <summary>
        /// Starts with double_panel false and adds a title row and a content row. The separator
        /// spans two columns before any exist; the span takes effect once to_double adds them. The
        /// container therefore begins in the two-column form until its first SizeChanged event.
        /// </summary>
        public DoublePanelGeneric(string name_img, bool active, string name, IDoublePanel _panel) : base(name_img, active, name, _panel)
        {
            double_panel = false;
            i_double_panel = _panel;
            separator = new Grid();
            {
                separator.Margin = Tools.Inst.get_thickness_db("double_panel_separator_margin");
                separator.Width = Tools.Inst.get_double_db("double_panel_separator_width");
            }
            separator.Background = Tools.Inst.get_color_db("double_panel_separator_color");
            Grid.SetColumnSpan(separator, 2);
            Grid.SetRowSpan(separator, 2);
            this.grid_content.Children.Add(separator);
            Grid.SetColumnSpan(border.get_border(), 3);
            Grid.SetRowSpan(border.get_border(), 2);
            grid_content.SizeChanged += resize_window;
            grid_content.RowDefinitions.Add(new RowDefinition());
            grid_content.RowDefinitions.Add(new RowDefinition());
            to_double();
            resize();
        }
        /// <summary>
        /// The title row height is the configured height times the zoom factor; for example, 40 at
        /// zoom 1.25 gives 50 pixels. The tab panel and the inner panel are resized around it.
        /// </summary>
        public void resize()
        {
            i_double_panel.tab_panel.resize();
            this.grid_content.RowDefinitions.First().Height = new GridLength(Tools.Inst.get_double_db("double_panel_grid_title_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            i_double_panel.resize();

        }
        /// <summary>
        /// The width is divided by the zoom before being compared with the threshold, so the switch
        /// happens at the same unzoomed width. For example, a width of 900 at zoom 1.5 is 600,
        /// which is below a threshold of 700, so the simple layout is chosen. The two tests are
        /// complementary, so exactly one applies when e is not null.
        /// </summary>
        private void resize_window(object sender, SizeChangedEventArgs e)
        {
            if (activeSimple)
                to_simple();
            else
            {
                if (e != null && e.NewSize.Width / Tools.Inst.get_zoom() < Tools.Inst.get_double_db("contact_switch_simple_double_pixel"))
                    this.to_simple();
                if (e != null && e.NewSize.Width / Tools.Inst.get_zoom() >= Tools.Inst.get_double_db("contact_switch_simple_double_pixel"))
                    this.to_double();
            }
        }
        /// <summary>
        /// Removes the two columns added by to_double, hides the separator, and takes both tabs'
        /// titles and contents out of this grid. Each element is removed here before link_child is
        /// called, because a WPF element can have only one logical parent and adding a
        /// still-parented element throws. The tab strip then goes in row 0 and the shared content
        /// in row 1.
        /// </summary>
        public void to_simple()
        {
            if (double_panel)
            {
                grid_content.ColumnDefinitions.RemoveRange(0, 2);
                separator.Visibility = Visibility.Collapsed;
                Grid.SetColumn(i_double_panel.tab_panel.lst_tab.First().grid_title, 0);
                i_double_panel.tab_panel.lst_tab.First().grid_title.Margin = new Thickness(0, 0, 0, 0);
                grid_content.Children.Remove(i_double_panel.tab_panel.lst_tab.First().grid_title);
                Grid.SetColumn(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_title, 0);
                i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_title.Margin = new Thickness(0, 0, 0, 0);
                grid_content.Children.Remove(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_title);
                // Row 0 is set before the removal; attached values stay with the element, so it
                // sits in row 0 once the tab panel holds it again.
                Grid.SetRow(i_double_panel.tab_panel.lst_tab.First().grid_content, 0);
                grid_content.Children.Remove(i_double_panel.tab_panel.lst_tab.First().grid_content);
                Grid.SetRow(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_content, 0);
                grid_content.Children.Remove(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_content);
                i_double_panel.tab_panel.link_child();
                i_double_panel.tab_panel.all_tab_unclicked();
                grid_content.Children.Add(i_double_panel.tab_panel.grid_tab);
                i_double_panel.tab_panel.grid_tab.Margin = Tools.Inst.get_thickness_db("double_panel_grid_title_simple_margin");
                Grid.SetRow(i_double_panel.tab_panel.grid_content, 1);
                grid_content.Children.Add(i_double_panel.tab_panel.grid_content);
                i_double_panel.tab_panel.resize();
                double_panel = false;
            }
        }
        /// <summary>
        /// Does the reverse of to_simple: it adds two columns, shows the separator, and takes the
        /// tab strip and shared content out. After unlink_child and all_tab_clicked, tab 0's title
        /// and content go in column 0 and tab 1's in column 1, with titles in row 0 and contents in
        /// row 1.
        /// </summary>
        public void to_double()
        {
            if (!double_panel)
            {
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                separator.Visibility = Visibility.Visible;
                grid_content.Children.Remove(i_double_panel.tab_panel.grid_tab);
                Grid.SetRow(i_double_panel.tab_panel.grid_content, 0);
                grid_content.Children.Remove(i_double_panel.tab_panel.grid_content);
                i_double_panel.tab_panel.unlink_child();
                i_double_panel.tab_panel.all_tab_clicked();
                {
                    Grid.SetColumn(i_double_panel.tab_panel.lst_tab.First().grid_title, 0);
                    Grid.SetRow(i_double_panel.tab_panel.lst_tab.First().grid_title, 0);
                    i_double_panel.tab_panel.lst_tab.First().grid_title.Margin = Tools.Inst.get_thickness_db("double_panel_grid_title_double_margin");
                    grid_content.Children.Add(i_double_panel.tab_panel.lst_tab.First().grid_title);
                    Grid.SetColumn(i_double_panel.tab_panel.lst_tab.First().grid_content, 0);
                    Grid.SetRow(i_double_panel.tab_panel.lst_tab.First().grid_content, 1);
                    i_double_panel.tab_panel.lst_tab.First().grid_content.Margin = Tools.Inst.get_thickness_db("double_panel_grid_content_margin");
                    grid_content.Children.Add(i_double_panel.tab_panel.lst_tab.First().grid_content);
                    Grid.SetColumn(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_title, 1);
                    Grid.SetRow(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_title, 0);
                    i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_title.Margin = Tools.Inst.get_thickness_db("double_panel_grid_title_double_margin");
                    grid_content.Children.Add(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_title);
                    Grid.SetRow(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_content, 1);
                    Grid.SetColumn(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_content, 1);
                    i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_content.Margin = Tools.Inst.get_thickness_db("double_panel_grid_content_margin");
                    grid_content.Children.Add(i_double_panel.tab_panel.lst_tab.ElementAt(1).grid_content);
                }
                double_panel = true;
            }
        }
    }
}
