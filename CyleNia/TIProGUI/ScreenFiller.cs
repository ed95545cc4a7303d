/*
 * Gathers the visible, unminimized layout windows, deals them out to the screens in turn and tiles
 * each screen's share in a near-square grid of equal cells on that screen's working area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Spreads the open layout windows over the screens: the windows are shared out among
    /// the screens in turn and tiled in a grid on each screen's working area.
    /// </summary>
    public static class ScreenFiller
    {
        public static void FillScreens()
        {
            List<Form> windows = GuiEnvironment.OpenForms()
                .Where(form => form is ISaveLayout && form.Visible && !form.IsDisposed && form.WindowState != FormWindowState.Minimized)
                .ToList();
            Screen[] screens = Screen.AllScreens;
            for (int s = 0; s < screens.Length; s++)
            {
                // Round robin by position in the list: with 2 screens and windows 0 to 4, screen 0
                // gets 0, 2 and 4 and screen 1 gets 1 and 3.
                List<Form> onScreen = windows.Where((form, index) => index % screens.Length == s).ToList();
                Tile(onScreen, screens[s].WorkingArea);
            }
        }

        private static void Tile(List<Form> windows, Rectangle area)
        {
            if (windows.Count == 0)
            {
                return;
            }
            // Five windows give 3 columns and 2 rows; each cell is a third of the width, and
            // window i sits at column i % 3, row i / 3.
            int columns = (int)Math.Ceiling(Math.Sqrt(windows.Count));
            int rows = (int)Math.Ceiling(windows.Count / (double)columns);
            int width = area.Width / columns;
            int height = area.Height / rows;
            for (int i = 0; i < windows.Count; i++)
            {
                // Restored first, so that a maximized window takes the new bounds.
                windows[i].WindowState = FormWindowState.Normal;
                windows[i].Bounds = new Rectangle(area.Left + (i % columns) * width, area.Top + (i / columns) * height, width, height);
            }
        }
    }
}
