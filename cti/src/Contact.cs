/*
 * Builds one row of a contact list as a WPF grid: a profile image, a wrapping name and,
 * optionally, a GroupButtonImage's button grid, all above a thin separator line. Colours, margins
 * and sizes come from stored settings. The resize method rescales the fixed columns, the row
 * height and the font by the current zoom, so it must run again after the zoom changes. The row
 * highlights its background while the pointer is over it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace cti
{
    class Contact
    {
        public Grid grid_content;
        protected TextBlock text_name;
        protected Viewbox profile;
        protected System.Windows.Controls.Grid separator;
        protected GroupButtonImage gp_btn_img;
        /// <summary>
        /// The grid_content of btn is placed directly into this row's third column, so it must not
        /// already belong to another parent.
        /// </summary>
        public Contact(string name,string img_profile, GroupButtonImage btn)
        {
            gp_btn_img = btn;
            grid_content = new System.Windows.Controls.Grid();
            grid_content.Margin = cti.Tools.Inst.get_thickness_db("contact_grid_margin");

            // Row 0 holds the content; row 1 is the separator, whose height is fixed in pixels.
            System.Windows.Controls.RowDefinition row_1_to_3 = new System.Windows.Controls.RowDefinition();
            grid_content.RowDefinitions.Add(row_1_to_3);
            System.Windows.Controls.RowDefinition row_6 = new System.Windows.Controls.RowDefinition();
            grid_content.RowDefinitions.Add(row_6);
            // Last() is the separator row that was just added.
            grid_content.RowDefinitions.Last().Height = new System.Windows.GridLength(cti.Tools.Inst.get_double_db("contact_grid_separator_height"), GridUnitType.Pixel);
            grid_content.MouseLeave += Grid_MouseLeave;
            grid_content.MouseEnter += Grid_MouseEnter;

            System.Windows.Controls.ColumnDefinition col_1 = new System.Windows.Controls.ColumnDefinition();
            grid_content.ColumnDefinitions.Add(col_1);
            System.Windows.Controls.ColumnDefinition col_2 = new System.Windows.Controls.ColumnDefinition();
            grid_content.ColumnDefinitions.Add(col_2);
            // Set while col_2 is still the last column, so the middle name column gets the star
            // ratio; resize later overrides only the first and last columns, in pixels.
            grid_content.ColumnDefinitions.Last().Width = new System.Windows.GridLength(Tools.Inst.get_double_db("contact_grid_col_1_ratio"), GridUnitType.Star);
            System.Windows.Controls.ColumnDefinition col_3 = new System.Windows.Controls.ColumnDefinition();
            grid_content.ColumnDefinitions.Add(col_3);

            separator = new Grid();
            separator.Background = cti.Tools.Inst.get_color_db("contact_separator_color");
            // Spans all three columns, so the line runs the full width of the separator row.
            Grid.SetColumnSpan(separator, 3);
            Grid.SetRow(separator, 1);
            grid_content.Children.Add(separator);
            profile = cti.Tools.Inst.get_viewbox(img_profile);
            profile.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            profile.Margin = cti.Tools.Inst.get_thickness_db("contact_img_profile_margin"); ;
            System.Windows.Controls.Grid.SetColumn(profile, 0);
            grid_content.Children.Add(profile);


            gp_btn_img.grid_content.Margin = cti.Tools.Inst.get_thickness_db("contact_grid_btn_margin");
            Grid.SetColumn(gp_btn_img.grid_content, 2);
            grid_content.Children.Add(gp_btn_img.grid_content);

            text_name = new System.Windows.Controls.TextBlock();
            text_name.VerticalAlignment = VerticalAlignment.Center;
            text_name.TextWrapping = System.Windows.TextWrapping.Wrap;
            text_name.Text = name;
            System.Windows.Controls.Grid.SetColumn(text_name, 1);
            grid_content.Children.Add(text_name);
            // Applies the zoom-scaled sizes once, at construction.
            resize();
        }
        public GroupButtonImage get_gp_btn_img()
        {
            return gp_btn_img;
        }
        /// <summary>
        /// Row without buttons; gp_btn_img stays unset here, so SetBtnImgProperties cannot work
        /// until something assigns it.
        /// </summary>
        public Contact(string name, string img_profile)
        {
            grid_content = new System.Windows.Controls.Grid();
            grid_content.Margin = cti.Tools.Inst.get_thickness_db("contact_grid_margin");

            System.Windows.Controls.RowDefinition row_1_to_3 = new System.Windows.Controls.RowDefinition();
            grid_content.RowDefinitions.Add(row_1_to_3);
            System.Windows.Controls.RowDefinition row_6 = new System.Windows.Controls.RowDefinition();
            grid_content.RowDefinitions.Add(row_6);
            grid_content.RowDefinitions.Last().Height = new System.Windows.GridLength(cti.Tools.Inst.get_double_db("contact_grid_separator_height"), GridUnitType.Pixel); ;
            grid_content.MouseLeave += Grid_MouseLeave;
            grid_content.MouseEnter += Grid_MouseEnter;

            System.Windows.Controls.ColumnDefinition col_1 = new System.Windows.Controls.ColumnDefinition();
            grid_content.ColumnDefinitions.Add(col_1);
            System.Windows.Controls.ColumnDefinition col_2 = new System.Windows.Controls.ColumnDefinition();
            grid_content.ColumnDefinitions.Add(col_2);
            grid_content.ColumnDefinitions.Last().Width = new System.Windows.GridLength(cti.Tools.Inst.get_double_db("contact_grid_col_1_ratio"), GridUnitType.Star);
            System.Windows.Controls.ColumnDefinition col_3 = new System.Windows.Controls.ColumnDefinition();
            grid_content.ColumnDefinitions.Add(col_3);

            separator = new Grid();
            separator.Background = cti.Tools.Inst.get_color_db("contact_separator_color");
            Grid.SetColumnSpan(separator, 3);
            Grid.SetRow(separator, 1);
            grid_content.Children.Add(separator);
            profile = cti.Tools.Inst.get_viewbox(img_profile);
            profile.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            profile.Margin = cti.Tools.Inst.get_thickness_db("contact_img_profile_margin");
            System.Windows.Controls.Grid.SetColumn(profile, 0);
            grid_content.Children.Add(profile);

            text_name = new System.Windows.Controls.TextBlock();
            text_name.VerticalAlignment = VerticalAlignment.Center;
            text_name.TextWrapping = System.Windows.TextWrapping.Wrap;
            text_name.Text = name;
            System.Windows.Controls.Grid.SetColumn(text_name, 1);
            grid_content.Children.Add(text_name);
            resize();
        }
        /// <summary>
        /// Attaches the button group to column 2 for rows built without it. It must not follow the
        /// three-argument constructor, which has already added the same grid, because WPF does not
        /// allow one element to be a child twice.
        /// </summary>
        public void SetBtnImgProperties()
        {
            gp_btn_img.grid_content.Margin = cti.Tools.Inst.get_thickness_db("contact_grid_btn_margin");
            Grid.SetColumn(gp_btn_img.grid_content, 2);
            grid_content.Children.Add(gp_btn_img.grid_content);
        }
        /// <summary>
        /// The image column's width equals the row height, giving a square cell: with
        /// contact_grid_height 40 and zoom 1.5, both come to 60 pixels. The button column and the
        /// font scale the same way, and the name column takes the remaining space.
        /// </summary>
        public void resize()
        {
            grid_content.ColumnDefinitions.First().Width = new System.Windows.GridLength(cti.Tools.Inst.get_double_db("contact_grid_height") * cti.Tools.Inst.get_zoom(), GridUnitType.Pixel);
            grid_content.ColumnDefinitions.Last().Width = new System.Windows.GridLength(cti.Tools.Inst.get_double_db("contact_grid_col_2_width") * cti.Tools.Inst.get_zoom(), GridUnitType.Pixel);
            grid_content.Height = cti.Tools.Inst.get_double_db("contact_grid_height") * cti.Tools.Inst.get_zoom();
            text_name.FontSize = cti.Tools.Inst.get_double_db("contact_font_size") * cti.Tools.Inst.get_zoom();
        }
        /// <summary>
        /// Highlights the whole row; the sender is always the row grid, since only grid_content is
        /// subscribed.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Background = cti.Tools.Inst.get_color_db("contact_grid_hover_color");
        }
        /// <summary>
        /// A default SolidColorBrush is transparent, so the highlight disappears while the row
        /// stays hit-testable for the next enter.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Background = new SolidColorBrush();
        }
    }
}
