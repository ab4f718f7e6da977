/*
 * Shows mevo messages in a WPF panel: a title strip with a usage progress bar and a refresh
 * button, a sort bar, and a virtualized list with one row per message. init first loads the
 * personal and shared contact lists, then builds one MevoEntry per message from the service's MEVO
 * object. Each entry reads those contact lists to show a caller's name, so contacts must be loaded
 * before entries are built. Entries call back into the panel through delegates to stop other
 * playback, recount the unseen badge and reload the whole list. Playback stores each message as a
 * .wav file in a cti folder under the temp path, which the constructor empties.
 */
using log4net;
using mcms.WebServices;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static cti.ButtonImage;
using static cti.SortCol;

namespace cti
{
    /// <summary>
    /// Panel behind a left-menu tab. The tab field must be assigned before init, clear,
    /// delete_all_mevo or refresh_badge run, because each of them updates the tab's badge.
    /// </summary>
    class MevoPanel : IPanel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Root grid with three rows: row 0 holds the title strip and the refresh button, row 1 the
        /// sort bar and row 2 the message list. resize sets the pixel heights of rows 0 and 1; row
        /// 2 stays star-sized and fills the remaining space.
        /// </summary>
        public Grid _grid_content;

        private TextBlock title;

        private SortBar sort_bar;
        /// <summary>
        /// Column order matters: init uses First() to reach the date column and sort by it, and the
        /// columns line up with the five columns of each MevoEntry row.
        /// </summary>
        private List<SortCol> lst_col;

        /// <summary>
        /// The MEVO object passed to the last init; its count feeds the progress bar and its datas
        /// list supplies the rows.
        /// </summary>
        private mcms.WebServices.MEVO mevo;

        private ProgressBar progress_bar;
        private ButtonImage btn_refresh;
        private TextBlock text_use;

        /// <summary>
        /// Set to true only when init reaches its end, and back to false by clear.
        /// </summary>
        private bool is_connected = false;

        public Grid grid_title_panel;

        public ListVirtual lst_virtual_msg;

        public Grid grid_content
        {
            get { return _grid_content; }
            set { _grid_content = value; }
        }

        public MenuLeft.Tab tab;

        /// <summary>
        /// Rows currently shown, kept in display order; the sort methods reorder this list in place
        /// and then rebuild the virtual list from it.
        /// </summary>
        List<MevoEntry> lst_entry = new List<MevoEntry>();

        private AddContactPopup _addContactPopup;
        public ManagePanel manage;


        /// <summary>
        /// Its DoWork handler runs init on the UI thread, so the actual rebuild still happens on
        /// the dispatcher.
        /// </summary>
        public System.ComponentModel.BackgroundWorker refresh_without_marker = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Filled by init before any entry is built; MevoEntry constructors search these two lists
        /// to turn caller numbers into contact names.
        /// </summary>
        List<DataContactUser> contactsUser = new List<DataContactUser>();
        List<DataContactCompany> contactsShared = new List<DataContactCompany>();

