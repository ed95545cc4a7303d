using System;
using System.Windows.Forms;
using CyleNia.Logging;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The members that the AI strategy windows (004) use, and the debug log that they share
    /// with the Robot.
    /// </summary>
    public static partial class GuiEnvironment
    {
        /// <summary>
        /// Set by the AI strategy grid just before it opens the trades window, so that the window
        /// knows which view was asked for; the window clears it.
        /// </summary>
        public static bool CLICKED_VIEW_ALL_TRADES { get; set; }
        public static bool CLICKED_VIEW_STRATEGY_TRADES { get; set; }

        /// <summary>
        /// True while the account may use only part of the program (a demo); items that are
        /// not EnabledInLimitedMode are then disabled.
        /// </summary>
        public static bool LimitedMode { get; set; }

        /// <summary>
        /// Disables the TIToolStripMenuItems of a menu that are not enabled in limited mode,
        /// while LimitedMode is on.
        /// </summary>
        public static void EnforceLimitedMode(ContextMenuStrip menu)
        {
            if (menu == null)
            {
                return;
            }
            foreach (ToolStripItem item in menu.Items)
            {
                TIToolStripMenuItem extra = item as TIToolStripMenuItem;
                if (extra != null)
                {
                    extra.Enabled = !LimitedMode || extra.EnabledInLimitedMode;
                }
            }
        }

        /// <summary>
        /// Hides the items of a menu that have nothing to offer: a separator at the start or the
        /// end of the visible items or right after another one.
        /// </summary>
        public static void HideMenuItems(ToolStripItemCollection items)
        {
            ToolStripItem previous = null;
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripSeparator)
                {
                    item.Available = previous != null && !(previous is ToolStripSeparator);
                }
                if (item.Available)
                {
                    previous = item;
                }
            }
            if (previous is ToolStripSeparator)
            {
                previous.Available = false;
            }
        }

        /// <summary>
        /// time cut down to a multiple of ticks (10000 ticks: whole milliseconds).
        /// </summary>
        public static DateTime Truncate(DateTime time, long ticks)
        {
            if (ticks <= 0)
            {
                return time;
            }
            return new DateTime(time.Ticks - time.Ticks % ticks, time.Kind);
        }

        /// <summary>
        /// A line of the developers' trace; written only in development mode.
        /// </summary>
        public static void LogMessage(string message)
        {
            if (DevelopmentMode)
            {
                TILogger.Information(message, "GuiEnvironment");
            }
        }
    }
}
