/*
 * Lays out image buttons in one row of an inner grid, with buttons in even columns and spacer
 * columns between them. Buttons named "mobile", "phone" and "bookmark" are moved or hidden when
 * their tag is null or empty. On every size change the inner grid is resized to a fixed aspect
 * ratio so that each button column is as wide as the row is tall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace cti
{
    class GroupButtonImage
    {
        Grid ratio;
        public Grid grid_content;
        public int nb_btn;
        /// <summary>
        /// Number of spacer columns added, one fewer than the buttons; SizeChanged uses it to
        /// recompute the button share.
        /// </summary>
        int nb_spc;

        public GroupButtonImage(List<ButtonImage> lst_buttons)
        {
            int i = 0;
            this.nb_spc = 0;
            this.nb_btn = lst_buttons.Count();
            
            grid_content = new Grid();
            grid_content.SizeChanged += Grid_content_SizeChanged;

            ratio = new Grid();
            ButtonImage mobile = null;
            ButtonImage bookmark = null;
            bool mobile_is_empty = false;
            lst_buttons.ForEach(btn => {

                if( btn.name == "mobile"){
                    mobile = btn;
                    if (btn.tag == null || "".Equals(btn.tag)){
                        mobile_is_empty = true;
                        if(bookmark != null)
                            bookmark.viewbox_content.SetValue(Grid.ColumnProperty, 2);
                    }
                }
                else if( btn.name =="bookmark")
                    bookmark = btn;
                else if( btn.name =="phone"){
                    if(btn.tag == null || "".Equals(btn.tag)){
                        // Mobile takes the phone's column, so the empty phone is hidden.
                        btn.viewbox_content.Visibility = Visibility.Collapsed;
                        mobile.viewbox_content.SetValue(Grid.ColumnProperty, 4);
                        if(bookmark != null){
                            bookmark.viewbox_content.SetValue(Grid.ColumnProperty, 2);
                            if(mobile_is_empty)
                            {     
                                bookmark.viewbox_content.Visibility = Visibility.Collapsed;
                            }
                        }
                     }
                }

                // Spacers go only between buttons, never before the first.
                if ( i > 0)
                {
                    ratio.ColumnDefinitions.Add(new ColumnDefinition());
                    ratio.ColumnDefinitions.Last().Width = new GridLength(Tools.Inst.get_double_db("group_button_image_space_ratio"), GridUnitType.Star);
                    nb_spc = nb_spc + 1;
                }

                ratio.ColumnDefinitions.Add(new ColumnDefinition());
                // Each button gets an equal share of what the spacers leave; for example, 3
                // buttons with a 5 spacer ratio give (100 - 2*5)/3 = 30, and 3*30 + 2*5 = 100.
                ratio.ColumnDefinitions.Last().Width = new GridLength((100 - (lst_buttons.Count() -1) *  Tools.Inst.get_double_db("group_button_image_space_ratio")) / (lst_buttons.Count()), GridUnitType.Star);
                // i advances by 2, so buttons land in columns 0, 2, 4 and spacers fill the odd
                // columns.
                btn.viewbox_content.SetValue(Grid.ColumnProperty, i);
                ratio.Children.Add(btn.viewbox_content);


                i = i +2;
            });

            grid_content.Children.Add(ratio);

        }



        private void Grid_content_SizeChanged(object sender, SizeChangedEventArgs e)
        {           
            // Same per-button share as in the constructor, since nb_spc equals nb_btn - 1.
            double _ratio = (100 - nb_spc * Tools.Inst.get_double_db("group_button_image_space_ratio")) / (nb_btn);

            // If the space is wider than this ratio, height limits the size; for example, with
            // _ratio 30 and height 90, the width becomes 300, making each button column 90 wide.
            if ((e.NewSize.Height / e.NewSize.Width) < (_ratio / 100))
            {
                ratio.Width = ((Grid)sender).ActualHeight * 100 / _ratio;
                ratio.Height = e.NewSize.Height;
            }
            else
            {
                // Otherwise width limits it; for example, width 300 gives height 300*30/100 = 90.
                ratio.Width = e.NewSize.Width;
                ratio.Height = ((Grid)sender).ActualWidth * _ratio / 100;
            }
            
        }



    }
}
