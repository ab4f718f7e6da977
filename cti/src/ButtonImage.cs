/*
 * Turns a set of image Viewboxes into a clickable WPF button and calls a delegate with the
 * button's tag when a press and a release both land on it. The mouse handlers swap
 * viewbox_content.Child between the normal, hover and hold images, which are looked up by the name
 * plus a suffix. The flag_click field links the down event to the up event. One constructor wraps
 * the image in a hit-testable grid, and another adds a sticky selected toggle for "muet". A third
 * builds a bookmark toggle that adds or removes a stored bookmark for the tag's contact.
 */
using cti.Entity;
using mcms.WebServices;
using static mcms.WindowsApi;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cti
{
    class ButtonImage
    { 
        public string name;
        /// <summary>
        /// Callers place this element in their layout, except with the grid constructor, where
        /// grid_content is the outer element and this Viewbox is its only child.
        /// </summary>
        public Viewbox viewbox_content;
        public Grid grid_content;
        /// <summary>
        /// The three state images; assigning one of them to Child replaces whichever image was
        /// showing.
        /// </summary>
        private Viewbox normal;
        private Viewbox hover;
        private Viewbox hold;
        /// <summary>
        /// Bookmark images, set only by the bookmark constructor and left null by the others.
        /// </summary>
        private Viewbox activ;
        private Viewbox inactiv;
        public delegate_on_click action_click;
        /// <summary>
        /// Set on button down and cleared on leave, so a release fires action_click only when the
        /// press began on this button and the pointer has not left since.
        /// </summary>
        private bool flag_click;
        public object tag;
        public string tag_type;
        /// <summary>
        /// While true, enter, leave and release stop replacing the image, so the hold image stays
        /// shown; only Display_MouseLeftButtonDownSelect changes this field.
        /// </summary>
        public bool selected;
        /// <summary>
        /// Viewbox-only button with a given tooltip; a null tag collapses it, so it takes no space
        /// in the layout.
        /// </summary>
        public ButtonImage(string name, string tool_tip, delegate_on_click on_click, object tag)
        {
            this.name = name;
            this.action_click = on_click;
            normal = cti.Tools.Inst.get_viewbox(name);
            hover = cti.Tools.Inst.get_viewbox(name + "_hover");
            hold = cti.Tools.Inst.get_viewbox(name + "_hold");
            flag_click = false;
            this.tag = tag;
            this.viewbox_content = new Viewbox();
            viewbox_content.ToolTip = tool_tip;
            viewbox_content.Tag = tag;
            viewbox_content.Child = normal;
            viewbox_content.MouseLeftButtonUp += Display_MouseLeftButtonUp;
            viewbox_content.MouseLeftButtonDown += Display_MouseLeftButtonDown;
            viewbox_content.MouseEnter += Display_MouseEnter;
            viewbox_content.MouseLeave += Display_MouseLeave;
            if (tag == null)
            {
                viewbox_content.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        public ButtonImage(string name, string tool_tip, delegate_on_click on_click, object tag, bool flag_bg)
        {
            this.name = name;
            this.action_click = on_click;
            normal = cti.Tools.Inst.get_viewbox(name);
            hover = cti.Tools.Inst.get_viewbox(name + "_hover");
            hold = cti.Tools.Inst.get_viewbox(name + "_hold");
            flag_click = false;
            this.tag = tag;
            this.grid_content = new Grid();
            // A default SolidColorBrush is transparent but not null, which lets the grid receive
            // mouse events over its whole area and not only where the image draws.
            grid_content.Background = new System.Windows.Media.SolidColorBrush();
            this.grid_content.MouseLeftButtonUp += Display_MouseLeftButtonUp_grid;
            this.grid_content.MouseLeftButtonDown += Display_MouseLeftButtonDown;
            this.grid_content.MouseEnter += Display_MouseEnter;
            this.grid_content.MouseLeave += Display_MouseLeave;
            this.grid_content.ToolTip = tool_tip;
            this.grid_content.Tag = tag;
            this.viewbox_content = new Viewbox();
            this.viewbox_content.Child = normal;
            this.viewbox_content.SizeChanged += Viewbox_content_SizeChanged;
            // An empty string tag, whatever its instance, collapses the button.
            if ("".Equals(tag))
            {
                viewbox_content.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Unlike the Viewbox-only constructor, a null tag is not collapsed here; the Viewbox
            // is added as the grid's child.
            grid_content.Children.Add(viewbox_content);
        }
        /// <summary>
        /// Copies the Viewbox's rendered width to the grid whenever the image is rescaled, so the
        /// grid's clickable area follows the image.
        /// </summary>
        private void Viewbox_content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            grid_content.Width = viewbox_content.ActualWidth;
        }
        /// <summary>
        /// The tooltip comes from the language table under "tool_tip_" plus the name; for example,
        /// name "muet" reads "tool_tip_muet".
        /// </summary>
        public ButtonImage(string name, delegate_on_click on_click, object tag)
        {
            this.name = name;
            this.action_click = on_click;
            normal = cti.Tools.Inst.get_viewbox(name);
            hover = cti.Tools.Inst.get_viewbox(name + "_hover");
            hold = cti.Tools.Inst.get_viewbox(name + "_hold");
            flag_click = false;
            this.tag = tag;
            this.selected = false;
            this.viewbox_content = new Viewbox();
            viewbox_content.ToolTip = cti.Tools.Inst.get_string_db(cti.Tools.table.language, "tool_tip_" + name);
            viewbox_content.Tag = tag;
            viewbox_content.Child = normal;
            viewbox_content.MouseLeftButtonUp += Display_MouseLeftButtonUp;
            viewbox_content.MouseLeftButtonDown += Display_MouseLeftButtonDown;
            viewbox_content.MouseEnter += Display_MouseEnter;
            viewbox_content.MouseLeave += Display_MouseLeave;
            if (this.name == "muet")
            {
                // This handler is added after the general down handler, so a press first shows
                // hold and then toggles selected. Turning it on keeps hold, turning it off shows
                // normal, and the release then shows hover.
                viewbox_content.MouseLeftButtonDown += Display_MouseLeftButtonDownSelect;
            }
        }
        /// <summary>
        /// Bookmark toggle: the hover and hold images are not loaded and only a release handler is
        /// attached, so there is no pointer feedback. The first image and the tooltip depend on
        /// whether the tag is already a bookmark.
        /// </summary>
        public ButtonImage(string name, object tag, delegate_on_click on_click, bool is_search)
        {
            this.name = name;
            this.inactiv = cti.Tools.Inst.get_viewbox("bookmark_inactiv");
            this.activ = cti.Tools.Inst.get_viewbox("bookmark_activ");
            this.action_click = on_click;
            this.flag_click = true;
            this.tag = tag;
            this.viewbox_content = new Viewbox();
            viewbox_content.ToolTip = cti.Tools.Inst.get_string_db(cti.Tools.table.language, "tool_tip_bookmark_" + (cti.Tools.Inst.is_bookmark(tag) ? "activ" : "inactiv"));
            viewbox_content.Tag = tag;
            // In search mode no image is set, so Child stays null; a click then fails the inactiv
            // comparison in the handler and takes the remove branch.
            if (is_search == false)
            {
                viewbox_content.Child = cti.Tools.Inst.is_bookmark(tag) ? activ : inactiv;
            }
            viewbox_content.MouseLeftButtonUp += Display_MouseLeftButtonUp_Bookmark;
        }
        /// <summary>
        /// Decides add or remove from which image is showing, not by querying storage, then flips
        /// the image and tooltip to match. Tags of any other type are ignored.
        /// </summary>
        public void Display_MouseLeftButtonUp_Bookmark(object sender, MouseEventArgs e)
        {
            if (tag is DataContactCompany)
            {
                DataContactCompany contact = (DataContactCompany)tag;
                // The office telephone is preferred; when it is null, the e164 number is used
                // instead, and that is the number stored on add and matched on delete.
                string number = contact.telephone;
                if (number == null)
                {
                    number = contact.e164;
                }
                if (viewbox_content.Child == inactiv) //add bookmark
                {
                    // At most 20 bookmarks: with 19 stored the add goes ahead, while with 20 a
                    // popup is shown and the image stays inactive.
                    if (cti.Tools.Inst.bookmark_base.bookmark.Count() < 20)
                    {
                        System.Console.WriteLine("Add Bookmark");
                        cti.Tools.Inst.add_boomark_db(contact.firstname, contact.lastname, contact.mobile, number);
                        viewbox_content.ToolTip = cti.Tools.Inst.get_string_db(cti.Tools.table.language, "tool_tip_bookmark_activ");
                        viewbox_content.Child = activ;
                    }
                    else
                    {
                        cti.Tools.Inst.popupMessage.show(cti.Tools.Inst.get_string_db(cti.Tools.table.language, "title_bookmarks_max"),cti.Tools.Inst.get_string_db(cti.Tools.table.language, "message_bookmarks_max"), false);
                    }
                }
                else //remove bookmark
                {
                    System.Console.WriteLine("Delete Bookmark");
                    cti.Tools.Inst.delete_bookmark_db(contact.firstname, contact.lastname, contact.mobile, number);
                    viewbox_content.Child = inactiv;
                    viewbox_content.ToolTip = cti.Tools.Inst.get_string_db(cti.Tools.table.language, "tool_tip_bookmark_inactiv");
                }
            }
            else if (tag is DirectoryEntry)
            {
                // Directory entries pass their fields straight through, with no fallback for a
                // null phone number.
                DirectoryEntry contact = (DirectoryEntry)tag;
                if (viewbox_content.Child == inactiv) //add bookmark
                {
                    if (cti.Tools.Inst.bookmark_base.bookmark.Count() < 20)
                    {
                        System.Console.WriteLine("Add Bookmark");
                        cti.Tools.Inst.add_boomark_db(contact.givenName, contact.lastName, contact.mobile, contact.phoneNumber);
                        viewbox_content.ToolTip = cti.Tools.Inst.get_string_db(cti.Tools.table.language, "tool_tip_bookmark_activ");
                        viewbox_content.Child = activ;
                    }
                    else
                    {
                        cti.Tools.Inst.popupMessage.show(cti.Tools.Inst.get_string_db(cti.Tools.table.language, "title_bookmarks_max"),
                           cti.Tools.Inst.get_string_db(cti.Tools.table.language, "message_bookmarks_max"), false);
                    }
                }
                else //remove bookmark
                {
                    System.Console.WriteLine("Delete Bookmark");
                    cti.Tools.Inst.delete_bookmark_db(contact.givenName, contact.lastName, contact.mobile, contact.phoneNumber);
                    viewbox_content.ToolTip = cti.Tools.Inst.get_string_db(cti.Tools.table.language, "tool_tip_bookmark_inactiv");
                    viewbox_content.Child = inactiv;
                }
            }
        }
        public void Display_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.selected == false)
            {
                this.viewbox_content.Child = hover;
            }
        }
        /// <summary>
        /// Leaving cancels a pending click, so pressing, dragging out and releasing elsewhere does
        /// not invoke the action.
        /// </summary>
        public void Display_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.selected == false)
            {
                flag_click = false;
                this.viewbox_content.Child = normal;
            }
        }
        /// <summary>
        /// Returns to the hover image because the pointer is still over the button, then passes the
        /// sender's tag to the delegate; the sender is cast to Viewbox, so this handler suits only
        /// viewbox_content.
        /// </summary>
        public void Display_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.selected == false)
            {
                this.viewbox_content.Child = hover;
            }
            if (flag_click == true && action_click != null)
            {
                action_click.Invoke(((Viewbox)sender).Tag);
            }
        }
        /// <summary>
        /// Same as the Viewbox release, but it reads the tag from the Grid sender, because in the
        /// grid constructor only grid_content carries Tag.
        /// </summary>
        public void Display_MouseLeftButtonUp_grid(object sender, MouseButtonEventArgs e)
        {
            if (this.selected == false)
            {
                this.viewbox_content.Child = hover;
            }
            if (flag_click == true && action_click != null)
            {
                action_click.Invoke(((Grid)sender).Tag);
            }
        }
        /// <summary>
        /// Arms flag_click for the next release and shows the pressed image.
        /// </summary>
        public void Display_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            flag_click = true;
            this.viewbox_content.Child = hold;
        }

        /// <summary>
        /// Each press flips selected, showing hold while it is on and normal when it is off.
        /// </summary>
        public void Display_MouseLeftButtonDownSelect(object sender, MouseButtonEventArgs e)
        {
            if (this.selected == false)
            {
                this.selected = true;
                this.viewbox_content.Child = hold;
            }
            else
            {
                this.selected = false;
                this.viewbox_content.Child = normal;
            }
        }
    }
}
