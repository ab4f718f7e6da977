/*
 * Builds and runs a modal WPF form for entering a new directory contact and sending it to the
 * server. The constructor creates every control in initControls, lays them out in setControls, and
 * sizes them through resize. While a text box is untouched, it holds a localized hint as its own
 * text. Every method that reads or resets a field compares against that same language key to tell
 * a hint from real input. The owner opens the form with show or show(number). Save validates the
 * names, then add_contact checks each field and sends a DataContactUser; on success the form is
 * cleared and hidden, and the directory list is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using mcms.WebServices;
using System.Text.RegularExpressions;


namespace cti
{
    /// <summary>
    /// Inherits grid_content, grid_backgroud, is_show and hide from PopUpGenericModal. This class
    /// fills grid_content with its own form and uses the other three to show and hide itself.
    /// </summary>
    class AddContactPopup : PopUpGenericModal
    {
        /// <summary>
        /// One static logger for the class, named after its type. Only the save path and the e-mail
        /// check write to it, and every call here logs at error level.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(AddContactPopup));
        /// <summary>
        /// grid_form is the single child this class adds to grid_content. Its row 0 holds the
        /// title, and row 1 holds grid_user_info with all fields, the error line and the buttons.
        /// </summary>
        public Grid grid_form;
        public Grid grid_user_info;
        StackPanel stackPanelForm;

        /// <summary>
        /// Each grid_line_N is one horizontal band of grid_user_info, placed in row N−1. Each has
        /// its own column split, so bands can hold different numbers of fields.
        /// </summary>
        public Grid grid_line_1;
        public Grid grid_line_2;
        public Grid grid_line_3;
        public Grid grid_line_4;
        public Grid grid_line_5;
        public Grid grid_line_6;

        private Rectangle rectangleTitle;
        private TextBlock textBlockAddContact;
        private TextBlock textBlockShareContact;
        private CheckBox checkBoxShareContact;

        /// <summary>
        /// Every text box starts with a localized hint as its Text. An untouched field is therefore
        /// recognised by being equal to that hint, not by being empty, and that is the state
        /// add_contact and the focus handlers test.
        /// </summary>
        private TextBox textBoxFirstname;
        private TextBox textBoxLastname;
        private TextBox textBoxMobile;
        private TextBox textBoxLongNumber;
        private TextBox textBoxCompany;
        private TextBox textBoxMail;
        private TextBox textBoxOtherNumber;
        private TextBox textBoxWebsite;
        private TextBox textBoxOtherInfo;
        private TextBox textBoxCity;
        private TextBox textBoxPostalCode;
        private TextBox textBoxFaxNumber;
        private TextBox textBoxAdress;
        /// <summary>
        /// Sits in row 7 of grid_user_info. setErrorMessage writes both its text and its
        /// visibility, and add_contact also clears its text directly.
        /// </summary>
        private TextBlock textBlockError;

        /// <summary>
        /// Its items are plain strings, and their positions, not their contents, decide the
        /// civility code sent to the server.
        /// </summary>
        private ComboBox comboBoxCivility;

        /// <summary>
        /// Holds Cancel and Save side by side and is placed in row 8 of grid_user_info.
        /// </summary>
        StackPanel stackPanelButton;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// Assigned from outside; nothing in this class sets it. It is the only link from this form
        /// back to the list it feeds, and buttonOK_Click reloads the personal list through it after
        /// a save.
        /// </summary>
        public DirectoryPanel directory;

        /// <summary>
        /// Only allocates the controls; no property, handler or parent is set here. setControls and
        /// the handlers dereference every field created here, so skipping this call leaves them
        /// null and the first access throws a NullReferenceException.
        /// </summary>
        public void initControls()
        {
            grid_form = new Grid();
            grid_user_info = new Grid();
            this.stackPanelForm = new StackPanel();
            this.grid_line_1 = new Grid();
            this.grid_line_2 = new Grid();
            this.grid_line_3 = new Grid();
            this.grid_line_4 = new Grid();
            this.grid_line_5 = new Grid();
            this.grid_line_6 = new Grid();

            this.rectangleTitle = new Rectangle();
            this.textBlockAddContact = new TextBlock();
            this.textBlockShareContact = new TextBlock();
            this.checkBoxShareContact = new CheckBox();
            this.comboBoxCivility = new ComboBox();
            this.textBoxFirstname = new TextBox();
            this.textBoxLastname = new TextBox();
            this.textBoxLongNumber = new TextBox();
            this.textBoxMobile = new TextBox();
            this.textBoxFaxNumber = new TextBox();
            this.textBoxOtherNumber = new TextBox();
            this.textBoxMail = new TextBox();
            this.textBoxCompany = new TextBox();
            this.textBoxWebsite = new TextBox();
            this.textBoxOtherInfo = new TextBox();
            this.textBoxAdress = new TextBox();
            this.textBoxPostalCode = new TextBox();
            this.textBoxCity = new TextBox();
            this.textBlockError = new TextBlock();

            this.stackPanelButton = new StackPanel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
        }
        /// <summary>
        /// Configures every control created by initControls, nests the line grids in grid_user_info
        /// and grid_user_info in grid_form, then hands grid_form to grid_content. Sizes and fonts
        /// are read by key from Tools.Inst, so one setting can drive several controls. resize at
        /// the end applies the zoom-dependent sizes.
        /// </summary>
        public void setControls()
        {
            // BrushConverter.ConvertFrom returns object, hence the cast. The same light grey
            // string is parsed again for grid_user_info and the stack panels, and each call
            // produces its own brush.
            this.grid_form.Background = (Brush)new BrushConverter().ConvertFrom("#f6f6f6");
            // The title row and the form row are sized 0.13 : 1, so the title gets about 0.13 /
            // 1.13 ≈ 11.5% of the form height.
            this.grid_form.RowDefinitions.Add(new RowDefinition());
            this.grid_form.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Star);
            this.grid_form.RowDefinitions.Add(new RowDefinition());
            this.grid_form.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            this.rectangleTitle.Fill = Brushes.White;
            // The rectangle and the title text both sit in row 0. WPF draws later children on top,
            // so adding the rectangle first keeps it as the white backdrop behind the text.
            Grid.SetRow(this.rectangleTitle, 0);
            this.grid_form.Children.Add(this.rectangleTitle);


            this.textBlockAddContact.Text = "Ajouter un contact";
            this.textBlockAddContact.Foreground = (Brush)new BrushConverter().ConvertFrom("#78b957");
            this.textBlockAddContact.VerticalAlignment = VerticalAlignment.Center;
            // The 30-pixel left margin indents the title from the popup edge. Center alignment
            // keeps it in the middle of the star-sized title row as the popup height changes with
            // zoom.
            this.textBlockAddContact.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(this.textBlockAddContact, 0);
            this.grid_form.Children.Add(this.textBlockAddContact);

            // Nine auto-sized rows: 0–5 are the field lines, 6 stays empty, 7 is the error line
            // and 8 is the buttons. The row indices set on the children below must match this
            // layout.
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            // With GridUnitType.Auto the numeric value is ignored, so this row sizes to its
            // content like the others.
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Auto);
            this.grid_user_info.RowDefinitions.Add(new RowDefinition());
            this.grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            this.grid_user_info.Background = (Brush)new BrushConverter().ConvertFrom("#f6f6f6");
            // The margin is 20 on the left and 10 on the right. It comes on top of the per-box
            // margins inside each line grid.
            this.grid_user_info.Margin = new Thickness(20, 0, 10, 0);
            Grid.SetRow(this.grid_user_info, 1);
            this.grid_form.Children.Add(this.grid_user_info);


            this.stackPanelForm.Background = (Brush)new BrushConverter().ConvertFrom("#f6f6f6");
            // stackPanelForm is configured but never added to the visual tree in this class.
            this.stackPanelForm.Height = 200;
            this.stackPanelForm.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(this.stackPanelForm, 0);

            // Column 0 is Auto and fits the label. Column 1 is the only star column, so the 13 has
            // no effect by itself and the column takes all remaining width for the check box.
            this.grid_line_1.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_1.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);
            this.grid_line_1.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_1.ColumnDefinitions.Last().Width = new GridLength(13, GridUnitType.Star);

            this.textBlockShareContact.Text = "Partager le contact avec l'entreprise";
            this.textBlockShareContact.Margin = new Thickness(10, 10, 0, 0);
            // Font sizes here use the raw configured value. Only the title and the error line are
            // later multiplied by the zoom in resize, so these controls do not scale.
            this.textBlockShareContact.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.grid_line_1.Children.Add(this.textBlockShareContact);
            Grid.SetColumn(this.textBlockShareContact, 0);

            this.checkBoxShareContact.Margin = new Thickness(20, 15, 0, 0);
            this.grid_line_1.Children.Add(this.checkBoxShareContact);
            Grid.SetColumn(this.checkBoxShareContact, 1);

            Grid.SetRow(this.grid_line_1, 0);
            this.grid_user_info.Children.Add(this.grid_line_1);

            // One Auto column for the civility list, then two equal star columns. With 400 pixels
            // left after the combo box, first name and last name get 200 each.
            this.grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);
            this.grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            this.grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            // The order of this list fixes the civility codes chosen in add_contact. Index 0 is a
            // prompt, not a value.
            List<string> civilityList = new List<string>() { "Civilité", "Madame", "Mademoiselle", "Monsieur" };
            this.comboBoxCivility.ItemsSource = civilityList;
            // Index 0 selects the prompt text, which add_contact maps to an empty civility. Cancel
            // and clear set it back to 0.
            this.comboBoxCivility.SelectedIndex = 0;
            this.comboBoxCivility.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.comboBoxCivility.Margin = new Thickness(10, 10, 5, 5);
            this.grid_line_2.Children.Add(this.comboBoxCivility);
            Grid.SetColumn(this.comboBoxCivility, 0);


            // The hint is the initial text, shown in the inactive colour. The GotFocus handler
            // clears it only when the text still equals this same language entry.
            this.textBoxFirstname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname");
            this.textBoxFirstname.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxFirstname.GotFocus += Text_box_firstname_GotFocus;
            this.textBoxFirstname.LostFocus += Text_box_firstname_LostFocus;
            this.textBoxFirstname.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            // Every field box shares the add_contact_popup_textbox_form height, so one setting
            // changes all lines at once.
            this.textBoxFirstname.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxFirstname.Margin = new Thickness(0, 10, 5, 5);
            // These MaxLength values cap user typing per field: 140 for names, company, e-mail and
            // city, 20 for phone numbers, 220 for website and other information, and 15 for the
            // postal code.
            this.textBoxFirstname.MaxLength = 140;
            this.grid_line_2.Children.Add(this.textBoxFirstname);
            Grid.SetColumn(this.textBoxFirstname, 1);

            this.textBoxLastname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname");
            this.textBoxLastname.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxLastname.GotFocus += Text_box_lastname_GotFocus;
            this.textBoxLastname.LostFocus += Text_box_lastname_LostFocus;
            this.textBoxLastname.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxLastname.Margin = new Thickness(0, 10, 10, 5);
            this.textBoxLastname.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxLastname.MaxLength = 140;
            this.grid_line_2.Children.Add(this.textBoxLastname);
            Grid.SetColumn(this.textBoxLastname, 2);

            Grid.SetRow(this.grid_line_2, 1);
            this.grid_user_info.Children.Add(this.grid_line_2);

            // Four equal star columns, one per phone field, so each gets a quarter of the line
            // width before margins.
            this.grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            this.grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            this.grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            this.grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            this.textBoxLongNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_long_number");
            this.textBoxLongNumber.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxLongNumber.GotFocus += Text_box_longnumber_GotFocus;
            this.textBoxLongNumber.LostFocus += Text_box_longnumber_LostFocus;
            this.textBoxLongNumber.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxLongNumber.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            // Margins follow one pattern on each line: the first box has 10 on the left, inner
            // boxes 0 on the left and 5 on the right, and the last box 10 on the right. The gap
            // between neighbouring boxes is therefore 5.
            this.textBoxLongNumber.Margin = new Thickness(10, 10, 5, 5);
            this.textBoxLongNumber.MaxLength = 20;
            this.grid_line_3.Children.Add(this.textBoxLongNumber);
            Grid.SetColumn(this.textBoxLongNumber, 0);

            this.textBoxMobile.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mobile");
            this.textBoxMobile.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxMobile.GotFocus += Text_box_mobile_number_GotFocus;
            this.textBoxMobile.LostFocus += Text_box_mobile_number_LostFocus;
            this.textBoxMobile.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxMobile.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxMobile.Margin = new Thickness(0, 10, 5, 5);
            this.textBoxMobile.MaxLength = 20;
            this.grid_line_3.Children.Add(this.textBoxMobile);
            Grid.SetColumn(this.textBoxMobile, 1);

            this.textBoxFaxNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_fax_number");
            this.textBoxFaxNumber.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxFaxNumber.GotFocus += Text_box_fax_number_GotFocus;
            this.textBoxFaxNumber.LostFocus += Text_box_fax_number_LostFocus;
            this.textBoxFaxNumber.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxFaxNumber.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxFaxNumber.Margin = new Thickness(0, 10, 5, 5);
            this.textBoxFaxNumber.MaxLength = 20;
            this.grid_line_3.Children.Add(this.textBoxFaxNumber);
            Grid.SetColumn(this.textBoxFaxNumber, 2);

            this.textBoxOtherNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_number");
            this.textBoxOtherNumber.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxOtherNumber.GotFocus += Text_box_other_number_GotFocus;
            this.textBoxOtherNumber.LostFocus += Text_box_other_number_LostFocus;
            this.textBoxOtherNumber.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxOtherNumber.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxOtherNumber.Margin = new Thickness(0, 10, 10, 5);
            this.textBoxOtherNumber.MaxLength = 20;
            this.grid_line_3.Children.Add(this.textBoxOtherNumber);
            Grid.SetColumn(this.textBoxOtherNumber, 3);

            Grid.SetRow(this.grid_line_3, 2);
            this.grid_user_info.Children.Add(this.grid_line_3);

            // Two equal star columns, e-mail on the left and company on the right. From this line
            // down, the bottom margin is 10 instead of the 5 used above.
            this.grid_line_4.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_4.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            this.grid_line_4.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_4.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            this.textBoxMail.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mail");
            this.textBoxMail.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxMail.GotFocus += Text_box_mail_GotFocus;
            this.textBoxMail.LostFocus += Text_box_mail_LostFocus;
            this.textBoxMail.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxMail.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxMail.Margin = new Thickness(10, 5, 10, 10);
            this.textBoxMail.MaxLength = 140;
            this.grid_line_4.Children.Add(this.textBoxMail);
            Grid.SetColumn(this.textBoxMail, 0);

            this.textBoxCompany.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_company");
            this.textBoxCompany.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxCompany.GotFocus += Text_box_company_GotFocus;
            this.textBoxCompany.LostFocus += Text_box_company_LostFocus;
            this.textBoxCompany.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxCompany.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxCompany.Margin = new Thickness(0, 5, 10, 10);
            this.textBoxCompany.MaxLength = 140;
            this.grid_line_4.Children.Add(this.textBoxCompany);
            Grid.SetColumn(this.textBoxCompany, 1);

            Grid.SetRow(this.grid_line_4, 3);
            this.grid_user_info.Children.Add(this.grid_line_4);

            // Website and other information share the line equally, and both accept up to 220
            // typed characters.
            this.grid_line_5.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_5.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            this.grid_line_5.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_5.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            this.textBoxWebsite.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_website");
            this.textBoxWebsite.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxWebsite.GotFocus += Text_box_website_GotFocus;
            this.textBoxWebsite.LostFocus += Text_box_website_LostFocus;
            this.textBoxWebsite.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxWebsite.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxWebsite.Margin = new Thickness(10, 5, 10, 10);
            this.textBoxWebsite.MaxLength = 220;
            this.grid_line_5.Children.Add(this.textBoxWebsite);
            Grid.SetColumn(this.textBoxWebsite, 0);

            this.textBoxOtherInfo.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_information");
            this.textBoxOtherInfo.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxOtherInfo.GotFocus += Text_box_other_information_GotFocus;
            this.textBoxOtherInfo.LostFocus += Text_box_other_information_LostFocus;
            this.textBoxOtherInfo.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxOtherInfo.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxOtherInfo.Margin = new Thickness(0, 5, 10, 10);
            this.textBoxOtherInfo.MaxLength = 220;
            this.grid_line_5.Children.Add(this.textBoxOtherInfo);
            Grid.SetColumn(this.textBoxOtherInfo, 1);

            Grid.SetRow(this.grid_line_5, 4);
            this.grid_user_info.Children.Add(this.grid_line_5);

            // Widths are 1.44 : 1 : 1. The address takes 1.44 / 3.44 ≈ 41.9% of the line, and
            // postal code and city about 29.1% each.
            this.grid_line_6.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_6.ColumnDefinitions.Last().Width = new GridLength(1.44, GridUnitType.Star);
            this.grid_line_6.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_6.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            this.grid_line_6.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid_line_6.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            this.textBoxAdress.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_adress");
            // This overload takes an explicit style table, while the other boxes use the
            // single-argument form.
            this.textBoxAdress.FontSize = Tools.Inst.get_double_db(Tools.table.style, "add_contact_popup_textbox_font_size");
            this.textBoxAdress.GotFocus += Text_box_adress_GotFocus;
            this.textBoxAdress.LostFocus += Text_box_adress_LostFocus;
            this.textBoxAdress.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxAdress.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxAdress.Margin = new Thickness(10, 5, 10, 10);
            // No MaxLength is set on the address box. A TextBox defaults to 0, which places no
            // limit on typed length.
            this.grid_line_6.Children.Add(this.textBoxAdress);
            Grid.SetColumn(this.textBoxAdress, 0);

            this.textBoxPostalCode.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_postal_code");
            this.textBoxPostalCode.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxPostalCode.GotFocus += Text_box_postalcode_GotFocus;
            this.textBoxPostalCode.LostFocus += Text_box_postalcode_LostFocus;
            this.textBoxPostalCode.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxPostalCode.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxPostalCode.Margin = new Thickness(0, 5, 10, 10);
            this.textBoxPostalCode.MaxLength = 15;
            this.grid_line_6.Children.Add(this.textBoxPostalCode);
            Grid.SetColumn(this.textBoxPostalCode, 1);

            this.textBoxCity.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_city");
            this.textBoxCity.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size");
            this.textBoxCity.GotFocus += Text_box_city_GotFocus;
            this.textBoxCity.LostFocus += Text_box_city_LostFocus;
            this.textBoxCity.Foreground = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.textBoxCity.Height = Tools.Inst.get_double_db("add_contact_popup_textbox_form");
            this.textBoxCity.Margin = new Thickness(0, 5, 10, 10);
            this.textBoxCity.MaxLength = 140;
            this.grid_line_6.Children.Add(this.textBoxCity);
            Grid.SetColumn(this.textBoxCity, 2);

            Grid.SetRow(this.grid_line_6, 5);
            this.grid_user_info.Children.Add(this.grid_line_6);

            // Red, centred and wrapping, so a long server message from buttonOK_Click breaks
            // across lines instead of widening the form. It starts Hidden, so it still keeps its
            // row height.
            this.textBlockError.Foreground = Brushes.Red;
            this.textBlockError.FontSize = Tools.Inst.get_double_db(Tools.table.style, "add_contact_popup_textbox_font_size");
            this.textBlockError.Margin = new Thickness(10, 5, 10, 10);
            this.textBlockError.HorizontalAlignment = HorizontalAlignment.Center;
            this.textBlockError.Visibility = Visibility.Hidden;
            this.textBlockError.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(this.textBlockError, 7);
            this.grid_user_info.Children.Add(this.textBlockError);

            // Right-aligned and horizontal. Cancel is added first, so it sits left of Save, with
            // Cancel's 10-pixel right margin as the gap.
            this.stackPanelButton.HorizontalAlignment = HorizontalAlignment.Right;
            this.stackPanelButton.Orientation = Orientation.Horizontal;
            this.stackPanelButton.Background = Tools.Inst.get_color_db("add_contact_popup_inactive_font_color");
            this.stackPanelButton.Margin = new Thickness(10, 10, 10, 10);
            // This assignment replaces the background set a few lines above, so the panel ends up
            // as #f6f6f6.
            this.stackPanelButton.Background = Tools.Inst.brushFromHexa("#f6f6f6");

            this.buttonCancel.Content = "Annuler";
            this.buttonCancel.Width = 103;
            this.buttonCancel.Click += new System.Windows.RoutedEventHandler(this.buttonCancel_Click);
            // The style is looked up by key in the application resources. Background, Foreground
            // and sizes set directly on the button are local values, and in WPF these take
            // precedence over the style's setters.
            this.buttonCancel.Style = (Style)Application.Current.Resources["RoundedButton"];
            // Both buttons read the same height and width keys, so they always match in size.
            this.buttonCancel.Height = Tools.Inst.get_double_db("add_contact_popup_button_height");
            // The configured width replaces the 103 set above. The same applies to the OK button.
            this.buttonCancel.Width = Tools.Inst.get_double_db("add_contact_popup_button_width");
            this.buttonCancel.Foreground = Brushes.White;
            this.buttonCancel.FontSize = Tools.Inst.get_double_db("add_contact_popup_button_font_size");
            // Red is the resting colour. The mouse handlers switch to a translucent red on enter
            // and back to this same brush on leave.
            this.buttonCancel.Background = Brushes.Red;
            this.buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            this.buttonCancel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ButtonCancel_MouseEnter);
            this.buttonCancel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ButtonCancel_MouseLeave);
            this.stackPanelButton.Children.Add(this.buttonCancel);

            this.buttonOK.Content = "Enregistrer";
            this.buttonOK.Width = 103;
            this.buttonOK.Foreground = Brushes.White;
            // Save uses the same green as the title text. ButtonOK_MouseLeave parses the same
            // string again to restore it.
            this.buttonOK.Background = (Brush)new BrushConverter().ConvertFrom("#78b957");
            this.buttonOK.Height = Tools.Inst.get_double_db("add_contact_popup_button_height");
            this.buttonOK.Width = Tools.Inst.get_double_db("add_contact_popup_button_width");
            this.buttonOK.Style = (Style)Application.Current.Resources["RoundedButton"];
            this.buttonOK.FontSize = Tools.Inst.get_double_db("add_contact_popup_button_font_size");
            this.buttonOK.Click += new System.Windows.RoutedEventHandler(this.buttonOK_Click);
            this.buttonOK.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ButtonOK_MouseEnter);
            this.buttonOK.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ButtonOK_MouseLeave);
            this.stackPanelButton.Children.Add(this.buttonOK);
            this.grid_user_info.Children.Add(this.stackPanelButton);
            // The row is set after the panel is added. A Grid attached property takes effect
            // whichever order is used.
            Grid.SetRow(this.stackPanelButton, 8);

            // grid_form becomes the only child this class adds to the inherited grid_content, and
            // every other control hangs below it.
            this.grid_content.Children.Add(this.grid_form);
            this.grid_content.Background = Brushes.White;

            // Spans the background over the column and row layout defined by PopUpGenericModal for
            // grid_backgroud.
            Grid.SetColumnSpan(this.grid_backgroud, 4);
            Grid.SetRowSpan(this.grid_backgroud, 3);

            // resize runs last because it sets font sizes on textBlockError and
            // textBlockAddContact. Its zoomed values replace the unscaled error font set above.
            resize();
        }

        private void ButtonCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the exact brush set in setControls, so the resting colour has to be changed
            // in both places together.
            this.buttonCancel.Background = Brushes.Red;
        }

        private void ButtonCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // An eight-digit hex colour is ARGB. The leading A6 makes the hover red partly
            // transparent, and the OK hover uses BF for the same effect on its green.
            this.buttonCancel.Background = Tools.Inst.brushFromHexa("#A6FF0000");
        }

        private void ButtonOK_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Must stay the same colour string as in setControls, or the button would change
            // colour after the first hover.
            this.buttonOK.Background = (Brush)new BrushConverter().ConvertFrom("#78b957");
        }

        private void ButtonOK_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // 0xBF is 191, so the hover green is 191/255 ≈ 75% opaque. The cancel hover's 0xA6
            // gives 166/255 ≈ 65%.
            this.buttonOK.Background = (Brush)new BrushConverter().ConvertFrom("#BF78b957");
        }

        /// <summary>
        /// Each GotFocus/LostFocus pair makes a text box act as its own placeholder. On focus, text
        /// equal to the localized hint is cleared and the colour switches to active. On leaving, an
        /// empty box gets the hint back in the inactive colour. Typed text that happens to equal
        /// the hint is also cleared on focus.
        /// </summary>
        private void Text_box_firstname_GotFocus(object sender, RoutedEventArgs e)
        {
            // The hint is fetched from the language table on every focus. The check always
            // compares against the current entry for add_contact_firstname, the same key that
            // setControls, show and cancel write.
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_firstname_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsNullOrEmpty does not treat whitespace as empty, so a box holding only spaces keeps
            // them. buttonOK_Click then accepts it as a filled-in name.
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        private void Text_box_lastname_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same pattern as the first-name pair, keyed on add_contact_lastname. buttonOK_Click
            // uses this key to detect an unfilled last name.
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_lastname_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// Phone boxes get no digit check. add_contact only rejects the forbidden characters, so
        /// letters or spaces typed here are sent as they are, up to 20 typed characters.
        /// </summary>
        private void Text_box_longnumber_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_long_number"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_longnumber_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_long_number");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// show(string) also fills this box for numbers starting 06 or 07, with real text in black.
        /// Because that text differs from the hint, this handler leaves it in place.
        /// </summary>
        private void Text_box_mobile_number_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_mobile"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_mobile_number_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mobile");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        private void Text_box_fax_number_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_fax_number"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_fax_number_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_fax_number");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// The other-number box is stored as contact.telephone_other in add_contact, under the
        /// label Autre N°.
        /// </summary>
        private void Text_box_other_number_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_number"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_other_number_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_number");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// The mail box follows the same hint pattern, but add_contact checks its content with
        /// checkValidEmail instead of the forbidden-character list. That list contains '@', so it
        /// would reject every address.
        /// </summary>
        private void Text_box_mail_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_mail"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_mail_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mail");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        private void Text_box_company_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_company"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_company_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_company");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        private void Text_box_website_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_website"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_website_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_website");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// Other information is stored as contact.description, under the label Description in error
        /// messages.
        /// </summary>
        private void Text_box_other_information_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_information"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_other_information_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_information");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        private void Text_box_adress_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_adress"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_adress_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_adress");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// The postal code is capped at 15 typed characters and checked only against the forbidden
        /// characters, so codes with letters are accepted.
        /// </summary>
        private void Text_box_postalcode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_postal_code"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_postalcode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_postal_code");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        private void Text_box_city_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.get_string_db(Tools.table.language, "add_contact_city"))
            {
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_active_font_color");
                ((TextBox)sender).Text = "";
            }
        }
        /// <summary>
        /// City is the last hint pair. show resets its hint, but buttonCancel_Click and clear do
        /// not, so until the next show it keeps whatever it held.
        /// </summary>
        private void Text_box_city_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_city");
                ((TextBox)sender).Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            }
        }

        /// <summary>
        /// The controls must exist before setControls styles them and adds them to the grid, so
        /// initControls runs first.
        /// </summary>
        public AddContactPopup()
        {
            initControls();
            setControls();
        }

        /// <summary>
        /// Scales the content size and two font sizes by the zoom factor. With a zoom of 1.2, the
        /// height is 550 × 1.2 = 660 and the width is the configured popup width plus 180. This
        /// also makes the error line visible, while its text stays empty until setErrorMessage
        /// fills it.
        /// </summary>
        public void resize()
        {
            // 550 is the base height before zoom. The width adds 150 zoomed pixels to the
            // configured content width.
            this.grid_content.Height = 550 * Tools.Inst.get_zoom();
            this.grid_content.Width = Tools.Inst.get_double_db("popup_generic_grid_content_width") + (150 * Tools.Inst.get_zoom());
            this.textBlockError.Visibility = Visibility.Visible;
            // Only these two font sizes are rescaled. The text boxes, labels and buttons keep the
            // sizes set once in setControls, so calling resize after a zoom change does not resize
            // them.
            this.textBlockError.FontSize = Tools.Inst.get_double_db("add_contact_popup_textbox_font_size") * Tools.Inst.get_zoom();
            this.textBlockAddContact.FontSize = Tools.Inst.get_double_db("add_contact_popup_font_size") * Tools.Inst.get_zoom();
        }

        /// <summary>
        /// Restores the hint texts and the share box, then hides the popup and resets civility. The
        /// city box is not included in this list.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // show() never touches the check box, so this line and clear are the only places that
            // reset sharing to off.
            this.checkBoxShareContact.IsChecked = false;

            this.textBoxFirstname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname");
            this.textBoxFirstname.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxLastname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname");
            this.textBoxLastname.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxMobile.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mobile");
            this.textBoxMobile.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxLongNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_long_number");
            this.textBoxLongNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxCompany.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_company");
            this.textBoxCompany.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxMail.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mail");
            this.textBoxMail.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxOtherNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_number");
            this.textBoxOtherNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxWebsite.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_website");
            this.textBoxWebsite.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxOtherInfo.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_information");
            this.textBoxOtherInfo.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxPostalCode.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_postal_code");
            this.textBoxPostalCode.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxFaxNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_fax_number");
            this.textBoxFaxNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxAdress.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_adress");
            this.textBoxAdress.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");

            // The error line is not cleared here. It stays as it was until show() calls
            // setErrorMessage with an empty message.
            this.hide();
            this.comboBoxCivility.SelectedIndex = 0;
        }


        /// <summary>
        /// The error line is hidden rather than collapsed, so row 7 keeps its height and the
        /// buttons do not move when a message appears.
        /// </summary>
        private void setErrorMessage(string p_msg, bool p_visible)
        {
            // Callers pass an empty string with false to reset, or a message with true to display
            // it. The text is written even when the line stays hidden.
            this.textBlockError.Text = p_msg;
            this.textBlockError.Visibility = p_visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// refreshFunction is declared with this delegate type but is not invoked in this class.
        /// </summary>
        public delegate void RefreshContact();

        public RefreshContact refreshFunction;
        /// <summary>
        /// Hides the popup and ignores any exception from hide. Nothing else runs.
        /// </summary>
        public void WorkThreadFunction()
        {
            try
            {
                this.hide();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Validates the two required names, then adds the contact, hides the popup and refreshes
        /// the personal list, in that order. add_contact throws on any invalid field or server
        /// error, so hide and refresh run only after a successful add. Each exception type maps to
        /// its own message in the error line.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Clearing first means a message from an earlier failed attempt does not stay on
                // screen after this attempt succeeds or fails for another reason.
                setErrorMessage("", false);
                // A name box is empty either when its text is empty or when it still shows its
                // localized hint. Either case blocks the save.
                if (String.IsNullOrEmpty(this.textBoxFirstname.Text) || this.textBoxFirstname.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname")))
                {
                    // Checks stop at the first problem. With both names empty, only the first-name
                    // message shows, and the last name is checked on the next click.
                    setErrorMessage("Le champ \"Prénom\" est vide veuillez le remplir", true);
                }
                else if (String.IsNullOrEmpty(this.textBoxLastname.Text) || this.textBoxLastname.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname")))
                {
                    setErrorMessage("Le champ \"Nom\" est vide, veuillez le remplir", true);
                }
                else
                {
                    // add_contact repeats the hint test for every field, then checks characters
                    // and the e-mail and sends the record. Any throw skips hide and the refresh
                    // below.
                    this.add_contact();
                    // directory must be assigned by the owner before OK is clicked, or the refresh
                    // throws after the contact has already been saved. That exception lands in the
                    // generic catch and shows a failure message even though the add succeeded.
                    this.hide();
                    this.directory.refresh_list_perso();
                }
            }
            catch (mcms.WindowsApiException ex)
            {
                log.Error("(AddContactPopup::buttonOK_Click) JMCMS exception occurend when adding contact : " + ex.Message);
                this.setErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + ex.Message, true);
            }
            catch (System.ArgumentException ex)
            {
                // An exact, case-sensitive comparison on the message is the only way the two
                // ArgumentException sources are told apart.
                if (ex.Message.Equals("Not valid email"))
                {
                    this.setErrorMessage("L'adresse email n'est pas valide", true);
                }
                else
                {
                    // This string is display text only. The characters that are actually rejected
                    // are the array in checkValidTextBoxText.
                    string invalid = "( ) <  > @ , ; : \\ [ ] |  ç % &";
                    // For a first name typed as Jean(, checkValidTextBoxText throws Le champ
                    // [Prénom] avec la valeur [Jean(], and this line appends the character list.
                    // The user sees the field label, the value and the characters together.
                    this.setErrorMessage(ex.Message + " contient un des caractère interdit suivant :" + invalid, true);
                }

                // Both ArgumentException cases are logged after the message is shown. The e-mail
                // case has already been logged once inside checkValidEmail.
                log.Error("(AddContactPopup::buttonOK_Click) failed to add contact : " + ex.Message);
            }
            catch (System.Exception ex)
            {
                // Anything else ends up here with its message text appended, including a failure
                // in hide or in the directory refresh after a successful add.
                this.setErrorMessage("Echec lors de l'ajout du contact : " + ex.Message, true);
                log.Error("(AddContactPopup::buttonOK_Click) failed to add contact : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the value unchanged, so callers can validate and assign in one expression.
        /// p_champ is used only in the exception message. A null value throws
        /// NullReferenceException from IndexOfAny before any check.
        /// </summary>
        public string checkValidTextBoxText(string p_champ, string p_value)
        {
            // IndexOfAny returns -1 when none of the characters occurs, so any index from 0 up
            // means at least one forbidden character is present. An empty value passes.
            if (p_value.IndexOfAny(new char[]{'(',')', '<', '>', '@', ',', ';', ':', '\"', '[', ']', '|', 'ç', '%','&'} ) >= 0)
            {
                // The message carries the field label and the rejected value, and buttonOK_Click
                // appends the character list to it.
                throw new System.ArgumentException("Le champ [" + p_champ + "] avec la valeur [" + p_value + "] ");
            }
            return p_value;
        }

        public string checkValidEmail(string p_value)
        {
            Regex regex = new Regex(@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
            if (!regex.IsMatch(p_value))
            {
                // The rejected value is logged in full before the exception leaves the method.
                log.Error("(AddContactPopup::checkValidEmail) p_value [" + p_value + "] is not a valid email");
                // buttonOK_Click compares this exact message text to tell an e-mail failure from a
                // forbidden-character failure. Both messages must change together.
                throw new System.ArgumentException("Not valid email");
            }
            return p_value;
        }

        private void add_contact()
        {
            // Fields are read in a fixed order, and any check can throw, so the first invalid
            // field ends the add before the server is called. With a bad e-mail and a bad mobile,
            // only the e-mail error is reported.
            mcms.WebServices.DataContactUser contact = new DataContactUser();
            contact.contact_id = "";
            // Only the text is cleared here. Visibility is left to setErrorMessage, which
            // buttonOK_Click has already called.
            this.textBlockError.Text = "";
            
            // Each field is compared with the same language key that its GotFocus/LostFocus
            // handlers and show() use. If the keys drift apart, the hint text itself would be
            // validated and saved as data.
            if (!this.textBoxFirstname.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname")))
                contact.firstname = checkValidTextBoxText("Prénom", this.textBoxFirstname.Text);
            else
                contact.firstname = "";
            // A field still showing its hint is sent as an empty string, not as the hint text. The
            // same if/else shape repeats for every optional field below.
            if (!this.textBoxLastname.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname")))
                contact.lastname = checkValidTextBoxText("Nom", this.textBoxLastname.Text);
            else
                contact.lastname = "";
            // Mail goes through checkValidEmail, so its error is the fixed Not valid email
            // message, which buttonOK_Click maps to its own French text.
            if (!this.textBoxMail.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_mail")))
                contact.mail = checkValidEmail(this.textBoxMail.Text);
            else
                contact.mail = "";

            // Mobile is validated before the long number, so when both are invalid the message
            // names N° Mobile.
            if (!this.textBoxMobile.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_mobile")))
                contact.mobile = checkValidTextBoxText("N° Mobile", this.textBoxMobile.Text);
            else
                contact.mobile = "";
            // The long-number box is stored as contact.telephone.
            if (!this.textBoxLongNumber.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_long_number")))
                contact.telephone = checkValidTextBoxText("N° Long", this.textBoxLongNumber.Text);
            else
                contact.telephone = "";


            // The check box is not three-state and is only ever set to false or left to the user,
            // so IsChecked is never null here.
            contact.shared = (bool)this.checkBoxShareContact.IsChecked;
            // Company and the fields after it use the same label-and-value check. Each label is
            // what the user sees in the forbidden-character message.
            if (!this.textBoxCompany.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_company")))
                contact.company = checkValidTextBoxText("Entreprise", this.textBoxCompany.Text); 
            else
                contact.company = "";
            if (!this.textBoxWebsite.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_website")))
                contact.url = checkValidTextBoxText("Site internet", this.textBoxWebsite.Text);
            else
                contact.url = "";
            if (!this.textBoxOtherInfo.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_information")))
                contact.description = checkValidTextBoxText("Description", this.textBoxOtherInfo.Text);
            else
                contact.description = "";
            // relationship has no input box and is always sent empty.
            contact.relationship = "";


            if (!this.textBoxFaxNumber.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_fax_number")))
                contact.fax = checkValidTextBoxText("N°Fax", this.textBoxFaxNumber.Text);
            else
                contact.fax = "";

            if (!this.textBoxOtherNumber.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_number")))
                contact.telephone_other = checkValidTextBoxText("Autre N°", this.textBoxOtherNumber.Text);
            else
                contact.telephone_other = "";

            // The indices follow the order of civilityList in setControls. Index 0 is the
            // "Civilité" prompt and maps to "". Reordering that list changes which code is sent.
            if (comboBoxCivility.SelectedIndex == 0) contact.civility = "";
            else if (comboBoxCivility.SelectedIndex == 1) contact.civility = "mrs";
            else if (comboBoxCivility.SelectedIndex == 2) contact.civility = "ms";
            else if (comboBoxCivility.SelectedIndex == 3) contact.civility = "mr";
            else contact.civility = "";

            // The address is passed through setAddress instead of a property, unlike every other
            // field. It still gets an empty string when the hint is showing.
            if (!this.textBoxAdress.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_adress")))
                contact.setAddress(checkValidTextBoxText("Adresse", this.textBoxAdress.Text));
            else
                contact.setAddress("");
            if (!this.textBoxPostalCode.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_postal_code")))
                contact.postalcode = checkValidTextBoxText("Code Postal", this.textBoxPostalCode.Text);
            else
                contact.postalcode = "";
            // City is checked last, so its character errors appear only once every field before it
            // is valid.
            if (!this.textBoxCity.Text.Equals(Tools.Inst.get_string_db(Tools.table.language, "add_contact_city")))
                contact.city = checkValidTextBoxText("Ville", this.textBoxCity.Text);
            else
                contact.city = "";

            // If the server call throws, clear() is skipped and the exception reaches
            // buttonOK_Click. There the popup stays open with the typed data and shows the error.
            Tools.Inst.jmcms.web_services.AddContactUser(contact);

            // Runs only after a successful send.
            this.clear();
        }
        
        /// <summary>
        /// Sets each listed box to an empty string, not to its hint, and resets share and civility.
        /// Setting Text from code fires no focus event, so hints come back only through show() or
        /// when an empty box loses focus. textBoxCity is not in this list.
        /// </summary>
        public void clear()
        {
            this.checkBoxShareContact.IsChecked = false;
            this.textBoxFirstname.Text = String.Empty;
            this.textBoxLastname.Text = String.Empty;
            this.textBoxMobile.Text = String.Empty;
            this.textBoxLongNumber.Text = String.Empty;
            this.textBoxCompany.Text = String.Empty;
            this.textBoxMail.Text = String.Empty;
            this.textBoxOtherNumber.Text = String.Empty;
            this.textBoxWebsite.Text = String.Empty;
            this.textBoxOtherInfo.Text = String.Empty;
            this.textBoxPostalCode.Text = String.Empty;
            this.textBoxFaxNumber.Text = String.Empty;
            this.textBoxAdress.Text = String.Empty;
            this.comboBoxCivility.SelectedIndex = 0;
        }

        /// <summary>
        /// Resets every field to its hint text and inactive colour and hides the error line before
        /// showing. Fields left by an earlier cancel or save are overwritten. Only the background
        /// visibility depends on is_show.
        /// </summary>
        public void show()
        {
            // Clearing the error first means a message left from the last save attempt or a cancel
            // is gone when the form reopens.
            setErrorMessage("", false);
            this.textBoxFirstname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname");
            this.textBoxFirstname.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxLastname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname");
            this.textBoxLastname.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxMobile.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mobile");
            this.textBoxMobile.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxLongNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_long_number");
            this.textBoxLongNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxCompany.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_company");
            this.textBoxCompany.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxMail.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mail");
            this.textBoxMail.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxOtherNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_number");
            this.textBoxOtherNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxWebsite.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_website");
            this.textBoxWebsite.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxOtherInfo.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_information");
            this.textBoxOtherInfo.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxPostalCode.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_postal_code");
            this.textBoxPostalCode.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxFaxNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_fax_number");
            this.textBoxFaxNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxAdress.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_adress");
            this.textBoxAdress.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxCity.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_city");
            this.textBoxCity.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");

            // The background is made visible only on the transition from hidden to shown. Repeated
            // calls just re-run the field reset.
            if (!this.is_show)
            {
                this.grid_backgroud.Visibility = Visibility.Visible;
            }
            // is_show is the inherited flag read by the check above. It is set after the
            // background, so that check still sees the earlier value.
            this.is_show = true;
        }

        /// <summary>
        /// Same reset as show(). A non-null number is then written into one phone field as real
        /// input in black, so it is not mistaken for a hint. Numbers starting "06" or "07" go to
        /// the mobile box and all others to the long-number box. For example, "0612345678" goes to
        /// mobile and "0145000000" to long number.
        /// </summary>
        public void show(string p_number)
        {
            // Repeats the whole reset of show() instead of calling it, so any change to the field
            // list has to be made in both methods.
            setErrorMessage("", false);
            this.textBoxFirstname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_firstname");
            this.textBoxFirstname.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxLastname.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_lastname");
            this.textBoxLastname.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxMobile.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mobile");
            this.textBoxMobile.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxLongNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_long_number");
            this.textBoxLongNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxCompany.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_company");
            this.textBoxCompany.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxMail.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_mail");
            this.textBoxMail.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxOtherNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_number");
            this.textBoxOtherNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxWebsite.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_website");
            this.textBoxWebsite.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxOtherInfo.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_other_information");
            this.textBoxOtherInfo.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxPostalCode.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_postal_code");
            this.textBoxPostalCode.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxFaxNumber.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_fax_number");
            this.textBoxFaxNumber.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxAdress.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_adress");
            this.textBoxAdress.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");
            this.textBoxCity.Text = Tools.Inst.get_string_db(Tools.table.language, "add_contact_city");
            this.textBoxCity.Foreground = Tools.Inst.get_color_db("search_text_box_inactive_font_color");

            if (!this.is_show)
            {
                this.grid_backgroud.Visibility = Visibility.Visible;
            }
            this.is_show = true;


            // A null number leaves every field on its hint, the same result as show(). An empty
            // string is not null: its prefix is empty, so the long-number box gets an empty black
            // text.
            if (p_number != null)
            {
                // Numbers shorter than two characters use the whole string as the prefix, so
                // Substring never runs out of range. A one-character number always lands in the
                // long-number box.
                string prefix = p_number.Length >= 2 ? p_number.Substring(0, 2) : p_number;
                // Equals here is an exact ordinal comparison, so only a literal 06 or 07 at the
                // start counts. +33612345678 has the prefix +3 and goes to the long-number box.
                if(prefix.Equals("06") || prefix.Equals("07"))
                {
                    // MaxLength limits typing only, not text set from code. A number longer than
                    // 20 characters is shown in full.
                    this.textBoxMobile.Text = p_number;
                    // Because the text differs from the mobile hint, GotFocus will not clear it,
                    // and add_contact treats it as real input to validate and send.
                    this.textBoxMobile.Foreground = Brushes.Black;
                }
                else
                {
                    this.textBoxLongNumber.Text = p_number;
                    this.textBoxLongNumber.Foreground = Brushes.Black;
                }
            }
        }
    }
}