        public MevoPanel(AddContactPopup addContactPopup)
        {
            _addContactPopup = addContactPopup;
            // Empties the playback cache when the panel is created, so play downloads each message
            // again the first time it is played in this session.
            clear_tmp_file();
            // création grid content
            grid_content = new Grid();
            // The three rows are given fixed heights later, when resize runs at the end of this
            // constructor.
            grid_content.Margin = Tools.Inst.get_thickness_db("mevo_panel_grid_content_margin");
            grid_content.RowDefinitions.Add(new RowDefinition());
            grid_content.RowDefinitions.Add(new RowDefinition());
            grid_content.RowDefinitions.Add(new RowDefinition());

            // création grid title panel
            grid_title_panel = new Grid();
            grid_title_panel.ColumnDefinitions.Add(new ColumnDefinition());
            // Star widths 1, 0.75, 1.25 and 1 add up to 4, so the title gets 25%, the usage text
            // 18.75%, the progress bar 31.25% and the last column 25% of the strip.
            grid_title_panel.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            grid_title_panel.ColumnDefinitions.Add(new ColumnDefinition());
            grid_title_panel.ColumnDefinitions.Last().Width = new GridLength(0.75, GridUnitType.Star);
            grid_title_panel.ColumnDefinitions.Add(new ColumnDefinition());
            grid_title_panel.ColumnDefinitions.Last().Width = new GridLength(1.25, GridUnitType.Star);
            grid_title_panel.ColumnDefinitions.Add(new ColumnDefinition());
            grid_title_panel.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            grid_title_panel.Background = Tools.Inst.get_color_db("mevo_panel_title_background_color");
            grid_content.Children.Add(grid_title_panel);

            // création progress bar
            progress_bar = new ProgressBar();
            grid_title_panel.Children.Add(progress_bar.grid_content);
            // Column 2 is the widest column (31.25%), so the usage bar sits in the middle-right of
            // the strip.
            Grid.SetColumn(progress_bar.grid_content, 2);

            // création btn_refresh
            btn_refresh = new ButtonImage("refresh", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_refresh"), refresh_btn, this, true);
            btn_refresh.grid_content.HorizontalAlignment = HorizontalAlignment.Right;
            btn_refresh.grid_content.Margin = Tools.Inst.get_thickness_db("mevo_panel_btn_refresh_margin");
            // Added to the root grid rather than the title strip; it takes row 0 by default and,
            // being right-aligned, sits over the right end of the strip.
            grid_content.Children.Add(btn_refresh.grid_content);

            // création text use
            text_use = new TextBlock();
            text_use.Text = Tools.Inst.get_string_db(Tools.table.language, "progress_bar_use");
            text_use.Foreground = Tools.Inst.get_color_db("progress_bar_text_color");
            text_use.Margin = new Thickness(0, 0, 20, 0);
            text_use.VerticalAlignment = VerticalAlignment.Center;
            text_use.HorizontalAlignment = HorizontalAlignment.Right;
            grid_title_panel.Children.Add(text_use);
            // Right-aligned in column 1, so the label ends just left of the progress bar in column
            // 2.
            Grid.SetColumn(text_use, 1);

            // création title
            title = new TextBlock();
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            title.Margin = Tools.Inst.get_thickness_db("mevo_panel_title_padding");
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Foreground = Tools.Inst.get_color_db("mevo_panel_tab_title_text_color");
            title.Text = Tools.Inst.get_string_db(Tools.table.language, "mevo_panel_tab_title");
            // With no column set, the title stays in column 0.
            grid_title_panel.Children.Add(title);

            lst_col = new List<SortCol>();
            // col_date 0
            lst_col.Add(new SortCol(Tools.Inst.get_string_db(Tools.table.language, "sort_bar_date"), new GridLength(1, GridUnitType.Star), sort_date));
            // col_number 1
            lst_col.Add(new SortCol(Tools.Inst.get_string_db(Tools.table.language, "sort_bar_caller"), new GridLength(1, GridUnitType.Star), sort_number));
            // col_call 2
            lst_col.Add(new SortCol("", new GridLength(0.7, GridUnitType.Star), null));
            // col_save 3
            lst_col.Add(new SortCol("", new GridLength(0.7, GridUnitType.Star), null));
            // col_remove 4
            lst_col.Add(new SortCol("Supprimer tout", new GridLength(0.7, GridUnitType.Star), delete_all_mevo));

            // The sort handlers passed above receive the column's state_col; the delete column
            // reuses this mechanism, so clicking its header runs delete_all_mevo instead of
            // sorting.
            sort_bar = new SortBar(lst_col);
            Grid.SetRow(sort_bar.grid_content, 1);
            grid_content.Children.Add(sort_bar.grid_content);

            lst_virtual_msg = new ListVirtual();
            grid_content.Children.Add(lst_virtual_msg.grid_content);
            Grid.SetRow(lst_virtual_msg.grid_content, 2);

            // Only the handler is attached here; the worker is started from outside this class.
            refresh_without_marker.DoWork += new System.ComponentModel.DoWorkEventHandler(Refresh_without_marker_DoWork);

            // Applies the zoom-scaled row heights and font sizes; lst_entry is still empty, so
            // only the panel-level sizes change.
            resize();
        }

        /// <summary>
        /// Deletes the files directly inside the cti temp folder, leaving subfolders alone, and
        /// creates the folder if it is missing. CreateDirectory on a folder that already exists
        /// does nothing. Any failure is logged and the constructor carries on.
        /// </summary>
        void clear_tmp_file()
        {
            var tempFolderPath = Path.GetTempPath() + "cti\\";
            try
            {
                if (Directory.Exists(tempFolderPath))
                {
                    var tempFolder = new DirectoryInfo(tempFolderPath);
                    foreach (FileInfo file in tempFolder.GetFiles())
                    {
                        file.Delete();
                    }
                    Directory.CreateDirectory(tempFolderPath);

                }
                else
                {
                    Directory.CreateDirectory(tempFolderPath);
                }
            }
            catch (Exception ex)
            {
                log.Error("(clear_tmp_file) Exception occured when cleaning path [" + tempFolderPath + "] : " + ex.Message);
            }
        }

        #region [Refresh]

        /// <summary>
        /// Runs on the BackgroundWorker's thread. Because init creates and changes WPF controls, it
        /// is marshalled to the application dispatcher. Invoke blocks this thread until init
        /// finishes and rethrows init's exceptions here, where they are written to the console.
        /// </summary>
        void Refresh_without_marker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Get mevo
                log.Debug("(MevoPanel::refresh) let's get mevo messages");
                App.Current.Dispatcher.Invoke((Action)delegate
                {
                    init(Tools.Inst.jmcms.web_services.mevo);
                });
            }
            catch (Exception ex) { Console.WriteLine("error : " + ex.ToString()); }

