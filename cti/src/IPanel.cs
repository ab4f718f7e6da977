/*
 * Contract for a view built on a content grid that can be shown, hidden, resized and focused.
 */
using System.Windows.Controls;

namespace cti
{
    internal interface IPanel
    {
        Grid grid_content { get; set; }

        void show();

        void hide();

        void resize();

        void focus();
    }
}
