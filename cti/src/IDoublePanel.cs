/*
 * Panel contract extended with a tab panel and separate left and right content grids.
 */
using System.Windows.Controls;

namespace cti
{
    internal interface IDoublePanel : IPanel
    {
        TabPanel tab_panel { get; set; }

        Grid grid_content_left { get; set; }

        Grid grid_content_right { get; set; }
    }
}
