/*
 * Manages a row of tab headers and the content grids that go with them. init builds the header
 * columns and calls link_child, which places each title in grid_tab and stacks every content grid
 * in the single cell of grid_content. Only visibility decides which content is seen. A header
 * click selects that tab and collapses the tab that was selected before, unless all_tab_clicked
 * has turned switching off. unlink_child and link_child detach and reattach the same elements.
 * Adding an element that already has a parent throws, so unlink_child must run before link_child
 * is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cti
{
    class TabPanel
    {
        public List<Tab> lst_tab = new List<Tab>();
        public Grid grid_tab;
        public Grid grid_content;
        /// <summary>
        /// While false, header clicks are ignored; it is set by all_tab_clicked and
        /// all_tab_unclicked.
        /// </summary>
        private bool clickable;

        public void init(List<Tab> _lst_tab)
        {
            lst_tab = _lst_tab;
            clickable = true;
            int i = 0;

            grid_content = new Grid();
            grid_tab = new Grid();

            // One column is added per tab, plus a separator column before every tab after the
            // first. For 3 tabs this makes 5 columns, with titles at 0, 2 and 4 and separators at
            // 1 and 3.
            lst_tab.ForEach(item =>
            {
                if (i % 2 == 1 && i > 0)
                {
                    grid_tab.ColumnDefinitions.Add(new ColumnDefinition());
                    i++;
                }
                grid_tab.ColumnDefinitions.Add(new ColumnDefinition());
                i++;
            });

            link_child();
        }

        public void unlink_child()
        {
            lst_tab.ForEach(item =>
            {
                grid_content.Children.Remove(item.grid_content);
                grid_tab.Children.Remove(item.grid_title);
            });
        }

        /// <summary>
        /// This shows every content grid and highlights every header, but it leaves is_clicked
        /// unchanged.
        /// </summary>
        public void all_tab_clicked()
        {
            clickable = false;
            lst_tab.ForEach(item =>
            {
                item.to_clicked();
            });
        }

        /// <summary>
        /// Only tabs whose is_clicked is false are collapsed, so the selected tab stays visible.
        /// </summary>
        public void all_tab_unclicked()
        {
            clickable = true;
            lst_tab.ForEach(item =>
            {
                item.to_unclicked();
            });
        }

        public void link_child()
        {
            int i = 0;
            lst_tab.ForEach(item =>
            {
                // The same skipping as in init puts titles on the even columns, for example 0, 2
                // and 4 for three tabs.
                if (i % 2 == 1 && i > 0)
                {
                    i++;
                }
                grid_content.Children.Add(item.grid_content);
                Grid.SetColumn(item.grid_title, i);
                grid_tab.Children.Add(item.grid_title);
                i++;
            });
        }

        public void click_tab_manage_event(object sender, MouseButtonEventArgs e)
        {
            if(clickable)
            lst_tab.ForEach(tab =>
            {
                // Clicking a tab that is already selected changes nothing, because both conditions
                // are false for every tab.
                if (tab.grid_title.Equals(sender) && !tab.is_clicked)
                {
                    tab.is_clicked = true;
                    tab.grid_title.Background = Tools.Inst.get_color_db(Tools.color.divert_popup_tab_color_selected);
                    tab.grid_content.Visibility = Visibility.Visible;
                    tab.focus();
                }
                if (!tab.grid_title.Equals(sender) && tab.is_clicked)
                {
                    tab.is_clicked = false;
                    tab.grid_title.Background = Tools.Inst.get_color_db(Tools.color.divert_popup_tab_color);
                    tab.grid_content.Visibility = Visibility.Collapsed;
                }
            });
        }

        public void resize()
        {
            // j counts tabs and i counts columns. The extra i++ skips each tab column, so
            // iteration j sets column 2j-1 to 2 pixels. For 3 tabs that is columns 1 and 3, and
            // the tab columns keep their default star width.
            for(int i = 0, j = 0; j < lst_tab.Count(); i++, j++)
            {
                if (i % 2 == 1)
                {
                    grid_tab.ColumnDefinitions.ElementAt(i).Width = new GridLength(2, GridUnitType.Pixel);
                    i++;
                }
            }

            lst_tab.ForEach(item =>
            {
                // The type is compared exactly, so titles of other element types, including
                // TextBlock subclasses, keep their font size.
                if (item.obj_title.GetType() == typeof(TextBlock))
                {
                    ((TextBlock)item.obj_title).FontSize = Tools.Inst.get_double_db(Tools.doub.tab_panel_title_font_size) * Tools.Inst.get_zoom();
                }
            });
        }

        public class Tab
        {
            public Grid grid_content;
            public Grid grid_title;
            public bool is_clicked;
            public UIElement obj_title;
            Action action_focus;
            public string name;

            public Tab(bool _is_clicked, object _obj_title, Grid _grid_content, string _name, MouseButtonEventHandler on_click_up, Action _focus = null)
            {
                action_focus = _focus;
                name = _name;
                grid_content = _grid_content;
                is_clicked = _is_clicked;
                // The title must be a UIElement; any other object makes this cast throw.
                obj_title = (UIElement)_obj_title;
                grid_title = new Grid();
                if (on_click_up != null)
                {
                    grid_title.MouseLeftButtonUp += on_click_up;
                }
                grid_title.Children.Add(obj_title);
               
                    // The initial look follows the initial flag.
                    if (is_clicked)
                    {
                        to_clicked();
                    }
                    else
                    {
                        to_unclicked();
                    }
               
                
            }

            public void focus()
            {
                if (action_focus != null)
                {
                    action_focus();
                }
            }

            /// <summary>
            /// Only the visuals change here, not is_clicked. The click handler sets the flag
            /// itself.
            /// </summary>
            public void to_clicked()
            {
                grid_content.Visibility = Visibility.Visible;
                grid_title.Background = Tools.Inst.get_color_db(Tools.color.divert_popup_tab_color_selected);
            }

            public void to_unclicked()
            {
                if (!is_clicked)
                {
                    grid_content.Visibility = Visibility.Collapsed;
                    grid_title.Background = Tools.Inst.get_color_db(Tools.color.divert_popup_tab_color);
                }
            }
        }
    }
}
