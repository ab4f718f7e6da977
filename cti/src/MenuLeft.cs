/*
 * Builds the left-hand tab menu and switches which tab's panel is shown. The constructor stacks
 * every tab except the last in an inner grid at the top and pins the last tab to the bottom of the
 * outer grid, wiring each tab's grid to one shared click handler. That handler, also reached
 * through select_tab and select_dial_tab, shows the clicked tab's panel, hides the others, records
 * name_active_tab and then updates the call panel. resize keeps tab heights and the menu column
 * width in step with the zoom and the available height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace cti
{
    /// <summary>
    /// Owns the outer content grid placed in column 0, rows 1–2 of the main window grid, and sizes
    /// column 0 of that grid.
    /// </summary>
    class MenuLeft
    {
        public Grid grid_content;

        private Grid grid_main_window;
        private Grid grid_tab;

        /// <summary>
        /// Tabs in display order. The last entry is treated as the bottom tab, apart from the
        /// others.
        /// </summary>
        public List<Tab> list_tab = new List<Tab>();

        private CallPanel call_panel;

        /// <summary>
        /// Name of the tab whose panel was last opened. It is initialised to the first tab's name
        /// whatever that tab's active flag is.
        /// </summary>
        public string name_active_tab;

        public ManagePanel manage_panel;

        public MenuLeft(Grid grid_main, List<Tab> list_tab, CallPanel call_panel, ManagePanel manage)
        {
            int cmp = 0;

            this.grid_main_window = grid_main;

            this.list_tab = list_tab;
            this.call_panel = call_panel;

            this.manage_panel = manage;

            grid_content = new Grid();
            grid_content.Margin = Tools.Inst.get_thickness_db("menu_left_grid_margin");
            grid_content.Background = Tools.Inst.get_color_db("menu_left_grid_bg_color");
            Grid.SetColumn(grid_content, 0);
            Grid.SetRow(grid_content, 1);
            Grid.SetRowSpan(grid_content, 2);

            grid_tab = new Grid();
            grid_tab.VerticalAlignment = VerticalAlignment.Top;
            grid_content.Children.Add(grid_tab);
            Grid.SetRow(grid_tab, 0);

            // The list must hold at least one tab, since First throws InvalidOperationException on
            // an empty list.
            name_active_tab = list_tab.First().name;

            // Every tab but the last gets its own row in grid_tab, in list order, starting at row
            // 0.
            list_tab.GetRange(0, list_tab.Count() - 1).ForEach(tab =>
            {
                grid_tab.RowDefinitions.Add(new RowDefinition());
                tab.grid_content.MouseLeftButtonUp += new MouseButtonEventHandler(click_tab_menu_left);
                Grid.SetRow(tab.grid_content, cmp);
                grid_tab.Children.Add(tab.grid_content);
                cmp++;
            });

            // The last tab goes straight into grid_content, aligned to the bottom, so it sits
            // apart from the top stack.
            list_tab.Last().grid_content.VerticalAlignment = VerticalAlignment.Bottom;
            list_tab.Last().grid_content.MouseLeftButtonUp += new MouseButtonEventHandler(click_tab_menu_left);
            Grid.SetRow(list_tab.Last().grid_content, 2);
            grid_content.Children.Add(list_tab.Last().grid_content);



            resize();
        }

        /// <summary>
        /// Scans the whole list, so if several tabs share a name the last one wins. Returns null
        /// when no tab matches.
        /// </summary>
        public Tab getTabByName(string name)
        {
            Tab t = null;
            list_tab.ForEach(tab =>
            {
                if (tab.name.Equals(name))
                {
                    t = tab;
                }
            });
            return t;
        }

        

        /// <summary>
        /// Does nothing unless the internet check succeeds, and in that case the event is not
        /// marked handled. The clicked tab is matched by reference on its grid.
        /// </summary>
        private void click_tab_menu_left(object sender, MouseButtonEventArgs e)
        {
            bool flag_show_call_panel = false;

            if (Tools.CheckForInternetConnection())
            {
                list_tab.ForEach(tab =>
                {
                if (sender.Equals(tab.grid_content))
                    {
                        // Re-clicking a tab that is already active does not show its panel again,
                        // but the call panel below is still updated.
                        if (!tab.active)
                        {
                            tab.panel.show();
                            tab.panel.focus();
                            tab.grid_content.Background = Tools.Inst.get_color_db("menu_left_tab_active_color");
                            tab.active = true;
                            name_active_tab = tab.name;
                        }
                        if (tab.name == "dial")
                        {
                            flag_show_call_panel = true;
                        }
                    }
                    else if (!sender.Equals(tab.grid_content) && tab.active)
                    {
                        tab.panel.hide();
                        if (tab.name == "setting")
                        {
                            tab.grid_content.Background = Tools.Inst.get_color_db("menu_left_tab_setting_color");
                        }
                        else
                        {
                            tab.grid_content.Background = Tools.Inst.get_color_db("menu_left_tab_inactive_color");
                        }
                        tab.active = false;
                    }
                });

                // The dial tab opens the bookmark view of the call panel. Any other tab refreshes
                // it with the name of the active tab.
                if (flag_show_call_panel)
                {
                    call_panel.show_bookmark();
                }
                else
                {
                    call_panel.refresh(name_active_tab);
                }

                // e is null when the handler is called from code rather than by a mouse click.
                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Simulates a click on each tab with that name, so it also goes through the internet
        /// check.
        /// </summary>
        public void select_tab(string name_tab)
        {
            list_tab.ForEach(item =>
            {
                if (item.name == name_tab)
                {
                    click_tab_menu_left(item.grid_content, null);
                }
            });
        }

        /// <summary>
        /// Returns the last tab whose active flag is set, or an empty name when none is active.
        /// </summary>
        public string get_tab_selected()
        {
            string tab = "";
            list_tab.ForEach(item =>
            {
                if (item.active)
                {
                    tab = item.name;
                }
            });
            return tab;
        }

        public void select_dial_tab(string number)
        {
            list_tab.ForEach(item =>
            {
                if(item.name == "dial")
                {
                    click_tab_menu_left(item.grid_content, null);

                }
            });
        }

        /// <summary>
        /// Resizes each tab's badge first, then fits the tabs. Nominal tab height is the configured
        /// height times the zoom. If the grid is already measured and shorter than all tabs at that
        /// height, each tab gets an equal share instead. For example, 5 tabs of 60 at zoom 1 need
        /// 300; with 250 available, each tab gets 50, grid_tab 200, and the column width shrinks by
        /// 50/60.
        /// </summary>
        public void resize()
        {
            int nb_tab = list_tab.Count();

            list_tab.ForEach(item =>
            {
                item.resize();
            });


            // ActualHeight is 0 before the first layout pass, which sends the first call from the
            // constructor to the nominal branch.
            if(grid_content.ActualHeight > 0 && grid_content.ActualHeight < (nb_tab * Tools.Inst.get_double_db("menu_left_grid_tab_height") * Tools.Inst.get_zoom()))
            {
                grid_tab.Height = (grid_content.ActualHeight / nb_tab) * (nb_tab - 1);
                list_tab.Last().grid_content.Height = (grid_content.ActualHeight / nb_tab);
                grid_main_window.ColumnDefinitions.ElementAt(0).Width = new GridLength(Tools.Inst.get_double_db("menu_left_grid_width") * ((grid_content.ActualHeight / nb_tab)/ (Tools.Inst.get_double_db("menu_left_grid_tab_height"))), GridUnitType.Pixel);
            }
            else
            {
                grid_tab.Height = (nb_tab - 1) * Tools.Inst.get_double_db("menu_left_grid_tab_height") * Tools.Inst.get_zoom();
                list_tab.Last().grid_content.Height = Tools.Inst.get_double_db("menu_left_grid_tab_height") * Tools.Inst.get_zoom();
                grid_main_window.ColumnDefinitions.ElementAt(0).Width = new GridLength(Tools.Inst.get_double_db("menu_left_grid_width") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            }


        }

        /// <summary>
        /// One menu entry: an icon, a notification badge and the panel it opens.
        /// </summary>
        public class Tab
        {
            /// <summary>
            /// Image a afficher dans le tab.
            /// </summary>
            public Viewbox img_tab { get; set; }
            public Grid grid_content;

            /// <summary>
            /// Booléen permettant de savoir si le tab est actif ou non.
            /// </summary>
            public bool active;

            /// <summary>
            /// Nom hardcodé permettant d'identifier le tab.
            /// </summary>
            public string name;

            /// <summary>
            /// Pill-shaped badge holding the count, kept hidden while the count is zero or less.
            /// </summary>
            private Border bagde_border;
            public TextBlock badge_numer;

            /// <summary>
            /// Panel affiché lorsqu'on sèlectionne ce tab.
            /// </summary>
            public SimplePanelGeneric panel;

            public Tab(string name_img, bool active, string name, SimplePanelGeneric panel)
            {
                this.active = active;
                this.name = name;
                this.panel = panel;

                grid_content = new Grid();
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Add(new ColumnDefinition());

                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Add(new RowDefinition());

                if (active)
                {
                    grid_content.Background = Tools.Inst.get_color_db("menu_left_tab_active_color");
                }
                else
                {
                    grid_content.Background = Tools.Inst.get_color_db("menu_left_tab_inactive_color");
                }

                // A setting tab keeps the active colour when active but takes its own colour
                // instead of the inactive one.
                if (name == "setting" & active)
                {
                    grid_content.Background = Tools.Inst.get_color_db("menu_left_tab_active_color");
                }
                else if (name == "setting")
                {
                    grid_content.Background = Tools.Inst.get_color_db("menu_left_tab_setting_color");
                }

                this.img_tab = Tools.Inst.get_viewbox(name_img);
                // Sized from the grid's measured heights, which are still zero at construction
                // because the grid has not been laid out yet.
                this.img_tab.Height = (Tools.Inst.get_double_db("active_call_img_height_ratio") * (grid_content.ActualHeight * (grid_content.RowDefinitions.ElementAt(0).ActualHeight / grid_content.ActualHeight))) / 100;
                Grid.SetColumnSpan(this.img_tab, 2);
                Grid.SetRowSpan(this.img_tab, 2);
                grid_content.Children.Add(this.img_tab);


                bagde_border = new Border();
                bagde_border.Margin = new Thickness(0, 0, 5, 0);
                bagde_border.Background = Tools.Inst.get_color_db("badge_notification_background_color");
                // Sits in the right-hand column, covering the icon's top-right quarter.
                Grid.SetColumn(bagde_border, 1);
                Grid.SetColumnSpan(bagde_border, 2);
                grid_content.Children.Add(bagde_border);


                badge_numer = new TextBlock();
                badge_numer.Foreground = Tools.Inst.get_color_db("badge_notification_text_color");
                badge_numer.HorizontalAlignment = HorizontalAlignment.Center;
                badge_numer.VerticalAlignment = VerticalAlignment.Center;
                bagde_border.Child = badge_numer;
                refresh_badge(0);


                resize();
            }

            /// <summary>
            /// Shows the badge only for a positive count, but the text is always written, including
            /// 0 or negative values.
            /// </summary>
            public void refresh_badge(int nb)
            {
                if (nb > 0)
                {
                    bagde_border.Visibility = Visibility.Visible;
                }
                else
                {
                    bagde_border.Visibility = Visibility.Hidden;
                }

                badge_numer.Text = nb.ToString();
            }

            /// <summary>
            /// Reads the count back from the badge text and falls back to 0 if the text does not
            /// parse.
            /// </summary>
            public int get_badge()
            {
                try
                {
                    return int.Parse(badge_numer.Text);
                }
                catch (FormatException e)
                {
                    System.Console.WriteLine("Erreur FormatException : " + e.Message);
                    return 0;
                }
            }

            /// <summary>
            /// Badge height and font scale with the zoom. Up to two characters the badge is a
            /// circle of that height. Longer text widens it by half the height per character, for
            /// example height 20 and "123" gives width 30.
            /// </summary>
            public void resize()
            {
                badge_numer.FontSize = Tools.Inst.get_double_db("badge_notification_font_size") * Tools.Inst.get_zoom();
                bagde_border.Height = (Tools.Inst.get_double_db("badge_notification_height") * Tools.Inst.get_zoom());



                if (badge_numer.Text.Count() > 2)
                {
                    bagde_border.Width = ((Tools.Inst.get_double_db("badge_notification_height") * Tools.Inst.get_zoom()) / 2 * badge_numer.Text.Count());
                    
                }
                else
                {
                    bagde_border.Width = (Tools.Inst.get_double_db("badge_notification_height") * Tools.Inst.get_zoom()  );

                }

                // A corner radius of half the height rounds the ends fully.
                double d = ((Tools.Inst.get_double_db("badge_notification_height") * Tools.Inst.get_zoom()) / 2);
                bagde_border.CornerRadius = new CornerRadius(d, d, d, d);
            }
        }

    }
}
