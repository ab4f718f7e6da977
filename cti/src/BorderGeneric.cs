/*
 * Builds one rounded, outlined WPF Rectangle and hands it out for callers to place. Its corner
 * radius, stroke colour and thickness are read from stored settings when it is constructed.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace cti
{
    class BorderGeneric
    {
        Rectangle border;
        public BorderGeneric() 
        {
            border = new Rectangle();
            border.RadiusX = cti.Tools.Inst.get_double_db("border_generic_radius");
            border.RadiusY = cti.Tools.Inst.get_double_db("border_generic_radius");
            border.Stroke = cti.Tools.Inst.get_color_db("border_generic_color");
            border.StrokeThickness = cti.Tools.Inst.get_double_db("border_generic_thickness");
        }
        public Rectangle get_border()
        {
            return border;
        }

    }
}
