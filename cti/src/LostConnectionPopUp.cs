/*
 * Builds a modal popup telling the user that the internet connection is lost and reconnection is
 * under way. The constructor calls initControls to create the controls, then setControls to style
 * them and place them in a two-row form inside the inherited grid_content. resize scales the popup
 * and its fonts by the zoom factor from Tools. show resets the error text and makes the inherited
 * backdrop visible when the popup is not already showing. buttonCancel_Click unchecks the checkbox
 * and calls hide.
 */
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace cti
{
    public class LostConnectionPopUp : PopUpGenericModal
    {

        private static readonly ILog log = LogManager.GetLogger(typeof(AddContactPopup));

        public Grid grid_form;
        public Grid grid_user_info;

        public Grid grid_line_0;
        public Grid grid_line_1;

        Rectangle rectangle_title;

        TextBlock textblock_title;
        TextBlock textblock_message;

        CheckBox checkbox_share_contact;
        TextBlock textblock_error;

        /// <summary>
        /// Must run before setControls, which uses every control created here.
        /// </summary>
        public void initControls()
        {
            grid_form = new Grid();
            grid_user_info = new Grid();
            grid_line_0 = new Grid();
            grid_line_1 = new Grid();

            textblock_message = new TextBlock();

            rectangle_title = new Rectangle();

            textblock_title = new TextBlock();
            textblock_message = new TextBlock();

            checkbox_share_contact = new CheckBox();

            textblock_error = new TextBlock();
        }

        /// <summary>
        /// Row 0 is a 30 px title strip and row 1 takes the rest for the message.
        /// </summary>
        public void setControls()
        {
            grid_form.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#f6f6f6");
            grid_form.RowDefinitions.Add(new RowDefinition());
            // Last() is the row just added, so each height applies to the new row: 30 px first,
            // then the remaining space.
            grid_form.RowDefinitions.Last().Height = new GridLength(30, GridUnitType.Pixel);
            grid_form.RowDefinitions.Add(new RowDefinition());
            grid_form.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);

            // A shadow depth of 0 spreads the shadow evenly around the form, so Direction has no
            // visible effect.
            grid_form.Effect = new DropShadowEffect() { Color = new System.Windows.Media.Color() { A = 222, R = 222, G = 222, B = 222 }, Direction = 320, ShadowDepth = 0, Opacity = 1 };

            rectangle_title.Fill = Brushes.White;
            Grid.SetRow(rectangle_title, 0);
            grid_form.Children.Add(rectangle_title);

            textblock_title.Text = "Problème de Réseau";
            textblock_title.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#78b957");
            textblock_title.VerticalAlignment = VerticalAlignment.Center;
            // The 30 px left margin indents the title within the white strip drawn by
            // rectangle_title in the same row.
            textblock_title.Margin = new Thickness(30, 0, 0, 0);

            Grid.SetRow(textblock_title, 0);
            grid_form.Children.Add(textblock_title);

            grid_user_info.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#f6f6f6");
            grid_user_info.Margin = new Thickness(20, 0, 10, 0);
            // grid_user_info fills row 1, under the title strip.
            Grid.SetRow(grid_user_info, 1);
            grid_form.Children.Add(grid_user_info);


            // With a single column, the SetColumn(…, 0) call below only restates the default.
            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());

            textblock_message.Text = "Vous avez perdu votre connexion internet, reconnexion en cours ...";
            textblock_message.Margin = new Thickness(10, 0, 0, 10);
            textblock_message.VerticalAlignment = VerticalAlignment.Center;
            // The message size is read once here and is not scaled by zoom, unlike the title and
            // error sizes set in resize.
            textblock_message.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            grid_line_0.Children.Add(textblock_message);
            Grid.SetColumn(textblock_message, 0);

            // grid_user_info defines no rows, so WPF puts both line grids in its single cell, each
            // centered vertically.
            Grid.SetRow(grid_line_0, 0);
            grid_user_info.Children.Add(grid_line_0);

            grid_line_0.VerticalAlignment = VerticalAlignment.Center;
            grid_line_1.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetRow(grid_line_1, 1);
            grid_user_info.Children.Add(grid_line_1);

            // grid_content and grid_backgroud belong to the base class. The form becomes the
            // popup's content here.
            grid_content.Children.Add(grid_form);

            grid_content.Background = Brushes.White;
            // The spans let the backdrop cover a parent grid of up to 4 columns by 3 rows.
            Grid.SetColumnSpan(grid_backgroud, 4);
            Grid.SetRowSpan(grid_backgroud, 3);

            // resize runs last because it sets font sizes on controls that initControls must
            // already have created.
            resize();
        }

        public LostConnectionPopUp()
        {
            // The order matters: setControls and resize would fail on null controls if
            // initControls had not run first.
            initControls();
            setControls();
        }

        /// <summary>
        /// The size is fixed at 600 by 150 and scaled only by the zoom factor.
        /// </summary>
        public void resize()
        {
            // Example: a zoom of 1.5 gives a 225 by 900 popup.
            grid_content.Height = 150 * Tools.Inst.get_zoom();
            grid_content.Width = 600 * Tools.Inst.get_zoom();
            // Each resize makes the error block visible again, whatever setErrorMessage last set.
            textblock_error.Visibility = Visibility.Visible;
            textblock_error.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size") * Tools.Inst.get_zoom();
            textblock_title.FontSize = Tools.Inst.get_double_db("add_contact_popup_font_size") * Tools.Inst.get_zoom();
        }

        private void buttonCancel_Click(Object sender, RoutedEventArgs e)
        {
            // Cancel also unchecks the checkbox before hiding the popup.
            checkbox_share_contact.IsChecked = false;
            hide();
        }

        private void setErrorMessage(string p_msg, bool p_visible)
        {
            textblock_error.Text = p_msg;
            // Hidden keeps the block's layout space, where Collapsed would free it.
            textblock_error.Visibility = (p_visible) ? Visibility.Visible : Visibility.Hidden;
        }

        public void clear()
        {
        }

        /// <summary>
        /// The argument is not read. The error text is cleared every time the popup is shown, and
        /// the visibility only changes on a hidden-to-shown transition.
        /// </summary>
        public void show(mcms.WebServices.BUTTON _button)
        {
            // An empty, hidden error is set on every call, even when the popup is already shown.
            setErrorMessage("", false);

            // Repeated calls while the popup is shown leave the backdrop untouched. is_show stays
            // true until something else resets it.
            if (!is_show)
            {
                grid_backgroud.Visibility = Visibility.Visible;
            }

            is_show = true;
        }
    }
}
