using log4net;
using mcms.WebServices;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace cti
{
    /// <summary>
    /// Local bookmarks (Tools.get_bookmark_db), shown by the call panel while the dial tab is open
    /// and no call is in progress. Each row calls its numbers on the shared dialling path or
    /// removes the bookmark. It starts collapsed: CallPanel shows and hides it.
    /// </summary>
    class Bookmark
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Bookmark));

        public Grid grid_content;
        private TextBlock title;
        private ListVirtual lst_virtual = new ListVirtual();
        private List<Contact> lst_contact = new List<Contact>();

        public Bookmark(PopUpGeneric divert_popup, delegate_on_click on_click_transfer)
        {
            grid_content = new Grid();
            grid_content.Background = Tools.Inst.get_color_db("panel_generic_grid_content_color");
            grid_content.Visibility = Visibility.Collapsed;
            grid_content.RowDefinitions.Add(new RowDefinition());
            grid_content.RowDefinitions.Add(new RowDefinition());
            BorderGeneric border = new BorderGeneric();
            Grid.SetRowSpan(border.get_border(), 2);
            grid_content.Children.Add(border.get_border());

            title = new TextBlock();
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Margin = Tools.Inst.get_thickness_db("mevo_panel_title_padding");
            title.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title.Text = Tools.Inst.get_string_db(Tools.table.language, "bookmark_title");
            grid_content.Children.Add(title);

            lst_virtual.grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_scroll_margin");
            Grid.SetRow(lst_virtual.grid_content, 1);
            grid_content.Children.Add(lst_virtual.grid_content);

            refresh();
            resize();
        }

        /// <summary>
        /// Rebuilds the rows from the bookmark database.
        /// </summary>
        public void refresh()
        {
            string tool_tip = Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call") + " ";
            lst_contact = Tools.Inst.get_bookmark_db().Select(item => new Contact(
                (item.firstname + " " + item.lastname).Trim() + "\n" + string.Join(" - ", new string[] { item.telephone, item.mobile }.Where(n => !string.IsNullOrEmpty(n))),
                "contact_profil",
                // remove comes first: GroupButtonImage moves mobile to the last column when there is no phone.
                new GroupButtonImage(new List<ButtonImage> {
                    new ButtonImage("remove", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_call_history_remove"), remove, item),
                    new ButtonImage("mobile", tool_tip + item.mobile, DirectoryPanel.call, string.IsNullOrEmpty(item.mobile) ? null : item.mobile),
                    new ButtonImage("phone", tool_tip + item.telephone, DirectoryPanel.call, string.IsNullOrEmpty(item.telephone) ? null : item.telephone)
                }))).ToList();
            lst_virtual.clear();
            lst_virtual.init(lst_contact.Select(item => item.grid_content).ToList());
        }

        private void remove(object tag)
        {
            ContactCompany item = (ContactCompany)tag;
            log.Debug("(Bookmark::remove) remove bookmark [" + item.lastname + "]");
            Tools.Inst.delete_bookmark_db(item.firstname, item.lastname, item.mobile, item.telephone);
            refresh();
        }

        public void resize()
        {
            grid_content.RowDefinitions.First().Height = new GridLength(Tools.Inst.get_double_db("double_panel_grid_title_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            title.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();
            lst_contact.ForEach(item => item.resize());
            lst_virtual.resize();
        }
    }

    /// <summary>
    /// ManagePanel's bookmark list: the same list as Bookmark. The visible one is CallPanel's, so
    /// this one waits collapsed in the call panel's cell of the main grid.
    /// </summary>
    class BookmarkPanel : Bookmark
    {
        public BookmarkPanel(Grid grid_main, DivertPopUp divert_panel) : base(divert_panel, null)
        {
            Grid.SetColumn(grid_content, 4);
            Grid.SetRow(grid_content, 1);
        }
    }
}
