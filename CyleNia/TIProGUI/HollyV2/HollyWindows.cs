using System;

namespace CyleNia.TIProGUI.HollyV2
{
    /// <summary>
    /// How the AI windows open the program's other windows; the main window sets these.
    /// </summary>
    public static class HollyWindows
    {
        /// <summary>Opens a compare count window.</summary>
        public static Action OpenCompareCount { get; set; }

        /// <summary>Opens the trades window of the strategy of that name.</summary>
        public static Action<string> OpenTrades { get; set; }

        /// <summary>Opens the window of all AI trades (signals).</summary>
        public static Action OpenSignals { get; set; }
    }
}
