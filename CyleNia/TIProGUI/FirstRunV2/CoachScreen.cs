using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>Places the windows the coach opens.</summary>
    public static class CoachScreen
    {
        /// <summary>
        /// Puts the window to the right of beside, else to its left, else below it, kept
        /// inside the work area of beside's screen.
        /// </summary>
        public static void PlaceBeside(Form window, Form beside)
        {
            if (window == null || beside == null || beside.IsDisposed)
            {
                return;
            }
            Rectangle area = Screen.FromControl(beside).WorkingArea;
            Rectangle b = beside.Bounds;
            Size size = window.Size;
            Point place;
            if (b.Right + size.Width <= area.Right)
            {
                place = new Point(b.Right, b.Top);
            }
            else if (b.Left - size.Width >= area.Left)
            {
                place = new Point(b.Left - size.Width, b.Top);
            }
            else
            {
                place = new Point(b.Left, b.Bottom);
            }
            place.X = System.Math.Max(area.Left, System.Math.Min(place.X, area.Right - size.Width));
            place.Y = System.Math.Max(area.Top, System.Math.Min(place.Y, area.Bottom - size.Height));
            window.StartPosition = FormStartPosition.Manual;
            window.Location = place;
        }
    }
}
