/*
 * Builds a clickable header row for a list of sortable columns and keeps at most one column marked
 * as sorted. SortBar lays each SortCol's cell grid into its own column of one shared Grid, and
 * hooks clicks only on columns that have a sort callback. A click advances that column through no
 * sort, ascending and descending, then runs its callback. Every other column is reset to no sort.
 * SortCol holds the per-column state, shows it as a rotated arrow image, and scales its title font
 * by the zoom factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace cti
{
    class SortBar
    {
        public Grid grid_content = new Grid();
        public List<SortCol> lst_col = new List<SortCol>();
        /// <summary>
        /// Column order in the list becomes the left-to-right order in the bar, and each column
        /// keeps its own width_col.
        /// </summary>
        public SortBar(List<SortCol> _lst_col)
        {
            lst_col = _lst_col;

            grid_content.Background = Tools.Inst.get_color_db(Tools.color.call_history_panel_sort_bar_background_color);

            int i = 0;

            lst_col.ForEach(item =>
            {
                // Columns without a callback get no click handler, so they act as plain labels.
                if (item.fnct_sort != null)
                {
                    item.grid_content.MouseLeftButtonUp += Grid_content_MouseLeftButtonUp;
                }

                grid_content.ColumnDefinitions.Add(new ColumnDefinition());
                grid_content.ColumnDefinitions.Last().Width = item.width_col;

                grid_content.Children.Add(item.grid_content);
                Grid.SetColumn(item.grid_content, i);
                i++;
            });

            resize();
        }

        private void Grid_content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Grid caller = (Grid)sender;
            // The cast works because SortCol sets its own grid's Tag to itself in its constructor.
            SortCol tmp_col = (SortCol)caller.Tag;

            tmp_col.state_next();
            tmp_col.sort_col();

            // Only the state is reset here, which hides the other arrows; their callbacks are not
            // called.
            lst_col.ForEach(item =>
            {
                if (!object.Equals(item, tmp_col))
                {
                    item.state_sort = state_col.no_sort;
                }
            });

            // This happens when the clicked column cycles from descending back to no sort. Its
            // callback first receives no_sort, then the first column becomes ascending and its
            // callback runs. The bar therefore never rests with every column unsorted after a
            // click.
            if (lst_col.TrueForAll(item => item.state_sort == state_col.no_sort))
            {
                lst_col.First().state_next();
                lst_col.First().sort_col();
            }
        }

        public void resize()
        {
            lst_col.ForEach(item =>
            {
                item.resize();
            });
        }
    }

    /// <summary>
    /// The cell is a two-column grid. The left column takes the remaining space, the right column
    /// is 30 pixels times zoom and holds the sort arrow, and the title spans both.
    /// </summary>
    class SortCol
    {
        public GridLength width_col;
        public sort_col fnct_sort = null;
        private Viewbox img_sort;
        /// <summary>
        /// Writing this field directly skips the setter, so the arrow image is not updated.
        /// </summary>
        public state_col _state_sort = state_col.no_sort;
        public state_col state_sort
        {
            get { return _state_sort; }
            // The same arrow image is shown upright for ascending and turned 180 degrees about its
            // centre for descending; no_sort hides it.
            set
            {
                if (value == state_col.no_sort)
                {
                    img_sort.Visibility = Visibility.Hidden;
                }
                else
                {
                    img_sort.Visibility = Visibility.Visible;
                    img_sort.RenderTransformOrigin = new Point(.5, .5);

                    if (value == state_col.ascending)
                    {
                        img_sort.RenderTransform = new RotateTransform(0);
                    }
                    else
                    {
                        img_sort.RenderTransform = new RotateTransform(180);
                    }
                }
                _state_sort = value;
            }
        }
        public Grid grid_content = new Grid();
        TextBlock title_col = new TextBlock();
        public SortCol(string _title_col, GridLength _width_col, sort_col _fnct_sort)
        {
            fnct_sort = _fnct_sort;
            width_col = _width_col;

            // A brush is set even when transparent, so the whole cell can receive mouse hits, not
            // just the text.
            grid_content.Background = new SolidColorBrush();

            if (fnct_sort != null)
            {
                grid_content.MouseEnter += Grid_content_MouseEnter;
                grid_content.MouseLeave += Grid_content_MouseLeave;
            }

            grid_content.ColumnDefinitions.Add(new ColumnDefinition());
            grid_content.ColumnDefinitions.Add(new ColumnDefinition());

            grid_content.ColumnDefinitions.Last().Width = new GridLength(30 * Tools.Inst.get_zoom(), GridUnitType.Pixel);

            grid_content.Tag = this;

            img_sort = Tools.Inst.get_viewbox(Tools.image.sort);
            img_sort.Visibility = Visibility.Hidden;
            img_sort.Margin = Tools.Inst.get_thickness_db("call_history_panel_img_sort_margin");

            Grid.SetColumn(img_sort, 1);
            grid_content.Children.Add(img_sort);

            title_col.HorizontalAlignment = HorizontalAlignment.Center;
            title_col.VerticalAlignment = VerticalAlignment.Center;
            title_col.TextTrimming = TextTrimming.CharacterEllipsis;
            Grid.SetColumnSpan(title_col, 2);
            title_col.Text = _title_col;
            // A title equal to the localized delete-all text is drawn in bold red.
            if (_title_col.Equals(Tools.Inst.get_string_db(Tools.table.language, Tools.language.sort_bar_delete_all)))
            {
                title_col.Foreground = System.Windows.Media.Brushes.Red;
                title_col.FontWeight = System.Windows.FontWeights.Bold;
            }

            grid_content.Children.Add(title_col);            

            resize();
        }

        /// <summary>
        /// Each call moves one step through no_sort, ascending, descending, then back to no_sort.
        /// </summary>
        public void state_next()
        {
            if (state_sort == state_col.no_sort)
            {
                state_sort = state_col.ascending;
            }
            else if (state_sort == state_col.ascending)
            {
                state_sort = state_col.descending;
            }
            else if (state_sort == state_col.descending)
            {
                state_sort = state_col.no_sort;
            }
        }

        public void sort_col()
        {
            // A column built without a callback can still change state, for example through the
            // first-column fallback, but nothing is sorted.
            if (fnct_sort != null)
            {
                fnct_sort(state_sort);
            }
        }

        private void Grid_content_MouseLeave(object sender, MouseEventArgs e)
        {
            grid_content.Background = Tools.Inst.get_color_db(Tools.color.call_history_panel_sort_bar_background_color);
        }

        private void Grid_content_MouseEnter(object sender, MouseEventArgs e)
        {
            grid_content.Background = Tools.Inst.get_color_db(Tools.color.call_history_panel_sort_bar_mouse_hover_color);
        }

        public void resize()
        {
            // The font size is the stored base size times the current zoom, so resize must be
            // called again after the zoom changes.
            title_col.FontSize = Tools.Inst.get_double_db(Tools.doub.call_history_panel_sort_bar_title_font_size) * Tools.Inst.get_zoom();
        }
    }
}
