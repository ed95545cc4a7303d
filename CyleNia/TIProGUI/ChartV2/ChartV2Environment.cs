using System;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The hooks through which the charts reach the trading engine (set by Brokerage Plus ver2 while
    /// it runs; null otherwise).
    /// </summary>
    public static class ChartV2Environment
    {
        /// <summary>The Trade RS defaults for a symbol.</summary>
        public static Func<string, RsTradeDefaults> RsDefaultsSource;

        /// <summary>Sends a plan under an OCA group; null when sent, else why not.</summary>
        public static Func<RsTradePlan, string, string> RsPlace;

        /// <summary>How the pair of a group stands; null for an unknown group.</summary>
        public static Func<string, RsPairStatus> RsStatus;

        /// <summary>Cancels what still works of a group.</summary>
        public static Action<string> RsCancel;

        /// <summary>Moves the resting legs of a group to a new plan's prices; null when moved, else why not.</summary>
        public static Func<string, RsTradePlan, string> RsReprice;
    }
}
