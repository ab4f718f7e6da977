/*
 * Builds a settings panel entirely in code as a WPF grid of twelve star-sized rows. The rows hold
 * a ringtone picker with play and stop preview, a choice of what closing the window does, a
 * start-at-login switch, and an optional call link URL. Each control starts from values stored
 * through Tools.Inst, and the save button writes them back. Saving also edits the current user's
 * Windows Run key and refreshes the MQTT subscription. A SizeChanged handler hides sections
 * according to feature flags and moves the close section up when the ringing section is dropped.
 * refresh() rebuilds every control and replaces grid_content, so hosts must re-read that property
 * afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using log4net;
using System.Windows.Input;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace cti
{
    /// <summary>
    /// @brief     Settings panel
    /// </summary>
    internal class SettingPanelOthers
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingPanel));

        /// <summary>
        /// Root element the host displays; SetOtherView assigns a brand-new Grid here on every
        /// call, so a reference taken before refresh() points at the discarded tree.
        /// </summary>
        public Grid _grid_content;
        public Grid grid_content
        {
            set { _grid_content = value; }
            get { return _grid_content; }
        }
        public bool is_connected;

        private Grid grid_control_container;

        private Rectangle rectangleTitleCTI;

        private Rectangle rectangleTitleClose;

        private Rectangle rectangleTitleLink;

        private TextBlock textBlockTitleCTI;
        private TextBlock textBlockTitleCTIMessage;


        private TextBlock textBlockTitleClose;
        private TextBlock textBlockTitleLink ;

        private TextBlock textBlockTitleCloseMessage ;
        private TextBlock textBlockTitleOpenMessage;
        private TextBlock textBlockTitleRingingMessage ;
        private TextBlock textBlockTitleActivateLink;
        private TextBlock textBlockTitleLinkUrl;
        private CheckBox checkBoxLink;

        private ComboBox comboBoxClose;
        private ComboBox comboBoxRinging;

        private TextBox textBoxUrl;

        /// <summary>
        /// Item sources for the two combo boxes. List&lt;T&gt; raises no change notifications, so
        /// adding to these lists after they are bound does not update the combos.
        /// </summary>
        public List<string> listComboAllClose;
        public List<string> listComboAllRinging;

        private Grid gridCTI;
        private Grid gridClose;
        private Grid gridOpen;
        private Grid gridRinging;
        private Grid gridLinkUrl;
        private Grid gridLinkText;
        private Grid gridLinkActivate;

        private CheckBox checkbox;
        private CheckBox checkBoxOpen;
        private Button button_disconnect;

        private GroupButtonImage gp_btn_two;
        private GroupButtonImage gp_btn_two_stop;
        private Button button_save;

        private TextBlock textVersion;

        private mcms.WebServices.ForwardEntity forwardEntity = new mcms.WebServices.ForwardEntity();




        /// <summary>
        /// The whole control tree is built here, so every field below is assigned once construction
        /// returns.
        /// </summary>
        public SettingPanelOthers()
        {
            SetOtherView();
        }


        /// <summary>
        /// Creates every control, reads stored settings into them and wires the handlers; called by
        /// the constructor and again by refresh(). Sections are added in row order and placed with
        /// Grid.SetRow, while the SizeChanged handler may later move some of them.
        /// </summary>
        private void SetOtherView()
        {
            grid_content = null;
            grid_content = new Grid();

            grid_control_container = null;
            grid_control_container = new Grid();
            // Subscribing before any child exists is harmless because SizeChanged only fires after
            // layout, when all the fields the handler touches have been set.
            grid_control_container.SizeChanged += Grid_control_container_SizeChanged;
            grid_content.Children.Add(grid_control_container);

            grid_control_container.ShowGridLines = false;

            //0 Ringing Title Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            // Star heights are shares of the total 1.81 across all twelve rows. With a 660 px tall
            // host, the 30 px margins leave 600 px, so this title row gets 0.08 / 1.81 × 600 ≈
            // 26.5 px and the ringing row gets 0.25 / 1.81 × 600 ≈ 83 px.
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.08, GridUnitType.Star));

            //1 Ringing Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.25, GridUnitType.Star));

            //2 CTI Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            // A zero star share means this row receives no height, so gridCTI placed here takes no
            // space even when it is visible.
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.00, GridUnitType.Star));

            //3 Close Title Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.08, GridUnitType.Star));


            //4 Close Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.26, GridUnitType.Star));

            //5 Open Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.26, GridUnitType.Star));

            //6 Link Title Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.08, GridUnitType.Star));

            //7 Link Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.2, GridUnitType.Star));

            //8 Link Url Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.1, GridUnitType.Star));

            //9 Link Text Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.2, GridUnitType.Star));

            //10 Button Area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.15, GridUnitType.Star));

            //11 version area
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = (new GridLength(0.15, GridUnitType.Star));



         

            grid_control_container.Margin = new Thickness(30, 30, 30, 30);


            //Alarm
            //Ringing Area Title
            rectangleTitleCTI = new Rectangle();
            // The coloured rectangle and the title text share row 0. Grid draws children in the
            // order they are added, so adding the rectangle first keeps the white text on top of
            // it.
            rectangleTitleCTI.Fill = Tools.Inst.get_color_db("forward_setting_panel_title_background_color");
            grid_control_container.Children.Add(rectangleTitleCTI);
            Grid.SetRow(rectangleTitleCTI, 0);

            textBlockTitleCTI = new TextBlock();

            textBlockTitleCTI.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_cti_title");
            textBlockTitleCTI.Margin = new Thickness(20, 0, 5, 0);
            textBlockTitleCTI.FontSize = 18;
            textBlockTitleCTI.Foreground = Brushes.White;
            textBlockTitleCTI.FontWeight = FontWeights.DemiBold;
            textBlockTitleCTI.VerticalAlignment = VerticalAlignment.Center;
            grid_control_container.Children.Add(textBlockTitleCTI);
            Grid.SetRow(textBlockTitleCTI, 0);

            gridRinging = new Grid();
            gridRinging.ColumnDefinitions.Add(new ColumnDefinition());
            // The columns split the width 0.70 : 1.1. On 540 px of inner width that gives the
            // label 210 px and the combo and preview buttons 330 px.
            gridRinging.ColumnDefinitions.Last().Width = (new GridLength(0.70, GridUnitType.Star));
            gridRinging.ColumnDefinitions.Add(new ColumnDefinition());
            gridRinging.ColumnDefinitions.Last().Width = (new GridLength(1.1, GridUnitType.Star));
          
            gridRinging.Margin = new Thickness(20, 10, 20, 20);

            textBlockTitleRingingMessage = new TextBlock();
            textBlockTitleRingingMessage.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockTitleRingingMessage.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_alarm_text");
            textBlockTitleRingingMessage.FontWeight = FontWeights.DemiBold;
            textBlockTitleRingingMessage.VerticalAlignment = VerticalAlignment.Center;
            textBlockTitleRingingMessage.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlockTitleRingingMessage.TextWrapping = TextWrapping.Wrap;
            // NaN means automatic height, so the wrapped label grows to fit its lines instead of
            // being clipped at a fixed size.
            textBlockTitleRingingMessage.Height = Double.NaN;
            textBlockTitleRingingMessage.Margin = new Thickness(0, 0, 5, 0);
            gridRinging.Children.Add(textBlockTitleRingingMessage);
            Grid.SetColumn(textBlockTitleRingingMessage, 0);
            //Combobox Alarm
            listComboAllRinging = new List<string>();

            // The folder is read beside the executable, as IncomingCallRinger plays from it,
            // whatever the process working directory.
            DirectoryInfo d = new DirectoryInfo(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "ringers\\ring\\"));
            // The ringers folder must exist beside the executable, because GetFiles throws when
            // the directory is missing and nothing in this method catches it.
            FileInfo[] Files = d.GetFiles("*.wav");
            foreach (FileInfo file in Files)
            {
                // Keeps only names that contain a lower-case ".wav", which the ordinal comparison
                // requires. The shown name is the file name with every ".wav" removed, so
                // "Normal.wav" is listed as "Normal". A name whose extension is written in upper
                // case is skipped.
                if (!file.Name.Equals(file.Name.Replace(".wav", "")))
                {
                    listComboAllRinging.Add(file.Name.Replace(".wav", ""));
                }
            }


            comboBoxRinging = new ComboBox();
            comboBoxRinging.ItemsSource = listComboAllRinging;
            comboBoxRinging.SelectionChanged += Combo_ringing_SelectionChanged;
            comboBoxRinging.BorderThickness = new Thickness(0);
            comboBoxRinging.FontWeight = FontWeights.Bold;
            comboBoxRinging.Height = 25;
            comboBoxRinging.VerticalAlignment = VerticalAlignment.Center;
            comboBoxRinging.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // The stored ringer wins when it is non-empty. Otherwise "Normal" is preferred, then
            // the first file found, and that fallback is written back so later reads find a value.
            // With an empty folder and nothing stored, no ringer is chosen and nothing is written.
            // SelectionChanged is already attached, so setting Text here can run stop().
            string value = Tools.Inst.get_str_registry("selected_ringer");
            if (!String.IsNullOrEmpty(value))
            {
                comboBoxRinging.Text = value;
            }
            else if (listComboAllRinging.Contains("Normal"))
            {
                Tools.Inst.set_registry("selected_ringer", listComboAllRinging[listComboAllRinging.IndexOf("Normal")]);
                comboBoxRinging.Text = "Normal";
            }
            else if (listComboAllRinging.Any())
            {
                Tools.Inst.set_registry("selected_ringer", listComboAllRinging.First());
                comboBoxRinging.Text = listComboAllRinging.First();
            }


            gridRinging.Children.Add(comboBoxRinging);
            Grid.SetColumn(comboBoxRinging, 2);



            List<ButtonImage> gp_btn_two_list = new List<ButtonImage>();
            // play and stop match the object-tag signature these buttons take. Both buttons use
            // the same tooltip text key.
            gp_btn_two_list.Add(new ButtonImage("retrieve", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_play_ring"), play, this));

            List<ButtonImage> gp_btn_two_stop_list = new List<ButtonImage>();
            gp_btn_two_stop_list.Add(new ButtonImage("stop", Tools.Inst.get_string_db(Tools.table.language, "tool_tip_play_ring"), stop, this));


            // Losing mouse capture over the ringing area stops any preview that is playing.
            gridRinging.LostMouseCapture += new MouseEventHandler(GridRinging_LostMouseCapture);
            gp_btn_two = new GroupButtonImage(gp_btn_two_list);
            gp_btn_two.grid_content.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            gp_btn_two.grid_content.Margin = new Thickness(90, 0, 0, 0);
            // gridRinging.Height was never set, so it is NaN. Any comparison with NaN is false,
            // which is why the string test is needed. The result is that the NaN branch applies
            // and the button group takes the combo's 25 px.
            if (gridRinging.Height < comboBoxRinging.Height || gridRinging.Height.ToString() == "NaN")
            {
                gp_btn_two.grid_content.Height = comboBoxRinging.Height;
            }
            else
            {
                gp_btn_two.grid_content.Height = gridRinging.Height;
            }
          
            gp_btn_two_stop = new GroupButtonImage(gp_btn_two_stop_list);
            // The play and stop groups share one cell and only one is visible at a time. The stop
            // group starts collapsed, and play() and stop() swap the two.
            gp_btn_two_stop.grid_content.Visibility = System.Windows.Visibility.Collapsed;
            gp_btn_two_stop.grid_content.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            gp_btn_two_stop.grid_content.Margin = new Thickness(90, 0, 0, 0);
            if (gridRinging.Height < comboBoxRinging.Height || gridRinging.Height.ToString() == "NaN")
            {
                gp_btn_two_stop.grid_content.Height = comboBoxRinging.Height;
            }
            else
            {
                gp_btn_two_stop.grid_content.Height = gridRinging.Height;
            }






            gridRinging.Children.Add(gp_btn_two.grid_content);
            gridRinging.Children.Add(gp_btn_two_stop.grid_content);
            Grid.SetColumn(gp_btn_two.grid_content, 1);
            Grid.SetColumn(gp_btn_two_stop.grid_content, 1);
            // Fixes the play group at 25 px whichever branch ran above.
            gp_btn_two.grid_content.Height = 25;

            grid_control_container.Children.Add(gridRinging);

            Grid.SetRow(gridRinging, 1);

            // ---
            //CTI Area
            gridCTI = new Grid();

            // The CTI area starts collapsed. The SizeChanged handler may set it to Hidden, but
            // nothing here makes it visible, and its row has a zero height share in any case.
            gridCTI.Visibility = Visibility.Collapsed;
            gridCTI.ColumnDefinitions.Add(new ColumnDefinition());
            gridCTI.ColumnDefinitions.Last().Width = (new GridLength(0.7, GridUnitType.Star));

            gridCTI.ColumnDefinitions.Add(new ColumnDefinition());
            gridCTI.ColumnDefinitions.Last().Width = (new GridLength(0.6, GridUnitType.Star));

            gridCTI.ColumnDefinitions.Add(new ColumnDefinition());
            gridCTI.ColumnDefinitions.Last().Width = (new GridLength(0.5, GridUnitType.Star));
          
            gridCTI.Margin = new Thickness(20, 10, 20, 20);

            textBlockTitleCTIMessage = new TextBlock();
            textBlockTitleCTIMessage.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockTitleCTIMessage.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_cti_text");
            textBlockTitleCTIMessage.FontWeight = FontWeights.DemiBold;
            textBlockTitleCTIMessage.TextWrapping = TextWrapping.Wrap;
            textBlockTitleCTIMessage.VerticalAlignment = VerticalAlignment.Center;
            gridCTI.Children.Add(textBlockTitleCTIMessage);
            Grid.SetColumn(textBlockTitleCTIMessage, 0);

            checkbox = new CheckBox();
            checkbox.VerticalAlignment = VerticalAlignment.Center;
            // Starts from the stored telephone activation. Its Checked and Unchecked handlers do
            // nothing, and the save handler does not read this box.
            checkbox.IsChecked = Tools.Inst.get_telephone_activation();
            checkbox.Unchecked += Checkbox_Unchecked;
            checkbox.Checked += Checkbox_Checked;
            gridCTI.Children.Add(checkbox);
            Grid.SetColumn(checkbox, 1);


            


            grid_control_container.Children.Add(gridCTI);
            Grid.SetRow(gridCTI, 2);


            //Close

            //Close Area Title
            rectangleTitleClose = new Rectangle();
            rectangleTitleClose.Fill = Tools.Inst.get_color_db("forward_setting_panel_title_background_color");
            grid_control_container.Children.Add(rectangleTitleClose);
            Grid.SetRow(rectangleTitleClose, 3);

            textBlockTitleClose = new TextBlock();
            textBlockTitleClose.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_close_title");
            textBlockTitleClose.Margin = new Thickness(20, 0, 5, 0);
            textBlockTitleClose.FontSize = 18;
            textBlockTitleClose.Foreground = Brushes.White;
            textBlockTitleClose.FontWeight = FontWeights.DemiBold;
            textBlockTitleClose.VerticalAlignment = VerticalAlignment.Center;
            grid_control_container.Children.Add(textBlockTitleClose);
            Grid.SetRow(textBlockTitleClose, 3);
            // ------------------------------------------

            gridClose = new Grid();

            gridClose.ColumnDefinitions.Add(new ColumnDefinition());
            gridClose.ColumnDefinitions.Last().Width = (new GridLength(0.7, GridUnitType.Star));

            gridClose.ColumnDefinitions.Add(new ColumnDefinition());
            gridClose.ColumnDefinitions.Last().Width = (new GridLength(0.6, GridUnitType.Star));

            gridClose.ColumnDefinitions.Add(new ColumnDefinition());
            gridClose.ColumnDefinitions.Last().Width = (new GridLength(0.5, GridUnitType.Star));
         
            gridClose.Margin = new Thickness(20, 10, 20, 20);
            gridClose.VerticalAlignment = VerticalAlignment.Center;


            textBlockTitleCloseMessage = new TextBlock();
            textBlockTitleCloseMessage.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockTitleCloseMessage.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_close_text");
            textBlockTitleCloseMessage.FontWeight = FontWeights.DemiBold;
            textBlockTitleCloseMessage.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlockTitleCloseMessage.TextWrapping = TextWrapping.Wrap;
            textBlockTitleCloseMessage.Height = Double.NaN;
            textBlockTitleCloseMessage.VerticalAlignment = VerticalAlignment.Center;
            textBlockTitleCloseMessage.Margin = new Thickness(0, 0, 10, 0);
            gridClose.Children.Add(textBlockTitleCloseMessage);
            Grid.SetColumn(textBlockTitleCloseMessage, 0);

            //Combobox Close Parameter
            listComboAllClose = new List<string>();
            // Item order matters: index 0 is the taskbar choice and index 1 is exit, which both
            // the stored "closing" value mapping below and the save handler rely on.
            listComboAllClose.Add(Tools.Inst.get_string_db(Tools.table.language, "setting_close_taskbar"));
            listComboAllClose.Add((Tools.Inst.get_string_db(Tools.table.language, "setting_close_exit")));


            comboBoxClose = new ComboBox();
            comboBoxClose.ItemsSource = listComboAllClose;
            comboBoxClose.SelectionChanged += Combo_close_SelectionChanged;
            comboBoxClose.BorderThickness = new Thickness(0);
            comboBoxClose.FontWeight = FontWeights.Bold;
            comboBoxClose.Height = 25;
            comboBoxClose.VerticalAlignment = VerticalAlignment.Center;
            comboBoxClose.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            gridClose.Children.Add(comboBoxClose);
            Grid.SetColumn(comboBoxClose, 1);

            // Only the exact stored value "exit" selects the exit item; any other stored text
            // falls back to the taskbar item.
            if (Tools.Inst.get_str_registry("closing").Equals("exit"))
            {
                comboBoxClose.SelectedIndex = 1;
            }
            else
            {
                comboBoxClose.SelectedIndex = 0;
            }

            

            grid_control_container.Children.Add(gridClose);
            Grid.SetRow(gridClose, 4);
            // ------------------------------------------

            gridOpen = new Grid();
            gridOpen.ColumnDefinitions.Add(new ColumnDefinition());
            gridOpen.ColumnDefinitions.Last().Width = (new GridLength(0.7, GridUnitType.Star));

            gridOpen.ColumnDefinitions.Add(new ColumnDefinition());
            gridOpen.ColumnDefinitions.Last().Width = (new GridLength(0.6, GridUnitType.Star));

            gridOpen.ColumnDefinitions.Add(new ColumnDefinition());
            gridOpen.ColumnDefinitions.Last().Width = (new GridLength(0.5, GridUnitType.Star));
          
            gridOpen.Margin = new Thickness(20, 10, 20, 20);
            gridOpen.VerticalAlignment = VerticalAlignment.Center;

            textBlockTitleOpenMessage = new TextBlock();
            textBlockTitleOpenMessage.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockTitleOpenMessage.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_open_text");
            textBlockTitleOpenMessage.FontWeight = FontWeights.DemiBold;
            textBlockTitleOpenMessage.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlockTitleOpenMessage.TextWrapping = TextWrapping.Wrap;
            textBlockTitleOpenMessage.Height = Double.NaN;
            textBlockTitleOpenMessage.VerticalAlignment = VerticalAlignment.Top;
            textBlockTitleOpenMessage.Margin = new Thickness(0, 0, 10, 0);

            gridOpen.Children.Add(textBlockTitleOpenMessage);
            Grid.SetColumn(textBlockTitleOpenMessage, 0);

            checkBoxOpen = new CheckBox();
            checkBoxOpen.VerticalAlignment = VerticalAlignment.Center;
            // This initial value is replaced further down by the stored "dont_open_activate" flag.
            checkBoxOpen.IsChecked = Tools.Inst.get_telephone_activation();

            gridOpen.Children.Add(checkBoxOpen);
            Grid.SetColumn(checkBoxOpen, 1);
            

            grid_control_container.Children.Add(gridOpen);
            Grid.SetRow(gridOpen, 5);


            //Link
            //Link Area Title
            rectangleTitleLink = new Rectangle();
            rectangleTitleLink.Fill = Tools.Inst.get_color_db("forward_setting_panel_title_background_color");
            grid_control_container.Children.Add(rectangleTitleLink);
            Grid.SetRow(rectangleTitleLink, 6);

            textBlockTitleLink = new TextBlock();
            textBlockTitleLink.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_link_title");
            textBlockTitleLink.Margin = new Thickness(20, 0, 5, 0);
            textBlockTitleLink.FontSize = 18;
            textBlockTitleLink.Foreground = Brushes.White;
            textBlockTitleLink.FontWeight = FontWeights.DemiBold;
            textBlockTitleLink.VerticalAlignment = VerticalAlignment.Center;
            grid_control_container.Children.Add(textBlockTitleLink);
            Grid.SetRow(textBlockTitleLink, 6);




            //Link Activate Area
            gridLinkActivate = new Grid();
            gridLinkActivate.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkActivate.ColumnDefinitions.Last().Width = (new GridLength(0.7, GridUnitType.Star));

            gridLinkActivate.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkActivate.ColumnDefinitions.Last().Width = (new GridLength(0.6, GridUnitType.Star));

            gridLinkActivate.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkActivate.ColumnDefinitions.Last().Width = (new GridLength(0.5, GridUnitType.Star));

            // The bottom margin is zero so that the URL rows below sit directly under this
            // checkbox line.
            gridLinkActivate.Margin = new Thickness(20, 10, 20, 0);
            gridLinkActivate.VerticalAlignment = VerticalAlignment.Center;

            textBlockTitleActivateLink = new TextBlock();
            textBlockTitleActivateLink.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockTitleActivateLink.Text = "Activer le lien";
            textBlockTitleActivateLink.FontWeight = FontWeights.DemiBold;
            textBlockTitleActivateLink.TextWrapping = TextWrapping.WrapWithOverflow;
            textBlockTitleActivateLink.VerticalAlignment = VerticalAlignment.Top;
            textBlockTitleActivateLink.Margin = new Thickness(0, 0, 10, 0);
            Grid.SetColumn(textBlockTitleActivateLink, 0);
            gridLinkActivate.Children.Add(textBlockTitleActivateLink);
            

            checkBoxLink = new CheckBox();
            checkBoxLink.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            checkBoxLink.FontWeight = FontWeights.DemiBold;
            checkBoxLink.VerticalAlignment = VerticalAlignment.Center;
            checkBoxLink.Margin = new Thickness(0, 0, 10, 0);
            // Click fires only on user interaction. Setting IsChecked from the stored flag further
            // down therefore does not run this handler, and that code sets the URL rows'
            // visibility itself.
            checkBoxLink.Click += CheckBoxLink_Click;
            gridLinkActivate.Children.Add(checkBoxLink);
            Grid.SetColumn(checkBoxLink, 1);

            grid_control_container.Children.Add(gridLinkActivate);
            Grid.SetRow(gridLinkActivate, 7);



            //Link Url Area
            gridLinkUrl = new Grid();
            gridLinkUrl.ColumnDefinitions.Add(new ColumnDefinition());
            // The three columns split 0.02 : 0.1 : 0.01. On 500 px of width that is about 77 px
            // for the label, 385 px for the text box and 38 px of empty space on the right.
            gridLinkUrl.ColumnDefinitions.Last().Width = (new GridLength(0.02, GridUnitType.Star));

            gridLinkUrl.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkUrl.ColumnDefinitions.Last().Width = (new GridLength(0.1, GridUnitType.Star));

            gridLinkUrl.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkUrl.ColumnDefinitions.Last().Width = (new GridLength(0.01, GridUnitType.Star));

            gridLinkUrl.Margin = new Thickness(20, 0, 20, 0);
            gridLinkUrl.VerticalAlignment = VerticalAlignment.Top;

            textBlockTitleLinkUrl = new TextBlock();
            textBlockTitleLinkUrl.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockTitleLinkUrl.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_link_text");
            textBlockTitleLinkUrl.FontWeight = FontWeights.DemiBold;
            textBlockTitleLinkUrl.TextWrapping = TextWrapping.WrapWithOverflow;
            textBlockTitleLinkUrl.VerticalAlignment = VerticalAlignment.Top;
            textBlockTitleLinkUrl.Margin = new Thickness(0, 0, 10, 0);
            Grid.SetColumn(textBlockTitleLinkUrl, 0);
            gridLinkUrl.Children.Add(textBlockTitleLinkUrl);
            

            textBoxUrl = new TextBox();
            textBoxUrl.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBoxUrl.FontWeight = FontWeights.DemiBold;
            textBoxUrl.TextWrapping = TextWrapping.WrapWithOverflow;
            textBoxUrl.VerticalAlignment = VerticalAlignment.Top;
            // The stored URL is shown even while the link is turned off, so switching the link
            // back on brings up the last saved address.
            textBoxUrl.Text = Tools.Inst.get_str_registry("url_call");
            textBoxUrl.Margin = new Thickness(0, 0, 10, 0);
            gridLinkUrl.Children.Add(textBoxUrl);
            Grid.SetColumn(textBoxUrl, 1);

            grid_control_container.Children.Add(gridLinkUrl);
            Grid.SetRow(gridLinkUrl, 8);


            //Link Text Area
            gridLinkText = new Grid();
            gridLinkText.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkText.ColumnDefinitions.Last().Width = (new GridLength(0.02, GridUnitType.Star));

            gridLinkText.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkText.ColumnDefinitions.Last().Width = (new GridLength(0.1, GridUnitType.Star));

            gridLinkText.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkText.ColumnDefinitions.Last().Width = (new GridLength(0.01, GridUnitType.Star));

            gridLinkText.Margin = new Thickness(20, 0, 20, 0);
            gridLinkText.VerticalAlignment = VerticalAlignment.Top;

            TextBlock textBlockUrlTest = new TextBlock();
            textBlockUrlTest.FontSize = Tools.Inst.get_double_db("forward_setting_panel_text_block_subtitle_font_size");
            textBlockUrlTest.Text = Tools.Inst.get_string_db(Tools.table.language, "setting_link_protoc_text");
            textBlockUrlTest.FontWeight = FontWeights.DemiBold;
            textBlockUrlTest.TextWrapping = TextWrapping.WrapWithOverflow;
            textBlockUrlTest.VerticalAlignment = VerticalAlignment.Top;
            textBlockUrlTest.Margin = new Thickness(0, 0, 10, 0);
            // Placed in column 1 so the hint text lines up under the URL text box rather than
            // under its label.
            Grid.SetColumn(textBlockUrlTest, 1);
            gridLinkText.Children.Add(textBlockUrlTest);

            grid_control_container.Children.Add(gridLinkText);
            Grid.SetRow(gridLinkText, 9);
            // ------------------------------------------

            if (Tools.Inst.get_str_registry("link_activate").Equals("true"))
            {
                // Hidden rather than Collapsed keeps the rows' star-sized space reserved, so
                // toggling the link does not shift the button and version rows.
                checkBoxLink.IsChecked = true;

                gridLinkUrl.Visibility = Visibility.Visible;
                gridLinkText.Visibility = Visibility.Visible;
            }
            else
            {
                checkBoxLink.IsChecked = false;

                gridLinkUrl.Visibility = Visibility.Hidden;
                gridLinkText.Visibility = Visibility.Hidden;
            }

            // Only the exact text "true" turns the box on; any other stored value leaves it off.
            if (Tools.Inst.get_str_registry("dont_open_activate").Equals("true"))
            {
                checkBoxOpen.IsChecked = true;
            }
            else
            {
                checkBoxOpen.IsChecked = false;
            }

            //Button Save
            button_save = new Button();
            button_save.Style = (Style)Application.Current.Resources["RoundedButton"];
            button_save.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_button_save");
            button_save.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            button_save.BorderThickness = new Thickness(0);
            button_save.Foreground = Brushes.White;
            button_save.FontWeight = FontWeights.DemiBold;
            button_save.Background = Tools.Inst.get_color_db("forward_setting_panel_title_background_color");
            button_save.Width = 150;
            button_save.Height = 40;
            button_save.FontSize = 18;
            button_save.Click += Btn_save_Click;

            grid_control_container.Children.Add(button_save);
            Grid.SetRow(button_save, 10);

            //version
            Border borderV = new Border();
            borderV.VerticalAlignment = VerticalAlignment.Bottom;
            textVersion = new TextBlock();
            // The version text is read from the user_param table, not from the language table used
            // for the other labels.
            string ver = Tools.Inst.get_string_db(Tools.table.user_param, "version");
            textVersion.Text = "Version : " + ver;
            textVersion.TextAlignment = TextAlignment.Right;
            borderV.Child = textVersion ;          
            textVersion.FontSize = 16;
            // ------------------------------------------      
            grid_control_container.Children.Add(borderV);
            Grid.SetRow(borderV, 11);
            //Button Disconnect
            button_disconnect = new Button();
            button_disconnect.Style = (Style)Application.Current.Resources["RoundedButton"];
            button_disconnect.Content = Tools.Inst.get_string_db(Tools.table.language, "setting_forward_button_disconnect");
            button_disconnect.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            button_disconnect.BorderThickness = new Thickness(0);
            button_disconnect.Foreground = Brushes.White;
            button_disconnect.FontWeight = FontWeights.DemiBold;
            button_disconnect.Background = Tools.Inst.get_color_db("forward_setting_panel_title_background_color");
            button_disconnect.Width = 150;
            button_disconnect.Height = 40;
            button_disconnect.FontSize = 18;
            // The disconnect button gets its style and click handler here, but this method adds it
            // to no container.
            button_disconnect.Click += Btn_disconnect_Click;
            // ------------------------------------------


        }

        /// <summary>
        /// Shows or hides both URL rows to match the link checkbox. A plain CheckBox is two-state,
        /// so IsChecked.Value does not meet null here.
        /// </summary>
        private void CheckBoxLink_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked.Value)
            {
                gridLinkUrl.Visibility = Visibility.Visible;
                gridLinkText.Visibility = Visibility.Visible;
            }
            else
            {
                gridLinkUrl.Visibility = Visibility.Hidden;
                gridLinkText.Visibility = Visibility.Hidden;
            }
        }



        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Saves the panel's settings in a fixed order. The ringer and closing choice are stored
        /// first, then the URL is checked. A rejected URL ends the method after those two are
        /// already saved but before the link, start-up, subscription and success steps run.
        /// </summary>
        private void Btn_save_Click(object sender, RoutedEventArgs e)
        {

            // Stores the combo's displayed text, which is the file name without ".wav", the same
            // form play() passes to the ringer.
            Tools.Inst.set_registry("selected_ringer", comboBoxRinging.Text.ToString());

            // The selected value is the localized string itself, so it is matched against the same
            // localized taskbar text used to fill the list. Any other selection counts as exit.
            if (comboBoxClose.SelectedValue.Equals(Tools.Inst.get_string_db(Tools.table.language, "setting_close_taskbar")))
            {
                ((MainWindow)(Application.Current.MainWindow)).edit_closing("taskbar");
            }
            else
            {
                ((MainWindow)(Application.Current.MainWindow)).edit_closing("exit");
            }


            string value = textBoxUrl.Text.Trim();
            if (value != "" && !(value.StartsWith("https://") || value.StartsWith("http://")))
            {
                Tools.Inst.popupMessage.show("Problème d'enregistrement", "Votre url n'a pas la bonne forme", false);

                return;
            }

            // The URL is stored only while the link is on. Switching the link off keeps the
            // previously stored URL in the registry.
            if (checkBoxLink.IsChecked.Value)
            {
                Tools.Inst.set_registry("link_activate", "true");
                Tools.Inst.set_registry("url_call", value);

            }
            else
            {
                Tools.Inst.set_registry("link_activate", "false");
            }

            // When the don't-open flag is set, both start-up entries are deleted from the current
            // user's Run key. A missing value is detected with GetValue, so DeleteValue is called
            // only for names that exist.
            if (checkBoxOpen.IsChecked.Value)
            {
                Tools.Inst.set_registry("dont_open_activate", "true");

                using RegistryKey currentuser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                // The Run key is opened writable because this branch deletes values from it; the
                // using declaration releases the key when the branch ends.
                if (currentuser.GetValue("Pelleza CTI") != null)
                {
                    currentuser.DeleteValue("Pelleza CTI");
                }

                if (currentuser.GetValue("Pelleza Softphone") != null)
                {
                    currentuser.DeleteValue("Pelleza Softphone");
                }

            }
            else
            {
                Tools.Inst.set_registry("dont_open_activate", "false");

                using RegistryKey currentuser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                if (currentuser.GetValue("Pelleza CTI") != null)
                {
                    currentuser.DeleteValue("Pelleza CTI");
                }

                // When the flag is off, the older start-up name is removed and the running
                // executable's path is written under the other name. The path is wrapped in quotes
                // so that a path containing spaces still starts correctly at login.
                currentuser.SetValue("Pelleza Softphone", "\"" + Environment.ProcessPath + "\"");

            }

            // The telephone activation is re-read and handed to the MQTT client to refresh its
            // subscription. The success popup is shown only after every earlier step has finished.
            bool value_telephone = Tools.Inst.get_telephone_activation();
            Tools.Inst.jmcms.mqtt.RefreshSub(value_telephone);
            Tools.Inst.popupMessage.show(Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_success_title"), Tools.Inst.get_string_db(Tools.table.language, "setting_forward_error_success_message"), false);
        }

        /// <summary>
        /// Stops the preview when the ringing area loses mouse capture; stop() takes no tag, so
        /// null is passed.
        /// </summary>
        private void GridRinging_LostMouseCapture(object sender, RoutedEventArgs e)
        {
            stop(null);
        }


        /// <summary>
        /// Plays the ringer named in the combo through IncomingCallRinger, then shows the stop
        /// button group in place of the play group.
        /// </summary>
        public void play(object tag)
        {
            IncomingCallRinger.StartRinging_file(comboBoxRinging.Text);
            gp_btn_two_stop.grid_content.Visibility = Visibility.Visible;
            gp_btn_two.grid_content.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops playback and shows the play group again. The null checks matter because setting
        /// the combo's text during the first build fires SelectionChanged before either button
        /// group exists.
        /// </summary>
        public void stop(object tag)
        {
            IncomingCallRinger.StopRinging_file();


            if (gp_btn_two_stop != null)
            {
                gp_btn_two_stop.grid_content.Visibility = Visibility.Collapsed;
            }
            if (gp_btn_two != null)
            {
                gp_btn_two.grid_content.Visibility = Visibility.Visible;

            }

        }






        private void Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void Checkbox_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Grid_control_container_SizeChanged
        /// </summary>
        private void Grid_control_container_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            // Reapplied on every resize. Without double-telephone activation the CTI area is
            // hidden, and nothing in this class makes it visible again.
            if (!Tools.Inst.activate_double_telephone())
            {
                gridCTI.Visibility = Visibility.Hidden;
            }


            // With CTI off, the ringing title and ringing section are collapsed so that their rows
            // show nothing.
            if (!MainWindow.activCTI)
            {
                //CTI DISABLED

                //Hide
                rectangleTitleCTI.Visibility = Visibility.Collapsed;
                textBlockTitleCTI.Visibility = Visibility.Collapsed;
                gridRinging.Visibility = Visibility.Collapsed;


                //Replace
                Grid.SetRow(rectangleTitleClose, 1);
                // Moves the close title up to row 1 and the close section to row 2, into the
                // places the ringing section used. Nothing here moves them back, so only
                // rebuilding through refresh() restores the first layout.
                Grid.SetRow(textBlockTitleClose, 1);
                Grid.SetRow(gridClose, 2);

            }




        }




        /// <summary>
        /// The close choice is read only when saving, so changing the selection does nothing
        /// straight away.
        /// </summary>
        private void Combo_close_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }



        /// <summary>
        /// Picking another ringer stops any preview that is playing, so the play button never stays
        /// hidden behind a stale stop button.
        /// </summary>
        private void Combo_ringing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            stop(null);
        }



        /// <summary>
        /// Focus
        /// </summary>
        public void focus()
        {
            // Only logs; focusing the panel changes no state.
            log.Debug("(SettingPanelOther) Focus");
        }

        /// <summary>
        /// refresh
        /// </summary>
        public void refresh()
        {
            // Rebuilds every control and assigns a new grid_content. The old tree and its handlers
            // stay with whoever still holds it, and the new tree must be fetched again to be
            // shown.
            SetOtherView();
        }




        /// <summary>
        /// resize
        /// </summary>
        public void resize()
        {
            // Only logs; layout reacts to size changes through the SizeChanged handler instead.
            log.Debug("(SettingPanelOther) resize");
        }




        /// <summary>
        /// CheckPhoneNumber
        /// </summary>
        public string checkPhoneNumber(string p_number)
        {
            // Removes every character that is not a decimal digit. For "+33 (0)6-12" the result is
            // "330612". A null input makes Regex.Replace throw, which is logged and turned into an
            // empty string.
            try
            {
                // Without ECMAScript options, \d also matches Unicode decimal digits from other
                // scripts, so those digits are kept as well.
                Regex digitsOnly = new Regex(@"[^\d]");
                return digitsOnly.Replace(p_number, "");
            }
            catch (Exception ex)
            {
                log.Error("(SettingPanel::CheckPhoneNumber) Exception occurend when checking phone number [" + p_number + "] : " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Disconnects the main window, clears the shared client, starts a new copy of this
        /// executable and asks the application to shut down. Shutdown returns to this handler, so
        /// the statements after it still run.
        /// </summary>
        private void Btn_disconnect_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).disconnect();
            Tools.Inst.jmcms = null;
            System.Diagnostics.Process.Start(Environment.ProcessPath);
            Application.Current.Shutdown();
            
            // The disconnect flag is stored as the double 1 and is written after the new process
            // has already been started.
            Tools.Inst.set_registry("fromDisconnect", 1d);

            // A fresh MainWindow replaces the current one, and it gets a new LoginWindow whose
            // bookmarks are reset.
            Application.Current.MainWindow = new MainWindow();

            MainWindow m = (MainWindow)Application.Current.MainWindow;

            m.loginWindow = new LoginWindow(false);
            m.loginWindow.reset_bookmarks();
        }



        public void chooseBaseUrl()
        {
        }

        public Boolean connect()
        {
            
            // Performs no connection and always reports false.
            return false;
        }

        public void show()
        {

        }

        public void hide()
        {

        }




    }
}
