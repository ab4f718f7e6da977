/*
 * Lists the held calls in a scrollable stack, with one Contact per call id and a button group
 * (retrieve, transfer, close) whose buttons depend on the mode and on the counts in
 * MainWindow.hold_call, wait_call and active_call. manage_list_hold brings the dictionary in line
 * with the given list. It removes ids that are gone, creates entries for new ids, and then
 * rebuilds any entry whose button count no longer fits the current counts and active-call state.
 * In local mode (MainWindow.activCTI plus telephone activation) button tags are the remote number
 * string, otherwise they are the callId, and on_click_retrieve and on_click_close cast the tag to
 * match. Transfer is handled by a delegate supplied by the owner, and resize forwards to each
 * Contact.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using static mcms.WindowsApi;
using System.Windows.Shapes;
using System.Windows;
using Image = System.Windows.Controls.Image;
using Grid = System.Windows.Controls.Grid;
using System;
using log4net;


/// <summary>
/// The list of all the hold calls
/// </summary>
namespace cti
{
    class HoldCall
    {
        //Create a reference to the log class
        private static readonly ILog log = LogManager.GetLogger(typeof(HoldCall));

        /// <summary>
        /// Placed in row 2 and starts collapsed; this class never changes its visibility.
        /// </summary>
        public Grid grid_content;

        /// <summary>
        /// Drawn behind the scroll viewer in the same cell, giving the list its fill and outline.
        /// </summary>
        Rectangle border;

        StackPanel stack;
        ScrollViewer scroll;
      
        
        /// <summary>
        /// Supplied by the owner; it receives the button's tag, which is either a number string or
        /// a callId depending on the mode.
        /// </summary>
        delegate_on_click on_click_transfer;

        public CallPanel callpanel;
        public ManagePanel manage;


        /// <summary>
        /// Keyed by callId. Each value's grid_content is a child of stack, so removing an entry
        /// must also remove its grid.
        /// </summary>
        Dictionary<ulong, Contact> dico_contact = new Dictionary<ulong, Contact>();


        /// <summary>
        /// The interface is built at construction, so grid_content exists as soon as the owner adds
        /// it to its layout.
        /// </summary>
        public HoldCall(delegate_on_click _on_click_transfer)
        {
            on_click_transfer = _on_click_transfer;
            create_interface();
        }

        /// <summary>
        /// Creates the user interface elements
        /// </summary>
        private void create_interface()
        {
            grid_content = new Grid();
            grid_content.Visibility = Visibility.Collapsed;
            Grid.SetRow(grid_content, 2);

            border = new Rectangle();
            border.Fill = Tools.Inst.get_color_db("hold_panel_bg_color");
            border.Stroke = Tools.Inst.get_color_db("hold_panel_border_color");
            grid_content.Children.Add(border);

            scroll = new ScrollViewer();
            scroll.Margin = Tools.Inst.get_thickness_db("hold_call_scroll_margin");
            grid_content.Children.Add(scroll);

            stack = new StackPanel();
            scroll.Content = stack;
        }


        /// <summary>
        /// Checks if there a no hold call
        /// </summary>
        /// <returns></returns>
        public bool is_empty()
        {
            // True when no held call is listed.
            if (dico_contact.Count >= 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Return the call ID of the first contact pos on the holdcall
        /// </summary>
        /// <returns></returns>
        public ulong get_first_call_id()
        {
            // Returns the first key in dictionary enumeration order, which Dictionary does not
            // promise to be insertion order. Returns 0 when the list is empty.
            if (dico_contact.Count() > 0)
                return dico_contact.First().Key;
            else
                return 0;
        }

        /// <summary>
        /// Return the number of holdcall
        /// </summary>
        /// <returns></returns>
        public int count()
        {
            // The number of held calls currently listed, which may differ from
            // MainWindow.hold_call until manage_list_hold runs.
            return dico_contact.Count;
        }

        /// <summary>
        /// Manage the list of all the hold calls
        /// </summary>
        /// <param name="list_hold_call">The list of the hold calls with the informations composed of the state of the call and the name/number</param>
        public void manage_list_hold(List<CallInfo> list_hold_call)
        {
            // Keys are gathered first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            List<ulong> lst_keys_to_rm = new List<ulong>();
            foreach (KeyValuePair<ulong, Contact> contact in dico_contact)
            {
                if (!(list_hold_call.Exists(hold_call => hold_call.callId == contact.Key)))
                {
                    stack.Children.Remove(contact.Value.grid_content);
                    lst_keys_to_rm.Add(contact.Key);
                }
            }
            lst_keys_to_rm.ForEach(key => dico_contact.Remove(key));

            list_hold_call.ForEach(hold_call =>
            {
                bool telActivation = Tools.Inst.get_telephone_activation();
                // In local mode the tag is the number string, for example "1234"; otherwise it is
                // the ulong callId. Only the rebuilds below use it; new entries set their own
                // tags.
                object tag = (MainWindow.activCTI && telActivation) ? (object)hold_call.otherInfoNumber : hold_call.callId;
                if (!dico_contact.ContainsKey(hold_call.callId))//Create a new contact and add it to the list, the list of the hold call will be display
                {

                    // The display name is the number when the name is null, the name alone when it
                    // equals the number, and otherwise the name and number joined by a space.
                    string name = "";
                    if (hold_call.otherInfoName != null)
                    {
                        if (hold_call.otherInfoName .Equals( hold_call.otherInfoNumber))
                        {
                            name = hold_call.otherInfoName;
                        }
                        else


                            name = hold_call.otherInfoName + " " + hold_call.otherInfoNumber;
                    }
                    else
                        name = hold_call.otherInfoNumber;

                    if(MainWindow.activCTI && telActivation)
                    {
                        // For example, one held call plus one active call gives a total of 2, so
                        // this case applies. Transfer is offered only while the first active call
                        // is streaming; otherwise only close is shown.
                        if (MainWindow.hold_call.Count()+ MainWindow.wait_call.Count() + MainWindow.active_call.Count()> 1 && MainWindow.active_call.Count()>0)//if it has call 2 calls, can transfer them between each other
                        {
                            if(MainWindow.active_call[0].state == CallInfo.State.eStreamsRunning)
                                dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                                        new ButtonImage("retrieve",on_click_retrieve, hold_call.otherInfoNumber),
                                        new ButtonImage("transfer",on_click_transfer, hold_call.otherInfoNumber),
                                        new ButtonImage("close",on_click_close, hold_call.otherInfoNumber)
                                })));
                            else
                                dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{    
                                        new ButtonImage("close",on_click_close, hold_call.otherInfoNumber)
                                })));
                        }
                        else if (MainWindow.active_call.Count() > 0)//If there are 2 hold calls and no alone call or a wait call
                        {
                            // Reached when the total is 1 or less but an active call exists, so
                            // transfer is never offered here.
                            if (MainWindow.active_call[0].state == CallInfo.State.eStreamsRunning)
                                dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{                                   
                                        new ButtonImage("retrieve",on_click_retrieve, hold_call.otherInfoNumber),
                                        new ButtonImage("close",on_click_close, hold_call.otherInfoNumber)
                                })));
                            else
                                dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                                        
                                        new ButtonImage("close",on_click_close, hold_call.otherInfoNumber)
                                })));
                        }
                        else if (MainWindow.hold_call.Count() < 2)//If there are ONLY one hold call there are no alone and wait call
                        {
                            // No active call and fewer than two held calls: retrieve and close.
                            dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                            new ButtonImage("retrieve",on_click_retrieve, hold_call.otherInfoNumber),
                            new ButtonImage("close",on_click_close, hold_call.otherInfoNumber)
                    })));
                        }
                        else
                        {
                            // No active call and two or more held calls: all three buttons.
                            dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                            new ButtonImage("retrieve",on_click_retrieve, hold_call.otherInfoNumber),
                            new ButtonImage("transfer",on_click_transfer, hold_call.otherInfoNumber),
                            new ButtonImage("close",on_click_close, hold_call.otherInfoNumber)
                    })));
                        }
                    }
                    
                    else
                    {
                        
                        // Remote mode tags retrieve, transfer and close with the callId.
                        if (MainWindow.hold_call.Count() + MainWindow.wait_call.Count() + MainWindow.active_call.Count() > 1 && MainWindow.active_call.Count() > 0)
                        {
                            // Same test as in local mode, but the remote branch has no separate
                            // cases for a missing active call; those all fall to retrieve and
                            // close below.
                            if(MainWindow.active_call[0].state == CallInfo.State.eStreamsRunning)
                                dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                                        new ButtonImage("retrieve",on_click_retrieve, hold_call.callId),
                                        
                                        new ButtonImage("transfer",on_click_transfer, hold_call.callId),
                                        new ButtonImage("close",on_click_close, hold_call.callId)
                                })));
                            else
                                dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                                        
                                        new ButtonImage("close",on_click_close, hold_call.callId)
                                })));

                        }
                        else
                        {
                            dico_contact.Add(hold_call.callId, new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                            new ButtonImage("retrieve",on_click_retrieve, hold_call.callId),
                            
                            new ButtonImage("close",on_click_close, hold_call.callId)
                    })));
                        }


                        
                    }

                // Only new entries are appended here; existing ones keep their place until a
                // rebuild below.
                stack.Children.Add(dico_contact[hold_call.callId].grid_content);
                }

                //If a hold call goes inside an alone call or a wait call, 
                //refresh the UI of the hold call to remove the transfer button
                if(MainWindow.hold_call.Count() + MainWindow.active_call.Count() > 1 && MainWindow.active_call.Count() > 0)
                {
                    // This block runs for every call in the list, new or existing. Wait calls are
                    // not counted in this test, unlike the creation test above. Each lookup
                    // succeeds because every listed id was added above.
                    if (MainWindow.active_call[0].state == CallInfo.State.eStreamsRunning)
                    {
                        Contact tmp = dico_contact[hold_call.callId];
                        // One or two buttons means transfer is missing. With a running active
                        // call, the entry is rebuilt with retrieve, transfer and close, tagged
                        // as the mode wants.
                        if (tmp.get_gp_btn_img().nb_btn == 1 || tmp.get_gp_btn_img().nb_btn == 2)
                        {

                            string name = "";
                            if (hold_call.otherInfoName == null || hold_call.otherInfoName.Equals(hold_call.otherInfoNumber))
                            {
                                name = hold_call.otherInfoName ?? hold_call.otherInfoNumber;
                            }
                            else
                                name = hold_call.otherInfoName + " " + hold_call.otherInfoNumber;
                    

                            if (tmp != null)
                            {
                                // The old grid must leave the stack before the entry is replaced,
                                // or it would stay on screen with no dictionary entry.
                                stack.Children.Remove(dico_contact[hold_call.callId].grid_content);

                                dico_contact[hold_call.callId] = new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                                new ButtonImage("retrieve",on_click_retrieve, tag),
                                new ButtonImage("transfer",on_click_transfer, tag),
                                new ButtonImage("close",on_click_close, tag)
                                }));
                                // Re-adding appends at the end, so a rebuilt entry moves to the
                                // bottom of the list.
                                stack.Children.Add(dico_contact[hold_call.callId].grid_content);
                            }
                        }
                    } 
                    else
                    {
                        // When the active call is not streaming, only two-button entries are
                        // rebuilt, and the held call's own state decides between all three buttons
                        // and close alone.
                        Contact tmp = dico_contact[hold_call.callId];
                        if (tmp.get_gp_btn_img().nb_btn == 2)
                        {

                            string name = "";
                            if (hold_call.otherInfoName == null || hold_call.otherInfoName.Equals(hold_call.otherInfoNumber))
                            {
                                name = hold_call.otherInfoName ?? hold_call.otherInfoNumber;
                            }
                            else
                                name = hold_call.otherInfoName + " " + hold_call.otherInfoNumber;
                      

                            if (tmp != null)
                            {
                                stack.Children.Remove(dico_contact[hold_call.callId].grid_content);
                                // This checks the held call's state, not the active call's.
                                if (hold_call.state == CallInfo.State.eStreamsRunning)
                                {
                                    dico_contact[hold_call.callId] = new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                                    new ButtonImage("retrieve",on_click_retrieve, tag),
                                    new ButtonImage("transfer",on_click_transfer, tag),
                                    new ButtonImage("close",on_click_close, tag)
                                }));
                                }
                                else
                                {
                                    dico_contact[hold_call.callId] = new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{

                                    new ButtonImage("close",on_click_close, tag)
                                }));
                                }
                                    
                                stack.Children.Add(dico_contact[hold_call.callId].grid_content);
                            }
                        }
                    }
                }

                //If it has only one call on hold, refresh the display, to remove the transfer button,and 
                //replace the close for the hold button
                else if(MainWindow.hold_call.Count() > 0 && MainWindow.active_call.Count() == 0)
                {
                    // Entries with one or three buttons become retrieve and close. A local-mode
                    // entry created with three buttons at the no-active-call branch is therefore
                    // rebuilt here in the same pass.
                    Contact tmp = dico_contact[hold_call.callId];
                    // This rebuild also tags both buttons as the mode wants.
                    if (tmp.get_gp_btn_img().nb_btn == 1 || tmp.get_gp_btn_img().nb_btn == 3)
                    {

                        string name = "";
                        if (hold_call.otherInfoName == null || hold_call.otherInfoName.Equals(hold_call.otherInfoNumber))
                        {
                            name = hold_call.otherInfoName ?? hold_call.otherInfoNumber;
                        }
                        else
                            name = hold_call.otherInfoName + " " + hold_call.otherInfoNumber;
                    

                        if (tmp != null)
                        {
                            stack.Children.Remove(dico_contact[hold_call.callId].grid_content);

                            dico_contact[hold_call.callId] = new Contact(name, "contact_profil", new GroupButtonImage(new List<ButtonImage>{
                            new ButtonImage("retrieve",on_click_retrieve, tag),
                            new ButtonImage("close",on_click_close, tag)
                            }));
                            stack.Children.Add(dico_contact[hold_call.callId].grid_content);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Retrieve the hold call
        /// </summary>
        /// <param name="tag">The callId of the call</param>
        public void on_click_retrieve(object tag)
        {
            // The tag is logged as is, whether it is a number string or a callId.
            log.Debug("(HoldCall::on_click_retreive) eve my_line lineid [" + Tools.Inst.my_line_info.full_line_id_select + "] callid [" + tag + "]");

          bool telActivation = Tools.Inst.get_telephone_activation();
            
            if (MainWindow.activCTI && telActivation)
            {
                // In local mode the call whose number is the tag is passed. This happens only when
                // the single call is on hold or there is more than one call.
                if(ManagePanel.amsip.sip_call_collection.Count() == 1 && ManagePanel.amsip.sip_call_collection.First().audio_isonhold == 1
                    || ManagePanel.amsip.sip_call_collection.Count() > 1)
                    ManagePanel.call_panel.active_call.set_hold_retrieve(ManagePanel.amsip.sip_call_collection.FirstOrDefault(s => s.RemoteCallerNumber == (string)tag));
            }
            else
            {

                // Remote retrieve uses the selected line and the callId tag cast to ulong, which
                // matches the tags built in remote mode.
                Tools.Inst.jmcms.rcRetrieve(Tools.Inst.my_line_info.line_id_select, (ulong)tag);

            }

        }

        /// <summary>
        /// Close the call
        /// </summary>
        /// <param name="tag">The id[s] of the call(s)</param>
        public void on_click_close(object tag)
        {
            
          // As with retrieve, the tag's type must match the mode in effect when the button was
          // built.
          bool telActivation = Tools.Inst.get_telephone_activation();
           
            if (MainWindow.activCTI && telActivation)//Retrurn the wanted call and send it to be closed
            {
                log.Debug("(ActiveCall::on_click_close) rcClose for lineId [" + Tools.Inst.my_line_info.line_id_select + "] with call_id [" + (string)tag + "]");

                // tmp is null when no call has this number.
                SipCall tmp = ManagePanel.amsip.sip_call_collection.FirstOrDefault(s => s.RemoteCallerNumber == (string)tag);
               
                if (tmp != null)
                {
                    // The double-call flag is cleared only if a SIP call with that number was
                    // found.
                    ManagePanel.amsip.AmsipSessionReject(tmp);
                    ManagePanel.amsip.double_call = false;
                }
            }
            else// send the call to be closed
            {
                log.Debug("(ActiveCall::on_click_close) rcClose for lineId [" + Tools.Inst.my_line_info.line_id_select + "] with call_id [" + (ulong)tag + "]");
                Tools.Inst.jmcms.rcClose(Tools.Inst.my_line_info.line_id_select, (ulong)tag);
                // In remote mode the flag is cleared unconditionally after the close request.
                ManagePanel.amsip.double_call = false;
            }
            
        }


        /// <summary>
        /// Resizes the content of the contact grid
        /// </summary>
        public void resize()
        {
            // Each Contact resizes itself; the list container keeps its configured margin.
            foreach (KeyValuePair<ulong, Contact> contact in dico_contact)
            {

                contact.Value.resize();



            }
        }



    }
}
