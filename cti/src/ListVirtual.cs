using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace cti
{
    class ListVirtual
    {
        public Grid grid_content = new Grid();
        public StackPanel stack = new StackPanel();
        public ScrollViewer scroll = new ScrollViewer();
        private Grid up_empty = new Grid();
        private List<Grid> lst_item;
        private bool is_init = false;

        public ListVirtual()
        {
            stack.Children.Add(up_empty);
            scroll.Content = stack;
            grid_content.Children.Add(scroll);
            stack.VerticalAlignment = VerticalAlignment.Top;
        }

        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            refresh(e.VerticalOffset);
        }

        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            refresh(0);
        }

        public void init(List<Grid> _lst_item)
        {
            // An empty list is ignored, and any earlier content stays in place.
            if (_lst_item.Count() > 0)
            {
                if (is_init == true)
                {
                    clear();
                }
                lst_item = _lst_item;
                scroll.ScrollChanged += Scroll_ScrollChanged;
                scroll.Loaded += Scroll_Loaded;
                // The stack height is fixed to the sum of all rows, so the scroll range matches
                // the full list even though only a few rows are children.
                stack.Height = get_total_height();
                is_init = true;
                refresh(0);
            }
        }

        public void clear()
        {
            if (is_init == true)
            {
                stack.Children.Clear();
                // The list passed to init is dropped, not emptied, so the caller keeps its rows.
                lst_item = null;
                scroll.ScrollChanged -= Scroll_ScrollChanged;
                scroll.Loaded -= Scroll_Loaded;
                stack.Height = 0;
                is_init = false;
            }
        }

        public void resize()
        {
            if (is_init == true)
            {
                stack.Height = get_total_height();
            }
        }

        private double get_total_height()
        {
            double height = 0;
            lst_item.ForEach(item => height += height_with_margin(item));
            return height;
        }

        private double height_with_margin(Grid item)
        {
            return item.Height + item.Margin.Top + item.Margin.Bottom;
        }

        private double height_up_empty(double vertical_offset, ref int start)
        {
            double height = 0;
            start = 0;

            foreach (var c in lst_item)
            {
                // A row is skipped only when it ends strictly above the offset. Example: rows of
                // 30 each and offset 60 skip two rows, giving a spacer of 60 and start of 2.
                if (height + height_with_margin(c) >= vertical_offset)
                {
                    break;
                }
                start += 1;
                height += height_with_margin(c);
            }

            return height;
        }

        public void refresh(double vertical_offset)
        {
            int index = 0;
            int start = 0;
            double height = 0;
            if (is_init == true)
            {
                // The spacer must come first so the visible rows sit at their true position below
                // the skipped rows.
                stack.Children.Clear();
                stack.Children.Add(up_empty);
                up_empty.Height = height_up_empty(vertical_offset, ref start);

                // Rows are added until their summed height passes the viewport height, so one row
                // past the visible bottom is usually shown. ActualHeight is zero before layout,
                // which yields a single row until the Loaded handler refreshes again.
                while (height <= grid_content.ActualHeight && start + index < lst_item.Count())
                {
                    stack.Children.Add(lst_item.ElementAt(start + index));
                    height += height_with_margin(lst_item.ElementAt(start + index));
                    index += 1;
                }
            }
        }
    }
}
