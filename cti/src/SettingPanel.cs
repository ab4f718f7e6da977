/*
 * Builds the settings tab panel from three tabs. The forward and others sub-panels sit in their
 * own host grids, and the display grid is built here. Connection changes reach both sub-panels
 * through one flag. Coming back on line rebuilds them and hosts their new grids again. A zoom
 * change writes the registry, then calls the resize callback given at construction. manage has to
 * be set from outside before focus runs, because focus moves its disconnect buttons.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace cti
{
    /// <summary>
    /// Settings tab: call forwarding (SettingPanelForward), the other settings (SettingPanelOthers)
    /// and the display tab, the writer of the registry values "zoom" and "language".
    /// </summary>
    class SettingPanel : IDoublePanel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingPanel));

        public Grid grid_content { get; set; }
        public Grid grid_content_left { get; set; }
        public Grid grid_content_right { get; set; }
        public TabPanel tab_panel { get; set; }
        public ManagePanel manage;

        /// <summary>
        /// Both sub-panels are created once with this panel. Their refresh replaces only their
        /// grid_content, so attach must run after it.
        /// </summary>
        private SettingPanelForward forward = new SettingPanelForward();
        private SettingPanelOthers others = new SettingPanelOthers();
        private Action on_resize;
        private ComboBox combo_zoom;
        private ComboBox combo_language;
        /// <summary>
        /// The combo items follow this order, each labelled z * 100 followed by " %". A selected
        /// index maps straight back to its zoom value.
        /// </summary>
        private static readonly double[] zooms = { 0.8, 1, 1.2, 1.5 };
        /// <summary>
        /// This order matches the combo items "Français" and "English", so a selected index maps to
        /// its registry code.
        /// </summary>
        private static readonly string[] languages = { "fr", "en" };

        /// <summary>
        /// on_resize resizes every panel; it runs after each zoom change.
        /// </summary>
        public SettingPanel(Action _on_resize)
        {
            on_resize = _on_resize;
            grid_content = new Grid();
            tab_panel = new TabPanel();
            grid_content_left = new Grid();
            grid_content_right = new Grid();
            // attach runs before tab_panel.init, so the left and right tab grids already hold the
            // sub-panels when the tabs are built.
            attach();
            // The display tab gets no focus action, while the other two pass their sub-panel's
            // focus.
            tab_panel.init(new List<TabPanel.Tab> {
                new TabPanel.Tab(true, create_title("setting_forward_title"), grid_content_left, "forward", tab_panel.click_tab_manage_event, forward.focus),
                new TabPanel.Tab(false, create_title("setting_others_title_tab"), grid_content_right, "others", tab_panel.click_tab_manage_event, others.focus),
                new TabPanel.Tab(false, create_title("setting_display_title"), create_display(), "display", tab_panel.click_tab_manage_event, null)
            });
        }

        private TextBlock create_title(string key)
        {
            TextBlock title = new TextBlock();
            title.HorizontalAlignment = HorizontalAlignment.Center;
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title.Text = Tools.Inst.get_string_db(Tools.table.language, key);
            return title;
        }

        /// <summary>
        /// The sub-panels' refresh replaces their grid_content, so the tabs host them again.
        /// </summary>
        private void attach()
        {
            // Each host grid is cleared before the add, so it holds only the current content. An
            // element that is still a child of the grid would make WPF throw when it is added
            // again.
            grid_content_left.Children.Clear();
            grid_content_left.Children.Add(forward.grid_content);
            grid_content_right.Children.Clear();
            grid_content_right.Children.Add(others.grid_content);
        }

        /// <summary>
        /// Title strip, then the zoom and language rows, in the layout of SettingPanelOthers.
        /// </summary>
        private Grid create_display()
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(30, 30, 30, 30);
            // Row 0 is the title strip, rows 1 and 2 are the zoom and language rows, and row 3
            // takes the rest. The rectangle and title below set no row, so they go into row 0.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.08, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(new Rectangle { Fill = Tools.Inst.get_color_db("forward_setting_panel_title_background_color") });
            grid.Children.Add(new TextBlock
            {
                Text = Tools.Inst.get_string_db(Tools.table.language, "setting_display_title"),
                Margin = new Thickness(20, 0, 5, 0),
                FontSize = 18,
                Foreground = Brushes.White,
                FontWeight = FontWeights.DemiBold,
                VerticalAlignment = VerticalAlignment.Center
            });

            // The selection is set before the handlers are attached, so building the panel writes nothing.
            combo_zoom = add_row(grid, 1, "setting_zoom_text", zooms.Select(z => (z * 100) + " %").ToList());
            // IndexOf compares doubles exactly. A stored zoom that is not one of the four values
            // gives -1, and the combo then shows no selection.
            combo_zoom.SelectedIndex = Array.IndexOf(zooms, Tools.Inst.get_zoom());
            combo_zoom.SelectionChanged += Combo_zoom_SelectionChanged;
            combo_language = add_row(grid, 2, "setting_language_text", new List<string> { "Français", "English" });
            // Any stored value other than "en", including an empty one, selects Français.
            combo_language.SelectedIndex = Tools.Inst.get_str_registry("language") == "en" ? 1 : 0;
            combo_language.SelectionChanged += Combo_language_SelectionChanged;
            return grid;
        }

        private ComboBox add_row(Grid grid, int row, string key, List<string> items)
        {
            Grid grid_row = new Grid();
            grid_row.Margin = new Thickness(20, 10, 20, 10);
            // The label and combo share the row in a 0.7 to 1.1 ratio, so the label gets a little
            // under 40 % of the width.
            grid_row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            grid_row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });
            TextBlock text = new TextBlock();
            text.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            text.FontWeight = FontWeights.DemiBold;
            text.TextWrapping = TextWrapping.Wrap;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Text = Tools.Inst.get_string_db(Tools.table.language, key);
            grid_row.Children.Add(text);
            ComboBox combo = new ComboBox();
            combo.ItemsSource = items;
            combo.BorderThickness = new Thickness(0);
            combo.FontWeight = FontWeights.Bold;
            combo.Height = 25;
            combo.VerticalAlignment = VerticalAlignment.Center;
            combo.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetColumn(combo, 1);
            grid_row.Children.Add(combo);
            Grid.SetRow(grid_row, row);
            grid.Children.Add(grid_row);
            return combo;
        }

        private void Combo_zoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The zoom is read from zooms by the selected index, so this depends on the items
            // matching the order of zooms.
            log.Debug("(SettingPanel) zoom " + zooms[combo_zoom.SelectedIndex]);
            Tools.Inst.set_registry("zoom", zooms[combo_zoom.SelectedIndex]);
            // The registry is written before on_resize, so every panel's resize reads the new zoom
            // through get_zoom.
            on_resize();
        }

        /// <summary>
        /// Texts already read keep their language, so the choice shows at the next start.
        /// </summary>
        private void Combo_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the registry changes here, and no panel is rebuilt or resized.
            Tools.Inst.set_registry("language", languages[combo_language.SelectedIndex]);
        }

        /// <summary>
        /// Loads the forwarding rules from the server into the forward tab.
        /// </summary>
        public void SetComboBoxValue()
        {
            forward.LoadForwardRules();
        }

        private void set_connected(bool connected)
        {
            // This only sets the flag on each sub-panel. Nothing is rebuilt until on_online.
            forward.is_connected = connected;
            others.is_connected = connected;
        }

        /// <summary>
        /// Back on line: both sub-panels are rebuilt, so the forward tab reloads its rules.
        /// </summary>
        public void on_online()
        {
            set_connected(true);
            // Both sub-panels are refreshed first, and attach comes last because refresh replaces
            // the grids that attach hosts.
            forward.refresh();
            others.refresh();
            attach();
        }

        public void on_offline()
        {
            set_connected(false);
        }

        public void on_connect()
        {
            set_connected(true);
        }

        public void on_disconnect()
        {
            set_connected(false);
        }

        public void resize()
        {
            forward.resize();
            others.resize();
        }

        public void focus()
        {
            // With at least one call in progress the disconnect buttons move to column 4, the
            // calls column that CallPanel adds. Otherwise they go back to column 2.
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
