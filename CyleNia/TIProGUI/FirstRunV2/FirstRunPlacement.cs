using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>
    /// Where the main window goes at a first run, and the SCREEN=n switch (development mode)
    /// that pins the splash and the main window to screen n (1 = the first).
    /// </summary>
    public static class FirstRunPlacement
    {
        public const string ScreenSwitch = "SCREEN=";

        public static bool IsScreenSwitch(string argument)
        {
            return argument != null && argument.ToUpperInvariant().Contains(ScreenSwitch);
        }

        /// <summary>The pinned screen, or null when none is asked for or it does not exist.</summary>
        public static Screen PinnedScreen(string[] args, bool developmentMode)
        {
            if (!developmentMode || args == null)
            {
                return null;
            }
            foreach (string argument in args.Skip(1).Where(IsScreenSwitch))
            {
                string number = argument.Substring(argument.ToUpperInvariant().IndexOf(ScreenSwitch, StringComparison.Ordinal) + ScreenSwitch.Length);
                if (int.TryParse(number, out int n) && n >= 1 && n <= Screen.AllScreens.Length)
                {
                    return Screen.AllScreens[n - 1];
                }
            }
            return null;
        }

        /// <summary>
        /// The main window's place: where it was saved when that is inside the work area, else
        /// the work area's top left corner (the toolbar strip along the top).
        /// </summary>
        public static Point ToolbarIn(Rectangle workArea, Rectangle? savedMainForm)
        {
            if (savedMainForm.HasValue && workArea.Contains(savedMainForm.Value.Location))
            {
                return savedMainForm.Value.Location;
            }
            return workArea.Location;
        }
    }
}
