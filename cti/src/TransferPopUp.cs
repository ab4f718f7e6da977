/*
 * Shows the calls other than the current one, taken from the active and then the held calls, and
 * closes after handing the current call to the call whose transfer button is clicked. The
 * constructor lays out a title row and a list row. It builds one Contact per other call, with that
 * CallInfo as its button tag, and gives their grids to the ListVirtual. transfer chooses the
 * softphone path or the desk-line rcTransfer path. resize reapplies the zoom-scaled sizes.
 */
using log4net;
using static mcms.WindowsApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace cti
{
    /// <summary>
    /// Transfer with more than two calls: lists the other active and held calls, and the chosen
    /// one receives the current call (rcTransfer on the desk line, a SIP refer on the softphone).
    /// </summary>
    class TransferPopUp : PopUpGeneric
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TransferPopUp));

        private TextBlock title;
        private ListVirtual lst_virtual = new ListVirtual();
        private List<Contact> lst_contact;
        private List<CallInfo> lst_call;
        /// <summary>
        /// The call being transferred: it is left out of the list and is the source call on both
        /// transfer paths.
        /// </summary>
        private ulong current_call_id;

        public TransferPopUp(List<CallInfo> lst_active_call, List<CallInfo> lst_hold_call, ulong _current_call_id)
        {
            current_call_id = _current_call_id;
            // The current call stays in lst_call even though it is not shown, because the
            // softphone path of transfer looks up its number here.
            lst_call = lst_active_call.Concat(lst_hold_call).ToList();
            // Row 0 holds the title and gets its height in resize; row 1 holds the list.
            grid_content.RowDefinitions.Add(new RowDefinition());
            grid_content.RowDefinitions.Add(new RowDefinition());
            Grid.SetColumnSpan(grid_backgroud, 6);
            Grid.SetRowSpan(grid_backgroud, 3);

            title = new TextBlock();
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Margin = Tools.Inst.get_thickness_db("mevo_panel_title_padding");
            title.Foreground = Tools.Inst.get_color_db("divert_popup_tab_text_color");
            title.Text = Tools.Inst.get_string_db(Tools.table.language, "transfer_popup_title");
            grid_content.Children.Add(title);

            // The label is the name and number on two lines, or the number alone when the name is
            // empty: a name "Reception" with number "201" gives "Reception\n201", while an empty
            // name gives "201". The CallInfo is the button tag, so transfer knows its target.
            lst_contact = lst_call.Where(item => item.callId != current_call_id).Select(item => new Contact(
                String.IsNullOrEmpty(item.otherInfoName) ? item.otherInfoNumber : item.otherInfoName + "\n" + item.otherInfoNumber,
                "contact_profil",
                new GroupButtonImage(new List<ButtonImage> { new ButtonImage("transfer", transfer, item) }))).ToList();
            lst_virtual.grid_content.Margin = Tools.Inst.get_thickness_db("call_history_panel_scroll_margin");
            Grid.SetRow(lst_virtual.grid_content, 1);
            grid_content.Children.Add(lst_virtual.grid_content);
            // The list receives only the grids; lst_contact is kept so resize can still reach each
            // Contact.
            lst_virtual.init(lst_contact.Select(item => item.grid_content).ToList());
            resize();
        }

        /// <summary>
        /// tag is the CallInfo bound to the clicked button in the constructor.
        /// </summary>
        private void transfer(object tag)
        {
            CallInfo call = (CallInfo)tag;
            try
            {
                // Softphone: the same SIP transfer CallPanel.manage_click_transfer uses for two calls.
                if (MainWindow.activCTI & Tools.Inst.get_telephone_activation())
                {
                    // If no call in lst_call has current_call_id, current_number is null and is
                    // passed on as is.
                    string current_number = lst_call.Where(item => item.callId == current_call_id).Select(item => item.otherInfoNumber).FirstOrDefault();
                    ManagePanel.amsip.AmsipSessionTransfer(current_number, call.otherInfoNumber);
                }
                else
                {
                    log.Debug("(TransferPopUp::transfer) rcTransfer lineId [" + Tools.Inst.my_line_info.full_line_id_select + "] callid [" + current_call_id + "] to [" + call.callId + "]");
                    // The arguments are the selected line, the call being transferred and the
                    // target call's id.
                    Tools.Inst.jmcms.rcTransfer(Tools.Inst.my_line_info.line_id_select, current_call_id, call.callId);
                }
            }
            catch (Exception ex)
            {
                log.Error("(TransferPopUp::transfer) Exception occured when transferring call [" + current_call_id + "] : " + ex.Message);
            }
            // This runs whether or not the transfer threw, so a failed transfer is only logged and
            // the popup still closes.
            hide();
        }

        public void resize()
        {
            // Sizes are database values times the zoom: a tab height of 40 at zoom 1.5 gives a
            // 60-pixel title row.
            grid_content.RowDefinitions.First().Height = new GridLength(Tools.Inst.get_double_db("divert_popup_tab_height") * Tools.Inst.get_zoom(), GridUnitType.Pixel);
            grid_content.Width = Tools.Inst.get_double_db("popup_generic_grid_content_width") * Tools.Inst.get_zoom();
            title.FontSize = Tools.Inst.get_double_db("tab_panel_title_font_size") * Tools.Inst.get_zoom();
            lst_contact.ForEach(item => item.resize());
            lst_virtual.resize();
        }
    }
}
