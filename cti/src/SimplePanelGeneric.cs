using System.Windows.Controls;
using System.Windows;


namespace cti
{
    // SimplePanelGeneric regroupe la structure génrique d'un panel droit
    // il y est rajouté la bordure et on cache par défaut ce panel. 
    // il y a aussi le tab dans le menu de gauche qui est associé à ce panel droit pour l'afficher dedans


    class SimplePanelGeneric
    {
        public Grid         grid_content;       // Grille de contenu
        public BorderGeneric    border;         // Boredure du panel
        /// <summary>
        /// Guards show() and hide(), so calling either twice in a row does nothing the second time.
        /// </summary>
        public bool     is_visible;             // True ? Visible
        public MenuLeft.Tab tab_menu_left;      // Le tab associé à ce panel (Menu de gauche)
        // constructeur du panel générique
        // &param1 Le nom de l'image du tab de gauche
        // &param1 L'état actif ou non du tab de gauche
        // &param3 Le nom du tab de gauche
        // &param4 Le panel générique (un panel droit donc)
        public IPanel   i_panel;
        /// <summary>
        /// The left-menu tab is created with a reference to this panel. The panel's own grid is
        /// attached after the border, so it sits above the border in the z-order.
        /// </summary>
        public SimplePanelGeneric(string name_img, bool active, string name, IPanel _panel)
        {
            is_visible = false;
            i_panel = _panel;
            tab_menu_left = new MenuLeft.Tab(name_img, active, name, this);
            // configuration du grid_content
            grid_content = new Grid();

            // Column 2, row 1 of the parent grid. The parent layout must define these cells for
            // the panel to appear in the right-hand area.
            Grid.SetColumn(grid_content, 2);
            Grid.SetRow(grid_content, 1);
            grid_content.Background = Tools.Inst.get_color_db("panel_generic_grid_content_color");
            // The panel starts hidden to match is_visible = false. Only show() makes it visible.
            grid_content.Visibility = Visibility.Hidden;

            // creation du border
            border = new BorderGeneric();

            // on ajoute le tous dans le grid_content
            grid_content.Children.Add(border.get_border());
            // The wrapped panel's grid can only have one parent, so it must not already be
            // attached elsewhere.
            grid_content.Children.Add(i_panel.grid_content);
        }

        // ================================================
        // permet de montrer le panel
        // ================================================
        public virtual void show()
        {
            // The wrapped panel is only notified when the visible state actually changes.
            if (is_visible == false)
            {
                i_panel.show();
                grid_content.Visibility = Visibility.Visible;
                is_visible = true;
            }
        }

        // =============================================
        // permet le resizing d'un panel
        // =============================================
        public void resize()
        {
            i_panel.resize();
        }

        // ===============================================
        // permet de cacher le panel droit
        // ===============================================
        public void hide()
        {
            // This branch only runs when the panel is currently visible. It flips the grid to
            // Hidden and updates the flag.
            if (is_visible == true)
            {
                i_panel.hide();
                grid_content.Visibility = Visibility.Hidden;
                is_visible = false;
            }
        }

        // =============================================
        // permet de gerer le focus d'un panel
        // =============================================
        public void focus()
        {
            i_panel.focus();
        }
    }

}
