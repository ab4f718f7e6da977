/*
 * Builds a call-divert popup: a tab strip over a content area, with personal and shared contact
 * tabs filled from a directory double panel and a dial pad tab. The constructor creates the three
 * tabs into lst_tab, hands the list to TabPanel.init, then places the tab strip in row 0 and the
 * tab content in row 1 of the inherited grid_content. resize applies zoom-scaled sizes and depends
 * on the constructor having built the tabs first, since it indexes the tab strip's columns and the
 * first content row.
 */
using mcms.WebServices;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cti
{
    /// <summary>
    /// Popup for diverting a call, with tabs for personal contacts, shared contacts and a dial pad.
    /// </summary>
    class DivertPopUp : PopUpGeneric
    {        
        TabPanel tab_panel;
        DirectoryPanel directory;
        TextBlock title_tab_perso;
        Grid content_tab_perso;
        TextBlock title_tab_shared;
        Grid content_tab_shared;
        DialPanel dial;
        Viewbox img_tab_dial;
        /// <summary>
        /// Filled only by the create_tab methods. Of the three, only the personal tab is created
        /// with true as its first argument.
        /// </summary>
        List<TabPanel.Tab> lst_tab = new List<TabPanel.Tab>();

        public DivertPopUp(AddContactPopup addContactPopup)
        {                    

            tab_panel = new TabPanel();
            directory = new DirectoryPanel(false, addContactPopup);

            // The tabs are created in the order personal, shared, dial; TabPanel.init takes them
            // in the order of lst_tab.
            create_tab_perso(tab_panel.click_tab_manage_event);
            create_tab_shared(tab_panel.click_tab_manage_event);
            create_tab_dial(tab_panel.click_tab_manage_event);
            // init must come after all three create_tab calls, because it receives the list as it
            // stands at this point.
            tab_panel.init(lst_tab);
            tab_panel.grid_tab.Margin = Tools.Inst.get_thickness_db("divert_popup_grid_tab_margin");

            // Row 0 holds the tab strip, whose height resize fixes in pixels. Row 1 keeps the
            // default star height, so the tab content takes the rest.
            grid_content.RowDefinitions.Add(new RowDefinition());
            grid_content.RowDefinitions.Add(new RowDefinition());
            grid_content.Children.Add(tab_panel.grid_tab);            
            Grid.SetRow(tab_panel.grid_content, 1);
            grid_content.Children.Add(tab_panel.grid_content);
            // The background covers a 6-column by 3-row area of whatever grid it is placed in.
            Grid.SetColumnSpan(grid_backgroud, 6);
            Grid.SetRowSpan(grid_backgroud, 3);

          
            // Borrows the left and right panes of a directory double panel: left for the personal
            // tab, right for the shared tab. Its own grid is cleared first so those panes can be
            // placed in other parents.
            DoublePanelGeneric dpg = new DoublePanelGeneric("tab_contact", true, "directory",  directory);
            dpg.grid_content.Children.Clear();
            content_tab_perso.Children.Add(dpg.i_double_panel.grid_content_left);
            dpg.i_double_panel.grid_content_left.Margin = Tools.Inst.get_thickness_db("divert_popup_grid_content_margin");            
            content_tab_shared.Children.Add(dpg.i_double_panel.grid_content_right);
            dpg.i_double_panel.grid_content_right.Margin = Tools.Inst.get_thickness_db("divert_popup_grid_content_margin");
            dpg.show();

            // This runs last because resize touches dial, tab_panel and the rows added above, and
            // all of them must exist by then.
            resize();
        }

        void create_tab_perso(MouseButtonEventHandler  on_click_up)
        {
            title_tab_perso = new TextBlock();
            title_tab_perso.HorizontalAlignment = HorizontalAlignment.Center;
            title_tab_perso.VerticalAlignment = VerticalAlignment.Center;
            title_tab_perso.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title_tab_perso.Text = Tools.Inst.get_string_db(Tools.table.language, "directory_perso_title_tab");
            content_tab_perso = new Grid();
            lst_tab.Add(new TabPanel.Tab(true, title_tab_perso, content_tab_perso, "perso", on_click_up , null));
        }

        public void init(ContactUserEntity lst_contact_perso)
        {
              Console.WriteLine("divert popup => init");
        }

        public void clear()
        {
            Console.WriteLine("divert popup => clear");
            // Only the directory is reset. The dial pad keeps its state.
            directory.clear();
        }

        void create_tab_shared(MouseButtonEventHandler on_click_up)
        {
            title_tab_shared = new TextBlock();
            title_tab_shared.HorizontalAlignment = HorizontalAlignment.Center;
            title_tab_shared.VerticalAlignment = VerticalAlignment.Center;
            title_tab_shared.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title_tab_shared.Text = Tools.Inst.get_string_db(Tools.table.language, "directory_shared_title_tab");
            content_tab_shared = new Grid();
            lst_tab.Add(new TabPanel.Tab(false, title_tab_shared, content_tab_shared, "shared", on_click_up, null));
        }

        void create_tab_dial(MouseButtonEventHandler on_click_up)
        {
            img_tab_dial = Tools.Inst.get_viewbox("tab_dial");
            dial = new DialPanel(false);
            // This is the only tab that passes a callback, dial.show, as its last argument. The
            // two contact tabs pass null.
            lst_tab.Add(new TabPanel.Tab(false, img_tab_dial, dial.grid_content, "dial", on_click_up, dial.show ));
        }

        public void resize()
        {
            
            directory.resize();
            dial.resize();
            // tab_panel.resize runs before the dial column width is set below, so the width set
            // here is the last value applied.
            tab_panel.resize();
            // Column index 4 is taken to be the dial tab's column, which holds only if TabPanel
            // lays out the three tabs with separators between them.
            tab_panel.grid_tab.ColumnDefinitions.ElementAt(4).Width = new GridLength(Tools.Inst.get_double_db("divert_popup_tab_dial_width") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            // Only the tab row gets a fixed height. For example, a stored height of 40 at zoom 1.5
            // gives 60 px, and the content row fills the remaining height.
            grid_content.RowDefinitions.First().Height = new GridLength(Tools.Inst.get_double_db("divert_popup_tab_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            // The popup width is scaled by the same zoom factor as the tab row, so the two stay in
            // proportion.
            grid_content.Width = Tools.Inst.get_double_db("popup_generic_grid_content_width") * Tools.Inst.get_zoom();
        }
    }
}
