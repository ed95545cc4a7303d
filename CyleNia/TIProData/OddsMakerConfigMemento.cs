namespace CyleNia.TIProData
{
    /// <summary>
    /// The settings of an OddsMaker configuration window, kept so the window can be filled in again
    /// (the trading strategies hand one to the OddsMaker window and its results).
    /// </summary>
    public class OddsMakerConfigMemento
    {
        /// <summary>
        /// True for long trades.
        /// </summary>
        public bool Long { get; set; }

        /// <summary>
        /// Entries start this many minutes after the open.
        /// </summary>
        public int EntryMinutesStart { get; set; }

        /// <summary>
        /// Entries end this many minutes before the close.
        /// </summary>
        public int EntryMinutesEnd { get; set; }

        /// <summary>
        /// The index of the chosen market in the location list.
        /// </summary>
        public int cboLocation { get; set; }

        /// <summary>
        /// True when a profit target is set.
        /// </summary>
        public bool UseProfitTarget { get; set; }

        /// <summary>
        /// The profit target.
        /// </summary>
        public double ProfitTarget { get; set; }

        /// <summary>
        /// True when a stop loss is set.
        /// </summary>
        public bool UseStopLoss { get; set; }

        /// <summary>
        /// The stop loss.
        /// </summary>
        public double StopLoss { get; set; }

        /// <summary>
        /// True when target and stop are in dollars.
        /// </summary>
        public bool UseDollars { get; set; }

        /// <summary>
        /// True when target and stop are in percent.
        /// </summary>
        public bool UsePercent { get; set; }

        /// <summary>
        /// True when a trade is left ExitTimeMinutesAfter minutes after the signal.
        /// </summary>
        public bool UseExitTimeMinutesAfter { get; set; }

        /// <summary>
        /// Minutes after the signal.
        /// </summary>
        public int ExitTimeMinutesAfter { get; set; }

        /// <summary>
        /// True when a trade is left ExitTimeMinutesBefore minutes before the close.
        /// </summary>
        public bool UseExitAtTimeOfDay { get; set; }

        /// <summary>
        /// Minutes before the close.
        /// </summary>
        public int ExitTimeMinutesBefore { get; set; }

        /// <summary>
        /// True when a trade is left at the open ExitTimeOpenDays days ahead.
        /// </summary>
        public bool UseExitTimeFutureOpen { get; set; }

        /// <summary>
        /// Days ahead, for an exit at the open.
        /// </summary>
        public int ExitTimeOpenDays { get; set; }

        /// <summary>
        /// True when a trade is left at the close ExitTimeCloseDays days ahead.
        /// </summary>
        public bool UseExitTimeFutureClose { get; set; }

        /// <summary>
        /// Days ahead, for an exit at the close.
        /// </summary>
        public int ExitTimeCloseDays { get; set; }

        /// <summary>
        /// True when the alerts of ExitCondition end a trade.
        /// </summary>
        public bool UseExitCondAnotherAlert { get; set; }

        /// <summary>
        /// The alert config that ends a trade.
        /// </summary>
        public string ExitCondition { get; set; } = "";
    }
}
