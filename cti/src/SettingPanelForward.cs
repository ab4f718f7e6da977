/*
 * Builds a WPF settings panel for three call-forwarding cases: every incoming call, busy, and no
 * answer. It reads and writes their rules through the web service at
 * Tools.Inst.jmcms.web_services. SetForwardView creates the whole control tree under grid_content
 * and wires the handlers. The container's SizeChanged handler and focus() both call
 * LoadForwardRules, which fetches the user and the rules, rewrites the string lists behind the
 * three combo boxes, then sets radio buttons, selections and text boxes. The selection handlers
 * only show or hide number boxes. Btn_save_Click reads the controls back into a new ForwardEntity
 * and patches each case. Combo items are matched by their localized text, so the lists, the load
 * mapping and the save branches must use the same language keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using cti;
using mcms;
using mcms.WebServices;

namespace cti
{
    /// <summary>
    /// Settings panel for call forwarding in three cases: all incoming calls (usr), busy (busy) and
    /// no answer (na). It builds its WPF tree itself, loads the rules from the web service in
    /// LoadForwardRules and sends them back in Btn_save_Click.
    /// </summary>
    class SettingPanelForward
    {
        /// <summary>
        /// Public field that also backs the grid_content property, so both always refer to the same
        /// Grid. SetForwardView, and therefore refresh(), replaces it with a new instance. A caller
        /// holding the old one keeps showing the old controls.
        /// </summary>
        public Grid _grid_content;

        /// <summary>
        /// Four-row layout: title, the three case panels, the save button with the error label, and
        /// the version text. The SizeChanged handler compares its ActualWidth against 650 to pick
        /// the narrow or wide column layout.
        /// </summary>
        private Grid grid_control_container;
        private Rectangle rectangleTitle;
        private TextBlock textBlockTitle;

        /// <summary>
        /// Three equal star rows, one per case panel. The two separators are added as siblings in
        /// rows 0 and 1, so each one sits at the bottom of its panel's row rather than in a row of
        /// its own.
        /// </summary>
        private Grid grid_forward;
        private Grid gridAllCall;
        private TextBlock textBlockAllCall;
        private RadioButton radioButtonAllCallForwardTo;
        private ComboBox comboBoxAllIncomingCall;
        private RadioButton radioButtonAllCallReject;
        private TextBlock textBlockNameAllIncomingCall;
        private TextBox textBoxNumberAllIncomingCall;
        private Separator separatorAllCall;
        /// <summary>
        /// ItemsSource of comboBoxAllIncomingCall. LoadForwardRules edits this list in place with
        /// Insert, Add and RemoveAt, and then sets SelectedIndex as an index into the list as it
        /// stands after those edits. A plain List&lt;string&gt; raises no collection-change events
        /// of its own.
        /// </summary>
        private List<string> listComboAllIncomingCall;



        private Grid gridPanelBusy;
        private TextBlock textBlockBusy;
        private RadioButton radioButtonBusyForwardTo;
        private ComboBox comboBoxBusy;
        private RadioButton radioButtonBusyDoNothing;
        private TextBox textBoxNumberBusy;
        private Separator separatorBusy;
        /// <summary>
        /// Backs comboBoxBusy. The base order is voicemail then number, with no "my phone" item.
        /// LoadForwardRules may put mobile at index 0 and "other" at the end.
        /// </summary>
        private List<string> listComboBusy;


        private Grid gridNoResponse;
        private TextBlock textBlockNoResponse;
        private RadioButton radioButtonNoResponseForwardTo;
        private ComboBox comboBoxNoResponse;
        private RadioButton radioButtonNoResponseDoNothing;
        /// <summary>
        /// Free text with no placeholder handlers. Btn_save_Click runs Int32.Parse on it whenever
        /// the no-answer case is not Do nothing, so a non-numeric value throws into that method's
        /// catch. It accepts 1 to 300 for real forward targets.
        /// </summary>
        private TextBox textBoxNoResponseTimeout;
        private TextBlock textBlockNoResponseTimeout;
        private TextBox textBoxNoResponseNumber;
        /// <summary>
        /// Backs comboBoxNoResponse, with the same base order and the same mobile and "other" edits
        /// as the busy list.
        /// </summary>
        private List<string> listComboNoResponse;

        /// <summary>
        /// Starts hidden with empty text. Only the voicemail timeout branch of Btn_save_Click makes
        /// it visible, and focus() hides it again.
        /// </summary>
        private TextBlock labelErrorForward;
        private Button button_save;

        private TextBlock textVersion;

        /// <summary>
        /// Holds the rules last fetched by LoadForwardRules until Btn_save_Click replaces it with a
        /// freshly built entity. After a save it holds what was sent, not what the server returned.
        /// </summary>
        private ForwardEntity forwardEntity = new ForwardEntity();

        public bool is_connected = false;

        /// <summary>
        /// Property over the public _grid_content field, with no extra logic in either accessor.
        /// </summary>
        public Grid grid_content
        {
            get { return _grid_content; }
            set { _grid_content = value; }
        }
        

        /// <summary>
        /// SettingPanelForward constructor
        /// </summary>
        public SettingPanelForward()
        {
            // Setup main view
            SetForwardView();
        }


        /// <summary>
        /// Method to initialize the view with all the components
        /// </summary>
        private void SetForwardView()
        {
            // The whole visual tree hangs off grid_content, and callers host this grid. Building
            // again replaces it.
            grid_content = new Grid();

            // Becomes the only child of grid_content. Everything else, including the save button
            // and the version text, is nested inside it.
            grid_control_container = new Grid();
            // The handler is attached before the container is in a visual tree, so the first
            // layout pass already triggers a load from the server.
            grid_control_container.SizeChanged += Grid_control_container_SizeChanged;
            grid_content.Children.Add(grid_control_container);

            grid_control_container.ShowGridLines = false; //definit a vrai pour tester la grille;
            // The star weights 0.07, 1, 0.13 and 0.2 add up to 1.4. The title row therefore gets
            // 5% of the height, the panels about 71%, the button row about 9% and the version row
            // about 14%.
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = new GridLength(0.07, GridUnitType.Star);
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Star);
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Star);

            // The 30 px margin on every side is included in the ActualWidth compared against 650
            // only as space outside the container. ActualWidth excludes it.
            grid_control_container.Margin = new Thickness(30, 30, 30, 30);

            // Rectangle
            rectangleTitle = new Rectangle();
            // Rectangle and title share row 0 and overlap. The rectangle is added first, so the
            // title draws on top of it.
            rectangleTitle.Fill = Tools.Inst.get_color_db("forward_setting_panel_title_background_color");
            grid_control_container.Children.Add(rectangleTitle);

            textBlockTitle = new TextBlock();
            textBlockTitle.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_title");
            textBlockTitle.Margin = new Thickness(20, 0, 5, 0);
            textBlockTitle.FontSize = 18;
            textBlockTitle.Foreground = Brushes.White;
            textBlockTitle.FontWeight = FontWeights.DemiBold;
            textBlockTitle.VerticalAlignment = VerticalAlignment.Center;
            // This sets the row of the container itself, not of the title. The title and rectangle
            // have no row set, so they take row 0 by default.
            Grid.SetRow(grid_control_container, 0);
            grid_control_container.Children.Add(textBlockTitle);


            // Main grid
            grid_forward = new Grid();
            // Each of the three rows takes a third of the height left after the title and button
            // rows.
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            grid_control_container.Children.Add(grid_forward);
            Grid.SetRow(grid_forward, 1);

            // ----------------------------------
            // Panel ALL INCOMING CALL
            gridAllCall = new Grid();
            // Columns 0.5, 0.4, 0.2 and 0.8 add up to 1.9, which gives about 26%, 21%, 11% and 42%
            // of the width. The name label and the number box start in column 2, and
            // LoadForwardRules may move the box to column 3.
            gridAllCall.RowDefinitions.Add(new RowDefinition());
            gridAllCall.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridAllCall.RowDefinitions.Add(new RowDefinition());
            gridAllCall.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridAllCall.RowDefinitions.Add(new RowDefinition());
            gridAllCall.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridAllCall.ColumnDefinitions.Add(new ColumnDefinition());
            gridAllCall.ColumnDefinitions.Last().Width = new GridLength(0.5, GridUnitType.Star);
            gridAllCall.ColumnDefinitions.Add(new ColumnDefinition());
            gridAllCall.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Star);
            gridAllCall.ColumnDefinitions.Add(new ColumnDefinition());
            gridAllCall.ColumnDefinitions.Last().Width = new GridLength(0.2, GridUnitType.Star);
            gridAllCall.ColumnDefinitions.Add(new ColumnDefinition());
            gridAllCall.ColumnDefinitions.Last().Width = new GridLength(0.8, GridUnitType.Star);
            gridAllCall.Margin = new Thickness(20, 20, 20, 20);
            // Places the panel in the first row of grid_forward. The panel is added to
            // grid_forward only after its title, a few lines below.
            Grid.SetRow(gridAllCall, 0);


            // Texte
            textBlockAllCall = new TextBlock();
            textBlockAllCall.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_all_incoming_call");
            textBlockAllCall.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockAllCall.TextWrapping = TextWrapping.Wrap;
            textBlockAllCall.FontWeight = FontWeights.DemiBold;
            Grid.SetRow(textBlockAllCall, 0);
            // Spans the radio column and the combo column, so a long localized title wraps within
            // those two.
            Grid.SetColumnSpan(textBlockAllCall, 2);
            gridAllCall.Children.Add(textBlockAllCall);
            grid_forward.Children.Add(gridAllCall);

            // Radio Forward To
            radioButtonAllCallForwardTo = new RadioButton();
            radioButtonAllCallForwardTo.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_forward_to");
            radioButtonAllCallForwardTo.FontSize = Tools.Inst.get_double_db("forward_setting_panel_radio_button_font_size");
            radioButtonAllCallForwardTo.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            // Neither radio button in a panel has a GroupName. WPF then groups radio buttons by
            // shared parent, so the two buttons in each panel grid exclude each other. The Checked
            // and Unchecked handlers only change the font weight.
            radioButtonAllCallForwardTo.Checked += RadioButtonAllCallForwardTo_Checked;
            radioButtonAllCallForwardTo.Unchecked += RadioButtonAllCallForwardTo_Unchecked;
            Grid.SetRow(radioButtonAllCallForwardTo, 1);
            Grid.SetColumn(radioButtonAllCallForwardTo, 0);
            gridAllCall.Children.Add(radioButtonAllCallForwardTo);

            // Combo box
            listComboAllIncomingCall = new List<string>();
            // Base order: my phone, voicemail, number. LoadForwardRules inserts mobile at index 0
            // and may append other at the end. Its index arithmetic depends on this order.
            listComboAllIncomingCall.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_my_phone"));
            listComboAllIncomingCall.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mevo"));
            listComboAllIncomingCall.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number"));

            // Starts with no selection. SelectedValue stays null until LoadForwardRules or the
            // user picks an item, and the save branches call Equals on it.
            comboBoxAllIncomingCall = new ComboBox();
            comboBoxAllIncomingCall.ItemsSource = listComboAllIncomingCall;
            comboBoxAllIncomingCall.SelectionChanged += Combo_allIncomingCall_SelectionChanged;
            comboBoxAllIncomingCall.HorizontalAlignment = HorizontalAlignment.Left;
            comboBoxAllIncomingCall.VerticalAlignment = VerticalAlignment.Top;
            comboBoxAllIncomingCall.Width = 150;
            comboBoxAllIncomingCall.Height = 25;
            comboBoxAllIncomingCall.BorderThickness = new Thickness(0);
            comboBoxAllIncomingCall.FontWeight = FontWeights.Bold;
            comboBoxAllIncomingCall.Background = (Brush)new BrushConverter().ConvertFrom("#63666a");
            // Takes the item style from application resources by key. Neither the busy combo nor
            // the no-answer combo sets one.
            comboBoxAllIncomingCall.ItemContainerStyle = (Style)Application.Current.Resources["SelectedItemGreen"];
            Grid.SetRow(comboBoxAllIncomingCall, 1);
            Grid.SetColumn(comboBoxAllIncomingCall, 1);
            gridAllCall.Children.Add(comboBoxAllIncomingCall);

            // Nom du destinataire            
            textBlockNameAllIncomingCall = new TextBlock();
            // The label text is literal French, not looked up in the language table.
            // LoadForwardRules switches it between "Nom " and "Numéro ".
            textBlockNameAllIncomingCall.Text = "Nom ";
            textBlockNameAllIncomingCall.FontSize = Tools.Inst.get_double_db("forward_setting_panel_radio_button_font_size");
            textBlockNameAllIncomingCall.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            textBlockNameAllIncomingCall.Visibility = Visibility.Collapsed;
            textBlockNameAllIncomingCall.FontWeight = FontWeights.SemiBold;
            textBlockNameAllIncomingCall.Margin = new Thickness(5, 0, 0, 0);
            Grid.SetRow(textBlockNameAllIncomingCall, 1);
            Grid.SetColumn(textBlockNameAllIncomingCall, 2);
            gridAllCall.Children.Add(textBlockNameAllIncomingCall);

            // Text box            
            textBoxNumberAllIncomingCall = new TextBox();
            // The GotFocus and LostFocus pair swaps the placeholder text in and out. The same pair
            // is attached to the busy and no-answer number boxes.
            textBoxNumberAllIncomingCall.GotFocus += TextBox_GotFocus;
            textBoxNumberAllIncomingCall.LostFocus += TextBox_LostFocus;
            // The box starts with the localized placeholder, which is also what TextBox_GotFocus
            // compares against to decide whether to clear it.
            textBoxNumberAllIncomingCall.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_textbox_number");
            textBoxNumberAllIncomingCall.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_box_font_size");
            textBoxNumberAllIncomingCall.Foreground = (Brush)new BrushConverter().ConvertFrom("#63666a");
            textBoxNumberAllIncomingCall.HorizontalAlignment = HorizontalAlignment.Left;
            textBoxNumberAllIncomingCall.VerticalAlignment = VerticalAlignment.Top;
            textBoxNumberAllIncomingCall.Width = 150;
            textBoxNumberAllIncomingCall.Height = 25;
            textBoxNumberAllIncomingCall.Background = Tools.Inst.brushFromHexa("#f6f6f6");
            textBoxNumberAllIncomingCall.BorderThickness = new Thickness(0);
            // Hidden, not Collapsed, keeps its space in column 2, so the layout does not jump when
            // a number item is selected.
            textBoxNumberAllIncomingCall.Visibility = Visibility.Hidden;
            textBoxNumberAllIncomingCall.VerticalContentAlignment = VerticalAlignment.Center;
            Grid.SetRow(textBoxNumberAllIncomingCall, 1);
            Grid.SetColumn(textBoxNumberAllIncomingCall, 2);
            gridAllCall.Children.Add(textBoxNumberAllIncomingCall);

            // radio Reject            
            radioButtonAllCallReject = new RadioButton();
            // This value is replaced by the database font size set a few lines below, before the
            // control is shown.
            radioButtonAllCallReject.FontSize = 18;
            radioButtonAllCallReject.Checked += RadioButtonAllCallReject_Checked;
            radioButtonAllCallReject.Unchecked += RadioButtonAllCallReject_Unchecked;
            radioButtonAllCallReject.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_reject_call");
            radioButtonAllCallReject.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            radioButtonAllCallReject.FontSize = Tools.Inst.get_double_db("forward_setting_panel_radio_button_font_size");            
            Grid.SetRow(radioButtonAllCallReject, 2);
            Grid.SetColumn(radioButtonAllCallReject, 0);
            gridAllCall.Children.Add(radioButtonAllCallReject);

            // fin de panel
            separatorAllCall = new Separator();
            separatorAllCall.VerticalAlignment = VerticalAlignment.Bottom;
            grid_forward.Children.Add(separatorAllCall);
            Grid.SetRow(separatorAllCall, 0);

            // ----------------------------------
            // Panel BUSY
            gridPanelBusy = new Grid();
            gridPanelBusy.RowDefinitions.Add(new RowDefinition());
            gridPanelBusy.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridPanelBusy.RowDefinitions.Add(new RowDefinition());
            gridPanelBusy.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridPanelBusy.RowDefinitions.Add(new RowDefinition());
            gridPanelBusy.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridPanelBusy.ColumnDefinitions.Add(new ColumnDefinition());
            gridPanelBusy.ColumnDefinitions.Last().Width = new GridLength(0.5, GridUnitType.Star);
            gridPanelBusy.ColumnDefinitions.Add(new ColumnDefinition());
            gridPanelBusy.ColumnDefinitions.Last().Width = new GridLength(0.5, GridUnitType.Star);
            gridPanelBusy.ColumnDefinitions.Add(new ColumnDefinition());
            gridPanelBusy.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            gridPanelBusy.Margin = new Thickness(20, 20, 20, 20);
            Grid.SetRow(gridPanelBusy, 1);
            grid_forward.Children.Add(gridPanelBusy);

            // Titre du panel
            textBlockBusy = new TextBlock();
            textBlockBusy.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_busy");
            textBlockBusy.FontWeight = FontWeights.DemiBold;
            textBlockBusy.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockBusy.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(textBlockBusy, 0);
            Grid.SetColumnSpan(textBlockBusy, 1);            
            gridPanelBusy.Children.Add(textBlockBusy);

            // Forward to
            radioButtonBusyForwardTo = new RadioButton();
            radioButtonBusyForwardTo.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_forward_to");
            radioButtonBusyForwardTo.FontSize = Tools.Inst.get_double_db("forward_setting_panel_radio_button_font_size");
            radioButtonBusyForwardTo.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            radioButtonBusyForwardTo.Checked += RadioButtonBusyForwardTo_Checked;
            radioButtonBusyForwardTo.Unchecked += RadioButtonBusyForwardTo_Unchecked;
            // In this panel Do nothing sits in row 1 and Forward to in row 2, the reverse of the
            // first panel, where Forward to is above Reject.
            Grid.SetRow(radioButtonBusyForwardTo, 2);
            Grid.SetColumn(radioButtonBusyForwardTo, 0);
            gridPanelBusy.Children.Add(radioButtonBusyForwardTo);

            // Liste des combobox
            listComboBusy = new List<string>();            
            listComboBusy.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mevo"));
            listComboBusy.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number"));

            comboBoxBusy = new ComboBox();
            comboBoxBusy.ItemsSource = listComboBusy;
            comboBoxBusy.SelectionChanged += Combo_busyState_SelectionChanged;
            // Unlike the first combo, this one takes the green text color as its background and
            // has no item style.
            comboBoxBusy.Background = (Brush)new BrushConverter().ConvertFrom("#78b957");
            comboBoxBusy.HorizontalAlignment = HorizontalAlignment.Left;
            comboBoxBusy.VerticalAlignment = VerticalAlignment.Top;
            comboBoxBusy.BorderThickness = new Thickness(0);
            comboBoxBusy.FontWeight = FontWeights.Bold;
            comboBoxBusy.Width = 150;
            comboBoxBusy.Height = 25;
            Grid.SetRow(comboBoxBusy, 2);
            Grid.SetColumn(comboBoxBusy, 1);
            gridPanelBusy.Children.Add(comboBoxBusy);

            // Text box            
            textBoxNumberBusy = new TextBox();
            textBoxNumberBusy.GotFocus += TextBox_GotFocus;
            textBoxNumberBusy.LostFocus += TextBox_LostFocus;
            textBoxNumberBusy.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_textbox_number");
            textBoxNumberBusy.Foreground = (Brush)new BrushConverter().ConvertFrom("#63666a");
            textBoxNumberBusy.HorizontalAlignment = HorizontalAlignment.Left;
            textBoxNumberBusy.VerticalAlignment = VerticalAlignment.Top;
            textBoxNumberBusy.Background = Tools.Inst.brushFromHexa("#f6f6f6");
            textBoxNumberBusy.BorderThickness = new Thickness(0);
            textBoxNumberBusy.Width = 150;
            textBoxNumberBusy.Height = 25;
            textBoxNumberBusy.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_box_font_size");
            // Hidden until a number is selected, either by Combo_busyState_SelectionChanged or by
            // LoadForwardRules when the saved rule is a number.
            textBoxNumberBusy.Visibility = Visibility.Hidden;
            Grid.SetRow(textBoxNumberBusy, 2);
            Grid.SetColumn(textBoxNumberBusy, 2);
            gridPanelBusy.Children.Add(textBoxNumberBusy);


            // Do nothing
            radioButtonBusyDoNothing = new RadioButton();
            radioButtonBusyDoNothing.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_do_nothing");
            radioButtonBusyDoNothing.FontSize = Tools.Inst.get_double_db("forward_setting_panel_radio_button_font_size");
            radioButtonBusyDoNothing.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            radioButtonBusyDoNothing.Checked += RadioButtonBusyDoNothing_Checked;
            radioButtonBusyDoNothing.Unchecked += RadioButtonBusyDoNothing_Unchecked;
            Grid.SetRow(radioButtonBusyDoNothing, 1);
            Grid.SetColumn(radioButtonBusyDoNothing, 0);
            gridPanelBusy.Children.Add(radioButtonBusyDoNothing);

            // fin de panel
            separatorBusy = new Separator();
            separatorBusy.VerticalAlignment = VerticalAlignment.Bottom;
            grid_forward.Children.Add(separatorBusy);
            Grid.SetRow(separatorBusy, 1);

            // ----------------------------------
            // Panel NO RESPONSE
            gridNoResponse = new Grid();
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridNoResponse.ColumnDefinitions.Add(new ColumnDefinition());
            gridNoResponse.ColumnDefinitions.Last().Width = new GridLength(0.5, GridUnitType.Star);
            gridNoResponse.ColumnDefinitions.Add(new ColumnDefinition());
            gridNoResponse.ColumnDefinitions.Last().Width = new GridLength(0.5, GridUnitType.Star);
            gridNoResponse.ColumnDefinitions.Add(new ColumnDefinition());
            gridNoResponse.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            gridNoResponse.Margin = new Thickness(20, 10, 20, 20);
            Grid.SetRow(gridNoResponse, 2);
            grid_forward.Children.Add(gridNoResponse);

            // Titre du panel
            textBlockNoResponse = new TextBlock();
            textBlockNoResponse.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockNoResponse.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_noresponse");
            textBlockNoResponse.FontWeight = FontWeights.DemiBold;
            textBlockNoResponse.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(textBlockNoResponse, 0);
            // The title spans rows 0 and 1 in column 0, the same cell area the Do nothing radio
            // uses in row 1.
            Grid.SetRowSpan(textBlockNoResponse, 2);
            gridNoResponse.Children.Add(textBlockNoResponse);

            // do nothing
            radioButtonNoResponseDoNothing = new RadioButton();
            radioButtonNoResponseDoNothing.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_do_nothing");
            radioButtonNoResponseDoNothing.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            radioButtonNoResponseDoNothing.VerticalContentAlignment = VerticalAlignment.Center;
            radioButtonNoResponseDoNothing.FontSize = Tools.Inst.get_double_db("forward_setting_panel_radio_button_font_size");
            radioButtonNoResponseDoNothing.Checked += RadioButtonNoResponseDoNothing_Checked;
            radioButtonNoResponseDoNothing.Unchecked += RadioButtonNoResponseDoNothing_Unchecked;
            Grid.SetRow(radioButtonNoResponseDoNothing, 1);
            Grid.SetColumn(radioButtonNoResponseDoNothing, 0);
            gridNoResponse.Children.Add(radioButtonNoResponseDoNothing);

            // Liste des combobox
            listComboNoResponse = new List<string>();
            
            listComboNoResponse.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mevo"));
            listComboNoResponse.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number"));

            // No VerticalAlignment is set here, unlike the other two combos. With the fixed 25 px
            // height it takes the default stretch alignment within its row.
            comboBoxNoResponse = new ComboBox();
            comboBoxNoResponse.ItemsSource = listComboNoResponse;
            comboBoxNoResponse.SelectionChanged += Combo_noresponse_SelectionChanged;
            comboBoxNoResponse.BorderThickness = new Thickness(0);
            comboBoxNoResponse.FontWeight = FontWeights.Bold;
            comboBoxNoResponse.Width = 150;
            comboBoxNoResponse.Height = 25;
            comboBoxNoResponse.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(comboBoxNoResponse, 2);
            Grid.SetColumn(comboBoxNoResponse, 1);
            gridNoResponse.Children.Add(comboBoxNoResponse);

            // Text box
            textBoxNoResponseNumber = new TextBox();
            textBoxNoResponseNumber.GotFocus += TextBox_GotFocus;
            textBoxNoResponseNumber.LostFocus += TextBox_LostFocus;
            // Placeholder text like the other number boxes. If it is never replaced,
            // checkPhoneNumber leaves only the digits found in the placeholder.
            textBoxNoResponseNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_textbox_number");
            textBoxNoResponseNumber.HorizontalAlignment = HorizontalAlignment.Left;
            textBoxNoResponseNumber.Foreground = (Brush)new BrushConverter().ConvertFrom("#63666a");
            textBoxNoResponseNumber.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_box_font_size");
            textBoxNoResponseNumber.Background = Tools.Inst.brushFromHexa("#f6f6f6");
            textBoxNoResponseNumber.BorderThickness = new Thickness(0);
            textBoxNoResponseNumber.Width = 150;
            textBoxNoResponseNumber.Height = 25;
            textBoxNoResponseNumber.Visibility = Visibility.Hidden;
            Grid.SetRow(textBoxNoResponseNumber, 2);
            Grid.SetColumn(textBoxNoResponseNumber, 2);
            gridNoResponse.Children.Add(textBoxNoResponseNumber);

            // Forward to
            radioButtonNoResponseForwardTo = new RadioButton();
            radioButtonNoResponseForwardTo.Unchecked += RadioButtonNoResponseForwardTo_Unchecked;
            radioButtonNoResponseForwardTo.Checked += RadioButtonNoResponseForwardTo_Checked;
            radioButtonNoResponseForwardTo.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_forward_to");
            radioButtonNoResponseForwardTo.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            radioButtonNoResponseForwardTo.VerticalContentAlignment = VerticalAlignment.Center;
            radioButtonNoResponseForwardTo.FontSize = Tools.Inst.get_double_db("forward_setting_panel_radio_button_font_size");
            Grid.SetRow(radioButtonNoResponseForwardTo, 2);
            Grid.SetColumn(radioButtonNoResponseForwardTo, 0);
            gridNoResponse.Children.Add(radioButtonNoResponseForwardTo);

            // Timeout
            textBlockNoResponseTimeout = new TextBlock();
            textBlockNoResponseTimeout.Margin = new Thickness(40, 0, 0, 0);
            textBlockNoResponseTimeout.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockNoResponseTimeout.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_timeout");
            textBlockNoResponseTimeout.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            Grid.SetRow(textBlockNoResponseTimeout, 3);
            Grid.SetColumn(textBlockNoResponseTimeout, 0);
            gridNoResponse.Children.Add(textBlockNoResponseTimeout);

            // timeout textBox
            textBoxNoResponseTimeout = new TextBox();
            textBoxNoResponseTimeout.Foreground = (Brush)new BrushConverter().ConvertFrom("#63666a");
            textBoxNoResponseTimeout.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_box_font_size");
            textBoxNoResponseTimeout.Width = 150;
            textBoxNoResponseTimeout.Height = 25;
            textBoxNoResponseTimeout.Background = Tools.Inst.brushFromHexa("#f6f6f6");
            textBoxNoResponseTimeout.BorderThickness = new Thickness(0);
            textBoxNoResponseTimeout.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(textBoxNoResponseTimeout, 3);
            Grid.SetColumn(textBoxNoResponseTimeout, 1);
            gridNoResponse.Children.Add(textBoxNoResponseTimeout);

            // error label
            labelErrorForward = new TextBlock();
            labelErrorForward.HorizontalAlignment = HorizontalAlignment.Center;
            labelErrorForward.Visibility = Visibility.Hidden;
            labelErrorForward.VerticalAlignment = VerticalAlignment.Center;
            labelErrorForward.Foreground = Brushes.Red;
            labelErrorForward.Text = "";
            labelErrorForward.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_error_font_size");
            Grid.SetRow(labelErrorForward, 2);
            grid_control_container.Children.Add(labelErrorForward);

            // Bouton sauvegarde
            button_save = new Button();            
            // Looks up the style by resource key. The title background color is reused here for
            // the button.
            button_save.Style = (Style)Application.Current.Resources["RoundedButton"];
            button_save.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_button_save");
            button_save.HorizontalAlignment = HorizontalAlignment.Right;
            button_save.BorderThickness = new Thickness(0);
            button_save.Foreground = Brushes.White;
            button_save.FontWeight = FontWeights.DemiBold;
            button_save.Background = Tools.Inst.get_color_db("forward_setting_panel_title_background_color");
            button_save.Width = 150;
            button_save.Height = 40;
            button_save.FontSize = 18;
            button_save.Click += Btn_save_Click;
            // The Border is bottom-aligned, so the version text sits at the bottom edge of the
            // last row.
            Border border = new Border();
            border.VerticalAlignment = VerticalAlignment.Bottom;
            textVersion = new TextBlock();
            // The version comes from the user_param table rather than the language table, and is
            // prefixed with a literal "Version : ".
            string version = Tools.Inst.get_string_db(Tools.table.user_param, "version");
            textVersion.Text = "Version : " + version;
            textVersion.TextAlignment = TextAlignment.Right;
            border.Child = textVersion;
            textVersion.FontSize = 16;
            grid_control_container.Children.Add(border);
            // The grid has only 4 rows, so WPF clamps row 10 to the last row, row 3.
            Grid.SetRow(border, 10);
            grid_control_container.Children.Add(button_save);
            Grid.SetRow(button_save, 2);
        }

        /// <summary>
        /// The Checked and Unchecked handlers in this block only set the radio's font weight,
        /// SemiBold when checked and Normal otherwise. LoadForwardRules also sets the same weights
        /// directly.
        /// </summary>
        private void RadioButtonBusyDoNothing_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyDoNothing.FontWeight = FontWeights.Normal;
        }

        private void RadioButtonBusyDoNothing_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyDoNothing.FontWeight = FontWeights.SemiBold;
        }

        private void RadioButtonNoResponseForwardTo_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseForwardTo.FontWeight = FontWeights.SemiBold;
        }

        private void RadioButtonNoResponseForwardTo_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseForwardTo.FontWeight = FontWeights.Normal;
        }

        private void RadioButtonNoResponseDoNothing_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseDoNothing.FontWeight = FontWeights.Normal;
        }

        private void RadioButtonNoResponseDoNothing_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseDoNothing.FontWeight = FontWeights.SemiBold;
        }

        private void RadioButtonBusyForwardTo_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyForwardTo.FontWeight = FontWeights.Normal;
        }

        private void RadioButtonBusyForwardTo_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyForwardTo.FontWeight = FontWeights.SemiBold;
        }

        private void RadioButtonAllCallReject_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallReject.FontWeight = FontWeights.Normal;
        }

        private void RadioButtonAllCallReject_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallReject.FontWeight = FontWeights.SemiBold;
        }

        private void RadioButtonAllCallForwardTo_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallForwardTo.FontWeight = FontWeights.Normal;
        }

        private void RadioButtonAllCallForwardTo_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallForwardTo.FontWeight = FontWeights.SemiBold;
        }

        private void Button_MouseDown(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("MouseDown");
            button_save.Background = new SolidColorBrush(Color.FromArgb(255, 12, 0, 255));
        }

        /// <summary>
        /// Also reloads the forward rules from the server, on every layout change. The 650 px width
        /// is the breakpoint for the narrow layout.
        /// </summary>
        private void Grid_control_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Writes the container's current size to the console on every size change.
            Console.WriteLine("Grid_control_container_SizeChanged height : "+ grid_control_container.ActualHeight);
            Console.WriteLine("Grid_control_container_SizeChanged width: " + grid_control_container.ActualWidth);

            // Runs before the layout switch, so every size change first refetches the user and the
            // rules and rebuilds the combo lists.
            LoadForwardRules();

            // In the narrow layout, the first column is pinned to 200 px and the three combo boxes
            // and the timeout box are hidden. The hidden combos still drive what Btn_save_Click
            // sends.
            if (grid_control_container.ActualWidth < 650)
            {
                // Resize les colonnes pour englober le chiffre complet
                gridAllCall.ColumnDefinitions.First().Width = new GridLength(200, GridUnitType.Pixel);
                gridPanelBusy.ColumnDefinitions.First().Width = new GridLength(200, GridUnitType.Pixel);
                gridNoResponse.ColumnDefinitions.First().Width = new GridLength(200, GridUnitType.Pixel);

                // Hidden rather than Collapsed, so each combo keeps its column space and its
                // current selection, which Btn_save_Click still reads.
                comboBoxAllIncomingCall.Visibility = Visibility.Hidden;
                comboBoxNoResponse.Visibility = Visibility.Hidden;
                comboBoxBusy.Visibility = Visibility.Hidden;
                textBoxNoResponseTimeout.Visibility = Visibility.Hidden;
            }
            else
            {
                // Resize les colonnes pour englober le chiffre complet
                gridAllCall.ColumnDefinitions.First().Width = new GridLength(0.5, GridUnitType.Star);
                gridPanelBusy.ColumnDefinitions.First().Width = new GridLength(0.5, GridUnitType.Star);
                gridNoResponse.ColumnDefinitions.First().Width = new GridLength(0.5, GridUnitType.Star);

                comboBoxAllIncomingCall.Visibility = Visibility.Visible;
                comboBoxBusy.Visibility = Visibility.Visible;
                comboBoxNoResponse.Visibility = Visibility.Visible;
                textBoxNoResponseTimeout.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads the current user and the forward rules from the web service, rebuilds the three
        /// combo lists, and sets the radio buttons, selections and text boxes to match. It is
        /// called on focus() and on every SizeChanged of the container, so each resize makes both
        /// service calls again.
        /// </summary>
        public void LoadForwardRules()
        {

            // Stays null when no user_id is set. In that case no mobile item is added to any list.
            UserEntity me = new UserEntity();

            try
            {
                // Get UserMe
                if (!string.IsNullOrEmpty(Tools.Inst.jmcms.web_services.info_auth.user_id))
                {
                    // If this call throws, the try block stops here and the catches below run. The
                    // lists and controls then keep whatever state the previous load left.
                    me = Tools.Inst.jmcms.web_services.getUser();
                }
                else
                {
                    me = null;
                }

                // Get Forwards
                forwardEntity = Tools.Inst.jmcms.web_services.getForward();

                // On supprime l'item mobile deja existant
                if (listComboAllIncomingCall.First().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                {
                    // Removing the mobile item and adding it back on each load keeps it at index
                    // 0, at most once. For example, [mobile, my phone, voicemail, number] drops to
                    // three items here and goes back to four below when the user still has a
                    // mobile.
                    listComboAllIncomingCall.RemoveAt(0);
                }

                // On ajoute l'item mobile si la donnée existe
                if (me != null && !string.IsNullOrEmpty(me.data.mobile))
                {
                    if (me != null)
                        listComboAllIncomingCall.Insert(0, Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile"));
                }

                // --------------------
                // ALL incoming call
                if (forwardEntity.data.usr != null)
                {
                    // On cache les champs textuels
                    textBlockNameAllIncomingCall.Visibility = Visibility.Collapsed;
                    // Both start collapsed on each load. Only the name branch and the number case
                    // below make them visible again.
                    textBoxNumberAllIncomingCall.Visibility = Visibility.Collapsed;

                    // A name on the rule means the target is shown as a read-only name under an
                    // "other" item appended at the end of the list. This branch does not read a
                    // destination type.
                    if (forwardEntity.data.usr.name != null)
                    {
                        // Setting IsChecked raises the radio handlers, which set the font weights.
                        // This branch does not set them itself.
                        radioButtonAllCallForwardTo.IsChecked = true;
                        radioButtonAllCallReject.IsChecked = false;

                        if (!listComboAllIncomingCall.Contains(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other")))
                        {
                            listComboAllIncomingCall.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                        }
                        // Setting SelectedIndex raises Combo_allIncomingCall_SelectionChanged when
                        // the index changes, and that handler hides the box and the label for any
                        // item other than number. The Visible assignments below therefore have to
                        // come after this line.
                        comboBoxAllIncomingCall.SelectedIndex = listComboAllIncomingCall.Count - 1;
                        textBoxNumberAllIncomingCall.Text = forwardEntity.data.usr.name;
                        textBoxNumberAllIncomingCall.HorizontalAlignment = HorizontalAlignment.Left;
                        textBoxNumberAllIncomingCall.Visibility = Visibility.Visible;
                        textBoxNumberAllIncomingCall.IsReadOnly = true;
                        textBlockNameAllIncomingCall.Text = "Nom ";
                        textBlockNameAllIncomingCall.Visibility = Visibility.Visible;
                        // The label stays in column 2 and the box moves to column 3. Nothing in
                        // the shown code moves the box back to column 2.
                        textBlockNameAllIncomingCall.SetValue(Grid.ColumnProperty, 2);
                        textBoxNumberAllIncomingCall.SetValue(Grid.ColumnProperty, 3);
                    }
                    else if (forwardEntity.data.usr.forwards.First().dests.First().entity.type.Equals("NONE"))
                    {
                        // Reject is the checked radio when the first destination's type is "NONE".
                        // The combo selection is left as it was.
                        radioButtonAllCallReject.IsChecked = true;
                        radioButtonAllCallForwardTo.IsChecked = false;
                        radioButtonAllCallReject.FontWeight = FontWeights.SemiBold;
                        radioButtonAllCallForwardTo.FontWeight = FontWeights.Normal;
                    }
                    else
                    {
                        radioButtonAllCallForwardTo.IsChecked = true;
                        radioButtonAllCallReject.IsChecked = false;

                        radioButtonAllCallReject.FontWeight = FontWeights.Normal;
                        radioButtonAllCallForwardTo.FontWeight = FontWeights.SemiBold;

                        // Maps the server type to a combo index. NUMBER is stepped back by one so
                        // that it lands on the same index as E164. For example, with no mobile
                        // item the list is [my phone, voicemail, number]: MEVO is 2, minus 1 gives
                        // 1 (voicemail), and E164 or NUMBER is 3, minus 1 gives 2 (number).
                        List<string> types_list = new List<string> { "USER", "PHONE", "MEVO", "E164", "NUMBER" };
                        int indexTypeResult = -1;
                        for (int it_type_item = 0; it_type_item < types_list.Count; it_type_item++)
                        {
                            if (forwardEntity.data.usr.forwards.First().dests.First().entity.type.Equals(types_list[it_type_item]))
                            {
                                indexTypeResult = it_type_item;

                                // The loop does not stop at a match. Since the list has no
                                // duplicates, at most one entry can match.
                                if (types_list[it_type_item].Equals(types_list[4]))
                                {
                                    indexTypeResult--;
                                }
                            }
                        }
                        // A type outside the list leaves -1 and goes to the "other" branch below.
                        if (indexTypeResult != -1)
                        {
                            // Removes an "other" item left by an earlier load, so the computed
                            // index refers to the base items plus mobile only.
                            if (listComboAllIncomingCall.Last().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other")))
                            {
                                listComboAllIncomingCall.RemoveAt(listComboAllIncomingCall.Count - 1);
                            }
                            // Index 0 (USER) is the only case that reads the structured data
                            // object instead of a plain string.
                            if (indexTypeResult > 0)
                            {
                                // The lower index is used only when there is no mobile item at the
                                // front. With the mobile item present, the raw value already skips
                                // past it. For example, PHONE is 1, which is "my phone" once
                                // "mobile" is at index 0.
                                if (!listComboAllIncomingCall.First().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                                {
                                    indexTypeResult--;
                                }
                                // With the mobile item present the list is [mobile, my phone,
                                // voicemail, number], so E164 stays at 3, which is number, and
                                // MEVO stays at 2, which is voicemail. If the index changes, the
                                // selection handler runs at once, before the check below.
                                comboBoxAllIncomingCall.SelectedIndex = indexTypeResult;

                                // Number
                                if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
                                {
                                    // For a number target, the data is cast to string. A value
                                    // that is not a string makes the cast throw into the catch.
                                    string rawTelephone = (string)forwardEntity.data.usr.forwards.First().dests.First().entity.data;
                                    // Set combo box number's value
                                    textBoxNumberAllIncomingCall.Text = rawTelephone;
                                    // The number box becomes editable again here, undoing the
                                    // read-only state a name rule may have left, and moves to
                                    // column 3 next to its label.
                                    textBoxNumberAllIncomingCall.Visibility = Visibility.Visible;
                                    textBoxNumberAllIncomingCall.IsReadOnly = false;
                                    textBlockNameAllIncomingCall.Text = "Numéro ";
                                    textBlockNameAllIncomingCall.Visibility = Visibility.Visible;
                                    textBlockNameAllIncomingCall.SetValue(Grid.ColumnProperty, 2);
                                    textBoxNumberAllIncomingCall.SetValue(Grid.ColumnProperty, 3);
                                }
                            }
                            else if (indexTypeResult == 0)
                            {
                                // For a USER target, data must be a JObject, or the cast throws.
                                // Each property value is checked: "S164" selects a newly appended
                                // "other" item and ends the loop, while "GSM" selects index 0, the
                                // mobile item.
                                JObject data = (JObject)forwardEntity.data.usr.forwards.First().dests.First().entity.data;
                                // Casting a null data reference to JObject gives null rather than
                                // throwing, so this check is what handles an empty data value.
                                if (data != null)
                                {
                                    // A GSM value selects index 0 but does not stop the loop, so a
                                    // later S164 property still appends "other" and wins.
                                    foreach (JProperty property in data.Properties())
                                    {
                                        string value = property.Value.ToString();

                                        if (value.ToString().Equals("S164"))
                                        {
                                            listComboAllIncomingCall.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                                            comboBoxAllIncomingCall.SelectedIndex = listComboAllIncomingCall.Count - 1;
                                            break;
                                        }
                                        else if (value.ToString().Equals("GSM"))
                                        {
                                            // Index 0 is the mobile item only when it was inserted
                                            // above. Otherwise index 0 is "my phone".
                                            comboBoxAllIncomingCall.SelectedIndex = 0;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An unknown type is shown as the "other" item, which is appended once
                            // and then selected.
                            if (!listComboAllIncomingCall.Last().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other")))
                            {
                                // Adds "other" only when it is not already last, then selects the
                                // last index, whatever the list length.
                                listComboAllIncomingCall.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                            }
                            comboBoxAllIncomingCall.SelectedIndex = listComboAllIncomingCall.Count - 1;
                        }
                    }
                }

                // ------------------------
                // BUSY
                if (listComboBusy.First().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                {
                    // Clears the mobile item from the busy list before it is added back, as for
                    // the first list.
                    listComboBusy.RemoveAt(0);
                }

                // On ajoute l'item mobile si la donnée existe
                if (me != null && !string.IsNullOrEmpty(me.data.mobile))
                {
                    if (me != null)
                        listComboBusy.Insert(0, Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile"));
                }

                // When there is a busy rule, only its first forward and that forward's first
                // destination are read.
                if (forwardEntity.data.busy != null)
                {
                    // Same mapping as the first case, but the list has no PHONE entry because the
                    // busy combo has no "my phone" item. For example, without a mobile item the
                    // list is [voicemail, number], and MEVO is 1, minus 1 gives 0.
                    if (forwardEntity.data.busy.forwards.First().dests.First().entity.type.Equals("NONE"))
                    {
                        // Do nothing is checked for "NONE". The combo keeps its previous
                        // selection.
                        radioButtonBusyDoNothing.IsChecked = true;
                        radioButtonBusyForwardTo.IsChecked = false;
                        radioButtonBusyDoNothing.FontWeight = FontWeights.SemiBold;
                        radioButtonBusyForwardTo.FontWeight = FontWeights.Normal;
                    }
                    else
                    {
                        radioButtonBusyForwardTo.IsChecked = true;
                        radioButtonBusyDoNothing.IsChecked = false;
                        radioButtonBusyDoNothing.FontWeight = FontWeights.Normal;
                        radioButtonBusyForwardTo.FontWeight = FontWeights.SemiBold;

                        List<string> types_list = new List<string> { "USER", "MEVO", "E164", "NUMBER" };
                        int indexTypeResult = -1;
                        for (int it_type_item = 0; it_type_item < types_list.Count; it_type_item++)
                        {
                            if (forwardEntity.data.busy.forwards.First().dests.First().entity.type.Equals(types_list[it_type_item]))
                            {
                                indexTypeResult = it_type_item;

                                // types_list[3] is "NUMBER", so NUMBER drops from 3 to 2 and
                                // matches E164.
                                if (types_list[it_type_item].Equals(types_list[3]))
                                {
                                    indexTypeResult--;
                                }
                            }
                        }
                        // Any "other" item left from an earlier load is removed before the new
                        // selection is worked out.
                        if (listComboBusy.Last().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other")))
                        {
                            listComboBusy.RemoveAt(listComboBusy.Count - 1);
                        }

                        if (indexTypeResult != -1)
                        {
                            if (indexTypeResult > 0)
                            {
                                // Without mobile the list is [voicemail, number], so E164 goes
                                // from 2 to 1 and selects number. With mobile it is [mobile,
                                // voicemail, number], and MEVO stays 1, which is voicemail.
                                if (!listComboBusy.First().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                                {
                                    indexTypeResult--;
                                }
                                comboBoxBusy.SelectedIndex = indexTypeResult;


                                // Number
                                if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
                                {
                                    // Set combo box number's value
                                    textBoxNumberBusy.Text = (string)forwardEntity.data.busy.forwards.First().dests.First().entity.data;
                                    // Only the box is shown here. This panel has no name label,
                                    // and the box's read-only flag is never changed.
                                    textBoxNumberBusy.Visibility = Visibility.Visible;
                                }
                            }
                            else if (indexTypeResult == 0)
                            {
                                // Same structured-data handling as for every-incoming-call: S164
                                // appends and selects "other", GSM selects index 0.
                                JObject data = (JObject)forwardEntity.data.busy.forwards.First().dests.First().entity.data;
                                if (data != null)
                                {
                                    foreach (JProperty property in data.Properties())
                                    {
                                        string value = property.Value.ToString();

                                        if (value.ToString().Equals("S164"))
                                        {
                                            listComboBusy.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                                            comboBoxBusy.SelectedIndex = listComboBusy.Count - 1;
                                            break;
                                        }
                                        else if (value.ToString().Equals("GSM"))
                                        {
                                            comboBoxBusy.SelectedIndex = 0;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unlike the other two cases, this appends "other" without checking
                            // first. Together with the removal above, though, it cannot stack up.
                            listComboBusy.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                            // Selects the newly appended last item. The handler then hides the
                            // number box, because "other" is not the number item.
                            comboBoxBusy.SelectedIndex = listComboBusy.Count - 1;
                        }
                    }
                }
                else
                {
                    // When there is no busy rule, the panel shows Do nothing, with "other"
                    // selected in the combo.
                    radioButtonBusyDoNothing.IsChecked = true;
                    // The radio grouping would already uncheck Forward to. The explicit false
                    // keeps both values set even if the grouping changes.
                    radioButtonBusyForwardTo.IsChecked = false;
                    if (!listComboBusy.Last().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other")))
                    {
                        listComboBusy.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                    }
                    comboBoxBusy.SelectedIndex = listComboBusy.Count - 1;
                }


                // --------------------
                // SI PERSONNE
                if (listComboNoResponse.Last().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other")))
                {
                    // This list drops any "other" item at the top of the section, before the rule
                    // is read. The busy list does that only inside its forward branch.
                    listComboNoResponse.RemoveAt(listComboNoResponse.Count - 1);
                }

                if (listComboNoResponse.First().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                {
                    // Mobile handling is the same as for the other two lists. The removal and the
                    // insert keep one mobile item at index 0.
                    listComboNoResponse.RemoveAt(0);
                }

                // On ajoute l'item mobile si la donnée existe
                if (me != null && !string.IsNullOrEmpty(me.data.mobile))
                {
                    if (me != null)
                        listComboNoResponse.Insert(0, Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile"));
                }


                // The timeout is written from the rule before the type is checked, so a "NONE"
                // rule with a real timeout still shows that number.
                if (forwardEntity.data.na != null)
                {

                    // The server value -1 means no timeout and is shown as "0". Saving a forward
                    // with "0" fails the 1..300 check in Btn_save_Click.
                    if (forwardEntity.data.na.forwards.First().dests.First().timeout.ToString().Equals("-1"))
                    {
                        textBoxNoResponseTimeout.Text = "0";
                    }
                    else
                    {
                        // Any other value is shown through ToString. For example, a timeout of 20
                        // is shown as "20".
                        textBoxNoResponseTimeout.Text = forwardEntity.data.na.forwards.First().dests.First().timeout.ToString();
                    }

                    if (forwardEntity.data.na.forwards.First().dests.First().entity.type.Equals("NONE"))
                    {
                        // Do nothing for a "NONE" no-answer rule. The combo and the number box
                        // keep their current state.
                        radioButtonNoResponseDoNothing.IsChecked = true;
                        radioButtonNoResponseForwardTo.IsChecked = false;
                        radioButtonNoResponseDoNothing.FontWeight = FontWeights.SemiBold;
                        radioButtonNoResponseForwardTo.FontWeight = FontWeights.Normal;
                    }
                    else
                    {
                        radioButtonNoResponseForwardTo.IsChecked = true;
                        radioButtonNoResponseDoNothing.IsChecked = false;
                        radioButtonNoResponseDoNothing.FontWeight = FontWeights.Normal;
                        radioButtonNoResponseForwardTo.FontWeight = FontWeights.SemiBold;

                        // Same four types and the same index rules as the busy list, because both
                        // combos share the same item order.
                        List<string> types_list = new List<string> { "USER", "MEVO", "E164", "NUMBER" };
                        int indexTypeResult = -1;
                        for (int it_type_item = 0; it_type_item < types_list.Count; it_type_item++)
                        {
                            if (forwardEntity.data.na.forwards.First().dests.First().entity.type.Equals(types_list[it_type_item]))
                            {
                                indexTypeResult = it_type_item;

                                // NUMBER at 3 becomes 2 and selects the same item as E164.
                                if (types_list[it_type_item].Equals(types_list[3]))
                                {
                                    indexTypeResult--;
                                }
                            }
                        }

                        if (indexTypeResult != -1)
                        {
                            if (indexTypeResult > 0)
                            {
                                // For example, without mobile, MEVO goes from 1 to 0 and selects
                                // voicemail in [voicemail, number]. With mobile, it stays 1 in
                                // [mobile, voicemail, number].
                                if (!listComboNoResponse.First().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                                {
                                    indexTypeResult--;
                                }
                                // If the index changes, Combo_noresponse_SelectionChanged runs
                                // here and shows the number box only for the number item.
                                comboBoxNoResponse.SelectedIndex = indexTypeResult;

                                // Number
                                if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
                                {
                                    // Set combo box number's value
                                    textBoxNoResponseNumber.Text = (string)forwardEntity.data.na.forwards.First().dests.First().entity.data;
                                    // The saved number is shown as stored on the server, without
                                    // formatting.
                                    textBoxNoResponseNumber.Visibility = Visibility.Visible;
                                }
                            }
                            else if (indexTypeResult == 0)
                            {
                                // Casting a null data reference gives null here too, so a USER
                                // rule with no data leaves the selection unchanged.
                                JObject data = (JObject)forwardEntity.data.na.forwards.First().dests.First().entity.data;
                                if (data != null)
                                {
                                    foreach (JProperty property in data.Properties())
                                    {
                                        string value = property.Value.ToString();

                                        if (value.ToString().Equals("S164"))
                                        {
                                            listComboNoResponse.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                                            comboBoxNoResponse.SelectedIndex = listComboNoResponse.Count - 1;
                                            break;
                                        }
                                        else if (value.ToString().Equals("GSM"))
                                        {
                                            // Selects index 0, which is the mobile item when it
                                            // was inserted, and keeps scanning the remaining
                                            // properties.
                                            comboBoxNoResponse.SelectedIndex = 0;
                                        }
                                    }
                                }
                            }

                            // This repeats the timeout assignment made above, with the same
                            // result.
                            if (forwardEntity.data.na.forwards.First().dests.First().timeout.ToString().Equals("-1"))
                            {
                                textBoxNoResponseTimeout.Text = "0";
                            }
                            else
                            {
                                textBoxNoResponseTimeout.Text = forwardEntity.data.na.forwards.First().dests.First().timeout.ToString();
                            }
                        }
                        else
                        {
                            // "other" was removed at the top of this section, so this append
                            // cannot create a second copy.
                            listComboNoResponse.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                            comboBoxNoResponse.SelectedIndex = listComboNoResponse.Count - 1;
                        }



                    }
                }
                else
                {
                    // When there is no no-answer rule, the panel shows Do nothing with "other"
                    // selected, and the timeout is reset to "0".
                    radioButtonNoResponseDoNothing.IsChecked = true;
                    // When there is no no-answer rule, Do nothing is checked and Forward to
                    // cleared. Btn_save_Click then sends type NONE with timeout -1 for this case.
                    radioButtonNoResponseForwardTo.IsChecked = false;
                    if (!listComboNoResponse.Last().Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other")))
                    {
                        listComboNoResponse.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_other"));
                    }
                    comboBoxNoResponse.SelectedIndex = listComboNoResponse.Count - 1;
                    // Resets the timeout box, so a value typed before a reload is replaced by "0".
                    textBoxNoResponseTimeout.Text = "0";
                }

            }
            catch (WindowsApiException ex_jmcms)
            {
                // This catch handles WindowsApiException only. Any other failure falls to the
                // generic catch below. Both catches show a popup and log the error, and neither
                // rethrows.
                Tools.Inst.GetPopupMessage.show("ERREUR", "Le serveur distant à renvoyé une erreur pendant la récupération des renvois d'appels", false);
                // Logs the message and the stack trace separately at error level. The popup text
                // is fixed French and not looked up in the language table.
                log.Error("(LoadForwardRules) JMCMSExeption occured when getting Forwward : " + ex_jmcms.Message);
                log.Error("(LoadForwardRules) JMCMSExeption stacktrace : " + ex_jmcms.StackTrace);
            }
            catch (Exception ex)
            {

                // Reached, for example, by First() on an empty forwards or dests list, or by a
                // failed cast of entity.data. Sections handled before the failure keep their new
                // state, and later ones keep the previous one.
                Tools.Inst.GetPopupMessage.show("ERREUR", "L'application a rencontré une erreur pendant les récupération des renvois d'appels", false);
                log.Error("(LoadForwardRules) Exception occured when selecting item : " + ex.Message);
                log.Error("(LoadForwardRules) Stacktrace : " + ex.StackTrace);
                log.Error("(LoadForwardRules) String : " + ex.ToString());
            }

        }

        /// <summary>
        /// Fires whenever ItemsSource or the selection changes, including with no selection. In
        /// that case SelectedValue is null and Equals throws, and no handler here catches it.
        /// </summary>
        private void Combo_allIncomingCall_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The number item shows the label as "Numéro " and makes the box editable. It leaves
            // the box's column as it is, column 2 at first or column 3 after LoadForwardRules
            // moved it.
            if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
            {
                textBlockNameAllIncomingCall.Visibility = Visibility.Visible;
                textBlockNameAllIncomingCall.Text = "Numéro ";
                textBoxNumberAllIncomingCall.IsReadOnly = false;
                textBoxNumberAllIncomingCall.Visibility = Visibility.Visible;
            }
            else
            {
                // Any other item hides both. This also hides the read-only name shown for "other"
                // once the user picks a different item.
                textBlockNameAllIncomingCall.Visibility = Visibility.Hidden;
                textBoxNumberAllIncomingCall.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the busy number box only while the selected item is the localized number text, and
        /// hides it otherwise. SelectedValue is dereferenced directly, as in the first handler.
        /// </summary>
        private void Combo_busyState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
            {
                textBoxNumberBusy.Visibility = Visibility.Visible;
            }
            else
            {
                textBoxNumberBusy.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same toggle for the no-answer number box. The timeout box is not touched here.
        /// </summary>
        private void Combo_noresponse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
            {
                textBoxNoResponseNumber.Visibility = Visibility.Visible;
            }
            else
            {
                textBoxNoResponseNumber.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Clears the box only while it still shows the localized placeholder, so a number the user
        /// typed in is kept.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender is cast both ways, with a direct cast and with as. Either gives the same
            // TextBox for the three boxes this handler is attached to.
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "setting_forward_textbox_number"))
            {
                (sender as TextBox).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// An empty box gets the placeholder back. If the placeholder is saved as a number,
        /// checkPhoneNumber strips it to its digits, which may leave an empty string, and
        /// Btn_save_Click then refuses to save.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text does not count as empty here, so a box left with spaces keeps
            // them rather than getting the placeholder back.
            if (string.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_textbox_number");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingPanel));

        /// <summary>
        /// Hides any previous error and reloads the rules from the server every time the panel gets
        /// focus.
        /// </summary>
        public void focus()
        {
            // Debug-level log entry on every focus.
            log.Debug("(SettingPanelForward) Focus");
            labelErrorForward.Text = "";
            labelErrorForward.Visibility = Visibility.Hidden;
            // Hiding the error label first means a label left by a failed save does not survive
            // the reload.
            LoadForwardRules();
        }

        #region utils
        /// <summary>
        /// Refresh settings panel's settings values
        /// </summary>
        public void refresh()
        {
            // Rebuilds every control and list from scratch in base order and assigns a new
            // grid_content. The new container's SizeChanged handler loads the rules once it is
            // laid out.
            SetForwardView();
        }

        /// <summary>
        /// Resize the setting panel
        /// </summary>
        public void resize()
        {
            // Only logs. The narrow and wide layout switch happens in the container's SizeChanged
            // handler instead.
            log.Debug("(SettingPanelForward) resize");
        }

        /// <summary>
        /// Keeps only decimal digits. For example, "+33 (0)6 12" gives "33061". A null input makes
        /// Regex.Replace throw, which is logged, and "" is returned.
        /// </summary>
        public string checkPhoneNumber(string p_number)
        {
            try
            {
                // Without RegexOptions.ECMAScript, .NET's \d matches any Unicode decimal digit,
                // not only ASCII 0 to 9, so such digits are kept as they are.
                Regex rgx = new Regex("[^\\d]");
                // Every other character is removed, including a leading plus. For example, "+33 6
                // 12" gives "33612".
                return rgx.Replace(p_number, "");
            }
            catch (Exception ex)
            {
                // The input is written into the log message as it is, inside brackets.
                log.Error("(SettingPanel::CheckPhoneNumber) Exception occurend when checking phone number [" + p_number + "] : " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Replaces exactly one leading 0 with 33. For example, "0612" gives "33612", while "33612"
        /// and "" are returned unchanged. A null input throws, is logged, and returns "".
        /// </summary>
        public string transformto33(string p_number)
        {
            try
            {

                // Only the first character is checked, so "00" gives "330".
                if (p_number.StartsWith("0"))
                {
                    // Remove(0, 1) drops the leading zero. For example, "0612345678" becomes
                    // "612345678" before "33" is added in front.
                    return "33" + p_number.Remove(0, 1);
                }
                else
                {
                    // Anything not starting with 0 is returned unchanged, including "" and numbers
                    // that already start with 33.
                    return p_number;
                }
            }
            catch (Exception ex)
            {
                log.Error("(SettingPanel::transformto33) Exception occurend when checking phone number [" + p_number + "] : " + ex.Message);
            }
            // Reached only after the catch, so the caller cannot tell an exception apart from an
            // empty input.
            return "";
        }
        #endregion utils

        #region Buttons
        /// <summary>
        /// Builds a fresh ForwardEntity from the controls and patches usr, na and busy, in that
        /// order, with one request each (none for a case left on the "other" item). If a later
        /// request throws, the earlier ones have already been sent, and the catch shows one
        /// generic failure message.
        /// </summary>
        private void Btn_save_Click(object sender, RoutedEventArgs e)
        {           

            // Clean data to send
            forwardEntity = new ForwardEntity();

            // Init Objects
            forwardEntity.data = new ForwardData();
            // Each case gets exactly one forward holding exactly one destination, because every
            // branch below writes through First() on both lists.
            forwardEntity.data.usr = new Usr();
            // The usr case gets one forward with one destination and an empty entity. Its type
            // stays null unless a branch below sets it.
            forwardEntity.data.usr.forwards = new List<DataForward>();
            forwardEntity.data.usr.forwards.Add(new DataForward());
            forwardEntity.data.usr.forwards.First().dests = new List<DataDest>();
            forwardEntity.data.usr.forwards.First().dests.Add(new DataDest());
            forwardEntity.data.usr.forwards.First().dests.First().entity = new DataEntity();
            // Built the same way as usr. The entity type left as null is what the request checks
            // at the end test.
            forwardEntity.data.busy = new Busy();
            forwardEntity.data.busy.forwards = new List<DataForward>();
            forwardEntity.data.busy.forwards.Add(new DataForward());
            forwardEntity.data.busy.forwards.First().dests = new List<DataDest>();
            forwardEntity.data.busy.forwards.First().dests.Add(new DataDest());
            forwardEntity.data.busy.forwards.First().dests.First().entity = new DataEntity();
            // The no-answer case gets the same one-forward, one-destination shape. Its timeout is
            // set further down.
            forwardEntity.data.na = new Na();
            forwardEntity.data.na.forwards = new List<DataForward>();
            forwardEntity.data.na.forwards.Add(new DataForward());
            forwardEntity.data.na.forwards.First().dests = new List<DataDest>();
            forwardEntity.data.na.forwards.First().dests.Add(new DataDest());
            forwardEntity.data.na.forwards.First().dests.First().entity = new DataEntity();

            try
            {

                // The usr destination always gets timeout -1. A timeout is only read from the text
                // box for the no-answer case.
                forwardEntity.data.usr.forwards.First().dests.First().timeout = -1;

                // incoming call

                // Reject
                if (radioButtonAllCallReject.IsChecked == true)
                {
                    // Reject sends NONE with empty data. Clear() leaves the box empty, and the
                    // placeholder comes back only when the box next loses focus.
                    forwardEntity.data.usr.forwards.First().dests.First().entity.type = "NONE";
                    forwardEntity.data.usr.forwards.First().dests.First().entity.data = "";
                    textBoxNumberAllIncomingCall.Clear();
                }
                else if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_my_phone")))
                {
                    // "My phone" sends type PHONE with empty data and leaves the number box
                    // untouched.
                    forwardEntity.data.usr.forwards.First().dests.First().entity.type = "PHONE";
                    forwardEntity.data.usr.forwards.First().dests.First().entity.data = "";
                }
                else if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mevo")))
                {
                    // Voicemail sends type MEVO with the literal data "DEFAULT" and empties the
                    // number box.
                    forwardEntity.data.usr.forwards.First().dests.First().entity.type = "MEVO";
                    forwardEntity.data.usr.forwards.First().dests.First().entity.data = "DEFAULT";
                    textBoxNumberAllIncomingCall.Clear();
                }
                else if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
                {
                    // Numero
                    // A box left empty, or still showing the placeholder, has no digits to forward to.
                    if (checkPhoneNumber(textBoxNumberAllIncomingCall.Text) == "")
                    {
                        // The popup and return happen before any request is built, so a failed
                        // check here sends none of the three cases.
                        Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save"), false);
                        return;
                    }
                    // A number target is sent as type E164, whatever format the user typed.
                    forwardEntity.data.usr.forwards.First().dests.First().entity.type = "E164";
                    // The text is first reduced to digits, and a leading 0 is then replaced by 33.
                    // For example, "06 12-34 56 78" gives "0612345678", which gives "33612345678".
                    forwardEntity.data.usr.forwards.First().dests.First().entity.data = transformto33(checkPhoneNumber(textBoxNumberAllIncomingCall.Text));
                    // The box shows format_number applied to the digit-only text, without the 33
                    // rewrite, while the busy and no-answer boxes below show the 33 form.
                    textBoxNumberAllIncomingCall.Text = Tools.Inst.format_number(checkPhoneNumber(textBoxNumberAllIncomingCall.Text));

                }
                else if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                {
                    // A mobile destination is sent as type USER, with a structured data object
                    // whose dest is "GSM" and whose id is empty, rather than as a plain string.
                    forwardEntity.data.usr.forwards.First().dests.First().entity.type = "USER";
                    // The structured data object carries dest "GSM" and an empty id.
                    // LoadForwardRules reads a GSM property value back as the mobile item.
                    DataOfEntityStructure entity = new DataOfEntityStructure();
                    entity.dest = "GSM";
                    entity.id = "";
                    forwardEntity.data.usr.forwards.First().dests.First().entity.data = entity;
                }

                // Busy
                if (radioButtonBusyDoNothing.IsChecked == true)
                {
                    // Do nothing sends NONE with empty data for the busy case and empties its
                    // number box.
                    forwardEntity.data.busy.forwards.First().dests.First().entity.type = "NONE";
                    forwardEntity.data.busy.forwards.First().dests.First().entity.data = "";
                    textBoxNumberBusy.Clear();
                }
                else if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                {
                    // Busy mobile uses the same USER plus GSM structure as the first case. It has
                    // no timeout check.
                    DataOfEntityStructure entity = new DataOfEntityStructure();
                    entity.dest = "GSM";
                    entity.id = "";
                    forwardEntity.data.busy.forwards.First().dests.First().entity.type = "USER";
                    forwardEntity.data.busy.forwards.First().dests.First().entity.data = entity;
                }
                else if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mevo")))
                {
                    // Voicemail sends MEVO with "DEFAULT" as data.
                    forwardEntity.data.busy.forwards.First().dests.First().entity.type = "MEVO";
                    forwardEntity.data.busy.forwards.First().dests.First().entity.data = "DEFAULT";
                    textBoxNumberBusy.Clear();
                }
                else if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
                {
                    // As in the first case, a box with no digits stops the save before any request
                    // is sent.
                    if (checkPhoneNumber(textBoxNumberBusy.Text) == "")
                    {
                        Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save"), false);
                        return;
                    }
                    forwardEntity.data.busy.forwards.First().dests.First().entity.type = "E164";
                    forwardEntity.data.busy.forwards.First().dests.First().entity.data = transformto33(checkPhoneNumber(textBoxNumberBusy.Text));
                    // The box is rewritten with the value that was sent. For example, "06 12"
                    // becomes "33612".
                    textBoxNumberBusy.Text = transformto33(checkPhoneNumber(textBoxNumberBusy.Text));
                }


                // No response
                if (radioButtonNoResponseDoNothing.IsChecked == true)
                {
                    // NONE with empty data. The timeout is set to -1 just below.
                    forwardEntity.data.na.forwards.First().dests.First().entity.type = "NONE";
                    forwardEntity.data.na.forwards.First().dests.First().entity.data = "";
                    // -1 is the value for "no timeout". On load, LoadForwardRules turns -1 back
                    // into "0".
                    forwardEntity.data.na.forwards.First().dests.First().timeout = -1;
                    // Empties the no-answer number box. The timeout box keeps its text.
                    textBoxNoResponseNumber.Clear();
                }
                else if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mobile")))
                {
                    // Each bound is parsed separately, and non-numeric text throws FormatException
                    // into the outer catch. For example, "20" passes, while "0", "-5" and "301"
                    // fail and return before any request.
                    if (Int32.Parse(textBoxNoResponseTimeout.Text) <= 0 || Int32.Parse(textBoxNoResponseTimeout.Text) > 300)
                    {
                        Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_timeout_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_timeout_message"), false);                        
                        return;
                    }
                    else
                    {
                        // The label is hidden on success in the mobile branch, but this branch
                        // never shows it on failure.
                        labelErrorForward.Visibility = Visibility.Hidden;
                        DataOfEntityStructure entity = new DataOfEntityStructure();
                        entity.dest = "GSM";
                        entity.id = "";
                        forwardEntity.data.na.forwards.First().dests.First().entity.type = "USER";
                        forwardEntity.data.na.forwards.First().dests.First().entity.data = entity;
                    }
                }
                else if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_mevo")))
                {
                    // Check of timeout
                    if (Int32.Parse(textBoxNoResponseTimeout.Text) <= 0 || Int32.Parse(textBoxNoResponseTimeout.Text) > 300)
                    {
                        // Same 1-to-300 check as the mobile branch. A failure returns before any
                        // request.
                        Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_timeout_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_timeout_message"), false);
                        // Only the voicemail branch shows labelErrorForward on a bad timeout. Its
                        // Text is left empty here, and focus() hides it again.
                        labelErrorForward.Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        labelErrorForward.Visibility = Visibility.Hidden;
                        // Voicemail sends MEVO with "DEFAULT" data and empties the number box.
                        forwardEntity.data.na.forwards.First().dests.First().entity.type = "MEVO";
                        forwardEntity.data.na.forwards.First().dests.First().entity.data = "DEFAULT";
                        textBoxNoResponseNumber.Clear();
                    }
                }
                else if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_combobox_number")))
                {
                    // Check of timeout
                    if (Int32.Parse(textBoxNoResponseTimeout.Text) <= 0 || Int32.Parse(textBoxNoResponseTimeout.Text) > 300)
                    {
                        // The timeout is checked before the number, so a bad timeout is reported
                        // even when the number is also empty.
                        Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_timeout_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_timeout_message"), false);                        
                        return;
                    }
                    else if (checkPhoneNumber(textBoxNoResponseNumber.Text) == "")
                    {
                        // An empty number stops the save after the timeout has passed its check.
                        Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save"), false);
                        return;
                    }
                    else
                    {
                        labelErrorForward.Visibility = Visibility.Hidden;
                        // The number is stored in the same digits-then-33 form as the busy case.
                        forwardEntity.data.na.forwards.First().dests.First().entity.type = "E164";
                        forwardEntity.data.na.forwards.First().dests.First().entity.data = transformto33(checkPhoneNumber(textBoxNoResponseNumber.Text));
                        // The no-answer box also shows the 33 form after a save.
                        textBoxNoResponseNumber.Text = transformto33(checkPhoneNumber(textBoxNoResponseNumber.Text));
                    }
                }



                // Si le type de fleche est different de rien
                if (radioButtonNoResponseDoNothing.IsChecked == false)
                {

                    // This runs for every selection except Do nothing, including the "other" item
                    // with its null type. The timeout text must therefore parse even when no na
                    // request is sent.
                    forwardEntity.data.na.forwards.First().dests.First().timeout = Int32.Parse(textBoxNoResponseTimeout.Text);
                }

                // A rule shown as the "other" item matches none of the branches above and keeps
                // a null type: it is not sent, so the server keeps that rule as it is.
                // Request forward usr
                ForwardEntityFormated forwardEntityFormatedUsr = new ForwardEntityFormated();
                // user_id is sent empty in all three requests.
                forwardEntityFormatedUsr.user_id = "";
                // The forward_type strings "usr", "na" and "busy" name the case each request
                // patches. The forwards list is the one built above, not a copy.
                forwardEntityFormatedUsr.forward_type = "usr";
                forwardEntityFormatedUsr.forwards = forwardEntity.data.usr.forwards;
                // Skipped when no branch set the type, which happens when the combo shows the
                // "other" item and Reject is not checked.
                if (forwardEntity.data.usr.forwards.First().dests.First().entity.type != null)
                    Tools.Inst.jmcms.web_services.patchForward(forwardEntityFormatedUsr);

                // Request forward na
                ForwardEntityFormated forwardEntityFormatedNa = new ForwardEntityFormated();
                forwardEntityFormatedNa.user_id = "";
                forwardEntityFormatedNa.forward_type = "na";
                forwardEntityFormatedNa.forwards = forwardEntity.data.na.forwards;
                // The na request goes second, after usr and before busy.
                if (forwardEntity.data.na.forwards.First().dests.First().entity.type != null)
                    Tools.Inst.jmcms.web_services.patchForward(forwardEntityFormatedNa);

                // Request forward busy
                ForwardEntityFormated forwardEntityFormatedBusy = new ForwardEntityFormated();
                forwardEntityFormatedBusy.user_id = "";
                forwardEntityFormatedBusy.forward_type = "busy";
                forwardEntityFormatedBusy.forwards = forwardEntity.data.busy.forwards;
                // The busy request is the last of the three. It is skipped under the same
                // null-type rule.
                if (forwardEntity.data.busy.forwards.First().dests.First().entity.type != null)
                    Tools.Inst.jmcms.web_services.patchForward(forwardEntityFormatedBusy);

                log.Debug("(ButtonSave_Click) Saving forward");
                // The success popup is shown even when all three requests were skipped.
                Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_success_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_success_message"), false);

                log.Debug("(SettingPanel2::Btn_save_Click) saving forward successed");
            }
            catch (Exception ex)
            {
                // Any exception thrown above, from a missing selection, a failed parse or a
                // failing request, ends up here. The user gets a single generic message and only
                // the stack trace is logged.
                Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_not_save"), false);
                // Only the stack trace is logged, not the exception message or type.
                log.Error("(SettingPanel2::Btn_save_Click) Exception occured when saving settings : " + ex.StackTrace);
            }

        }
        #endregion Buttons

        /// <summary>
        /// Writes any object to the console as indented JSON using Json.NET.
        /// </summary>
        private static void Dump(object o) { Console.WriteLine(JsonConvert.SerializeObject(o, Formatting.Indented)); }
        #region Network methods

        public void chooseBaseUrl()
        {

        }

        public bool connect()
        {
            return false;
        }
        #endregion Network methods

        public void show()
        {
        }

        public void hide()
        {
        }
    }
}
