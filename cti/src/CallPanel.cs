/*
 * Builds the call area: a grid holding a bookmark view, an active-call view with a waiting-call
 * view nested inside it, a held-call view and, in one configuration, a conference button. refresh
 * reads the held and active call counts on MainWindow and the current tab name to choose which
 * views are visible. Showing the active-call or bookmark view appends two star columns to the host
 * grid, and hiding it removes the last two, with a per-view flag keeping each add paired with one
 * remove. manage_list_call pushes fresh call lists into the child views and keeps copies for the
 * transfer popup.
 */
using log4net;
using static mcms.WindowsApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace cti
{
    class CallPanel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CallPanel));

        public Grid grid_content;
        /// <summary>
        /// Host grid whose column definitions grow and shrink as the active-call and bookmark views
        /// are shown and hidden.
        /// </summary>
        Grid grid_main;
 
        public ActiveCall active_call;
        public HoldCall hold_call;
        public DoubleCall double_call;
        ConfBtn conf_btn;
    
        TransferPopUp transfer_popup;

        PopUpGeneric m_divert_popup;

        private bool active_call_display = false;
        private bool bookmark_display = false;
        private bool hold_call_display = false;
        public Bookmark bookmark;
        public ManagePanel manage;

        /// <summary>
        /// Copies taken in manage_list_call; they are handed to each new TransferPopUp.
        /// </summary>
        List<CallInfo> lst_active_call = new List<CallInfo>();
        List<CallInfo> lst_hold_call = new List<CallInfo>();

    


        public CallPanel(Grid gm, PopUpGeneric  divert_popup)
        {
   
            grid_main = gm;

            grid_content = new Grid();
            grid_content.Margin = Tools.Inst.get_thickness_db("active_call_grid_margin");
            // Only the attached position is set here; the owner must add grid_content to a grid
            // for column 4, row 1 to take effect.
            Grid.SetColumn(grid_content, 4);
            Grid.SetRow(grid_content, 1);

            m_divert_popup = divert_popup;


            
            bookmark = new Bookmark(divert_popup, manage_click_transfer );
            grid_content.Children.Add(bookmark.grid_content);

            active_call = new ActiveCall(divert_popup, manage_click_transfer);
            active_call.manage = manage;
            active_call.callpanel = this;
            grid_content.Children.Add(active_call.grid_content);

            double_call = new DoubleCall(divert_popup.show);
            double_call.manage = manage;
            double_call.callpanel = this;
            // Nested inside the active-call grid, so the waiting-call view is collapsed whenever
            // the active-call view is.
            active_call.grid_content.Children.Add(double_call.grid_content);

        
            hold_call = new HoldCall(manage_click_transfer);
            hold_call.manage = manage;
            hold_call.callpanel = this;
            grid_content.Children.Add(hold_call.grid_content);
            
            bool telephone = Tools.Inst.get_telephone_activation();

            // The conference button exists only when neither activCTI nor telephone activation is
            // set; refresh and resize check for null because of this.
            if (!MainWindow.activCTI && !telephone)
            {  
                conf_btn = new ConfBtn();
                // When the hold panel is shown, row 1 is the 10* middle row between the active and
                // held views.
                Grid.SetRow(conf_btn.btn.viewbox_content, 1);
                grid_content.Children.Add(conf_btn.btn.viewbox_content);
            }

        }

        public void hide_active_call()
        {
            if (active_call_display)
            {
                active_call_display = false;
                active_call.grid_content.Visibility = Visibility.Collapsed;
                // Both views add the same pair of columns (1580* and 92* with a 20 minimum), so
                // removing the last two works whichever view added them.
                grid_main.ColumnDefinitions.Remove(grid_main.ColumnDefinitions.Last());
                grid_main.ColumnDefinitions.Remove(grid_main.ColumnDefinitions.Last());
            }
        }

        public void show_active_call()
        {


            if (!active_call_display)
            {
                active_call.grid_content.Visibility = Visibility.Visible;
                grid_main.ColumnDefinitions.Add(new ColumnDefinition());
                // With the 92* column beside it, this column gets 1580/1672, about 94.5% of the
                // star width.
                grid_main.ColumnDefinitions.Last().Width = new GridLength(1580, GridUnitType.Star);
                grid_main.ColumnDefinitions.Add(new ColumnDefinition());
                grid_main.ColumnDefinitions.Last().Width = new GridLength(92, GridUnitType.Star);
                grid_main.ColumnDefinitions.Last().MinWidth = 20;
                active_call_display = true;
                active_call.resize();
                // A zero-length 0 to 1 animation sets opacity to 1 at once and holds it, replacing
                // any animation still applied to the property.
                DoubleAnimation double_animation = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(0));
                active_call.grid_content.BeginAnimation(UIElement.OpacityProperty, double_animation);
                
            }
                
        }

        public void hide_bookmark()
        {
            if (bookmark_display)
            {
                bookmark_display = false;
                bookmark.grid_content.Visibility = Visibility.Collapsed;
                grid_main.ColumnDefinitions.Remove(grid_main.ColumnDefinitions.Last());
                grid_main.ColumnDefinitions.Remove(grid_main.ColumnDefinitions.Last());
            }
        }

        public void show_bookmark()
        {

            if (!bookmark_display)
            {
                bookmark.grid_content.Visibility = Visibility.Visible;
                grid_main.ColumnDefinitions.Add(new ColumnDefinition());
                grid_main.ColumnDefinitions.Last().Width = new GridLength(1580, GridUnitType.Star);
                grid_main.ColumnDefinitions.Add(new ColumnDefinition());
                grid_main.ColumnDefinitions.Last().Width = new GridLength(92, GridUnitType.Star);
                grid_main.ColumnDefinitions.Last().MinWidth = 20;
                // The flag is set before refresh("dial"), so the nested refresh reaching
                // show_bookmark returns at the check above.
                bookmark_display = true;
                bookmark.resize();
                DoubleAnimation double_animation = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(0));
                bookmark.grid_content.BeginAnimation(UIElement.OpacityProperty, double_animation);
                refresh("dial");
                
            }
        }

        void show_hold_panel()
        {
            if (!hold_call_display)
            {
                hold_call.grid_content.Visibility = Visibility.Visible;
                // Three rows split 50:10:40, with the active view, conference button and held view
                // each taking one row.
                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Last().Height = new GridLength(50, GridUnitType.Star);
                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Last().Height = new GridLength(10, GridUnitType.Star);
                grid_content.RowDefinitions.Add(new RowDefinition());
                grid_content.RowDefinitions.Last().Height = new GridLength(40, GridUnitType.Star);
                hold_call_display = true;
                DoubleAnimation double_animation = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(0));
                hold_call.grid_content.BeginAnimation(UIElement.OpacityProperty, double_animation);
                
            }
        }

        void hide_hold_panel()
        {
            if (hold_call_display)
            {
                hold_call_display = false;
                // Zero duration, so Completed fires on the next animation tick rather than at
                // once.
                DoubleAnimation double_animation = new System.Windows.Media.Animation.DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(0));
                // The rows are removed only when the fade completes, and the flag is cleared
                // before that. A show that comes in before completion adds three more rows, and
                // the pending handler then removes the first three of them, leaving the panel
                // shown.
                double_animation.Completed += delegate (object s, EventArgs e)
                {
                    if (!hold_call_display)
                        hold_call.grid_content.Visibility = Visibility.Collapsed;
                    grid_content.RowDefinitions.RemoveRange(0, 3);
                };
                hold_call.grid_content.BeginAnimation(UIElement.OpacityProperty, double_animation);
                
            }

        }

        public void refresh(string name_active_tab)
        {
            // Held calls take priority: the active view is shown beside the hold panel even if
            // MainWindow.active_call is empty.
            if (MainWindow.hold_call.Count > 0)
            {
                show_active_call();
                show_hold_panel();
                hide_bookmark();              
            }
            else if (MainWindow.active_call.Count > 0)
            {
                hide_bookmark();
                hide_hold_panel();
                show_active_call();
 
            }
            else
            {
                // With no calls, the bookmark view appears only on the "dial" tab; on any other
                // tab the call area is emptied.
                if (name_active_tab != "dial")
                {
                    hide_hold_panel();
                    hide_active_call();
                    hide_bookmark();
                }
                else
                {
                    hide_hold_panel();
                    hide_active_call();
                    show_bookmark();
                }
            }

            bool telephone = Tools.Inst.get_telephone_activation();
            if (!MainWindow.activCTI && !telephone && conf_btn != null)
            {
                // The button shows only for more than two calls in total; for example, 2 active
                // and 1 held makes 3 and shows it, while 1 and 1 hides it.
                if (hold_call.count() + active_call.count() > 2)
                    conf_btn.show();
                else
                    conf_btn.hide();
            }

            manage.dial.refreshDialPanel();
            bookmark.refresh();

        }

        public void manage_click_transfer(object tag)
        {
            bool telephone = Tools.Inst.get_telephone_activation();
            // In CTI telephone mode tag is a destination number and is cast to string; otherwise
            // it is a call id cast to ulong, and any other type throws InvalidCastException.
            if (MainWindow.activCTI & telephone)
            {
                ManagePanel.amsip.AmsipSessionTransfer(active_call.get_first_number(), (string)tag);
            }
            else 
            {
                ulong currentCallID = (ulong)tag;
                log.Debug("(CallPanel::manage_click_transfer) begin with callid [" + currentCallID + "]");                
   
                // Exactly two calls go straight to rcTransfer between the first active and first
                // held call; more than two need a popup choice; fewer do nothing.
                if (hold_call.count() + active_call.count() == 2)
                {
                    log.Debug("(CallPanel::) rcTransfert lineId ["+ Tools.Inst.my_line_info.full_line_id_select + "] active_call.get_first_call_id ["+ active_call.get_first_call_id() + "] hold.getFirstCallId["+ hold_call.get_first_call_id() + "]");
                    Tools.Inst.jmcms.rcTransfer(Tools.Inst.my_line_info.line_id_select, active_call.get_first_call_id(), hold_call.get_first_call_id() );
                    
                }
                else if (hold_call.count() + active_call.count() > 2)
                {
                    // A new popup is created on each click; the field keeps only the latest one,
                    // and that one is what resize reaches.
                    transfer_popup = new TransferPopUp(lst_active_call, lst_hold_call, currentCallID);
                    grid_main.Children.Add(transfer_popup.grid_backgroud);
                    transfer_popup.show();
                }
            }
            
        }


        public bool is_ringing()
        {
            // A call counts as ringing when the active view reports one or any waiting call is
            // queued.
            return active_call.is_ringing() || !double_call.is_empty();
        }



        public void manage_list_call( List<CallInfo> _lst_active_call, List<CallInfo> _lst_hold_call, List<CallInfo> _lst_wait_call)
        {

            // ToList snapshots the lists, so later changes to the caller's lists do not reach the
            // popup; the child views receive the originals.
            lst_hold_call = _lst_hold_call.ToList();
            lst_active_call = _lst_active_call.ToList();
            active_call.manage_list(_lst_active_call);
            hold_call.manage_list_hold(_lst_hold_call);
            double_call.manage_wait_call(_lst_wait_call);
        }

        public void resize()
        {
            if (conf_btn != null)
            {
                // conf_btn and transfer_popup may be null: the button is created only in one
                // configuration, and the popup only after a transfer click with more than two
                // calls.
                conf_btn.resize();
            }

              bookmark.resize();
              active_call.resize();
              hold_call.resize();
              double_call.resize();

            if(transfer_popup != null){
                transfer_popup.resize();
            }

        }




        class ConfBtn
        {
            public ButtonImage btn;

            public ConfBtn()
            {
                // The button starts hidden; refresh shows it once the call count passes two.
                btn = new ButtonImage("conf", click_btn, null);
                btn.viewbox_content.Margin = Tools.Inst.get_thickness_db("active_call_conf_btn_margin");
                resize();
                hide();

            }

            public void resize()
            {
                // Scaled by zoom; for example, a stored 40 at zoom 1.5 gives a 60 maximum width.
                btn.viewbox_content.MaxWidth = Tools.Inst.get_double_db("active_call_conf_btn_max_width") * Tools.Inst.get_zoom();
            }

            public void click_btn(object tag)
            {
                // Starts a conference on the currently selected line; no call ids are passed.
                Tools.Inst.jmcms.rcConf(Tools.Inst.my_line_info.line_id_select);

            }

            public void show()
            {
                btn.viewbox_content.Visibility = Visibility.Visible;
            }

            public void hide()
            {
                btn.viewbox_content.Visibility = Visibility.Collapsed;
            }
        }

    }
}
