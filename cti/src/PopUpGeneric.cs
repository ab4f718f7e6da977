/*
 * A light-dismiss popup: a content grid with a border sits inside a full-size background grid, and
 * showing or hiding the popup toggles only the background's visibility. Clicks inside the content
 * are marked handled, so they do not reach the background. A click on the background hides the
 * popup. It starts hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cti
{
    class PopUpGeneric
    {

        public bool is_show;

        public Grid grid_content;
        public Grid grid_backgroud;

        private BorderGeneric border;

        public PopUpGeneric()
        {
            grid_content = new Grid();
            grid_content.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_content_MouseLeftButtonUp);
            grid_content.Background = Tools.Inst.get_color_db("popup_generic_bg_argb");
            grid_content.Margin = Tools.Inst.get_thickness_db("popup_generic_grig_margin");

            
            border = new BorderGeneric();
            grid_content.Children.Add(border.get_border());
            Grid.SetRowSpan(border.get_border(), 2);

            grid_backgroud = new Grid();
            grid_backgroud.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_backgroud_MouseLeftButtonUp);
            grid_backgroud.Background = Tools.Inst.get_color_db("popup_generic_background_argb");
            grid_backgroud.Children.Add(grid_content);

            // is_show is set true first so that hide() actually applies Hidden, since hide only
            // changes visibility when is_show is true.
            is_show = true;
            hide();
        }

        /// <summary>
        /// Marking the event handled keeps it from bubbling to grid_backgroud, whose handler would
        /// close the popup.
        /// </summary>
        private void Grid_content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Grid_backgroud_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            hide();
        }

        public void hide()
        {
            if (this.is_show)
            {
                this.grid_backgroud.Visibility = Visibility.Hidden;
            }
            this.is_show = false;
        }

        public void show()
        {
            if (!this.is_show)
            {
                this.grid_backgroud.Visibility = Visibility.Visible;
            }
            this.is_show = true;
        }
    }

}
