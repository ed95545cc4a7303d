using System.Drawing;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>The shape of the starting workspace.</summary>
    public static class StarterWorkspace
    {
        /// <summary>
        /// True when the main window is a toolbar strip: at least half the work area wide and at
        /// most a quarter of it high.
        /// </summary>
        public static bool IsToolbarStrip(Rectangle workingArea, Rectangle mainBounds)
        {
            return mainBounds.Width * 2 >= workingArea.Width && mainBounds.Height * 4 <= workingArea.Height;
        }
    }
}
