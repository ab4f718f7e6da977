/*
 * A modal version of the generic popup: the same content grid and border inside a background grid,
 * but with no click handler on the background. It closes only when hide() is called. It starts
 * hidden, and show and hide toggle the background's visibility through is_show.
 */
using log4net;
using mcms.WebServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cti
{
    public class PopUpGenericModal
    {

        public bool is_show;

        public Grid grid_content;
        public Grid grid_backgroud;

        private BorderGeneric border;

        public PopUpGenericModal()
        {
            grid_content = new Grid();
            grid_content.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_content_MouseLeftButtonUp);
            grid_content.Background = Tools.Inst.get_color_db("popup_generic_bg_argb");
            grid_content.Margin = Tools.Inst.get_thickness_db("popup_generic_grig_margin");


            border = new BorderGeneric();
            grid_content.Children.Add(border.get_border());
            Grid.SetRowSpan(border.get_border(), 2);

            grid_backgroud = new Grid();
            grid_backgroud.Background = Tools.Inst.get_color_db("popup_generic_background_argb");
            grid_backgroud.Children.Add(grid_content);

            // Set true before hide() so the first hide really collapses the background to Hidden.
            is_show = true;
            hide();
        }

        private void Grid_content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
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
