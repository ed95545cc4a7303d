using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Where a pop-out window opens and whether it stays above other windows, as pure
    /// rules so they can be checked without a window in the way.
    /// </summary>
    public static class PopPlacement
    {
        // How long a pop-out waits for its owner window: longer while Ver2 is open.
        public const int OwnerWaitMs = 30 * 1000, NoOwnerWaitMs = 4 * 1000;

        /// <summary>
        /// Whether a shown window owns its seating: it is kept above an open window,
        /// is top-level and was not left docked.
        /// </summary>
        public static bool OwnedNow(bool keptAboveAnOpenWindow, bool topLevel, bool docked)
        {
            return keptAboveAnOpenWindow && topLevel && !docked;
        }

        /// <summary>
        /// Whether a shown window stays above every TIPro window right now: <see cref="OwnedNow"/>,
        /// and TIPro is actually the program in use.
        /// </summary>
        public static bool AboveEveryTiWindowNow(bool keptAboveAnOpenWindow, bool tiProInUse,
            bool topLevel, bool docked)
        {
            return OwnedNow(keptAboveAnOpenWindow, topLevel, docked) && tiProInUse;
        }

        /// <summary>A pop-out floats at its remembered spot when it has one and was not left docked.</summary>
        public static bool FloatAtRemembered(bool hasRememberedBounds, bool lastSeenDocked)
        {
            return hasRememberedBounds && !lastSeenDocked;
        }

        /// <summary>Whether the wait on the owner window should go on.</summary>
        public static bool KeepWaitingForOwner(int waitedMs, bool ver2Open)
        {
            return waitedMs < (ver2Open ? OwnerWaitMs : NoOwnerWaitMs);
        }

        /// <summary>
        /// Whether a pop-out was closed by the person, as opposed to the program exiting,
        /// Windows shutting down, Task Manager, or its owner form closing.
        /// </summary>
        public static bool ClosedByThePerson(CloseReason reason)
        {
            // Every other close reason, including UserClosing and MdiFormClosing, counts as the
            // person's.
            return reason != CloseReason.ApplicationExitCall && reason != CloseReason.WindowsShutDown
                && reason != CloseReason.TaskManagerClosing && reason != CloseReason.FormOwnerClosing;
        }

        /// <summary>A pop-out opens docked only when the setting asks for it and it was not left floating.</summary>
        public static bool OpenDocked(bool openInDockWindowOption, bool lastSeenFloating)
        {
            return openInDockWindowOption && !lastSeenFloating;
        }

        /// <summary>Which boards' pop-outs are docked, from the settings string.</summary>
        public static HashSet<string> ParseDocked(string text)
        {
            return new HashSet<string>((text ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                StringComparer.Ordinal);
        }

        /// <summary>A remembered spot, left, top, width - or null where the text does not hold one that can be used.</summary>
        public static double[] ParseSpot(string text)
        {
            string[] parts = (text ?? "").Split(',');
            if (parts.Length != 3) return null;
            var spot = new double[3];
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out spot[i])
                    || double.IsNaN(spot[i]) || double.IsInfinity(spot[i])) return null;
            // A spot whose width is zero or negative is discarded.
            return spot[2] > 0 ? spot : null;
        }

        /// <summary>A remembered spot, for the settings line - whole pixels, since a window snaps there anyway.</summary>
        public static string FormatSpot(double left, double top, double width)
        {
            return string.Join(",", new[] { left, top, width }.Select(
                n => Math.Round(n).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>Whether a window spot is somewhere a trader can still grab it - a title bar on a screen, with the window not clamped right off the side.</summary>
        public static bool Reachable(double left, double top, double width,
            double screenLeft, double screenTop, double screenWidth, double screenHeight)
        {
            // The title bar must sit from 4 pixels above the screen's top to 40 above its bottom,
            // and at least 60 pixels of the window must lie inside each side.
            return top >= screenTop - 4 && top <= screenTop + screenHeight - 40
                && left + width >= screenLeft + 60 && left <= screenLeft + screenWidth - 60;
        }

        /// <summary>The docked set as the settings line holds it - distinct ids, ordinal order.</summary>
        public static string FormatDocked(IEnumerable<string> ids)
        {
            // Ids containing ';' are dropped because ParseDocked splits on it; ordinal sorting
            // keeps the stored line stable between saves.
            return string.Join(";", (ids ?? Enumerable.Empty<string>()).Where(id => !string.IsNullOrEmpty(id) && !id.Contains(";"))
                .Distinct(StringComparer.Ordinal).OrderBy(id => id, StringComparer.Ordinal));
        }
    }
}
