/*
 * Builds a WPF dial pad with a number text box, a backspace button and a grid of keys: twelve
 * digit keys, a hidden "Bis" key and a call key, all sized and coloured from values read through
 * Tools.Inst. Clicking keys or typing edits the text box, and while modeDtMF is true and a SIP
 * call is current each digit is also sent as a DTMF tone. The call key, or Return outside tone
 * mode, passes the typed number to action_call. action_call either starts a SIP call through
 * ManagePanel or asks jmcms to dial or divert, depending on for_panel. refreshDialPanel switches
 * between tone mode and call mode from MainWindow.active_call, and the constructor must build the
 * controls before resize reads viewbox_dial.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace cti
{
    class DialPanel : IPanel
    {
        /// <summary>
        /// Decides two things: whether the call key starts hidden (when true), and whether
        /// action_call uses jmcms.rcDial (true) or jmcms.rcDivert (false).
        /// </summary>
        private bool for_panel;

        /// <summary>
        /// Backing field of grid_content, the root grid that holds viewbox_dial and receives the
        /// KeyUp handler used for Return.
        /// </summary>
        public Grid _grid_content;

        public Grid grid_content
        {
            get { return _grid_content; }
            set { _grid_content = value; }
        }

        public Viewbox viewbox_dial;

        Grid grid_backspace;
        Grid grid_keybord;
        Grid grid_dial;

        public TextBox text_box_dial_number;

        /// <summary>
        /// call is also the last entry of list_key, and the call-key handlers and refreshDialPanel
        /// reach it through list_key.Last(), so nothing may be appended to list_key after it.
        /// </summary>
        public Key call;
        public Key keybis;

        /// <summary>
        /// When true, digits clicked or typed are sent as DTMF to the current SIP call, and Return
        /// does not place a call.
        /// </summary>
        public bool modeDtMF;

        public ManagePanel manage;

        public delegate mcms.WebServices.OutCall GetLastOutgoingCall();
        public GetLastOutgoingCall getLastOutgoingCall;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DialPanel));

        /// <summary>
        /// Order matters: the twelve digit keys sit at indexes 0 to 11, keybis at 12 and call at
        /// 13.
        /// </summary>
        List<Key> list_key = new List<Key>();

        /// <summary>
        /// create_interface has to run first because resize sets viewbox_dial.Width. Before layout
        /// ActualWidth is 0, so resize here takes the configured width times zoom.
        /// </summary>
        public DialPanel(bool _for_panel)
        {
            for_panel = _for_panel;
            grid_content = new Grid();
            create_interface();
            resize();
        }

        /// <summary>
        /// manage must be assigned before this runs, because the last step dereferences
        /// manage.stack_disconnect and moves it into column 4 of its grid. Bookmarks are reloaded
        /// only when the connection check passes.
        /// </summary>
        public void focus()
        {
            if (Tools.CheckForInternetConnection())
            {
                Tools.Inst.get_bookmark_db();
            }
            text_box_dial_number.Focus(); 
            manage.stack_disconnect.SetValue(Grid.ColumnProperty, 4);
        }

        private void create_interface()
        {
            // These are parallel arrays, and index i places its key at row i / 3, column i % 3.
            // For example i = 10 ("0") lands at row 3, column 1, under "8".
            string[] num = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "0", "#" };
            string[] letters = new string[] { "", "ABC", "DEF", "GHI", "JKL", "MNO", "PQRS", "TUV", "WXYZ", "", "", "" };

            int i = 0;

            // Six rows are defined. The loop fills rows 0 to 3 with digits, and row 4 takes the
            // Bis and call keys.
            grid_keybord = new Grid();

            grid_keybord.ColumnDefinitions.Add(new ColumnDefinition());
            grid_keybord.ColumnDefinitions.Add(new ColumnDefinition());
            grid_keybord.ColumnDefinitions.Add(new ColumnDefinition());

            grid_keybord.RowDefinitions.Add(new RowDefinition());
            grid_keybord.RowDefinitions.Add(new RowDefinition());
            grid_keybord.RowDefinitions.Add(new RowDefinition());
            grid_keybord.RowDefinitions.Add(new RowDefinition());
            grid_keybord.RowDefinitions.Add(new RowDefinition());
            grid_keybord.RowDefinitions.Add(new RowDefinition());

            // Row 1 of grid_dial, below the text box and the backspace button, which share row 0.
            Grid.SetRow(grid_keybord, 1);

            for (; i < num.Count(); i++)
            {
                list_key.Add(new Key(num[i], letters[i], key_MouseLeftButtonUp));
                Grid.SetColumn(list_key.Last().grid_key, i % 3);
                Grid.SetRow(list_key.Last().grid_key, i / 3);
                grid_keybord.Children.Add(list_key.Last().grid_key);
            }

            keybis = new Key("Bis", "", Grid_key_BisMouseLeftButtonUp);
            keybis.grid_key.Visibility = Visibility.Hidden;
            list_key.Add(keybis);
            Grid.SetColumn(list_key.Last().grid_key, 0);
            Grid.SetRow(list_key.Last().grid_key, 4);
            grid_keybord.Children.Add(list_key.Last().grid_key);
            // The loop leaves i at 12, and this increment makes it 13. 13 / 3 = 4 then puts the
            // call key in row 4, column 1, beside Bis in column 0.
            i++;

            //key Call
            call = new Key("", "", null);
            list_key.Add(call);
            // Removes both rows that Key created, so the call icon fills the whole key.
            list_key.Last().grid_key.RowDefinitions.RemoveRange(0, 2);
            list_key.Last().grid_key.Children.Add(Tools.Inst.get_viewbox("dial_key_call"));
            list_key.Last().cadre.Fill = Tools.Inst.get_color_db("dial_key_call_bg_color");
            list_key.Last().cadre.Stroke = Tools.Inst.get_color_db("dial_key_call_stroke_color");
            list_key.Last().cadre.StrokeThickness = Tools.Inst.get_double_db("dial_key_call_stroke_thickness");

            list_key.Last().grid_key.MouseEnter += Grid_key_Call_MouseEnter;
            list_key.Last().grid_key.MouseLeave += Grid_key_Call_MouseLeave;
            list_key.Last().grid_key.MouseDown += Grid_key_MouseDown;
            list_key.Last().grid_key.MouseLeftButtonUp += Grid_key_MouseLeftButtonUp;
            list_key.Last().grid_key.Visibility = for_panel ? Visibility.Hidden : Visibility.Visible;
            Grid.SetColumn(list_key.Last().grid_key, 1);
            Grid.SetRow(list_key.Last().grid_key, (i / 3));
            grid_keybord.Children.Add(list_key.Last().grid_key);
            // The main pad starts in tone mode with the call key hidden until refreshDialPanel sees
            // no active call. A divert pad is never refreshed, so it starts with its call key shown.
            modeDtMF = for_panel;

            grid_dial = new Grid();
            grid_dial.RowDefinitions.Add(new RowDefinition());
            grid_dial.RowDefinitions.Add(new RowDefinition());

            text_box_dial_number = new TextBox();
            text_box_dial_number.Width = Tools.Inst.get_double_db("dial_text_box_number_width");
            text_box_dial_number.BorderBrush = Tools.Inst.get_color_db("dial_text_box_number_border_color");
            text_box_dial_number.Padding = Tools.Inst.get_thickness_db("dial_text_box_padding");
            text_box_dial_number.Height = Tools.Inst.get_double_db("dial_text_box_number_height");
            text_box_dial_number.Margin = Tools.Inst.get_thickness_db("dial_text_box_number_margin");
            text_box_dial_number.VerticalContentAlignment = VerticalAlignment.Center;
            text_box_dial_number.FontSize = Tools.Inst.get_double_db("dial_text_box_number_font_size");
            text_box_dial_number.TextChanged += text_box_number_text_changed;

            grid_backspace = new Grid();
            grid_backspace.Children.Add(Tools.Inst.get_viewbox("dial_backspace"));
            grid_backspace.Width = Tools.Inst.get_double_db("dial_grid_backspace_width");
            grid_backspace.Margin = Tools.Inst.get_thickness_db("dial_grid_backspace_margin");
            grid_backspace.HorizontalAlignment = HorizontalAlignment.Right;
            grid_backspace.MouseLeftButtonUp += Grid_button_del_MouseLeftButtonUp;

            grid_dial.Children.Add(text_box_dial_number);
            grid_dial.Children.Add(grid_backspace);
            grid_dial.Children.Add(grid_keybord);

            viewbox_dial = new Viewbox();
            // The handler sits on the root grid so that Return pressed in the text box reaches it
            // as the event bubbles up.
            grid_content.KeyUp += Viewbox_dial_KeyUp;
            viewbox_dial.Child = grid_dial;
            viewbox_dial.Margin = Tools.Inst.get_thickness_db("dial_viewbox_margin");
            grid_content.Children.Add(viewbox_dial);
        }

        /// <summary>
        /// With any active call the pad goes into tone mode and hides the call key; with none it
        /// leaves tone mode and shows the call key. For example, one active call gives modeDtMF
        /// true.
        /// </summary>
        public void refreshDialPanel()
        {
            if (MainWindow.active_call.Count > 0)
            {
                this.modeDtMF = true;
                this.list_key.Last().grid_key.Visibility = Visibility.Hidden;
            }
            else
            {
                this.modeDtMF = false;
                this.list_key.Last().grid_key.Visibility = Visibility.Visible;
            }
        }

        private void Viewbox_dial_KeyUp(object sender, KeyEventArgs e) // envoi du numero avec la touche entree
        {
            // In tone mode Return is ignored and the typed text stays in the box.
            if (e.Key == System.Windows.Input.Key.Return && this.modeDtMF == false)
            {
                action_call(text_box_dial_number.Text);
                text_box_dial_number.Clear();
            }
        }

        /// <summary>
        /// Nothing happens unless num is non-empty and MainWindow.call_sip is below
        /// count_double_call from user_param. For example, with a limit of 2, call_sip 1 proceeds
        /// and call_sip 2 stops. When CTI and telephone activation are both on, a SIP call starts
        /// only if sip_call_collection holds at most one call, and the method returns without
        /// reaching jmcms either way.
        /// </summary>
        public void action_call(string num)
        {
            double count_double_call = Tools.Inst.get_double_db(Tools.table.user_param, "count_double_call");
            if (num != null & num != "" & MainWindow.call_sip < count_double_call)
            {
                bool telActivation = Tools.Inst.get_telephone_activation();
                if (MainWindow.activCTI && telActivation)
                {
                    if (ManagePanel.amsip.sip_call_collection.Count <= 1)
                    {
                        if (num == null)
                        {
                            return;
                        }
                        ManagePanel.call_panel.active_call.start_call(num);
                    }
                    return;
                }

                if (MainWindow.call_sip < count_double_call)
                {
                    Console.WriteLine("Call Line");
                    // The jmcms request is made only while jmcms reports a connection; otherwise
                    // the number is dropped and the text box is left as is.
                    if (Tools.Inst.jmcms.IsConnected())
                    {
                        if (for_panel)
                        {
                             log.Debug("( DialPanel::action_call) Mylineid [" + Tools.Inst.my_line_info.full_line_id_select + "] dest phonenumber [" + num + "]");
                            Tools.Inst.jmcms.rcDial(Tools.Inst.my_line_info.line_id_select, num);
                        }
                        else
                        {
                            log.Debug("( DialPanel::action_call) Not for panel mylineid [" + Tools.Inst.my_line_info.full_line_id_select + "] dest phonenumber [" + num + "]");
                            Tools.Inst.jmcms.rcDivert(Tools.Inst.my_line_info.line_id_select, num);
                        }
                        text_box_dial_number.Text = "";
                    }
                }
            }
        }
        private void Grid_key_BisMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        //call to num
        private void Grid_key_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button restores the hover stroke, one unit thicker than the base, then
            // dials. The box is cleared even when action_call did nothing.
            list_key.Last().cadre.Stroke = Tools.Inst.get_color_db("dial_key_call_stroke_hover_color");
            list_key.Last().cadre.StrokeThickness = Tools.Inst.get_double_db("dial_key_call_stroke_thickness") + 1;
            action_call(text_box_dial_number.Text);
            text_box_dial_number.Clear();
        }

        /// <summary>
        /// Stroke thickness on the call key tracks its state: base when the mouse is outside, base
        /// + 1 on hover or release, base + 2 while pressed.
        /// </summary>
        private void Grid_key_MouseDown(object sender, MouseButtonEventArgs e)
        {
            list_key.Last().cadre.Stroke = Tools.Inst.get_color_db("dial_key_call_stroke_hover_color");
            list_key.Last().cadre.StrokeThickness = Tools.Inst.get_double_db("dial_key_call_stroke_thickness") + 2;
        }

        private void Grid_key_Call_MouseLeave(object sender, MouseEventArgs e)
        {
            list_key.Last().cadre.Stroke = Tools.Inst.get_color_db("dial_key_call_stroke_color");
            list_key.Last().cadre.StrokeThickness = Tools.Inst.get_double_db("dial_key_call_stroke_thickness");
        }

        private void Grid_key_Call_MouseEnter(object sender, MouseEventArgs e)
        {
            list_key.Last().cadre.Stroke = Tools.Inst.get_color_db("dial_key_call_stroke_hover_color");
            list_key.Last().cadre.StrokeThickness = Tools.Inst.get_double_db("dial_key_call_stroke_thickness") + 1;
        }

        /// <summary>
        /// Only focuses the text box; unlike focus, it neither reloads bookmarks nor moves
        /// manage.stack_disconnect.
        /// </summary>
        public void show()
        {
            text_box_dial_number.Focus();
        }

        public void hide()
        {
        }

        //supprime dernier numero
        private void Grid_button_del_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken before editing so the caret stays visible in the box. e.Handled stops
            // the click from bubbling further.
            int pos = text_box_dial_number.SelectionStart;
            int len = text_box_dial_number.SelectionLength;

            text_box_dial_number.Focus();
            // A selection is removed as a whole, starting at its first character.
            if (len > 0)
            {
                text_box_dial_number.Text = text_box_dial_number.Text.Remove(pos, len);
                text_box_dial_number.SelectionStart = pos;
            }
            else if (pos > 0)
            {
                text_box_dial_number.Text = text_box_dial_number.Text.Remove(pos - 1, 1);
                text_box_dial_number.SelectionStart = pos - 1;
            }

            e.Handled = true;
        }

        /// <summary>
        /// A key made only of a background rectangle, with the same fill colours as Key for hover,
        /// press and leave.
        /// </summary>
        class KeyBis
        {
            public Grid grid_key;
            public Rectangle cadre;
            Label letters;

            public KeyBis(string letter, MouseButtonEventHandler key_MouseLeftButtonUp)
            {
                grid_key = new Grid();
                grid_key.Margin = Tools.Inst.get_thickness_db("dial_key_margin");
                grid_key.Height = Tools.Inst.get_double_db("dial_key_width_height");
                grid_key.Width = Tools.Inst.get_double_db("dial_key_width_height");
                grid_key.VerticalAlignment = VerticalAlignment.Center;

                if (key_MouseLeftButtonUp != null)
                {
                    grid_key.MouseEnter += Grid_key_MouseEnter;
                    grid_key.MouseLeave += Grid_key_MouseLeave;
                    grid_key.MouseLeftButtonUp += key_MouseLeftButtonUp;
                    grid_key.MouseLeftButtonDown += Grid_key_MouseLeftButtonDown;
                }

                cadre = new Rectangle();
                cadre.Fill = Tools.Inst.get_color_db("dial_key_color");
                cadre.RadiusX = Tools.Inst.get_double_db("dial_key_radius");
                cadre.RadiusY = Tools.Inst.get_double_db("dial_key_radius");
                Grid.SetRow(cadre, 0);
                Grid.SetRowSpan(cadre, 2);
                grid_key.Children.Add(cadre);
                grid_key.Children.Add(letters);
            }

            private void Grid_key_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                cadre.Fill = Tools.Inst.get_color_db("dial_key_push_color");
            }

            private void Grid_key_MouseLeave(object sender, MouseEventArgs e)
            {
                cadre.Fill = Tools.Inst.get_color_db("dial_key_color");
            }

            private void Grid_key_MouseEnter(object sender, MouseEventArgs e)
            {
                cadre.Fill = Tools.Inst.get_color_db("dial_key_hover_color");
            }
        }

        /// <summary>
        /// One pad key: a grid with a rounded rectangle spanning two rows, the number label in row
        /// 0 and the letters label in row 1. A key labelled "Bis" gets one row and no letters
        /// label. Hover and press handlers are attached only when a click handler is given, and Tag
        /// carries num for key_MouseLeftButtonUp.
        /// </summary>
        public class Key
        {
            public Grid grid_key;
            public Rectangle cadre;
            Label number;
            Label letters;

            public Key(string num, string ltr, MouseButtonEventHandler key_MouseLeftButtonUp)
            {
                grid_key = new Grid();

                // Any exception in this block is ignored, so later steps such as setting Tag may
                // be skipped while the labels and rectangle below are still built.
                try
                {
                    grid_key.Margin = Tools.Inst.get_thickness_db("dial_key_margin");
                    grid_key.Height = Tools.Inst.get_double_db("dial_key_width_height");
                    grid_key.Width = Tools.Inst.get_double_db("dial_key_width_height");

                    grid_key.RowDefinitions.Add(new RowDefinition());

                    if (num != "Bis")
                        grid_key.RowDefinitions.Add(new RowDefinition());

                    // Star heights split the key in proportion to the two configured values. For
                    // example, 2 and 1 give the number two thirds of the height and the letters
                    // one third.
                    grid_key.RowDefinitions.ElementAt(0).Height = new GridLength(Tools.Inst.get_double_db("dial_grid_key_row_0_height_ratio"), GridUnitType.Star);

                    if (num != "Bis")
                        grid_key.RowDefinitions.ElementAt(1).Height = new GridLength(Tools.Inst.get_double_db("dial_grid_key_row_1_height_ratio"), GridUnitType.Star);

                    if (key_MouseLeftButtonUp != null)
                    {
                        grid_key.MouseEnter += Grid_key_MouseEnter;
                        grid_key.MouseLeave += Grid_key_MouseLeave;
                        grid_key.MouseLeftButtonUp += key_MouseLeftButtonUp;
                        grid_key.MouseLeftButtonDown += Grid_key_MouseLeftButtonDown;
                    }

                    grid_key.Tag = num;
                }
                catch (Exception)
                {
                }


                number = new Label();
                number.Content = num;
                number.Foreground = Tools.Inst.get_color_db("dial_key_font_color");
                number.HorizontalAlignment = HorizontalAlignment.Center;
                number.VerticalAlignment = VerticalAlignment.Center;
                number.FontSize = Tools.Inst.get_double_db("dial_key_number_font_size");
                number.Padding = new Thickness(0);
                Grid.SetRow(number, 0);

                if (num != "Bis")
                {
                    letters = new Label();
                    letters.Content = ltr;
                    letters.Foreground = Tools.Inst.get_color_db("dial_key_font_color");
                    letters.HorizontalAlignment = HorizontalAlignment.Center;
                    letters.VerticalAlignment = VerticalAlignment.Top;
                    letters.FontSize = Tools.Inst.get_double_db("dial_key_letters_font_size");
                    letters.Padding = new Thickness(0);
                    Grid.SetRow(letters, 1);
                }

                // Added first, so it is Children[0]; key_MouseLeftButtonUp depends on that order
                // to recolour it.
                cadre = new Rectangle();
                cadre.Fill = Tools.Inst.get_color_db("dial_key_color");
                cadre.RadiusX = Tools.Inst.get_double_db("dial_key_radius");
                cadre.RadiusY = Tools.Inst.get_double_db("dial_key_radius");
                Grid.SetRow(cadre, 0);
                Grid.SetRowSpan(cadre, 2);
                grid_key.Children.Add(cadre);

                grid_key.Children.Add(number);

                if (num != "Bis")
                    grid_key.Children.Add(letters);
            }

            private void Grid_key_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                cadre.Fill = Tools.Inst.get_color_db("dial_key_push_color");
            }

            private void Grid_key_MouseLeave(object sender, MouseEventArgs e)
            {
                cadre.Fill = Tools.Inst.get_color_db("dial_key_color");
            }

            private void Grid_key_MouseEnter(object sender, MouseEventArgs e)
            {
                cadre.Fill = Tools.Inst.get_color_db("dial_key_hover_color");
            }
        }

        //clavier numerique
        private void key_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The first child of the clicked grid is its rectangle, which goes from the press
            // colour back to the hover colour. In tone mode with a current SIP call, the first
            // character of Tag is sent as DTMF. This includes "*" and "#", which typing does not
            // send.
            int pos = text_box_dial_number.SelectionStart;
            System.Collections.IEnumerator ec = ((Grid)sender).Children.GetEnumerator();
            ec.MoveNext();
            ((Rectangle)ec.Current).Fill = Tools.Inst.get_color_db("dial_key_hover_color");

            bool telActivation = Tools.Inst.get_telephone_activation();

            if (MainWindow.activCTI && telActivation && ManagePanel.amsip.CurrentSipCall != null && this.modeDtMF == true)
            {
                ManagePanel.amsip.AmsipSessionSendDTMF(ManagePanel.amsip.CurrentSipCall, ((Grid)sender).Tag.ToString()[0]);
            }


            // The clicked key replaces any selection and the caret moves past it. For example,
            // "1234" with caret 2 and key "5" gives "12534" with caret 3.
            text_box_dial_number.Text = text_box_dial_number.Text.Remove(pos, text_box_dial_number.SelectionLength);
            text_box_dial_number.Text = text_box_dial_number.Text.Insert(pos, ((Grid)sender).Tag.ToString());
            text_box_dial_number.SelectionStart = pos + 1;

            e.Handled = true;
        }

        //zone de saisie du numero
        private void text_box_number_text_changed(object sender, TextChangedEventArgs e)
        {
            // Characters matching the configured style regex are stripped out. If anything was
            // removed, the cleaned text is written back, which fires this handler again, and the
            // caret moves one place left, clamped at 0.
            int pos = ((TextBox)sender).SelectionStart;
            string tmp = ((TextBox)sender).Text;

            string renew_str = System.Text.RegularExpressions.Regex.Replace(tmp, Tools.Inst.get_string_db(Tools.table.style, "dial_text_box_number_regex"), "");

            if (renew_str != tmp)
            {
                ((TextBox)sender).Text = renew_str;
                ((TextBox)sender).SelectionStart = pos - 1 < 0 ? 0 : pos - 1;
            }

            // Only a pure insertion (nothing removed) is considered. The inserted character is
            // read from tmp, the text before cleaning, at the change offset. For example, typing
            // "7" after "12" reads tmp[2] = '7' and sends it in tone mode.
            if (e.Changes.First().RemovedLength == 0)
            {
                bool telActivation = Tools.Inst.get_telephone_activation();
                char charLastDigit = tmp[e.Changes.First().Offset];
                if (MainWindow.activCTI && telActivation && ManagePanel.amsip.CurrentSipCall != null && this.modeDtMF == true && IsDigit(charLastDigit))
                {
                    ManagePanel.amsip.AmsipSessionSendDTMF(ManagePanel.amsip.CurrentSipCall, charLastDigit);
                }
            }
        }

        /// <summary>
        /// Char.IsDigit also accepts non-ASCII Unicode decimal digits, not just 0 to 9.
        /// </summary>
        public bool IsDigit(char value)
        {
            return Char.IsDigit(value);
        }


        /// <summary>
        /// The width is the configured width times zoom, capped at the grid's actual width once
        /// layout has given one. For example, 300 × 1.5 = 450 against an actual width of 400 gives
        /// 400. With ActualWidth 0 the configured value is used uncapped.
        /// </summary>
        public void resize()
        {
            if (grid_content.ActualWidth != 0 && Tools.Inst.get_double_db("dial_viewbox_width") * Tools.Inst.get_zoom() > grid_content.ActualWidth)
            {
                viewbox_dial.Width = grid_content.ActualWidth;
            }
            else
            {
                viewbox_dial.Width = Tools.Inst.get_double_db("dial_viewbox_width") * Tools.Inst.get_zoom();
            }
        }
    }
}
