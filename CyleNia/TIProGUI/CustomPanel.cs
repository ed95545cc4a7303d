using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The panel of the program's windows (the marketing panel that covers a window whose
    /// service the account lacks ...): a panel that draws without flicker, its background image
    /// included.
    /// </summary>
    public class CustomPanel : Panel
    {
        public CustomPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }
    }
}
