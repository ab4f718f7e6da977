/*
 * Runs a modal popup where the user picks an audio output and an audio input device from lists
 * that ManagePanel.amsip supplies. The constructor calls initControls to create every control,
 * then setControls to lay them out and attach handlers, and setControls ends by calling resize to
 * scale the popup by the zoom factor. Each show refreshes both device lists and restores the
 * selections from the "sound_out" and "sound_in" registry values, or from the device amsip reports
 * when a value reads -1. Saving writes both indexes to the registry, passes them to
 * amsip.saveAudioInOut and hides the popup, and any exception text appears in the red error line
 * instead.
 */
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
    /// grid_content, grid_backgroud, is_show and hide are used here but not declared here, so they
    /// come from PopUpGenericModal.
    /// </summary>
    class AudioPopup : PopUpGenericModal
    {
        /// <summary>
        /// Outer layout with two rows: a title band in row 0 and grid_user_info in row 1.
        /// </summary>
        public Grid grid_form;
        /// <summary>
        /// Holds both device lines in rows 0 and 1, plus the error text and the button bar.
        /// </summary>
        public Grid grid_user_info;
        private StackPanel stackPanelForm;
        public Grid grid_line_1;
        public Grid grid_line_2;


        private Rectangle rectangleTitle;
        private TextBlock textBlockTitle;
        private TextBlock textBlockAudioOut;
        private ComboBox comboBoxAudioOut;
        private TextBlock textBlockAudioIn;
        private ComboBox comboBoxAudioIn;

        private TextBlock textBlockError;
        private StackPanel stackPanelButton;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// Only creates the objects. Every field stays null until this runs, so it must come before
        /// setControls, resize and show.
        /// </summary>
        public void initControls()
        {
            grid_form = new Grid();
            grid_user_info = new Grid();
            stackPanelForm = new StackPanel();
            grid_line_1 = new Grid();
            grid_line_2 = new Grid();
            rectangleTitle = new Rectangle();
            textBlockTitle = new TextBlock();
            textBlockAudioOut = new TextBlock();
            comboBoxAudioOut = new ComboBox();
            textBlockAudioIn = new TextBlock();
            comboBoxAudioIn = new ComboBox();
            textBlockError = new TextBlock();
            stackPanelButton = new StackPanel();
            buttonOK = new Button();
            buttonCancel = new Button();
        }

        public void setControls()
        {
            grid_form.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#f6f6f6");

            // grid_form
            // grid_form.RowDefinitions
            grid_form.RowDefinitions.Add(new RowDefinition());
            // Star heights share the space by ratio: 0.2 against 1 gives the title row 0.2/1.2,
            // about one sixth of the form's height.
            grid_form.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Star);

            grid_form.RowDefinitions.Add(new RowDefinition());
            grid_form.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);

            //rectangleTitle
            rectangleTitle.Fill = Brushes.White;
            // The white band has a fixed height of 60, whatever height the star row ends up with.
            rectangleTitle.Height = 60;
            Grid.SetRow(rectangleTitle, 0);
            grid_form.Children.Add(rectangleTitle);

            //textBlockTitle


            textBlockTitle.Text = "Paramètres Audios";
            textBlockTitle.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#78b957");
            textBlockTitle.VerticalAlignment = VerticalAlignment.Center;

            textBlockTitle.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(textBlockTitle, 0);
            grid_form.Children.Add(textBlockTitle);

            // grid_user_info.RowDefinitions
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            // With GridUnitType.Auto the row sizes to its content, so the 0.13 value has no effect
            // on layout.
            grid_user_info.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

            grid_user_info.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#f6f6f6");
            grid_user_info.Margin = new Thickness(20, 0, 10, 0);
            Grid.SetRow(grid_user_info, 1);

            grid_form.Children.Add(grid_user_info);

            // stackPanelForm
            stackPanelForm.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#f6f6f6");
            stackPanelForm.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(stackPanelForm, 0);


            // grid_line_1 
            grid_line_1.RowDefinitions.Add(new RowDefinition());
            grid_line_1.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_line_1.RowDefinitions.Add(new RowDefinition());
            grid_line_1.RowDefinitions.Last().Height = new GridLength(13, GridUnitType.Star);


            textBlockAudioOut.Text = "Choix du périphérique de sortie";
            textBlockAudioOut.Margin = new Thickness(10, 10, 0, 0);
            // The size comes from a database setting, and the output label, both combo boxes and
            // the error text all use the same key.
            textBlockAudioOut.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            grid_line_1.Children.Add(textBlockAudioOut);
            Grid.SetRow(textBlockAudioOut, 0);


            // This fills the list at construction, and SelectedIndex 0 picks its first entry.
            // show() rebinds fresh lists and reselects each time the popup opens.
            comboBoxAudioOut.ItemsSource = ManagePanel.amsip.getListSoundOut();
            comboBoxAudioOut.SelectedIndex = 0;
            comboBoxAudioOut.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            comboBoxAudioOut.Margin = new Thickness(10, 10, 0, 5);
            grid_line_1.Children.Add(comboBoxAudioOut);
            Grid.SetRow(comboBoxAudioOut, 1);

            Grid.SetRow(grid_line_1, 0);
            grid_user_info.Children.Add(grid_line_1);

            grid_line_2.RowDefinitions.Add(new RowDefinition());
            grid_line_2.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_line_2.RowDefinitions.Add(new RowDefinition());
            grid_line_2.RowDefinitions.Last().Height = new GridLength(13, GridUnitType.Star);

            textBlockAudioIn.Text = "Choix du périphérique d'entrée";
            textBlockAudioIn.Margin = new Thickness(10, 10, 0, 0);
            textBlockAudioIn.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            grid_line_2.Children.Add(textBlockAudioIn);
            Grid.SetRow(textBlockAudioIn, 0);

            comboBoxAudioIn.ItemsSource = ManagePanel.amsip.getListSoundIn();
            comboBoxAudioIn.SelectedIndex = 0;
            comboBoxAudioIn.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            comboBoxAudioIn.Margin = new Thickness(10, 10, 0, 5);
            grid_line_2.Children.Add(comboBoxAudioIn);
            Grid.SetRow(comboBoxAudioIn, 1);

            Grid.SetRow(grid_line_2, 1);
            grid_user_info.Children.Add(grid_line_2);

            // Error Message
            textBlockError.Foreground = Brushes.Red;

            // This overload names the style table explicitly. resize() later overwrites this size
            // with the same key's value multiplied by the zoom.
            textBlockError.FontSize =
                Tools.Inst.get_double_db(Tools.table.style, "add_contact_popup_textbox_font_size");
            textBlockError.Margin = new Thickness(10, 5, 10, 10);
            textBlockError.HorizontalAlignment = HorizontalAlignment.Center;
            // Hidden still reserves layout space, unlike Collapsed. resize() makes the block
            // Visible, and show() hides it again through setErrorMessage.
            textBlockError.Visibility = Visibility.Hidden;
            textBlockError.TextWrapping = TextWrapping.Wrap;
            // WPF clamps a row index to the last defined row, so row 7 here and row 8 for the
            // button bar both resolve to row 4, the fifth Auto row.
            Grid.SetRow(textBlockError, 7);
            grid_user_info.Children.Add(textBlockError);

            // stackPanelButton
            stackPanelButton.HorizontalAlignment = HorizontalAlignment.Right;
            stackPanelButton.Orientation = Orientation.Horizontal;
            stackPanelButton.Background = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");

            stackPanelButton.Margin = new Thickness(10, 30, 10, 10);

            // This brush replaces the one assigned a few lines above, because the later assignment
            // wins.
            stackPanelButton.Background = Tools.Inst.brushFromHexa("#f6f6f6");

            // buttonCancel
            buttonCancel.Content = "Annuler";
            buttonCancel.Width = 103;
            buttonCancel.Click += this.buttonCancel_Click;
            // Values set locally on the button, such as Background and Foreground, take precedence
            // over the RoundedButton style's setters, whatever order they are assigned in.
            buttonCancel.Style = (Style)App.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.get_double_db("add_contact_popup_button_height");
            // This replaces the width of 103 set above, so the database value is the one kept. The
            // same happens for buttonOK.
            buttonCancel.Width = Tools.Inst.get_double_db("add_contact_popup_button_width");

            buttonCancel.Foreground = System.Windows.Media.Brushes.White;
            buttonCancel.FontSize = Tools.Inst.get_double_db("add_contact_popup_button_font_size");
            buttonCancel.Background = System.Windows.Media.Brushes.Red;

            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            // The hover pair swaps the background to a translucent red and back. The leave handler
            // must restore exactly the colour set here.
            buttonCancel.MouseEnter += ButtonCancel_MouseEnter;
            buttonCancel.MouseLeave += ButtonCancel_MouseLeave;
            stackPanelButton.Children.Add(buttonCancel);

            // ButtonOK
            buttonOK.Content = "Enregistrer";
            buttonOK.Width = 103;

            buttonOK.Foreground = System.Windows.Media.Brushes.White;
            buttonOK.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#78b957");
            buttonOK.Height = Tools.Inst.get_double_db("add_contact_popup_button_height");
            buttonOK.Width = Tools.Inst.get_double_db("add_contact_popup_button_width");
            buttonOK.Style = (Style)App.Current.Resources["RoundedButton"];
            buttonOK.FontSize = Tools.Inst.get_double_db("add_contact_popup_button_font_size");
            buttonOK.Click += this.buttonOK_Click;

            buttonOK.MouseEnter += ButtonOK_MouseEnter;
            buttonOK.MouseLeave += ButtonOK_MouseLeave;
            stackPanelButton.Children.Add(buttonOK);

            grid_user_info.Children.Add(stackPanelButton);
            Grid.SetRow(stackPanelButton, 8);

            grid_content.Children.Add(grid_form);

            grid_content.Background = System.Windows.Media.Brushes.White;

            // Makes the backdrop cover four columns and three rows of the grid that contains it.
            Grid.SetColumnSpan(grid_backgroud, 4);
            Grid.SetRowSpan(grid_backgroud, 3);

            // Applies the current zoom once at construction. resize is public, so it can be called
            // again later.
            resize();

        }

        private void ButtonCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            buttonCancel.Background = System.Windows.Media.Brushes.Red;
        }

        private void ButtonCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // In an #AARRGGBB string the first byte is alpha: A6 is 166/255, so the red is drawn
            // about 65% opaque.
            buttonCancel.Background = Tools.Inst.brushFromHexa("#A6FF0000");
        }

        private void ButtonOK_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            buttonOK.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#78b957");
        }

        private void ButtonOK_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

            // BF is 191/255, so the hover green is about 75% opaque. The leave handler restores
            // the opaque #78b957.
            buttonOK.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#BF78b957");
        }

        public AudioPopup()
        {
            this.initControls();
            this.setControls();

        }

        public void resize()
        {
            // The height is fixed at 400 units scaled by zoom, for example 400 × 1.25 = 500 at a
            // zoom of 1.25.
            grid_content.Height = 400 * Tools.Inst.get_zoom();
            grid_content.Width = Tools.Inst.get_double_db("popup_generic_grid_content_width") * Tools.Inst.get_zoom();

            // The block becomes visible even with empty text. show() resets it to hidden through
            // setErrorMessage before the popup is displayed.
            textBlockError.Visibility = Visibility.Visible;
            textBlockError.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size") * Tools.Inst.get_zoom();
            textBlockTitle.FontSize = Tools.Inst.get_double_db("add_contact_popup_font_size") * Tools.Inst.get_zoom();
        }

        /// <summary>
        /// Only the output combo is reset. On the next show both selections are reloaded from the
        /// registry, so nothing chosen here persists.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            hide();
            comboBoxAudioOut.SelectedIndex = 0;
        }

        /// <summary>
        /// The text and the visibility are set together, so callers clear a message with ("",
        /// false).
        /// </summary>
        private void setErrorMessage(String p_msg, bool p_visible)
        {
            textBlockError.Text = p_msg;
            textBlockError.Visibility = p_visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// The order matters: registry writes happen before saveAudioInOut. If that call throws,
        /// the registry already holds the new indexes and the popup stays open with the message.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
               setErrorMessage("", false);
               // If nothing is selected, SelectedIndex is -1 and is stored as -1.0. show() treats
               // that as "no saved choice" and falls back to the device amsip reports.
               Tools.Inst.set_registry("sound_out", (double)comboBoxAudioOut.SelectedIndex);
               Tools.Inst.set_registry("sound_in", (double)comboBoxAudioIn.SelectedIndex);

               // The arguments go in the order input, then output, the reverse of the registry
               // writes above.
               ManagePanel.amsip.saveAudioInOut(comboBoxAudioIn.SelectedIndex, comboBoxAudioOut.SelectedIndex);
               hide();
            }
            catch (mcms.WindowsApiException ex)
            {
                log.Error("(AddContactPopup::buttonOK_Click) JMCMS exception occurend when adding contact : "+ex.Message);
                this.setErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : "+ex.Message, true);
                // Returning without hide() keeps the popup open so the user can read the error.
                return;
            }
            catch(Exception exc)
            {
                this.setErrorMessage("Echec lors de l'ajout du contact : " + exc.Message, true);
                log.Error("(AddContactPopup::buttonOK_Click) failed to add contact : " + exc.Message);
            }
        }

        /// <summary>
        /// Only the output selection is reset. The input combo keeps its current index.
        /// </summary>
        public void clear()
        {
            comboBoxAudioOut.SelectedIndex = 0;
        }

        public void show()
        {
            setErrorMessage("", false);
            // The device lists are fetched on every show, so devices added or removed since the
            // last show appear here.
            List<String> listSoundIn = ManagePanel.amsip.getListSoundIn();
            List<String> listSoundOut = ManagePanel.amsip.getListSoundOut();
            // The fresh lists are bound first, so the indexes set below select in them.
            comboBoxAudioIn.ItemsSource = listSoundIn;
            comboBoxAudioOut.ItemsSource = listSoundOut;

            // The value -1 means no saved choice. Any other value is cast straight to a list
            // index, for example 2.0 selects the third device.
            double sound_out = Tools.Inst.get_double_registry("sound_out");

            if (sound_out != -1)
            {
                comboBoxAudioOut.SelectedIndex = (int)sound_out;
            }
            else
            {
                // FindIndex returns -1 when the device amsip reports is not in the list, and
                // SelectedIndex -1 leaves the combo with no selection.
                comboBoxAudioOut.SelectedIndex = listSoundOut.FindIndex(p => p == ManagePanel.amsip.getSoundOut(-1));
            }

            double sound_in = Tools.Inst.get_double_registry("sound_in");
            if (sound_in != -1)
            {
                comboBoxAudioIn.SelectedIndex = (int)sound_in;
            }
            else
            {
                comboBoxAudioIn.SelectedIndex = listSoundIn.FindIndex(p => p == ManagePanel.amsip.getSoundIn(-1));
            }

            // The backdrop is shown only on the hidden-to-shown transition, so repeated calls to
            // show() only refresh the lists and selections.
            if (is_show == false) { grid_backgroud.Visibility = Visibility.Visible; }
            is_show = true;
        }

        /// <summary>
        /// The logger is created with typeof(AddContactPopup), so this popup's log entries appear
        /// under that logger's name.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(AddContactPopup));

    }
}
