/*
 * Shows a two-tab history of received and sent faxes as WPF rows built from the DataIncomingFax
 * and DataOutgoingFax records read through Tools.Inst.jmcms.web_services. init is the one place
 * that rebuilds everything. It drops records whose recycled_date does not end in 00:00:00, updates
 * the tab badge with the unseen count, recreates the row objects and applies the default date
 * sort. It is reached either from refresh_btn on the UI thread or from the refresh_without_marker
 * worker, which passes its data back through the dispatcher. Each tab has a SortBar that holds the
 * panel's own row list and ListVirtual by reference, so sorting reorders that list in place and
 * then rebuilds the visible list from it. Row buttons call static or instance handlers on Fax that
 * go to the web services and report failures with a popup. The is_connected flag decides whether
 * the refresh button does anything.
 */
using mcms.WebServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace cti
{
    /// <summary>
    /// Owns the content of the two tabs (grid_content_left for received faxes, grid_content_right
    /// for sent ones), the row objects for each and their sort bars. tab and manage are public
    /// fields that are assigned from outside. init dereferences tab and focus dereferences manage,
    /// so both must be set before those calls.
    /// </summary>
    class FaxPanel : IDoublePanel, IPanel
    {
        /// <summary>
        /// A single logger is shared by the panel and its nested classes. The static Fax and
        /// SortBar methods write through it as well.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FaxPanel));

        /// <summary>
        /// Row objects for received faxes. sort_bar_incoming_fax is given this same List instance
        /// and sorts it in place. The list is therefore only ever emptied with Clear and never
        /// reassigned; a new list would leave the sort bar working on the old one.
        /// </summary>
        private List<FaxIncoming> lst_incoming_fax = new List<FaxIncoming>();
        /// <summary>
        /// Row objects for sent faxes, shared by reference with sort_bar_outgoing_fax under the
        /// same rule as lst_incoming_fax.
        /// </summary>
        private List<FaxOutgoing> lst_outgoing_fax = new List<FaxOutgoing>();
        /// <summary>
        /// create_tab_incoming fills this, then create_tab_outgoing, both before tab_panel.init
        /// reads it. The received-fax tab is therefore the first entry.
        /// </summary>
        private List<TabPanel.Tab> lst_tab = new List<TabPanel.Tab>();

        /// <summary>
        /// These are the backing fields of the grid properties below. They are public too, so the
        /// same grids can be reached either way.
        /// </summary>
        public Grid _grid_content, _grid_content_left, _grid_content_right;
        public TabPanel _tab_panel;
        private TextBlock title_tab_incoming_fax;
        private SortBar sort_bar_incoming_fax;
        private ListVirtual lst_virtual_inc;
        private TextBlock title_tab_outgoing_fax;
        private SortBar sort_bar_outgoing_fax;
        private ListVirtual lst_virtual_out;
        public MenuLeft.Tab tab;
        private ButtonImage btn_img_refresh_left, btn_img_refresh_right;
        /// <summary>
        /// Gates refresh_btn. clear sets it to false and init sets it back to true. A panel that
        /// has been cleared but not initialised again ignores the refresh button.
        /// </summary>
        private bool is_connected;

        public ManagePanel manage;

        public Grid grid_content
        {
            get
            {
                return _grid_content;
            }

            set
            {
                _grid_content = value;
            }
        }

        public Grid grid_content_left
        {
            get
            {
                return _grid_content_left;
            }

            set
            {
                _grid_content_left = value;
            }
        }

        public Grid grid_content_right
        {
            get
            {
                return _grid_content_right;
            }

            set
            {
                _grid_content_right = value;
            }
        }

        public TabPanel tab_panel
        {
            get
            {
                return _tab_panel;
            }

            set
            {
                _tab_panel = value;
            }
        }

        /// <summary>
        /// Sort state of one header column. no_sort hides the column's arrow, ascending shows it
        /// upright and descending shows it turned 180 degrees. The sort methods receive this value
        /// and choose their comparator from it.
        /// </summary>
        public enum state_col
        {
            no_sort,
            ascending,
            descending
        }

        public FaxPanel()
        {
            // tab_panel has to exist before the tabs are built, because its click_tab_manage_event
            // is handed to each tab as the click handler.
            tab_panel = new TabPanel();
            is_connected = true;

            // The two create_tab calls build grid_content_left and grid_content_right, the
            // ListVirtuals, the sort bars and the title TextBlocks. resize further down reads all
            // of these, so it can only run after both calls.
            create_tab_incoming(tab_panel.click_tab_manage_event);
            create_tab_outgoing(tab_panel.click_tab_manage_event);
            tab_panel.init(lst_tab);

            grid_content = new Grid();
            resize();

            // Only the DoWork handler is attached here. Whoever calls RunWorkerAsync on
            // refresh_without_marker gets a background reload that logs failures and shows no
            // popup.
            refresh_without_marker.DoWork += Refresh_without_marker_DoWork;
        }
        /// <summary>
        /// Signature shared by every header action. A Col stores one and calls it with its new
        /// state. delete_all_fax fits the same signature but does not read the argument.
        /// </summary>
        private delegate void fnct_sort(state_col state_sort_col);

        /// <summary>
        /// Base row for one fax: a grid with six columns and two rows. Columns 0 to 4 hold date,
        /// source number, destination number, pages and state. Column 5 is left for the action
        /// buttons a subclass adds, and row 1 is a thin separator. faxpanel is only set by
        /// FaxIncoming.
        /// </summary>
        public class Fax
        {
            public Grid grid_content;
            public TextBlock text_date;
            public TextBlock text_number;
            public TextBlock text_dst_number;
            public TextBlock text_pages;
            public TextBlock text_state;

            public Grid separator;
            public FaxPanel faxpanel;

            public Fax()
            {
                grid_content = new Grid();
                grid_content.Background = Tools.Inst.get_color_db("fax_history_panel_background_color");
                grid_content.Margin = Tools.Inst.get_thickness_db("fax_history_panel_grid_content_margin");

                // The star widths 1, 1, 1, 0.4 and 0.4 share whatever space is left after column
                // 5, whose width resize fixes in pixels. With 760 pixels left over, the 3.8 stars
                // give 200 pixels to each of the first three columns and 80 pixels each to pages
                // and state.
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());

                // Row 0 takes the rest of the row height that resize sets. Row 1 has a fixed pixel
                // height and holds the separator.
                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Last().Height = new GridLength(Tools.Inst.get_double_db("fax_history_panel_separator_height"), GridUnitType.Pixel);

                // Hover feedback: entering the row swaps in the hover colour, and leaving restores
                // the normal background.
                grid_content.MouseEnter += Grid_content_MouseEnter;
                grid_content.MouseLeave += Grid_content_MouseLeave;

                separator = new Grid();
                separator.Background = Tools.Inst.get_color_db("fax_history_panel_separator_background_color");
                // The separator spans all six columns, so the line runs under the buttons as well.
                Grid.SetColumnSpan(separator, 6);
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

                text_dst_number = new TextBlock();
                text_dst_number.TextWrapping = TextWrapping.Wrap;
                text_dst_number.VerticalAlignment = VerticalAlignment.Center;
                text_dst_number.HorizontalAlignment = HorizontalAlignment.Center;
                // The number columns trim with an ellipsis, and the full source number is also put
                // in a tooltip by the subclasses.
                text_dst_number.HorizontalAlignment = HorizontalAlignment.Center;
                text_dst_number.TextTrimming = TextTrimming.CharacterEllipsis;
                Grid.SetColumn(text_dst_number, 2);
                grid_content.Children.Add(text_dst_number);


                text_pages = new TextBlock();
                text_pages.TextWrapping = TextWrapping.Wrap;
                text_pages.VerticalAlignment = VerticalAlignment.Center;
                text_pages.HorizontalAlignment = HorizontalAlignment.Center;
                text_pages.HorizontalAlignment = HorizontalAlignment.Center;
                text_pages.TextTrimming = TextTrimming.CharacterEllipsis;
                Grid.SetColumn(text_pages, 3);
                grid_content.Children.Add(text_pages);

                text_state = new TextBlock();
                text_state.TextWrapping = TextWrapping.Wrap;
                text_state.VerticalAlignment = VerticalAlignment.Center;
                text_state.HorizontalAlignment = HorizontalAlignment.Center;
                text_state.TextTrimming = TextTrimming.CharacterEllipsis;
                Grid.SetColumn(text_state, 4);
                grid_content.Children.Add(text_state);


                // resize sets the row height, every font size and the pixel width of the last
                // column. It runs after all five TextBlocks exist because it writes to each of
                // them.
                resize();
            }

            /// <summary>
            /// Restores the same background colour key the constructor used, undoing the hover
            /// colour.
            /// </summary>
            private void Grid_content_MouseLeave(object sender, MouseEventArgs e)
            {
                grid_content.Background = Tools.Inst.get_color_db("fax_history_panel_background_color");
            }


            private void Grid_content_MouseEnter(object sender, MouseEventArgs e)
            {
                grid_content.Background = Tools.Inst.get_color_db("fax_history_panel_mouse_hover_color");
            }

            /// <summary>
            /// Reports the fax as seen through web_services.mark_as_seen_fax. Any exception is
            /// logged and rethrown, so view_fax's own catch shows the popup and its local seen
            /// updates are skipped.
            /// </summary>
            public void mark_as_seen(string fax_id, bool seen)
            {
                try
                {
                    Tools.Inst.jmcms.web_services.mark_as_seen_fax(fax_id, true);
                }
                catch (Exception ex)
                {
                    FaxPanel.log.Error("(Fax::mark_as_seen) Exception occurred when setting seen to [" + seen + "] : " + ex.Message);
                    throw;
                }
            }

            /// <summary>
            /// Static dialling helper that takes the number as tag. Both routes require
            /// MainWindow.call_sip to be below the count_double_call user parameter. For example,
            /// with a limit of 2, a call_sip of 1 may dial and a call_sip of 2 dials nothing.
            /// </summary>
            public static void call(object tag)
            {
                try
                {
                    double count_call;
                    bool activ_cti;
                    bool activ_telephone;
                    count_call = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");
                    activ_telephone = Tools.Inst.get_telephone_activation();
                    activ_cti = MainWindow.activCTI;
                    // Route 1 is taken when CTI and telephone activation are both on. It starts
                    // the call through ManagePanel.call_panel.active_call. It does nothing if
                    // amsip already holds more than one SIP call or if tag is null.
                    if (activ_cti && activ_telephone && MainWindow.call_sip < count_call)
                    {
                        if (ManagePanel.amsip.sip_call_collection.Count > 1)
                            return;

                        if (tag == null)
                            return;
                        // tag must be a string. Any other type makes the cast throw
                        // InvalidCastException, which the outer generic catch reports with the
                        // dialling-error popup.
                        ManagePanel.call_panel.active_call.start_call((string)tag);
                    }
                    else if (MainWindow.call_sip < count_call && Tools.Inst.jmcms.IsConnected())
                    {
                        // rcDial errors are handled here and do not reach the outer catches. A
                        // WindowsApiException from dialling is only logged, while any other
                        // exception also gets a popup.
                        try
                        {                            
                            Tools.Inst.jmcms.rcDial(Tools.Inst.my_line_info.line_id_select, (string)tag);
                            log.Debug("(CallHistoryPanel::Call) Dial number [" + (string)tag + "]");
                        }
                        catch (mcms.WindowsApiException ex)
                        {
                            log.Error("(CallHistoryPanel::Call) Jmcms occured when calling number [" + (string)tag + "] : " + ex.Message);
                        }
                        catch (Exception ex)
                        {
                            log.Error("(CallHistoryPanel::Call) Exception occured when calling number [" + (string)tag + "] : " + ex.Message);
                            Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de l'appel vers" + (string)tag, false);
                        }
                       
                    }
                    // This debug line is written after either route, and also when neither route
                    // dialled.
                    log.Debug("(Fax::Call) Dial " + (string)tag + " with lineid [" + Tools.Inst.my_line_info.full_line_id_select + "]");
                }
                catch (mcms.WindowsApiException ex)
                {
                    // Every WindowsApiException is logged. RC_INVPARAM is shown as an application
                    // error, any other type as a server error.
                    log.Error("(Fax::Call) JMCMS exception occured when dialling [" + (string)tag + "] with lineId [" + Tools.Inst.my_line_info.full_line_id_select + "] : " + ex.Message);
                    if (ex.TypeOfException == mcms.WindowsApiException.ExceptionType.RC_INVPARAM)
                    {
                        Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de la composition du numéro", false);
                    }
                    else
                    {
                        Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a renvoyé une erreur lors de la composition du numéro", false);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("(Fax::Call) Exception occured when dialling [" + (string)tag + "] with lineId [" + Tools.Inst.my_line_info.full_line_id_select + "] : " + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de la composition du numéro", false);
                }
            }

            /// <summary>
            /// tag is the FaxIncoming row itself, since FaxIncoming passes this to the open button.
            /// The PDF is downloaded into a cti folder under the user's temp path, named after the
            /// fax id with a .pdf extension. It is then opened with the shell's default handler
            /// and, on the first view, marked as seen.
            /// </summary>
            public void view_fax(object tag)
            {
                FaxIncoming incoming_fax = (FaxIncoming)tag;
                DataIncomingFax fax = incoming_fax.in_fax_info;
                string path = System.IO.Path.GetTempPath() + "cti\\";
                string faxid = fax.id;
                try
                {
                    log.Debug("(view_fax) let't's open fax with faxid [" + faxid + "]");
                    Tools.Inst.jmcms.web_services.download_fax(faxid, path, faxid + ".pdf");
                    string file = path + "\\" + faxid + ".pdf";
                    // download_fax's result is not inspected. Whether the file exists on disk
                    // decides between opening it and reporting it missing.
                    if (System.IO.File.Exists(file) == true)
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path + "\\" + faxid + ".pdf") { UseShellExecute = true });
                        if (fax.seen == false)
                        {
                            // The server is told first. If mark_as_seen throws, the catch below
                            // reports it, and the bold style, badge and fax.seen are left as they
                            // were, so a later view tries again.
                            mark_as_seen(faxid, true);
                            incoming_fax.set_to_seen();
                            // The badge is decremented from the number it currently shows: a badge
                            // reading 3 becomes 2. If the badge text is not an integer, int.Parse
                            // throws FormatException, which the generic catch reports.
                            faxpanel.tab.refresh_badge(int.Parse(faxpanel.tab.badge_numer.Text) - 1);
                            // Setting fax.seen stops a second open from marking the fax and
                            // decrementing the badge again.
                            fax.seen = true;
                        }

                    }
                    else
                    {
                        log.Error("(Fax::ViewFax) Error file [" + file + "] doesn't exist");
                        Tools.Inst.popupMessage.show("Erreur", "Impossible de voir le fax, le fichier n'existe pas", false);
                    }

                }
                catch (mcms.WindowsApiException ex)
                {
                    log.Error("(Fax::View_Fax) JMCMS exception occured when downloading fax " + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "Le serveur distant à renvoyé une erreur lors du téléchargement du fax", false);
                }
                catch (Exception ex)
                {
                    log.Error("(Fax::View_fax) error when downloading faxid [" + faxid + "] to path [" + path + "] :" + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors du téléchargement du fax", false);
                }
            }

            /// <summary>
            /// tag is the fax id string. The dialog suggests fax_ followed by the id and offers
            /// only PDF files. Cancelling does nothing.
            /// </summary>
            static public void save(object tag)
            {
                try
                {
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    saveFileDialog.Filter = "Fichiers PDF|*.pdf";
                    saveFileDialog.FileName = "fax_" + (string)tag + ".pdf";

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // download_fax takes a directory and a file name separately, so the full
                        // path the user chose is split into those two parts.
                        string file_name = System.IO.Path.GetFileName(saveFileDialog.FileName);
                        string directory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                        Tools.Inst.jmcms.web_services.download_fax((string)tag, directory, file_name);
                        log.Debug("(FaxPanel::save) fax saved in [" + directory + "] as [" + file_name + "]");
                    }
                }
                catch (mcms.WindowsApiException ex)
                {
                    log.Error("(FaxPanel::save) JMCMS exception occured when downloading fax with id [" + (string)tag + "] : " + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a renvoyé une erreur lors du téléchargement du fax", false);
                }
                catch (System.IO.IOException ex)
                {
                    log.Error("(FaxPanel::save) IOException exception occured when dowloading fax with id [" + (string)tag + "] : " + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de l'écriture du fichier : " + ex.Message, false);
                }
                catch (Exception ex)
                {
                    log.Error("(FaxPanel::save) Exception occured when dowloading fax with id [" + (string)tag + "] : " + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "L'applicaiton a rencontrée une erreur lors du téléchargement du fax : " + ex.Message, false);
                }
            }

            /// <summary>
            /// The row is collapsed before the server call so it disappears at once. It is made
            /// visible again if the call throws. The fax stays in lst_outgoing_fax and is only
            /// dropped on the next refresh.
            /// </summary>
            static public void remove_outgoing_fax(object tag)
            {
                // Nothing happens unless the user answers Yes in the confirmation popup.
                if (Tools.Inst.popupMessage.show("Confirmation", "Voulez vous supprimer cet fax ? ", true) == Tools.PopupMessage.Type.Yes)
                {
                    ((FaxOutgoing)tag).grid_content.Visibility = Visibility.Collapsed;
                    try
                    {
                        // tag is the FaxOutgoing row, which passes this when its remove button is
                        // built. The server is given only the fax id.
                        string id = ((FaxOutgoing)tag).out_fax_info.id;
                        log.Error("(remove_outgoing_fax) deleting fax with id [" + id + "]");
                        Tools.Inst.jmcms.web_services.del_outgoing_fax(id);
                    }
                    catch (mcms.WindowsApiException ex)
                    {
                        log.Error("(remove_outgoing_fax) JMCMS exception when removing fax with faxid [" + ex.Message + "]");
                        ((FaxOutgoing)tag).grid_content.Visibility = Visibility.Visible;
                        Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a renvoyé une erreur lors de la suppresion du fax sortant", false);
                    }
                    catch (Exception ex)
                    {
                        log.Error("(remove_outgoing_fax) Exception when removing fax with faxid [" + ex.Message + "]");
                        ((FaxOutgoing)tag).grid_content.Visibility = Visibility.Visible;
                        Tools.Inst.popupMessage.show("Erreur", "L'application a renvoyé un erreur lors de la suppression du fax sortant", false);
                    }
                }
            }

            /// <summary>
            /// Same flow as remove_outgoing_fax, but for a received fax. The row is hidden first
            /// and shown again if the call throws.
            /// </summary>
            static public void remove_incoming_fax(object tag)
            {
                if (Tools.Inst.popupMessage.show("Confirmation", "Voulez vous supprimer cet fax ? ", true) == Tools.PopupMessage.Type.Yes)
                {
                    ((FaxIncoming)tag).grid_content.Visibility = Visibility.Collapsed;
                    try
                    {
                        // tag is the FaxIncoming row, which passes this for both button sets. The
                        // server receives the id from in_fax_info.
                        string id = ((FaxIncoming)tag).in_fax_info.id;
                        log.Error("(remove_incoming_fax) deleting fax with id [" + ((FaxIncoming)tag).in_fax_info.id + "]");
                        Tools.Inst.jmcms.web_services.del_incoming_fax(id);
                    }
                    catch (mcms.WindowsApiException ex)
                    {
                        ((FaxIncoming)tag).grid_content.Visibility = Visibility.Visible;
                        log.Error("(remove_incoming_fax) JMCMS exception occured during deleting incoming fax with faxId [" + ((FaxIncoming)tag).in_fax_info.id + "] : " + ex.Message);
                        Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a renvoyé une erreur lors de la suppresion du fax entrant", false);
                    }
                    catch (Exception ex)
                    {
                        ((FaxIncoming)tag).grid_content.Visibility = Visibility.Visible;
                        log.Error("(remove_incoming_fax) Exception occured during deleting incoming fax with faxId [" + ((FaxIncoming)tag).in_fax_info.id + "] : " + ex.Message);
                        Tools.Inst.popupMessage.show("Erreur", "L'application a renvoyé un erreur lors de la suppression du fax entrant", false);
                    }
                }
            }

            /// <summary>
            /// Every size is multiplied by Tools.Inst.get_zoom(). A font size of 12 at zoom 1.5
            /// becomes 18. The last column, which holds the buttons, gets a fixed pixel width so
            /// the star columns only share what remains.
            /// </summary>
            public void resize()
            {
                double font_size = Tools.Inst.get_double_db("fax_history_panel_font_size") * Tools.Inst.get_zoom();
                grid_content.Height = Tools.Inst.get_double_db("fax_history_panel_height") * Tools.Inst.get_zoom();

                text_date.FontSize = font_size;
                text_number.FontSize = font_size;
                text_dst_number.FontSize = font_size;
                text_pages.FontSize = font_size;
                text_state.FontSize = font_size;

                grid_content.ColumnDefinitions.Last().Width = new GridLength(Tools.Inst.get_double_db("fax_history_panel_col_3_width") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Row for a received fax built from a DataIncomingFax. It keeps a reference to the panel
        /// so that view_fax can update the tab badge.
        /// </summary>
        public class FaxIncoming : Fax
        {
            public DataIncomingFax in_fax_info;
            public GroupButtonImage gp_btn_img;

            public FaxIncoming(DataIncomingFax _fax_info, FaxPanel _faxpanel)
            {
                faxpanel = _faxpanel;
                in_fax_info = _fax_info;
                text_date.Text = string.Format("{0:dd/MM/yy HH:mm}", in_fax_info.date_stop);

                // Count() here is LINQ over the string's characters, so the test checks for an
                // empty number. Because the row reads src_number here, every row that exists has a
                // non-null src_number. An empty source shows the caller_anonymous text and gets no
                // tooltip.
                if (in_fax_info.src_number.Count() != 0)
                {
                    text_number.Text = in_fax_info.src_number;
                    text_number.ToolTip = in_fax_info.src_number;
                }
                else
                {
                    text_number.Text = Tools.Inst.get_string_db(Tools.table.language, "caller_anonymous");
                }

                text_dst_number.Text = in_fax_info.dst_number;
                text_pages.Text = in_fax_info.page_count.ToString();

                // Only a state exactly equal to "2" gets the received label. Every other value
                // gets the error label, and the same test picks the button set below.
                string state = (in_fax_info.state.CompareTo("2") == 0) ? Tools.Inst.get_string_db(Tools.table.language, "fax_state_received") : Tools.Inst.get_string_db(Tools.table.language, "fax_state_error");
                text_state.Text = state;

                if (in_fax_info.state.CompareTo("2") == 0)
                {
                    // Fax received: it can be opened and downloaded
                    gp_btn_img = new GroupButtonImage(new List<ButtonImage>{
                    new ButtonImage("fax_open", Tools.Inst.get_string_db(Tools.table.language,"tool_tip_fax_open") + " " + in_fax_info.src_number, view_fax, this),
                    new ButtonImage("download", Tools.Inst.get_string_db(Tools.table.language,"tool_tip_fax_download"), FaxPanel.Fax.save, in_fax_info.id),
                    new ButtonImage("remove", Tools.Inst.get_string_db(Tools.table.language,"tool_tip_fax_delete"), FaxPanel.Fax.remove_incoming_fax, this)
                    });
                }
                else
                {
                    // Fax in error: only removal is available
                    gp_btn_img = new GroupButtonImage(new List<ButtonImage>{
                    new ButtonImage("fax_open_disabled", Tools.Inst.get_string_db(Tools.table.language,"tool_tip_fax_open") + " " + in_fax_info.src_number, null, this),
                    new ButtonImage("download_disabled", Tools.Inst.get_string_db(Tools.table.language,"tool_tip_fax_download"), null, in_fax_info.id),
                    new ButtonImage("remove", Tools.Inst.get_string_db(Tools.table.language,"tool_tip_fax_delete"), FaxPanel.Fax.remove_incoming_fax, this)
                    });
                }
                // The button group goes into column 5, whose pixel width resize sets.
                gp_btn_img.grid_content.Margin = Tools.Inst.get_thickness_db("fax_history_panel_gp_btn_call_margin");
                Grid.SetColumn(gp_btn_img.grid_content, 5);
                grid_content.Children.Add(gp_btn_img.grid_content);
                // Unseen faxes start bold, and view_fax later turns them normal through
                // set_to_seen.
                if (in_fax_info.seen == false)
                {
                    set_to_unseen();
                }
                else
                {
                    set_to_seen();
                }
            }

            /// <summary>
            /// Bolds all five text columns so that unseen rows stand out.
            /// </summary>
            private void set_to_unseen()
            {
                text_date.FontWeight = FontWeights.Bold;
                text_number.FontWeight = FontWeights.Bold;
                text_dst_number.FontWeight = FontWeights.Bold;
                text_pages.FontWeight = FontWeights.Bold;
                text_state.FontWeight = FontWeights.Bold;
            }

            /// <summary>
            /// Public because view_fax calls it once the server has accepted the seen mark.
            /// </summary>
            public void set_to_seen()
            {
                text_date.FontWeight = FontWeights.Normal;
                text_number.FontWeight = FontWeights.Normal;
                text_dst_number.FontWeight = FontWeights.Normal;
                text_pages.FontWeight = FontWeights.Normal;
                text_state.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Fax Outgoing Format
        /// </summary>
        public class FaxOutgoing : Fax
        {
            public DataOutgoingFax out_fax_info;
            public GroupButtonImage gp_btn_img;

            /// <summary>
            /// No panel is passed in, so faxpanel stays null on outgoing rows.
            /// </summary>
            public FaxOutgoing(DataOutgoingFax _fax_info)
            {
                out_fax_info = _fax_info;
                text_date.Text = string.Format("{0:dd/MM/yy HH:mm}", out_fax_info.date_stop);

                // Both branches show src_number. Only the non-empty branch adds a tooltip, and the
                // Count() call means src_number is non-null on every outgoing row too.
                if (out_fax_info.src_number.Count() != 0)
                {
                    text_number.Text = out_fax_info.src_number;
                    text_number.ToolTip = out_fax_info.src_number;
                }
                else
                {
                    text_number.Text = out_fax_info.src_number;
                }

                text_dst_number.Text = out_fax_info.dst_number;
                text_pages.Text = out_fax_info.page_count.ToString();
                // state is compared numerically here: 3 gets the received label and any other
                // value gets the error label.
                string state = (out_fax_info.state== 3) ? Tools.Inst.get_string_db(Tools.table.language, "fax_state_received") : Tools.Inst.get_string_db(Tools.table.language, "fax_state_error");
                text_state.Text = state;

                // Outgoing rows get only a remove button, so there is nothing to open or download.
                gp_btn_img = new GroupButtonImage(new List<ButtonImage>{
                    new ButtonImage("remove", Tools.Inst.get_string_db(Tools.table.language,"tool_tip_call_history_remove"), FaxPanel.Fax.remove_outgoing_fax, this)
                });

                gp_btn_img.grid_content.Margin = Tools.Inst.get_thickness_db("fax_history_panel_gp_btn_outgoing_call_margin");
                Grid.SetColumn(gp_btn_img.grid_content, 5);
                grid_content.Children.Add(gp_btn_img.grid_content);
            }
        }

        /// <summary>
        /// Class on href to the sortbar
        /// </summary>
        private class SortBar
        {
            public Grid grid_content;
            public List<string> name;
            public List<Col> col_sort_bar = new List<Col>();
            private List<FaxIncoming> lst_incoming_fax;
            private List<FaxOutgoing> lst_outgoing_fax;
            private ListVirtual stack_incoming_fax;
            private ListVirtual stack_outgoing_fax;
            bool for_incoming;
            public FaxPanel faxpanel;

            /// <summary>
            /// Incoming constructor. It keeps the panel's own list and ListVirtual by reference,
            /// along with the panel itself, which delete_all_fax needs in order to refresh the
            /// badge.
            /// </summary>
            public SortBar(bool _for_incoming, List<FaxIncoming> _lst_incoming_fax, ListVirtual _stack_incoming_fax, FaxPanel _faxpanel)
            {
                for_incoming = _for_incoming;
                lst_incoming_fax = _lst_incoming_fax;
                stack_incoming_fax = _stack_incoming_fax;
                faxpanel = _faxpanel;


                // The order of these names must match fnct_sort_col in common_interface. Header i
                // shows name i and runs function i when clicked.
                name = new List<string>
                {
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_date"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_sender"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_recipient"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_pages"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_state"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_delete_all"),

                };

                common_interface();
            }

            /// <summary>
            /// Outgoing constructor. faxpanel and the incoming fields stay null, and for_incoming
            /// being false keeps every method on the outgoing fields.
            /// </summary>
            public SortBar(bool _for_incoming, List<FaxOutgoing> _lst_outgoing_fax, ListVirtual _stack_outgoing_fax)
            {
                for_incoming = _for_incoming;
                lst_outgoing_fax = _lst_outgoing_fax;
                stack_outgoing_fax = _stack_outgoing_fax;

                name = new List<string>
                {
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_date"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_sender"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_recipient"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_pages"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_state"),
                    Tools.Inst.get_string_db(Tools.table.language,"sort_bar_delete_all"),
                };
                common_interface();
            }

            private void common_interface()
            {
                // Builds seven columns and places six Col headers in columns 0 to 5, laid out the
                // same way as a Fax row.
                grid_content = new Grid();
                grid_content.Background = Tools.Inst.get_color_db("fax_history_panel_sort_bar_background_color");

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Star);
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                // Column 5 takes the button-column width in resize. The seventh column is fixed at
                // fax_history_panel_col_4_width pixels and is not scaled by zoom.
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = new GridLength(Tools.Inst.get_double_db("fax_history_panel_col_4_width"), GridUnitType.Pixel);


                // The order is date, sender, recipient, pages, state, delete all, matching the
                // name list. The loop's bound of 6 must equal the length of both arrays.
                fnct_sort[] fnct_sort_col = new fnct_sort[] { sort_date, sort_src_number, sort_dst_number, sort_pages, sort_state, delete_all_fax };
                for (int i = 0; i < 6; i++)
                {
                    col_sort_bar.Add(new Col(name.ElementAt(i), Grid_content_MouseLeftButtonUp, fnct_sort_col[i]));
                    Grid.SetColumn(col_sort_bar.Last().grid_content, i);
                    grid_content.Children.Add(col_sort_bar.Last().grid_content);
                }
                // resize runs last because it walks col_sort_bar and sets column 5, and both exist
                // only at this point.
                resize();
            }

            /// <summary>
            /// Rebuilds the visible list from the current order of lst_outgoing_fax. The
            /// ListVirtual is cleared, then given each row's grid in list order. Every sort calls
            /// this after reordering.
            /// </summary>
            public void refresh_outgoing_fax()
            {
                List<Grid> lst_tmp = new List<Grid>();
                stack_outgoing_fax.clear();
                lst_outgoing_fax.ForEach(item => { lst_tmp.Add(item.grid_content); });

                stack_outgoing_fax.init(lst_tmp);
            }

            /// <summary>
            /// Same rebuild for received faxes. Because the list is shared with the panel, this
            /// shows whatever order the last sort or init left.
            /// </summary>
            public void refresh_incoming_fax()
            {
                List<Grid> lst_tmp = new List<Grid>();
                stack_incoming_fax.clear();
                lst_incoming_fax.ForEach(item => { lst_tmp.Add(item.grid_content); });

                stack_incoming_fax.init(lst_tmp);
            }

            /// <summary>
            /// Run from the last header column. All ids currently in the list are sent to
            /// del_all_incoming_fax or del_all_outgoing_fax in one call. The shared list and the
            /// ListVirtual are emptied only if that call returns. On any exception the rows stay
            /// and a popup is shown.
            /// </summary>
            public void delete_all_fax(state_col state_sort_col)
            {
                try
                {
                    if (for_incoming)
                    {
                        // With no rows, an information popup is shown and the method returns,
                        // which also skips the badge recount at the end.
                        if (lst_incoming_fax.Count == 0)
                        {
                            Tools.Inst.popupMessage.show("Information", "Il n'y a auncun fax entrant à effacer", false);
                            return;
                        }
                        else if (Tools.Inst.popupMessage.show("Confirmation", "Etes-vous sur de vouloir supprimer tous les fax entrants ?", true) == Tools.PopupMessage.Type.Yes)
                        {
                             List<string> lst_id = new List<string>();
                            log.Debug("(FaxPanel::delete_all_fax) Delete all incomging fax");
                            foreach (FaxIncoming fax in lst_incoming_fax)
                            {
                                lst_id.Add(fax.in_fax_info.id);
                            }

                            // If this call throws, the Clear and refresh below are skipped.
                            Tools.Inst.jmcms.web_services.del_all_incoming_fax(lst_id);
                            lst_incoming_fax.Clear();
                            refresh_incoming_fax();
                        }
                    }
                    else
                    {
                        if (lst_outgoing_fax.Count == 0)
                        {
                            Tools.Inst.popupMessage.show("Information", "Il n'y aucun appel fax sortant à effacer", false);
                            return;
                        }
                        // Answering No falls through to the badge recount with the list unchanged.
                        if (Tools.Inst.popupMessage.show("Confirmation", "Etes-vous sur de vouloir supprimer tous les fax sortants ?", true) == Tools.PopupMessage.Type.Yes)
                        {
                            log.Debug("(FaxPanel::delete_all_fax) delete all outgoing fax");
                            List<string> lst_id = new List<string>();
                            foreach (FaxOutgoing fax in lst_outgoing_fax)
                            {
                                lst_id.Add(fax.out_fax_info.id);
                            }
                            Tools.Inst.jmcms.web_services.del_all_outgoing_fax(lst_id);
                            lst_outgoing_fax.Clear();
                            refresh_outgoing_fax();
                        }
                    }
                }
                catch (mcms.WindowsApiException ex)
                {
                    if (for_incoming)
                    {
                        log.Error("(delete_all_fax) JMCMS occured when deleting all incoming calls : " + ex.Message);
                        Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a rencontré une erreur lors de la suppression des fax entrants", false);
                    }
                    else
                    {
                        log.Error("(delete_all_fax) Exception occured when deleting all outgoing calls" + ex.Message);
                        Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a rencontré une erreur lors de la suppression des fax sortant", false);
                    }
                }
                catch (Exception ex)
                {
                    if (for_incoming)
                    {
                        log.Error("(delete_all_fax) Exception occured when deleting all incoming calls : " + ex.Message);
                        Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de la suppression des fax entrants", false);
                    }
                    else
                    {
                        log.Error("(delete_all_fax) Exception occured when deleting all outgoing calls" + ex.Message);
                        Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de la suppression des appels fax", false);
                    }
                }
                // Runs after success, a No answer or a caught error, but not after the early
                // return for an empty list. It recounts unseen faxes from
                // web_services.incoming_fax.data using the same rule as init.
                List<DataIncomingFax> incoming_fax = Tools.Inst.jmcms.web_services.incoming_fax.data;
                int unseen_incoming_fax = 0;
                incoming_fax.ForEach(item =>
                {
                    // recycled_date must be at least 8 characters long or Substring throws. Only
                    // items whose value ends in 00:00:00 are counted.
                    if (item.seen == false && item.recycled_date.Substring(item.recycled_date.Length - 8, 8).Equals("00:00:00"))
                    {
                        ++unseen_incoming_fax;
                    }

                });
                // faxpanel is null on the outgoing bar, so only the incoming bar updates the
                // badge.
                if (faxpanel != null)
                    faxpanel.tab.refresh_badge(unseen_incoming_fax);
            }

            /// <summary>
            /// The comparators here run the other way from the other sorts. ascending compares b
            /// with a, so the latest date_stop comes first, and descending puts the oldest first.
            /// init depends on ascending to show the newest faxes at the top. List.Sort is not
            /// stable, so rows with equal dates may swap places.
            /// </summary>
            public void sort_date(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_fax.Sort((a, b) => b.in_fax_info.date_stop.CompareTo(a.in_fax_info.date_stop));
                    }
                    else
                    {
                        lst_incoming_fax.Sort((a, b) => a.in_fax_info.date_stop.CompareTo(b.in_fax_info.date_stop));
                    }
                    refresh_incoming_fax();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_fax.Sort((a, b) => b.out_fax_info.date_stop.CompareTo(a.out_fax_info.date_stop));
                    }
                    else
                    {
                        lst_outgoing_fax.Sort((a, b) => a.out_fax_info.date_stop.CompareTo(b.out_fax_info.date_stop));
                    }
                    refresh_outgoing_fax();
                }
            }

            /// <summary>
            /// CompareTo on the source number. The Count() call in the row constructors ensures
            /// src_number is non-null for every row.
            /// </summary>
            void sort_src_number(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_fax.Sort((a, b) => a.in_fax_info.src_number.CompareTo(b.in_fax_info.src_number));
                    }
                    else
                    {
                        lst_incoming_fax.Sort((a, b) => b.in_fax_info.src_number.CompareTo(a.in_fax_info.src_number));
                    }
                    refresh_incoming_fax();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_fax.Sort((a, b) => a.out_fax_info.src_number.CompareTo(b.out_fax_info.src_number));
                    }
                    else
                    {
                        lst_outgoing_fax.Sort((a, b) => b.out_fax_info.src_number.CompareTo(a.out_fax_info.src_number));
                    }
                    refresh_outgoing_fax();
                }
            }

            /// <summary>
            /// ascending puts the lowest page_count first, and descending the highest.
            /// </summary>
            void sort_pages(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_fax.Sort((a, b) => a.in_fax_info.page_count.CompareTo(b.in_fax_info.page_count));
                    }
                    else
                    {
                        lst_incoming_fax.Sort((a, b) => b.in_fax_info.page_count.CompareTo(a.in_fax_info.page_count));
                    }
                    refresh_incoming_fax();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_fax.Sort((a, b) => a.out_fax_info.page_count.CompareTo(b.out_fax_info.page_count));
                    }
                    else
                    {
                        lst_outgoing_fax.Sort((a, b) => b.out_fax_info.page_count.CompareTo(a.out_fax_info.page_count));
                    }
                    refresh_outgoing_fax();
                }
            }

            /// <summary>
            /// string.Compare accepts null, and a null destination number sorts before any string,
            /// so a missing dst_number is not a problem here.
            /// </summary>
            void sort_dst_number(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                        lst_incoming_fax.Sort((a, b) => string.Compare(a.in_fax_info.dst_number, b.in_fax_info.dst_number));
                    else
                        lst_incoming_fax.Sort((a, b) => string.Compare(b.in_fax_info.dst_number, a.in_fax_info.dst_number));
                    refresh_incoming_fax();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                        lst_outgoing_fax.Sort((a, b) => string.Compare(a.out_fax_info.dst_number, b.out_fax_info.dst_number));
                    else
                        lst_outgoing_fax.Sort((a, b) => string.Compare(b.out_fax_info.dst_number, a.out_fax_info.dst_number));
                    refresh_outgoing_fax();
                }
            }
            /// <summary>
            /// Incoming and outgoing states are compared through each type's own CompareTo. The
            /// incoming value is the one tested against "2" and the outgoing value the one tested
            /// against 3.
            /// </summary>
            void sort_state(state_col state_sort_col)
            {
                if (for_incoming)
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_incoming_fax.Sort((a, b) => a.in_fax_info.state.CompareTo(b.in_fax_info.state));
                    }
                    else
                    {
                        lst_incoming_fax.Sort((a, b) => b.in_fax_info.state.CompareTo(a.in_fax_info.state));
                    }
                    refresh_incoming_fax();
                }
                else
                {
                    if (state_sort_col == state_col.ascending)
                    {
                        lst_outgoing_fax.Sort((a, b) => a.out_fax_info.state.CompareTo(b.out_fax_info.state));
                    }
                    else
                    {
                        lst_outgoing_fax.Sort((a, b) => b.out_fax_info.state.CompareTo(a.out_fax_info.state));
                    }
                    refresh_outgoing_fax();
                }
            }
            /// <summary>
            /// sender is the header Grid, and Col stored itself in that grid's Tag, which is how
            /// the clicked column is found. Every other column is reset to no_sort, hiding its
            /// arrow.
            /// </summary>
            private void Grid_content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                Col col = (Col)((Grid)sender).Tag;
                col_sort_bar.ForEach(item =>
                 {
                     if (item.Equals(col) != true)
                     {
                         item.state_sort = state_col.no_sort;
                     }
                 });

                // Each click moves the column from no_sort to ascending, from ascending to
                // descending, and from descending back to no_sort. For the delete-all column this
                // means the first two clicks each run delete_all_fax, with a confirmation, and the
                // third click re-sorts by date.
                if (col.state_sort == state_col.no_sort)
                {
                    col.state_sort = state_col.ascending;
                }
                else if (col.state_sort == state_col.descending)
                {
                    // The third click restores the default view, newest first, and marks the date
                    // column. If the clicked column is the date column itself, it is the same
                    // object, so its state ends as ascending and the check below sorts by date
                    // once more.
                    col.state_sort = state_col.no_sort;
                    sort_date(state_col.ascending);
                    col_sort_bar.ElementAt(0).state_sort = state_col.ascending;
                }
                else
                {
                    col.state_sort = state_col.descending;
                }
                // Only a column left as ascending or descending runs its action. A column reset to
                // no_sort relies on the date sort above.
                if (col.state_sort == state_col.descending || col.state_sort == state_col.ascending)
                {
                    col.sort(col.state_sort);
                }
            }

            /// <summary>
            /// Column 5 gets the same zoomed pixel width that Fax.resize gives a row's button
            /// column, so the headers line up with the rows.
            /// </summary>
            public void resize()
            {
                col_sort_bar.ForEach(item => item.resize());
                grid_content.ColumnDefinitions.ElementAt(5).Width = new GridLength(Tools.Inst.get_double_db("fax_history_panel_col_3_width") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            }

            /// <summary>
            /// One header cell. The title spans both inner columns, and the arrow sits in a second
            /// column 30 pixels wide scaled by the zoom at creation time.
            /// </summary>
            public class Col
            {
                public fnct_sort sort;
                public Grid grid_content;
                public TextBlock col_title;
                private Viewbox img_sort;
                private state_col _state_sort;

                public state_col state_sort
                {
                    get
                    {
                        return _state_sort;
                    }
                    set
                    {
                        // The setter only changes the arrow and stores the value. It never sorts,
                        // so callers run the sort themselves.
                        if (value == state_col.no_sort)
                        {
                            img_sort.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            RotateTransform transform_up = new RotateTransform(0);
                            RotateTransform transform_down = new RotateTransform(180);
                            img_sort.Visibility = Visibility.Visible;
                            // Rotating about the centre point 0.5,0.5 lets the 180-degree turn
                            // flip the arrow in place.
                            img_sort.RenderTransformOrigin = new Point(0.5, 0.5);
                            if (value == state_col.ascending)
                            {
                                img_sort.RenderTransform = transform_up;
                            }
                            else
                            {
                                img_sort.RenderTransform = transform_down;
                            }
                        }

                        _state_sort = value;
                    }
                }

                public Col(string col_name, MouseButtonEventHandler Grid_content_MouseLeftButtonUp, fnct_sort _sort)
                {
                    sort = _sort;
                    grid_content = new Grid();
                    grid_content.Background = Tools.Inst.get_color_db("fax_history_panel_sort_bar_background_color");
                    grid_content.MouseEnter += Grid_content_MouseEnter;
                    grid_content.MouseLeave += Grid_content_MouseLeave;
                    // The handler passed in is the SortBar's click handler, so all headers report
                    // to one method.
                    grid_content.MouseLeftButtonUp += Grid_content_MouseLeftButtonUp;

                    grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                    grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                    grid_content.ColumnDefinitions.Last().Width = new GridLength(30 * Tools.Inst.get_zoom(), GridUnitType.Pixel);
                    // The Tag is what Grid_content_MouseLeftButtonUp reads to find this Col.
                    grid_content.Tag = this;

                    img_sort = Tools.Inst.get_viewbox("sort");
                    img_sort.Visibility = Visibility.Hidden;
                    img_sort.Margin = Tools.Inst.get_thickness_db("fax_history_panel_img_sort_margin");
                    Grid.SetColumn(img_sort, 1);
                    // The delete-all column is recognised by comparing its title with the language
                    // string. It gets no arrow in the grid but keeps img_sort, so the state_sort
                    // setter can still write to it.
                    if (col_name.Equals(Tools.Inst.get_string_db(Tools.table.language, "sort_bar_delete_all")) != true)
                        grid_content.Children.Add(img_sort);

                    col_title = new TextBlock();
                    col_title.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    col_title.VerticalAlignment = VerticalAlignment.Center;
                    col_title.TextTrimming = TextTrimming.CharacterEllipsis;
                    Grid.SetColumnSpan(col_title, 2);
                    col_title.Text = col_name;
                    if (col_name.Equals(Tools.Inst.get_string_db(Tools.table.language, "sort_bar_delete_all")) == true)
                    {
                        col_title.Foreground = Brushes.Red;
                        col_title.FontWeight = FontWeights.Bold;
                    }
                    grid_content.Children.Add(col_title);

                    // resize only sets the font size. The 30-pixel arrow column keeps the zoom it
                    // had at creation.
                    resize();
                }

                private void Grid_content_MouseLeave(object sender, MouseEventArgs e)
                {
                    grid_content.Background = Tools.Inst.get_color_db("fax_history_panel_sort_bar_background_color");
                }

                private void Grid_content_MouseEnter(object sender, MouseEventArgs e)
                {
                    grid_content.Background = Tools.Inst.get_color_db("fax_history_panel_mouse_hover_color");
                }

                public void resize()
                {
                    col_title.FontSize = Tools.Inst.get_double_db("fax_history_panel_font_size") * Tools.Inst.get_zoom();
                }
            }
        }

        /// <summary>
        /// Replaces all rows. RemoveAll edits the two lists passed in, so the caller's lists lose
        /// the records whose recycled_date does not end in 00:00:00.
        /// </summary>
        public void init(List<DataIncomingFax> incoming_fax, List<DataOutgoingFax> outgoing_fax)
        {
            is_connected = true;
            // The badge counts records that are unseen and whose recycled_date ends in 00:00:00.
            // It is computed before filtering, and each recycled_date must be at least 8
            // characters long for Substring.
            int unseen_incoming_fax = 0;
            incoming_fax.ForEach(item =>
            {
                if (item.seen == false && item.recycled_date.Substring(item.recycled_date.Length - 8, 8).Equals("00:00:00"))
                {
                    ++unseen_incoming_fax;
                }

            });
            tab.refresh_badge(unseen_incoming_fax);
            incoming_fax.RemoveAll(item => !item.recycled_date.Substring(item.recycled_date.Length - 8, 8).Equals("00:00:00"));
            outgoing_fax.RemoveAll(item => !item.recycled_date.Substring(item.recycled_date.Length - 8, 8).Equals("00:00:00"));
            // clear empties both lists and both ListVirtuals and sets is_connected to false, so
            // the next line raises the flag again.
            clear();
            is_connected = true;
            // Each row gets this panel so that view_fax can decrement the badge.
            incoming_fax.ForEach(item => { lst_incoming_fax.Add(new FaxPanel.FaxIncoming(item, this)); });
            // The default is newest first. Setting state_sort afterwards only shows the arrow on
            // the date column, because the setter does not sort.
            sort_bar_incoming_fax.sort_date(state_col.ascending);
            sort_bar_incoming_fax.col_sort_bar.ElementAt(0).state_sort = state_col.ascending;
            sort_bar_incoming_fax.refresh_incoming_fax();

            // Outgoing rows are built and sorted the same way, with no badge involved.
            outgoing_fax.ForEach(item => { lst_outgoing_fax.Add(new FaxPanel.FaxOutgoing(item)); });
            sort_bar_outgoing_fax.sort_date(state_col.ascending);
            sort_bar_outgoing_fax.col_sort_bar.ElementAt(0).state_sort = state_col.ascending;
            sort_bar_outgoing_fax.refresh_outgoing_fax();

            
        }

        /// <summary>
        /// Public so that code outside this class can start it. Its DoWork handler is attached in
        /// the constructor.
        /// </summary>
        public BackgroundWorker refresh_without_marker = new BackgroundWorker();
        /// <summary>
        /// Runs on a worker thread. Only the reads of the two data lists happen here. init goes
        /// through Dispatcher.Invoke because it creates and changes WPF elements that belong to the
        /// UI thread. Invoke waits for init and rethrows its exceptions here, where the catch logs
        /// them. Unlike refresh_btn, this path does not check is_connected.
        /// </summary>
        private void Refresh_without_marker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                List<DataIncomingFax> faxIncomingList = new List<DataIncomingFax>();
                List<DataOutgoingFax> faxOutgoingList = new List<DataOutgoingFax>();
                log.Debug("(FaxPanel::refresh_btn) Get all incoming fax and all outgoing fax started");
                faxIncomingList = Tools.Inst.jmcms.web_services.incoming_fax.data;
                faxOutgoingList = Tools.Inst.jmcms.web_services.outgoing_fax.data;
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    init(faxIncomingList, faxOutgoingList);
                }));
            }
            catch (Exception ex)
            {
                // Failures here are logged, with no popup, and the current rows stay in place.
                log.Error("(FaxPanel::Refresh_without_marker_DoWork) Exception when getting incoming and outgoing fax : " + ex.Message);
            }
        }
        /// <summary>
        /// Builds the tab header, holding the title and a refresh button, and the received-fax
        /// content grid. Row 0 holds the sort bar and row 1 the ListVirtual. The sort bar is
        /// created after lst_virtual_inc because it stores that instance.
        /// </summary>
        private void create_tab_incoming(MouseButtonEventHandler on_click_up)
        {
            Grid grid = new Grid();

            title_tab_incoming_fax = new TextBlock();
            title_tab_incoming_fax.HorizontalAlignment = HorizontalAlignment.Center;
            title_tab_incoming_fax.VerticalAlignment = VerticalAlignment.Center;
            title_tab_incoming_fax.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title_tab_incoming_fax.Text = Tools.Inst.get_string_db(Tools.table.language, "fax_incoming_title_tab");
            grid.Children.Add(title_tab_incoming_fax);

            grid_content_left = new Grid();
            grid_content_left.RowDefinitions.Add(new RowDefinition());
            grid_content_left.RowDefinitions.Add(new RowDefinition());

            // The tag is null because refresh_btn does not read it. The outgoing tab's button
            // calls the same method.
            btn_img_refresh_left = new ButtonImage("refresh", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_refresh"), refresh_btn, null, true);
            btn_img_refresh_left.grid_content.HorizontalAlignment = HorizontalAlignment.Right;
            btn_img_refresh_left.grid_content.Margin = Tools.Inst.get_thickness_db("history_panel_btn_refresh_margin");
            grid.Children.Add(btn_img_refresh_left.grid_content);

            lst_virtual_inc = new ListVirtual();
            lst_virtual_inc.grid_content.Margin = Tools.Inst.get_thickness_db("fax_history_panel_scroll_margin");
            Grid.SetRow(lst_virtual_inc.grid_content, 1);
            grid_content_left.Children.Add(lst_virtual_inc.grid_content);

            // This is the only sort bar given the panel, so the badge refresh in delete_all_fax
            // happens only for received faxes.
            sort_bar_incoming_fax = new SortBar(true, lst_incoming_fax, lst_virtual_inc, this);

            grid_content_left.Children.Add(sort_bar_incoming_fax.grid_content);

            lst_tab.Add(new TabPanel.Tab(true, grid, grid_content_left, "incoming fax", on_click_up));
        }

        /// <summary>
        /// Mirror of create_tab_incoming for sent faxes, using grid_content_right and
        /// lst_virtual_out.
        /// </summary>
        private void create_tab_outgoing(MouseButtonEventHandler on_click_up)
        {
            Grid grid = new Grid();

            title_tab_outgoing_fax = new TextBlock();
            title_tab_outgoing_fax.HorizontalAlignment = HorizontalAlignment.Center;
            title_tab_outgoing_fax.VerticalAlignment = VerticalAlignment.Center;
            title_tab_outgoing_fax.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title_tab_outgoing_fax.Text = Tools.Inst.get_string_db(Tools.table.language, "fax_outgoing_title_tab");
            grid.Children.Add(title_tab_outgoing_fax);

            grid_content_right = new Grid();
            grid_content_right.RowDefinitions.Add(new RowDefinition());
            grid_content_right.RowDefinitions.Add(new RowDefinition());

            btn_img_refresh_right = new ButtonImage("refresh", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_refresh"), refresh_btn, null, true);
            btn_img_refresh_right.grid_content.Margin = Tools.Inst.get_thickness_db("history_panel_btn_refresh_margin");
            btn_img_refresh_right.grid_content.HorizontalAlignment = HorizontalAlignment.Right;
            grid.Children.Add(btn_img_refresh_right.grid_content);

            lst_virtual_out = new ListVirtual();
            lst_virtual_out.grid_content.Margin = Tools.Inst.get_thickness_db("fax_history_panel_scroll_margin");
            Grid.SetRow(lst_virtual_out.grid_content, 1);
            grid_content_right.Children.Add(lst_virtual_out.grid_content);

            // The outgoing sort bar gets no panel reference, so its faxpanel stays null.
            sort_bar_outgoing_fax = new SortBar(false, lst_outgoing_fax, lst_virtual_out);

            grid_content_right.Children.Add(sort_bar_outgoing_fax.grid_content);

            lst_tab.Add(new TabPanel.Tab(false, grid, grid_content_right, "outgoing fax", on_click_up));
        }


        /// <summary>
        /// Refresh buton (on under the tab)
        /// </summary>
        /// <param name="tag">no used</param>

        public void refresh_btn(object tag)
        {
            // Runs on the UI thread and reads the data synchronously, unlike
            // refresh_without_marker. If is_connected is false the click does nothing. A failure
            // while reading or in init is logged and shown in a popup.
            if (is_connected)
            {
                List<DataIncomingFax> incoming_fax = new List<DataIncomingFax>();
                List<DataOutgoingFax> outgoing_fax = new List<DataOutgoingFax>();

                try
                {
                    log.Debug("(FaxPanel::refresh_btn) Get all incoming fax and all outgoing fax started");
                    incoming_fax = Tools.Inst.jmcms.web_services.incoming_fax.data;
                    outgoing_fax = Tools.Inst.jmcms.web_services.outgoing_fax.data;
                    init(incoming_fax, outgoing_fax);
                }
                catch (Exception ex)
                {
                    log.Error("(FaxPanel::refresh_btn) Exception when getting incoming and outgoing fax : " + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "Le serveur distant a renvoyé une erreur lors de la récupération des faxs", false);
                }
            }
        }

        public void test()
        {
        }

        public void resize()
        {
            // Both titles and both sort-bar rows scale with zoom. The rows, sort bars and
            // ListVirtuals then resize themselves, so create_tab_incoming and create_tab_outgoing
            // must already have run.
            title_tab_outgoing_fax.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();
            title_tab_incoming_fax.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();
            grid_content_left.RowDefinitions.ElementAt(0).Height = new GridLength(Tools.Inst.get_double_db("fax_history_panel_sort_bar_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            grid_content_right.RowDefinitions.ElementAt(0).Height = new GridLength(Tools.Inst.get_double_db("fax_history_panel_sort_bar_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            lst_incoming_fax.ForEach(item => item.resize());
            lst_outgoing_fax.ForEach(item => item.resize());
            sort_bar_incoming_fax.resize();
            sort_bar_outgoing_fax.resize();
            lst_virtual_inc.resize();
            lst_virtual_out.resize();
        }

       
        /// <summary>
        /// Clear is used instead of new lists so the sort bars keep valid references. is_connected
        /// goes false until init runs again.
        /// </summary>
        public void clear()
        {
            lst_virtual_inc.clear();
            lst_incoming_fax.Clear();
            lst_virtual_out.clear();
            lst_outgoing_fax.Clear();
            is_connected = false;
        }

        /// <summary>
        /// Moves manage.stack_disconnect to grid column 4 when MainWindow.call_sip is at least 1,
        /// otherwise to column 2. manage must be assigned first.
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
        }

        public void hide()
        {

        }

        /// <summary>
        /// Counts the rows still marked unseen. Right after init this matches the badge count,
        /// because init keeps only records whose recycled_date ends in 00:00:00, and view_fax
        /// updates fax.seen and the badge together.
        /// </summary>
        private int count_unseen_fax()
        {
            int count = 0;
            foreach (FaxPanel.FaxIncoming fax in lst_incoming_fax)
            {
                if (fax.in_fax_info.seen == false)
                {
                    ++count;
                }
            }
            return count;
        }

        public void show()
        {

        }


    }
}
