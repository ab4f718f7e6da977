/*
 * Shows a tray of calls that are waiting while another call is in progress: a profile image, the
 * caller text and a button group for each waiting call, with one entry per call id.
 * manage_wait_call brings the dictionary in line with the latest list of waiting calls. It drops
 * entries whose ids are gone, builds entries for new ids, then resizes and shows the tray, or
 * hides it when nothing is left. The button handlers branch on MainWindow.activCTI together with
 * telephone activation: when both are set they act on ManagePanel.amsip's SIP calls, otherwise
 * they call Tools.Inst.jmcms with the selected line id. Button tags therefore differ by mode: the
 * close button carries the number string in the first mode and the ulong call id in the second.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using log4net;
using System;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;

/// <summary>
/// The class of the  DoubleCall which is the panel composed of all the alone calls
/// </summary>
namespace cti
{
    class DoubleCall
    {
        //Create a reference to the log class
        private static readonly ILog log = LogManager.GetLogger(typeof(DoubleCall));

        /// <summary>
        /// Outer container that spans two rows and has z-index 1, so the tray draws above siblings
        /// that share its cells.
        /// </summary>
        public Grid grid_content;

        /// <summary>
        /// The visible tray. Row 0 holds the profile image, row 1 the caller text and row 2 the
        /// buttons; every waiting call's text and buttons are placed in those same rows.
        /// </summary>
        Grid ratio;
        Viewbox img_profile;
        /// <summary>
        /// Supplied by the owner and invoked only by the divert button.
        /// </summary>
        private System.Action open_divert_popup;
        public CallPanel callpanel;
        public ManagePanel manage;


        /// <summary>
        /// Keyed by callId. Each value keeps the call's UI elements so they can be taken out of
        /// ratio again when the call leaves the list.
        /// </summary>
        Dictionary<ulong, Call> dico_double_call = new Dictionary<ulong, Call>();

        /// <summary>
        /// create_interface runs here, so ratio and grid_content exist before the first
        /// manage_wait_call.
        /// </summary>
        public DoubleCall(System.Action _open_divert_popup)
        {
            this.open_divert_popup = _open_divert_popup;
            create_interface();
        }

        /// <summary>
        /// Class who manage each call  
        /// </summary>
        class Call
        {

            public TextBlock text;
            public GroupButtonImage g_btn_img;
            /// <summary>
            /// Sets the rows of its own elements only. The caller must still add
            /// g_btn_img.grid_content and text to ratio.
            /// </summary>
            public Call(string name, string number, GroupButtonImage g_btn_img)
            {
                g_btn_img.grid_content.Margin = Tools.Inst.get_thickness_db("double_call_group_btn_maring");
                Grid.SetRow(g_btn_img.grid_content, 2);

                this.g_btn_img = g_btn_img;
                text = new TextBlock();
                text.VerticalAlignment = VerticalAlignment.Center;

                // For example, if name and number are both "1234", only "1234" is shown; otherwise
                // the name appears on the first line and the number on the second line, after a
                // leading space.
                if (name != number)
                    text.Text = name + "\n " + number;
                else
                    text.Text = name;
                // This is the unzoomed size; resize later multiplies it by the zoom.
                text.FontSize = Tools.Inst.get_double_db("double_call_font_size");
                text.TextAlignment = TextAlignment.Center;
                Grid.SetRow(text, 1);
                
                
            }

        }

        /// <summary>
        /// Create the interface of the double call panel
        /// </summary>
        private void create_interface()
        {
            grid_content = new Grid();
            Panel.SetZIndex(grid_content, 1);
            Grid.SetRowSpan(grid_content, 2);
            ratio = new Grid();
            ratio.Background = Tools.Inst.get_color_db("double_call_bg_color_argb");
            ratio.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // Starts collapsed and becomes visible only when manage_wait_call holds at least one
            // call.
            ratio.Visibility = Visibility.Collapsed;
            ratio.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            ratio.RowDefinitions.Add(new RowDefinition());
            // The star heights share the tray height in the ratio 33:20:20, so a height of 73
            // gives rows of 33, 20 and 20.
            ratio.RowDefinitions.Last().Height = new GridLength(33, GridUnitType.Star);
            ratio.RowDefinitions.Add(new RowDefinition());
            ratio.RowDefinitions.Last().Height = new GridLength(20, GridUnitType.Star);
            ratio.RowDefinitions.Add(new RowDefinition());
            ratio.RowDefinitions.Last().Height = new GridLength(20, GridUnitType.Star);
            grid_content.Children.Add(ratio);
            img_profile = Tools.Inst.get_viewbox("profile_call");
            img_profile.Margin = Tools.Inst.get_thickness_db("double_call_img_margin");
            Grid.SetRow(img_profile, 0);
            ratio.Children.Add(img_profile);
        }

        /// <summary>
        /// Manage the calls who are to the double call
        /// </summary>
        /// <param name="lst_wait_call"></param>
        public void manage_wait_call(List<mcms.WindowsApi.CallInfo> lst_wait_call)
        {
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            List<ulong> lst__double = new List<ulong>();
            foreach (KeyValuePair<ulong, Call> wait_call in dico_double_call)
            {
                // Matches by callId only; a call whose other fields changed keeps its existing
                // entry.
                if (!(lst_wait_call.Exists(item => item.callId == wait_call.Key)))
                {
                    ratio.Children.Remove(wait_call.Value.g_btn_img.grid_content);
                    ratio.Children.Remove(wait_call.Value.text);
                    lst__double.Add(wait_call.Key);
                }
            }
            lst__double.ForEach(key => dico_double_call.Remove(key));


            lst_wait_call.ForEach(wait_call =>
            {

                if (!dico_double_call.ContainsKey(wait_call.callId))//Create a new contact and add it to the list, the list of the hold call will be display
                {
                    // The mode is read only when an entry is created. Existing ids are skipped
                    // below, so an entry keeps its original buttons even if the mode changes
                    // later.
                    bool telActivation = Tools.Inst.get_telephone_activation();

                    if (MainWindow.activCTI && telActivation)
                    {
                        // Answer and mute carry the callId. Close carries the remote number,
                        // because on_click_close casts the tag to string in this mode.
                        dico_double_call.Add(wait_call.callId, new Call(wait_call.otherInfoName, wait_call.otherInfoNumber, new GroupButtonImage(new List<ButtonImage>{
                                               new ButtonImage("answer", on_click_answer, wait_call.callId),
                                               new ButtonImage("close", on_click_close, wait_call.otherInfoNumber),
                                                new ButtonImage("mute", on_click_mute, wait_call.callId)
                        })));
                  
                    }

                    else
                    {
                        // Every tag is the callId, which on_click_close casts to ulong in this
                        // mode. Divert takes the place of mute.
                        dico_double_call.Add(wait_call.callId, new Call(wait_call.otherInfoName, wait_call.otherInfoNumber, new GroupButtonImage(new List<ButtonImage>{
                                                new ButtonImage("answer", on_click_answer, wait_call.callId),
                        new ButtonImage("close", on_click_close, wait_call.callId),
                        new ButtonImage("divert", on_click_divert, wait_call.callId)
                    })));
                    }


                    // The new entry's elements join the shared ratio rows only after the
                    // dictionary insert, so removal above can find them later.
                    ratio.Children.Add(dico_double_call[wait_call.callId].g_btn_img.grid_content);
                    ratio.Children.Add(dico_double_call[wait_call.callId].text);
                }

            });

            //Show or Hide the tray depending on the number of call to the double call
            if (dico_double_call.Count() >= 1)
            {
                // Resizing before showing makes the height use the current
                // grid_content.ActualHeight.
                this.resize();
                ratio.Visibility = Visibility.Visible;
                // With a zero duration, opacity jumps straight to the end value and the animation
                // holds it. Hiding therefore leaves it held at 0, and the next show animates again
                // from 0 to 1.
                DoubleAnimation da = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(000));
                ratio.BeginAnimation(UIElement.OpacityProperty, da);
            }
            else
            {
                DoubleAnimation da = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(000));
                ratio.BeginAnimation(UIElement.OpacityProperty, da);
                ratio.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Resizes the UI elements to fit the window size
        /// </summary>
        public void resize()
        {
            // Height is the configured height times the zoom, capped at the container's actual
            // height. For example, 200 × 1.5 = 300; if ActualHeight is 250, the tray gets 250.
            if ((Tools.Inst.get_double_db("double_call_grid_height") * Tools.Inst.get_zoom() < grid_content.ActualHeight))
            {

                ratio.Height = Tools.Inst.get_double_db("double_call_grid_height") * Tools.Inst.get_zoom();
            }
            else
            {

                ratio.Height = grid_content.ActualHeight;
            }
            // Unlike the height, the width is not capped by the container.
            ratio.Width = Tools.Inst.get_double_db("double_call_grid_width") * Tools.Inst.get_zoom();

            foreach (KeyValuePair<ulong, Call> contact in dico_double_call)
            {

                // The size is recomputed from the stored base each time, so repeated resizes don't
                // compound the zoom.
                contact.Value.text.FontSize = Tools.Inst.get_double_db("double_call_font_size") * Tools.Inst.get_zoom();



            }
        }

        /// <summary>
        /// Accept the call of the double call
        /// </summary>
        /// <param name="tag">The id of the call</param>
        private void on_click_answer(object tag)
        {

            // The tag is not read; both branches act on the selected line.
            log.Debug("(DoubleCall::on_click_answer) user clicked answer for lineId [" + Tools.Inst.my_line_info.full_line_id_select + "]");

            bool telActivation = Tools.Inst.get_telephone_activation();
            
            if(MainWindow.activCTI && telActivation)
            {
                Console.WriteLine("Accept CTI");
                // Before answering, every SIP call that is not on hold is held, so that only the
                // answered call carries audio.
                foreach (SipCall c in ManagePanel.amsip.sip_call_collection)
                {
                    if (c.audio_isonhold == 0)//Get all the calls which are not on hold
                    {
                       

                        mcms.WindowsApi.CallInfo call_infos = new mcms.WindowsApi.CallInfo();
                        // Finds the CallInfo whose number matches this SIP call; if several match,
                        // the last one wins.
                        foreach (mcms.WindowsApi.CallInfo infos in MainWindow.active_call)//Get all the call information of the alone calls
                        {

                            if (infos.otherInfoNumber == c.RemoteCallerNumber)
                            {
                                call_infos = infos;
                            }


                        }
                        //Calls the method which hold all the alone call
                        if (ManagePanel.amsip.AmsipSessionHold(c) != -1)
                        {
                            // Only when the hold succeeds (the return is not -1) does the info
                            // move from active_call to hold_call and the call panel redraw.
                            MainWindow.hold_call.Add(call_infos);
                            // Removes every active entry with that number, not just the first.
                            MainWindow.active_call.RemoveAll(item => item.otherInfoNumber == call_infos.otherInfoNumber);
                            ManagePanel.call_panel.refresh("dial");
                            ManagePanel.call_panel.manage_list_call(MainWindow.active_call, MainWindow.hold_call, MainWindow.wait_call);
                        }
                            
                    }

                }
                // Runs after the loop, so the answer happens once all other calls are held.
                ManagePanel.call_panel.active_call.answer_call();
            }
            else
            {
                Console.WriteLine("Accept Line");
                //Calls the lib to accept the call
                Tools.Inst.jmcms.rcAnswer(Tools.Inst.my_line_info.line_id_select);
            }

        }

        /// <summary>
        /// Close the call who is the double call
        /// </summary>
        /// <param name="tag">The id of the call</param>
        private void on_click_close(object tag)
        {

            // The tag's type follows the mode used when the button was built: a number string in
            // the first branch, a ulong callId in the second.
            bool telActivation = Tools.Inst.get_telephone_activation();
           
            if (MainWindow.activCTI && telActivation)//Get the call with the given number
            {
                // tmp is null when no call has this number.
                SipCall tmp =  ManagePanel.amsip.sip_call_collection.FirstOrDefault(s => s.RemoteCallerNumber == (string)tag); 
                if (tmp != null)
                {
                    log.Debug("(ActiveCall::on_click_close) rcClose for lineId [" + Tools.Inst.my_line_info.line_id_select + "] with call_id [" + (string)tag + "]");

                    //Close the call
                    ManagePanel.amsip.AmsipSessionReject(tmp);
                    // The double-call flag is cleared only when a matching SIP call was found and
                    // rejected.
                    ManagePanel.amsip.double_call = false;
                }
            }
            else
            {
                // The remote close identifies the call by the selected line id plus the callId
                // tag.
                log.Debug("(DoubleCall::on_click_close) user clicked close call for lineId [" + Tools.Inst.my_line_info.line_id_select + "] with call_id [" + (ulong)tag + "]");

                //Close the call
                Tools.Inst.jmcms.rcClose(Tools.Inst.my_line_info.line_id_select, (ulong)tag);
            }
           
                
        }

        /// <summary>
        /// Show the settings of the divert call
        /// </summary>
        /// <param name="tag"></param>
        private void on_click_divert(object tag)
        {
            log.Debug("(DoubleCall::on_click_divert) user clicked divert");

            open_divert_popup();

        }
        private void on_click_mute(object tag)
        {
            log.Debug("(ActiveCall::on_click_mute) user clicked mute");

            // Mute only stops the ring sound; the waiting call itself is untouched.
            IncomingCallRinger.StopRinging_file();
        }

        /// <summary>
        /// True when no call is waiting.
        /// </summary>
        public bool is_empty()
        {
            if (dico_double_call.Count > 0)
                return false;
            else
                return true;
        }

    }
}
