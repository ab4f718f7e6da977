using log4net;
using mcms.WebServices;
using static mcms.WindowsApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace cti
{
    /// <summary>
    /// Contacts directory: personal contacts on the left tab, company contacts on the right one.
    /// Each row has a call button per number (mobile, phone) and the bookmark toggle. Built with
    /// for_panel false (inside DivertPopUp) the number buttons divert the ringing call instead.
    /// </summary>
    class DirectoryPanel : IDoublePanel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DirectoryPanel));

        public Grid grid_content { get; set; }
        public Grid grid_content_left { get; set; }
        public Grid grid_content_right { get; set; }
        public TabPanel tab_panel { get; set; }
        public ManagePanel manage;

        /// <summary>
        /// The directory tab and the one inside DivertPopUp show the same contacts, so init and
        /// refresh_list_perso fill every directory built.
        /// </summary>
        private static List<DirectoryPanel> lst_directory = new List<DirectoryPanel>();

        private bool for_panel;
        private AddContactPopup add_contact_popup;
        private TextBlock title_perso;
        private TextBlock title_shared;
        private ListVirtual lst_virtual_perso = new ListVirtual();
        private ListVirtual lst_virtual_shared = new ListVirtual();
        private List<Contact> lst_perso = new List<Contact>();
        private List<Contact> lst_shared = new List<Contact>();

        public DirectoryPanel(bool _for_panel, AddContactPopup addContactPopup)
        {
            for_panel = _for_panel;
            add_contact_popup = addContactPopup;
            grid_content = new Grid();
            tab_panel = new TabPanel();
            List<TabPanel.Tab> lst_tab = new List<TabPanel.Tab>();

            // The personal tab title carries the button that opens the add contact popup.
            Grid grid_title_perso = create_title("directory_perso_title_tab", out title_perso);
            ButtonImage btn_add = new ButtonImage("save", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_save"), on_click_add, this, true);
            btn_add.grid_content.HorizontalAlignment = HorizontalAlignment.Right;
            btn_add.grid_content.Margin = Tools.Inst.get_thickness_db("history_panel_btn_refresh_margin");
            grid_title_perso.Children.Add(btn_add.grid_content);
            grid_content_left = create_content(lst_virtual_perso);
            lst_tab.Add(new TabPanel.Tab(true, grid_title_perso, grid_content_left, "perso", tab_panel.click_tab_manage_event, null));

            grid_content_right = create_content(lst_virtual_shared);
            lst_tab.Add(new TabPanel.Tab(false, create_title("directory_shared_title_tab", out title_shared), grid_content_right, "shared", tab_panel.click_tab_manage_event, null));

            tab_panel.init(lst_tab);
            lst_directory.Add(this);
            resize();
        }

        private Grid create_title(string key, out TextBlock title)
        {
            Grid grid = new Grid();
            title = new TextBlock();
            title.HorizontalAlignment = HorizontalAlignment.Center;
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title.Text = Tools.Inst.get_string_db(Tools.table.language, key);
            grid.Children.Add(title);
            return grid;
        }

        private Grid create_content(ListVirtual lst_virtual)
        {
            Grid grid = new Grid();
            lst_virtual.grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_scroll_margin");
            grid.Children.Add(lst_virtual.grid_content);
            return grid;
        }

        /// <summary>
        /// Fills every directory with the personal and company contacts.
        /// </summary>
        public void init(ContactUserEntity user_contacts, ContactCompanyEntity company_contacts)
        {
            lst_directory.ForEach(item =>
            {
                item.fill_perso(user_contacts.datas);
                item.fill_shared(company_contacts.datas);
            });
        }

        /// <summary>
        /// Reloads the personal contacts from the server, e.g. after AddContactPopup added one.
        /// </summary>
        public void refresh_list_perso()
        {
            try
            {
                List<DataContactUser> lst = Tools.Inst.jmcms.web_services.GetContactUser().datas;
                lst_directory.ForEach(item => item.fill_perso(lst));
            }
            catch (Exception ex)
            {
                log.Error("(DirectoryPanel::refresh_list_perso) Exception occured when getting contact user : " + ex.Message);
            }
        }

        private void fill_perso(List<DataContactUser> lst)
        {
            lst_perso = lst.OrderBy(x => x.lastname).Select(x => create_row(x.firstname, x.lastname, x.mobile, x.telephone,
                new DirectoryEntry { givenName = x.firstname, lastName = x.lastname, mobile = x.mobile, phoneNumber = x.telephone })).ToList();
            show_list(lst_virtual_perso, lst_perso);
        }

        private void fill_shared(List<DataContactCompany> lst)
        {
            lst_shared = lst.OrderBy(x => x.lastname).Select(x => create_row(x.firstname, x.lastname, x.mobile, x.telephone ?? x.e164, x)).ToList();
            show_list(lst_virtual_shared, lst_shared);
        }

        private static void show_list(ListVirtual lst_virtual, List<Contact> lst)
        {
            lst_virtual.clear();
            lst_virtual.init(lst.Select(item => item.grid_content).ToList());
        }

        /// <summary>
        /// The button order mobile, bookmark, phone is the one GroupButtonImage lays out; a button
        /// without a number is collapsed.
        /// </summary>
        private Contact create_row(string firstname, string lastname, string mobile, string phone, object bookmark_tag)
        {
            delegate_on_click on_click = for_panel ? new delegate_on_click(call) : new delegate_on_click(divert);
            string tool_tip = Tools.Inst.get_string_db(Tools.table.language, for_panel ? "tool_tip_call" : "tool_tip_divert") + " ";
            GroupButtonImage gp_btn = new GroupButtonImage(new List<ButtonImage> {
                new ButtonImage("mobile", tool_tip + mobile, on_click, String.IsNullOrEmpty(mobile) ? null : mobile),
                new ButtonImage("bookmark", bookmark_tag, null, false),
                new ButtonImage("phone", tool_tip + phone, on_click, String.IsNullOrEmpty(phone) ? null : phone)
            });
            string numbers = String.Join(" - ", new string[] { phone, mobile }.Where(n => !String.IsNullOrEmpty(n)));
            return new Contact((firstname + " " + lastname).Trim() + "\n" + numbers, "contact_profil", gp_btn);
        }

        /// <summary>
        /// Shared dialling path of the panels (call history, voicemail, bookmarks): the softphone
        /// when CTI is active, otherwise the desk line through rcDial, both under count_double_call.
        /// </summary>
        public static void call(object tag)
        {
            ManagePanel.menu_left.select_dial_tab((string)tag);
            double nb_max_call = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");
            if (MainWindow.activCTI && Tools.Inst.get_telephone_activation() && MainWindow.call_sip < nb_max_call)
            {
                if (ManagePanel.amsip.sip_call_collection.Count > 1 || tag == null)
                    return;
                ManagePanel.call_panel.active_call.start_call((string)tag);
            }
            else if (MainWindow.call_sip < nb_max_call && Tools.Inst.jmcms.IsConnected())
            {
                try
                {
                    Tools.Inst.jmcms.rcDial(Tools.Inst.my_line_info.line_id_select, (string)tag);
                    log.Debug("(DirectoryPanel::call) Dial number [" + (string)tag + "]");
                }
                catch (Exception ex)
                {
                    log.Error("(DirectoryPanel::call) Exception occured when calling number [" + (string)tag + "] : " + ex.Message);
                    Tools.Inst.popupMessage.show("Erreur", "L'application a rencontré une erreur lors de l'appel vers " + (string)tag, false);
                }
            }
        }

        /// <summary>
        /// Diverts the ringing call of the desk line to the number, as DialPanel(false) does.
        /// </summary>
        private void divert(object tag)
        {
            try
            {
                if (Tools.Inst.jmcms.IsConnected())
                {
                    log.Debug("(DirectoryPanel::divert) lineid [" + Tools.Inst.my_line_info.full_line_id_select + "] dest phonenumber [" + (string)tag + "]");
                    Tools.Inst.jmcms.rcDivert(Tools.Inst.my_line_info.line_id_select, (string)tag);
                }
            }
            catch (Exception ex)
            {
                log.Error("(DirectoryPanel::divert) Exception occured when diverting to [" + (string)tag + "] : " + ex.Message);
            }
        }

        private void on_click_add(object tag)
        {
            add_contact_popup.show();
        }

        public void clear()
        {
            lst_virtual_perso.clear();
            lst_virtual_shared.clear();
            lst_perso.Clear();
            lst_shared.Clear();
        }

        public void resize()
        {
            title_perso.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();
            title_shared.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();
            lst_perso.ForEach(item => item.resize());
            lst_shared.ForEach(item => item.resize());
            lst_virtual_perso.resize();
            lst_virtual_shared.resize();
        }

        public void focus()
        {
            if (MainWindow.call_sip >= 1)
                manage.stack_disconnect.SetValue(Grid.ColumnProperty, 4);
            else
                manage.stack_disconnect.SetValue(Grid.ColumnProperty, 2);
        }

        public void show()
        {
        }

        public void hide()
        {
        }
    }
}
