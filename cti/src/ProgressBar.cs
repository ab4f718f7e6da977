/*
 * Puts a WPF ProgressBar and a centred TextBlock in one grid, with margin and colours read from
 * the Tools database, and sizes the text from the zoom when it is built and on each later resize
 * call.
 */
using System.Windows;
using System.Windows.Controls;

namespace cti
{
    /// <summary>
    /// Voicemail quota of the mevo title: a bar filled count / max with "count / max" written
    /// over it. init(0, 0) shows an empty bar.
    /// </summary>
    class ProgressBar
    {
        public Grid grid_content;
        private System.Windows.Controls.ProgressBar bar;
        private TextBlock text;

        public ProgressBar()
        {
            grid_content = new Grid();
            grid_content.Margin = Tools.Inst.get_thickness_db("progress_bar_margin");
            bar = new System.Windows.Controls.ProgressBar();
            bar.Foreground = Tools.Inst.get_color_db("progress_bar_color");
            bar.Background = Tools.Inst.get_color_db("progress_bar_background_color");
            grid_content.Children.Add(bar);
            text = new TextBlock();
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Foreground = Tools.Inst.get_color_db("progress_bar_text_color");
            grid_content.Children.Add(text);
            // init runs before resize, so the bar is filled and its text is set from the start.
            // With Maximum 0 and Value 0 there is nothing to fill, and the text reads "0 / 0".
            init(0, 0);
            resize();
        }

        public void init(double count, double max)
        {
            bar.Maximum = max;
            bar.Value = count;
            text.Text = count + " / " + max;
        }

        public void resize()
        {
            // Only the text scales with the zoom, and the bar keeps the size of its grid. For
            // example, a stored size of 12 at zoom 1.2 gives 14.4.
            text.FontSize = Tools.Inst.get_double_db("progress_bar_font_size") * Tools.Inst.get_zoom();
        }
    }
}