            return;

        }

        /// <summary>
        /// Refresh button callback; the tag is ignored.
        /// </summary>
        void refresh_btn(object tag)
        {
            refresh();
        }

        /// <summary>
        /// Handler of the delete column header; the sort state argument is not used. With no rows
        /// it shows an information popup and returns before the badge update. After confirmation it
        /// sends every row's id in a single del_all_mevo call and clears the local rows only if
        /// that call succeeds.
        /// </summary>
        public void delete_all_mevo(state_col state_sort_call)
        {
            try
            {
                if (lst_entry.Count == 0)
                {
                    Tools.Inst.GetPopupMessage.show("Information", "Aucun message vocal à effacer", false);
                    return;
                }
                    
                if (Tools.Inst.GetPopupMessage.show("Confirmation", "Voulez vous supprimer tous vos messages vocaux ?", true) == Tools.PopupMessage.Type.Yes)
                {
                    
                    List<string> id_lst = new List<string>();
                    foreach (MevoEntry m in lst_entry)
                    {
                        id_lst.Add(m.msg.id);
                    }
                    // If this call throws, the catch blocks below leave lst_entry and the visible
                    // list unchanged.
                    Tools.Inst.jmcms.web_services.del_all_mevo(id_lst);
                    lst_entry.Clear();
                    lst_virtual_msg.clear();
                }
            }
            catch (mcms.WindowsApiException e)
            {
                log.Error("(MevoPanel::delete_all_mevo) JMCMSException during deletion of all mevo : " + e.Message);
                Tools.Inst.GetPopupMessage.show("Erreur", "Le serveur distant a rencontré une erreur lors de la suppression des message vocaux", false);
            }
            catch (Exception e)
            {
                log.Error("(MevoPanel::delete_all_mevo) Exception during deletion of all mevo : " + e.Message);
                Tools.Inst.GetPopupMessage.show("Erreur", "L'application a recontré une erreur lors de la suppression des messages vocaux", false);
            }
      
            // Runs after a success, a refusal or a caught error. It counts unseen messages in the
            // service's own mevo.datas list, not in lst_entry, so the badge reflects whatever that
            // list holds at this point.
            List<MsgMEVO> msgs = Tools.Inst.jmcms.web_services.mevo.datas;
            int unseen_incoming_mevo = 0;
            msgs.ForEach(delegate (MsgMEVO item)
            {
                // Convert.ToBoolean(0) is false, so this counts messages whose seen flag is false.
                if (item.seen == Convert.ToBoolean(0))
                    unseen_incoming_mevo++;
            });
            
            tab.refresh_badge(unseen_incoming_mevo);
        }

        /// <summary>
        /// The ascending state compares b to a, so larger date values come first: dates 100 and 200
        /// are listed 200, then 100, which puts the newest message on top.
        /// </summary>
        public void sort_date(state_col state_sort_col)
        {
            if (state_sort_col == state_col.ascending)
                lst_entry.Sort((MevoEntry a, MevoEntry b) => b.msg.date.CompareTo(a.msg.date));
            else
                lst_entry.Sort((MevoEntry a, MevoEntry b) => a.msg.date.CompareTo(b.msg.date));
            // Rebuilds the virtual list from the reordered entries so the display follows the new
            // order.
            lst_virtual_msg.init(gen_lst_grid(lst_entry));
        }

        /// <summary>
        /// string.Compare here is culture-sensitive, and a null caller_number compares lower than
        /// any string, so in the ascending state rows without a number come first.
        /// </summary>
        void sort_number(state_col state_sort_col)
        {
            if (state_sort_col == state_col.ascending)
                lst_entry.Sort((MevoEntry a, MevoEntry b) => string.Compare(a.msg.caller_number, b.msg.caller_number));
            else
                lst_entry.Sort((MevoEntry a, MevoEntry b) => string.Compare(b.msg.caller_number, a.msg.caller_number));
            lst_virtual_msg.init(gen_lst_grid(lst_entry));
        }

        /// <summary>
        /// Copies each entry's row grid in list order, so the virtual list shows rows in the same
        /// order as lst_entry.
        /// </summary>
        List<Grid> gen_lst_grid(List<MevoEntry> lst)
        {
            List<Grid> lst_grid = new List<Grid>();
            lst.ForEach(delegate (MevoEntry item)
            {
                lst_grid.Add(item.grid_content);
            });
            return (lst_grid);
        }

        /// <summary>
        /// Returns the panel to its empty, disconnected look: no rows, a badge of 0 and a progress
        /// bar at 0 of 0.
        /// </summary>
        public void clear()
        {
            lst_virtual_msg.clear();
            lst_entry.Clear();
            tab.refresh_badge(0);
            progress_bar.init(0, 0);
            is_connected = false;
        }

        /// <summary>
        /// Counts rows whose message is not seen; for example 5 rows with 2 seen gives 3.
        /// </summary>
        int count_unseen_mevo()
        {
            int nb_unseen = 0;
            lst_entry.ForEach(delegate (MevoEntry item)
            {
                if (!item.msg.seen)
                    nb_unseen++;
            });
            return (nb_unseen);
        }

        /// <summary>
        /// Rebuilds everything from _mevo. The order of steps matters: contacts are loaded first
        /// because each MevoEntry constructor looks up caller names in them; playback is stopped
        /// before the old rows are dropped so no player keeps running for a row that is gone; the
        /// badge is then recounted, the rows are sorted by date and the list is rebuilt. If an
        /// exception escapes, is_connected keeps its previous value.
        /// </summary>
        public void init(mcms.WebServices.MEVO _mevo)
        {
            // appels webservices pour récupérer annuaire perso et partagé
            try
            {
                ContactUserEntity contactsUserEntity = Tools.Inst.jmcms.web_services.GetContactUser();
                if (contactsUserEntity != null)
                {
                    // Replaced only on a non-null result; if the call throws, the error is printed
                    // and the previous personal contacts are kept.
                    this.contactsUser = contactsUserEntity.datas;
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("GetContactUser Crash " + ex.Message);
            }

            // Unlike GetContactUser above, a failure here is not caught and propagates to the
            // caller of init. If contactsCompanyEntity is null, the previously loaded shared contacts stay in use.
            ContactCompanyEntity contactsCompanyEntity = Tools.Inst.jmcms.web_services.GetContactCompany();
            if (contactsCompanyEntity != null)
            {
                this.contactsShared = contactsCompanyEntity.datas;
            }

            stop_read_mevo();
            lst_virtual_msg.clear();
            lst_entry.Clear();
            mevo = _mevo;
            // Current message count against the max_mevo user parameter, for example 12 of 50.
            progress_bar.init(mevo.count, Tools.Inst.get_double_db(Tools.table.user_param, "max_mevo"));
            // Each entry receives the panel's stop_read_mevo, refresh_badge and refresh as
            // delegates, plus the panel itself for the contact lookup and the tab badge.
            mevo.datas.ForEach(delegate (MsgMEVO item)
            {
                lst_entry.Add(new MevoEntry(item, this.stop_read_mevo, this.refresh_badge, this.refresh, _addContactPopup, this));
            });
            tab.refresh_badge(count_unseen_mevo());
            // Forces the date column into the ascending state before it is sorted, so a fresh load
            // always starts with the newest messages on top, whatever sort state was used before.
            lst_col.First().state_sort = state_col.ascending;
            lst_col.First().sort_col();
            // The list is filled once more after the column sort, so it is populated whatever
            // sort_col itself does with the list.
            lst_virtual_msg.init(gen_lst_grid(lst_entry));
            is_connected = true;
        }

        /// <summary>
        /// Synchronous reload on the calling thread. Service errors and any other failure,
        /// including an exception from GetContactCompany inside init, end up as an error popup and
        /// a log line here.
        /// </summary>
        public void refresh()
        {
            try
            {
                // Get mevo
                log.Debug("(MevoPanel::refresh) let's get mevo messages");
                init(Tools.Inst.jmcms.web_services.mevo);
            }
            catch (mcms.WindowsApiException ex)
            {
                Tools.Inst.GetPopupMessage.show("Erreur", "Le serveur distant a renvoyé une erreur lors de la récupération des informations des message vocaux", false);
                log.Error("(MevoPanel::refresh) Exception :" + ex.Message);
            }
            catch (Exception ex)
            {
                Tools.Inst.GetPopupMessage.show("Erreur", "L'application a rencontré une erreur lors de la récupération des informations des message vocaux", false);
                log.Error("(MevoPanel::refresh) Exception :" + ex.Message);
            }
        }

        /// <summary>
        /// Stops every row that is currently playing. Entries call it before starting playback, so
        /// at most one message plays at a time.
        /// </summary>
        public void stop_read_mevo()
        {
            lst_entry.ForEach(delegate (MevoEntry item)
            {
                if (item.is_playing)
                    item.stop(null);
            });
        }

        #endregion

        #region [class mevo_entry]

        /// <summary>
        /// One message row: date, caller name or number, call/save buttons, play-or-stop/download
        /// buttons and a remove button across five columns, with a separator line below. Each row
        /// owns its own MediaPlayer.
        /// </summary>
        private class MevoEntry
        {
            public Grid grid_content;

            TextBlock text_date;
            TextBlock text_number;
            GroupButtonImage gp_btn_one;
            GroupButtonImage gp_btn_two;
            /// <summary>
            /// Same column as gp_btn_two and hidden at first; play, stop and the end of playback
            /// swap which of the two is visible.
            /// </summary>
            GroupButtonImage gp_btn_two_stop;
            GroupButtonImage gp_btn_three;

            public MsgMEVO msg;
            public bool is_playing = false;
            /// <summary>
            /// Delegates pointing back to the owning panel: stop_read_mevo, refresh_badge and
            /// refresh.
            /// </summary>
            System.Action stop_other;
            System.Action refresh_badge;
            System.Action refresh;

            MediaPlayer mediaPlayer = new MediaPlayer();

            private AddContactPopup m_addContactPopup;

            MevoPanel mevopanel;
            
            /// <summary>
            /// Reads mevopanel.contactsUser and contactsShared while building the caller text, so
            /// the panel must have loaded them before this runs.
            /// </summary>
            public MevoEntry(MsgMEVO _msg, System.Action _stop_other, System.Action _refresh_badge, System.Action _refresh, AddContactPopup p_addContactPopup, MevoPanel _mevoPanel)
            {
                msg = _msg;
                refresh = _refresh;
                stop_other = _stop_other;
                refresh_badge = _refresh_badge;
                m_addContactPopup = p_addContactPopup;
                grid_content = new Grid();
                grid_content.ShowGridLines = false;
                grid_content.Background = Tools.Inst.get_color_db("mevo_panel_mevo_background_color");
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                // Widths 1, 1 and three times 0.667 add up to about 4 stars, close to the sort
                // bar's 1, 1, 0.7, 0.7, 0.7, so the row's columns sit roughly under the header
                // columns.
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.666666667, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.666666667, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.666666667, GridUnitType.Star);
                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Add(new RowDefinition());
                // Row 1 is a fixed pixel-height strip for the separator; row 0 takes the rest of
                // the row height that resize sets.
                grid_content.RowDefinitions.Last().Height = new GridLength(Tools.Inst.get_double_db("call_history_panel_call_separator_height"), GridUnitType.Pixel);
                grid_content.MouseEnter += Grid_content_MouseEnter;
                grid_content.MouseLeave += Grid_content_MouseLeave;
                mevopanel = _mevoPanel;

                Grid grid_separator = new Grid();
                grid_separator.Background = Tools.Inst.get_color_db("call_history_panel_separator_background_color");
                // Spans all five columns so the separator runs the full width of the row.
                Grid.SetColumnSpan(grid_separator, 5);
                Grid.SetRow(grid_separator, 1);
                grid_content.Children.Add(grid_separator);

                // creation text date
                text_date = new TextBlock();
                // msg.date is treated as seconds since 1970-01-01. ToLocalTime treats this
                // Unspecified-kind value as UTC: for example, 86400 becomes 02/01/70 00:00 UTC
                // before conversion to local time.
                DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dtDateTime = dtDateTime.AddSeconds(msg.date);
                dtDateTime = dtDateTime.ToLocalTime();
                text_date.Text = $"{dtDateTime:dd/MM/yy HH:mm}";
                text_date.TextWrapping = TextWrapping.Wrap;
                text_date.HorizontalAlignment = HorizontalAlignment.Center;
                text_date.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(text_date, 0);
                grid_content.Children.Add(text_date);


                // creation text caller
                
                text_number = new TextBlock();
                // With no caller number the text stays empty. Otherwise, personal contacts are
                // checked before shared ones, and the first match supplies the displayed name.
                if (msg.caller_number != null && msg.caller_number != "")
                {
                    // Each contact's phone fields are passed through format_number, while
                    // msg.caller_number is compared as received, so a match needs the formatted
                    // contact number to equal the caller number exactly.
                    IEnumerable<DataContactUser> filteredUser = mevopanel.contactsUser.Where(x =>
                    (x.telephone == null ? "" : Tools.Inst.format_number(x.telephone.Trim())) == msg.caller_number ||
                    (x.mobile == null ? "" : Tools.Inst.format_number(x.mobile)) == msg.caller_number);

                    // Shared contacts are matched on s164 as well as on telephone and mobile.
                    IEnumerable<DataContactCompany> filteredCompany = mevopanel.contactsShared.Where(x =>
                    (x.telephone == null ? "" : Tools.Inst.format_number(x.telephone.Trim())) == msg.caller_number ||
                    (x.mobile == null ? "" : Tools.Inst.format_number(x.mobile)) == msg.caller_number ||
                    (x.s164 == null ? "" : Tools.Inst.format_number(x.s164)) == msg.caller_number);

                    if (filteredUser.FirstOrDefault() != null)
                    {
                        // Trim drops the joining space when one part is empty, so a contact with
                        // only a first name shows just that name.
                        text_number.Text = (filteredUser.FirstOrDefault().firstname + " " + filteredUser.FirstOrDefault().lastname).Trim();
                    }
                    else if (filteredCompany.FirstOrDefault() != null)
                    {
                        text_number.Text = (filteredCompany.FirstOrDefault().firstname + " " + filteredCompany.FirstOrDefault().lastname).Trim();
                    }
                    else
                    {
                        text_number.Text = msg.caller_number;
                    }
                }
                
                text_number.TextWrapping = TextWrapping.Wrap;
                text_number.VerticalAlignment = VerticalAlignment.Center;
                text_number.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetColumn(text_number, 1);
                grid_content.Children.Add(text_number);

                // Unseen messages are drawn in bold; mark_as_seen switches them back to normal
                // weight.
                if (!msg.seen)
                    set_to_unseen();
                else
                    set_to_seen();

                // Button tags decide what each handler receives: call gets the caller number, save
                // the message, play/stop/remove this entry and download the message id.
                gp_btn_one = new GroupButtonImage(new List<ButtonImage>() {
                    new ButtonImage("answer", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call") + " " + msg.caller_number, call, msg.caller_number),
                    new ButtonImage("save", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_save"), save, msg)
                });

                gp_btn_two = new GroupButtonImage(new List<ButtonImage>() {
                    new ButtonImage("retrieve", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_play_mevo"), play, this),
                    new ButtonImage("download", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_download_mevo"), download, msg.id)
                });

                gp_btn_two_stop = new GroupButtonImage(new List<ButtonImage>() {
                    new ButtonImage("stop", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_play_mevo"), stop, this),
                    new ButtonImage("download", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_download_mevo"), download, msg.id)
                });
                gp_btn_two_stop.grid_content.Visibility = Visibility.Hidden;

                gp_btn_three = new GroupButtonImage(new List<ButtonImage>() {
                    new ButtonImage("remove", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_remove"), remove_mevo, this)
                });

                gp_btn_one.grid_content.Margin = Tools.Inst.get_thickness_db("mevo_panel_gp_btn_margin");
                gp_btn_two.grid_content.Margin = Tools.Inst.get_thickness_db("mevo_panel_gp_btn_margin");
                gp_btn_two_stop.grid_content.Margin = Tools.Inst.get_thickness_db("mevo_panel_gp_btn_margin");
                gp_btn_three.grid_content.Margin = Tools.Inst.get_thickness_db("mevo_panel_gp_btn_margin");

                Grid.SetColumn(gp_btn_one.grid_content, 2);
                Grid.SetColumn(gp_btn_two.grid_content, 3);
                Grid.SetColumn(gp_btn_two_stop.grid_content, 3);
                Grid.SetColumn(gp_btn_three.grid_content, 4);

                grid_content.Children.Add(gp_btn_one.grid_content);
                grid_content.Children.Add(gp_btn_two.grid_content);
                grid_content.Children.Add(gp_btn_two_stop.grid_content);
                grid_content.Children.Add(gp_btn_three.grid_content);

                // Applies the zoom-scaled height and font sizes to the new row.
                resize();
            }

            void set_to_unseen()
            {
                text_date.FontWeight = FontWeights.Bold;
                text_number.FontWeight = FontWeights.Bold;
            }

            void set_to_seen()
            {
                text_date.FontWeight = FontWeights.Normal;
                text_number.FontWeight = FontWeights.Normal;
            }

            #region [Click event]

            /// <summary>
            /// Always switches to the dial tab with the number first. It places the call through
            /// call_panel when activCTI and telephone activation are on and call_sip is under
            /// count_double_call; with a limit of 2, a call_sip of 1 passes and 2 does not. The
            /// call is skipped if the SIP collection already has more than one call or the tag is
            /// null. Otherwise, if under the limit and jmcms is connected, it dials through rcDial
            /// on the selected line.
            /// </summary>
            public void call(object tag)
            {
                ManagePanel.menu_left.select_dial_tab((string)tag);

                double nb_max_call = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");
                bool has_cti = Tools.Inst.get_telephone_activation();
                if (MainWindow.activCTI && has_cti && MainWindow.call_sip < nb_max_call)
                {
                    if (ManagePanel.amsip.sip_call_collection.Count > 1)
                        return;
                    if (tag == null)
                        return;
                    ManagePanel.call_panel.active_call.start_call((string)tag);
                }
                else if (MainWindow.call_sip < nb_max_call && Tools.Inst.jmcms.IsConnected())
                {
                    try
                    {
                        Tools.Inst.jmcms.rcDial(Tools.Inst.my_line_info.line_id_select, (string)tag);
                        log.Debug("(CallHistoryPanel::Call) Dial number [" + (string)tag + "]");


                    }
                    catch (mcms.WindowsApiException ex)
                    {
                        // Service errors are only logged on this path; other exceptions also show
                        // a popup.
                        log.Error("(CallHistoryPanel::Call) Jmcms occured when calling number [" + (string)tag + "] : " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        log.Error("(CallHistoryPanel::Call) Exception occured when calling number [" + (string)tag + "] : " + ex.Message);
                        Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de l'appel vers" + (string)tag, false);
                    }
                }
            }

            /// <summary>
            /// Opens the add-contact popup prefilled with the caller number.
            /// </summary>
            public void save(object tag)
            {
                MsgMEVO mevo_tag = tag as MsgMEVO;
                m_addContactPopup.show(mevo_tag.caller_number);
                log.Error("(MevoEntry::save) need to implement save contact");

            }

            /// <summary>
            /// Switches the row to normal weight first. Only for a message not yet seen does it set
            /// the local flag before calling the service, then lower the tab badge by parsing its
            /// text and subtracting one. A failure, including a non-numeric badge text, is logged,
            /// and the local flag stays true.
            /// </summary>
            void mark_as_seen()
            {
                set_to_seen();
                try
                {
                    log.Debug("(MevoPanel::mark_as_seen) let's mark as seen mevoId [" + msg.id + "]");
                    if (msg.seen == false)
                    {
                        msg.seen = true;
                        Tools.Inst.jmcms.web_services.mark_as_seen_mevo(msg.id, true);
                        mevopanel.tab.refresh_badge(int.Parse(mevopanel.tab.badge_numer.Text) - 1);
                    }
                }
                catch(Exception ex)
                {
                    log.Error("(MevoPanel::mark_as_seen) call to web_service.mark_as_seen_mevo failed with message id [" + msg.id + "]" + ex.Message);
                }

            }

            /// <summary>
            /// Marks the message seen, recounts the badge from all rows (this replaces the
            /// decrement made in mark_as_seen), then stops every playing row, this one included,
            /// before opening the file. The .wav for msg.id is downloaded into the temp cti folder
            /// only when it is not already there, so replaying the message reuses the cached file.
            /// </summary>
            public void play(object tag)
            {
                try
                {
                    var tempFolderPath = Path.GetTempPath() + "cti\\";

                    mark_as_seen();
                    refresh_badge();
                    stop_other();

                    string file_name = msg.id + ".wav";

                    // GetTempPath returns an absolute folder, so the file is opened by an absolute
                    // Uri.
                    Uri uri = new Uri(tempFolderPath + file_name, UriKind.Absolute);

                    if (Directory.Exists(tempFolderPath) == false)
                        Directory.CreateDirectory(tempFolderPath);

                    // If the folder still does not exist after the create attempt, playback is
                    // abandoned silently.
                    if (Directory.Exists(tempFolderPath) == false)
                        return;

                    if (File.Exists(tempFolderPath + file_name) == false)
                        Tools.Inst.jmcms.web_services.download_mevo(msg.id, tempFolderPath, file_name);

                    mediaPlayer.Open(uri);
                    mediaPlayer.Play();


                    is_playing = true;
                    // A handler is attached on every call to play.
                    mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;

                    // Shows the stop buttons in place of the play buttons for the duration of
                    // playback.
                    gp_btn_two_stop.grid_content.Visibility = Visibility.Visible;
                    gp_btn_two.grid_content.Visibility = Visibility.Hidden;
                }
                catch (mcms.WindowsApiException)
                {
                    log.Error("(MevoEntry::play) JMCMS exception occured when playing mevoId [" + msg.id + "]");
                    Tools.Inst.GetPopupMessage.show("Erreur","Le serveur a renvoyé une erreur lors de la récupération du message vocal", false);
                }
                catch (Exception)
                {
                    log.Error("(MevoEntry::play) Exception occured when playing mevoId [" + msg.id + "]");
                    Tools.Inst.GetPopupMessage.show("Erreur", "Le serveur a renvoyé une erreur lors de la récupération du message vocal", false);
                }
            }

            /// <summary>
            /// Stop followed by Close also releases the media source. It is called with a null tag
            /// from stop_read_mevo and with this entry from the stop button.
            /// </summary>
            public void stop(object tag)
            {
                mediaPlayer.Stop();
                mediaPlayer.Close();

                is_playing = false;
                gp_btn_two_stop.grid_content.Visibility = Visibility.Hidden;
                gp_btn_two.grid_content.Visibility = Visibility.Visible;
            }

            /// <summary>
            /// Only swaps the buttons back when the audio reaches its end.
            /// </summary>
            void MediaPlayer_MediaEnded(object sender, EventArgs e)
            {
                gp_btn_two_stop.grid_content.Visibility = Visibility.Hidden;
                gp_btn_two.grid_content.Visibility = Visibility.Visible;
            }

            /// <summary>
            /// The tag is the message id. The message is marked seen before the save dialog opens,
            /// so it stays seen even if the dialog is cancelled. The suggested file name is
            /// mevo_&lt;id&gt;.wav; the chosen path is split into a folder and a file name for
            /// download_mevo.
            /// </summary>
            public void download(object tag)
            {
                try
                {
                    log.Debug("(MevoEntry.download) downloading file " + (string)tag);
                    
                    mark_as_seen();
                    refresh_badge();
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = "audio (*.wav)|*.wav";
                    sfd.FileName = "mevo_" + (string)tag + ".wav";
                    bool? response = sfd.ShowDialog();
                    if (response == true)
                    {
                        string filename = System.IO.Path.GetFileName(sfd.FileName);
                        string directory = System.IO.Path.GetDirectoryName(sfd.FileName);
                        Tools.Inst.jmcms.web_services.download_mevo((string)tag, directory, filename);
                    }
                }
                catch (mcms.WindowsApiException e)
                {
                    log.Error("(MevoEntry::download) JMCMS Exception occured when downloading mevo [" + (string)tag + "] : " + e.Message);
                    Tools.Inst.GetPopupMessage.show("Erreur", "Le serveur a renvoyé une erreur lors de la récupération du message vocal", false);
                }
                catch (PathTooLongException pe)
                {
                    log.Error("(MevoEntry::download) PathTooLongException occured when downloading mevo [" + (string)tag + "] : " + pe.Message);
                    Tools.Inst.GetPopupMessage.show("Erreur", "Le path du fichier est trop long", false);
                }
                catch (IOException ioe)
                {
                    log.Error("(MevoEntry::download) IOException occured when downloading mevo [" + (string)tag + "] : " + ioe.Message);
                    Tools.Inst.GetPopupMessage.show("Erreur", "Erreur lors de l'ecriture du fichier : " + ioe.Message, false);
                }
                catch (Exception ex)
                {
                    log.Error("(MevoEntry::download) Exception occured when downloading mevo [" + (string)tag + "] : " + ex.Message);
                    Tools.Inst.GetPopupMessage.show("Erreur", "Le serveur a renvoyé une erreur lors de la récupération du message vocal", false);
                }
            }

            /// <summary>
            /// After confirmation, the row is hidden at once, and the service deletion runs. A
            /// service error makes the row visible again, while other exceptions leave it hidden.
            /// In every case refresh then reloads all rows through init.
            /// </summary>
            public void remove_mevo(object tag)
            {
                if (Tools.Inst.GetPopupMessage.show("Confirmation", "Voulez vous supprimer ce message vocal ? ", true) == Tools.PopupMessage.Type.Yes)
                {
                    ((MevoEntry)tag).grid_content.Visibility = Visibility.Hidden;
                    try
                    {
                        Tools.Inst.jmcms.web_services.del_mevo(((MevoEntry)tag).msg.id);
                    }
                    catch(mcms.WindowsApiException ex)
                    {
                        ((MevoEntry)tag).grid_content.Visibility = Visibility.Visible;
                        log.Error("(MevoEntry::remove_mevo) Error when removing mevo" + ex.Message);
                        Tools.Inst.GetPopupMessage.show("Erreur", "Le serveur à renvoyé un erreur lors de l'effacement du message vocal", false);
                    }
                    catch(Exception ex)
                    {
                        log.Error("(MevoEntry::remove_mevo) Error when removing mevo" + ex.Message);
                        Tools.Inst.GetPopupMessage.show("Erreur", "L'application a rencontré une erreur lors de l'effacement : " + ex.Message, false);
                    }
                    refresh();
                }
            }

            #endregion

            #region [Event mouse mevo entry]

            /// <summary>
            /// On leaving, the row takes the call-history background colour, not the mevo colour
            /// set in the constructor.
            /// </summary>
            private void Grid_content_MouseLeave(object sender, MouseEventArgs e)
            {
                ((Grid)sender).Background = Tools.Inst.get_color_db("call_history_panel_call_background_color");
            }

            private void Grid_content_MouseEnter(object sender, MouseEventArgs e)
            {
                ((Grid)sender).Background = Tools.Inst.get_color_db("call_history_panel_call_mouse_hover_color");
            }

            #endregion

            /// <summary>
            /// Scales the configured height and font size by the zoom factor; for example, a height
            /// of 40 at zoom 1.25 gives 50.
            /// </summary>
            public void resize()
            {
                grid_content.Height = Tools.Inst.get_double_db("call_history_panel_call_height") * Tools.Inst.get_zoom();
                text_date.FontSize = Tools.Inst.get_double_db("call_history_panel_call_font_size") * Tools.Inst.get_zoom();
                text_number.FontSize = Tools.Inst.get_double_db("call_history_panel_call_font_size") * Tools.Inst.get_zoom();
            }
        }

        #endregion

        #region [interface implementation]

        /// <summary>
        /// Recounts unseen rows from lst_entry; entries call this through their refresh_badge
        /// delegate.
        /// </summary>
        public void refresh_badge()
        {
            tab.refresh_badge(count_unseen_mevo());
        }

        /// <summary>
        /// Moves manage.stack_disconnect to grid column 4 while at least one SIP call is counted,
        /// and to column 2 otherwise.
        /// </summary>
        public void focus()
        {
            if (MainWindow.call_sip >= 1)
                manage.stack_disconnect.SetValue(Grid.ColumnProperty, 4);
            else
                manage.stack_disconnect.SetValue(Grid.ColumnProperty, 2);
        }

        /// <summary>
        /// Resizes every row, then the title, the two fixed header rows, the list, the usage label
        /// and the progress bar, all scaled by the current zoom.
        /// </summary>
        public void resize()
        {
            lst_entry.ForEach(delegate (MevoEntry item) { item.resize(); });
            title.FontSize = Tools.Inst.get_double_db("mevo_panel_title_font_size") * Tools.Inst.get_zoom();
            grid_content.RowDefinitions.ElementAt(0).Height = new GridLength(Tools.Inst.get_double_db("mevo_panel_title_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            grid_content.RowDefinitions.ElementAt(1).Height = new GridLength(Tools.Inst.get_double_db("mevo_panel_sort_bar_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            lst_virtual_msg.resize();
            text_use.FontSize = Tools.Inst.get_double_db("progress_bar_font_size") * Tools.Inst.get_zoom();
            progress_bar.resize();
        }

        public void hide()
        {

        }

        public void show()
        {

        }
        #endregion
    }
}
