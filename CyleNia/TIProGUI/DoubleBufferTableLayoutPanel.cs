using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A table layout panel that paints through a buffer, so that it does not flicker while its
    /// cells are laid out again.
    /// </summary>
    public class DoubleBufferTableLayoutPanel : TableLayoutPanel
    {
        public DoubleBufferTableLayoutPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }
    }
}
