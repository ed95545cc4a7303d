namespace CyleNia.TIProData
{
    /// <summary>
    /// An OddsMaker backtest: the entry alerts, when entries are taken, and how and when a trade is left.
    /// OddsMakerManager.GetOddsMaker turns it into a running test.
    /// </summary>
    public class OddsMakerRequest
    {
        /// <summary>
        /// The alert config whose alerts are the entries.
        /// </summary>
        public string EntryCondition { get; set; } = "";

        /// <summary>
        /// True for long trades, false for short ones.
        /// </summary>
        public bool SuccessDirectionUp { get; set; }

        /// <summary>
        /// How many past days are tested.
        /// </summary>
        public int DaysOfTest { get; set; }

        /// <summary>
        /// How many of the most recent days are left out.
        /// </summary>
        public int SkipDays { get; set; }

        /// <summary>
        /// Entries start this many minutes after the open.
        /// </summary>
        public int EntryTimeStart { get; set; }

        /// <summary>
        /// Entries end this many minutes before the close.
        /// </summary>
        public int EntryTimeEnd { get; set; }

        /// <summary>
        /// The market the test runs on.
        /// </summary>
        public SelectedLocation Location { get; set; }

        /// <summary>
        /// True when targets, stops and the minimum move are in percent, false for dollars.
        /// </summary>
        public bool SuccessTypePercent { get; set; }

        /// <summary>
        /// The least move that counts as a win.
        /// </summary>
        public double SuccessMinMove { get; set; }

        /// <summary>
        /// The profit target, if any.
        /// </summary>
        public double? ProfitTarget { get; set; }

        /// <summary>
        /// True when the profit target is the value of TargetFilter.
        /// </summary>
        public bool UseTargetFilter { get; set; }

        /// <summary>
        /// The filter whose value is the profit target.
        /// </summary>
        public string TargetFilter { get; set; } = "";

        /// <summary>
        /// The stop loss, if any.
        /// </summary>
        public double? StopLoss { get; set; }

        /// <summary>
        /// True when the stop loss is the value of StopFilter.
        /// </summary>
        public bool UseStopFilter { get; set; }

        /// <summary>
        /// The filter whose value is the stop loss.
        /// </summary>
        public string StopFilter { get; set; } = "";

        /// <summary>
        /// True when the stop leaves room for the first minutes' noise.
        /// </summary>
        public bool StopLossWiggle { get; set; }

        /// <summary>
        /// When a trade is left at the latest.
        /// </summary>
        public TimeoutType TimeoutType { get; set; }

        /// <summary>
        /// Minutes after the signal, for TimeoutType.MinutesAfterSignal.
        /// </summary>
        public int TimeoutMinutes { get; set; }

        /// <summary>
        /// Minutes before the close, for TimeoutType.MinutesBeforeClose.
        /// </summary>
        public int BeforeCloseMinutes { get; set; }

        /// <summary>
        /// Days ahead, for TimeoutType.MarketOpenOnDayCount.
        /// </summary>
        public int AtOpenDays { get; set; }

        /// <summary>
        /// Days ahead, for TimeoutType.MarketCloseOnDayCount.
        /// </summary>
        public int AtCloseDays { get; set; }

        /// <summary>
        /// What else ends a trade.
        /// </summary>
        public ExitConditionType ExitConditionType { get; set; }

        /// <summary>
        /// The alert config that ends a trade, for an alert exit.
        /// </summary>
        public string ExitConditionAlert { get; set; } = "";

        /// <summary>
        /// The trailing stop in percent, for ExitConditionType.TrailingStop.
        /// </summary>
        public double ExitConditionTrailingStop { get; set; }

        /// <summary>
        /// True when progress comes as XML.
        /// </summary>
        public bool XmlMode { get; set; }

        /// <summary>
        /// True when every trade is sent back as CSV.
        /// </summary>
        public bool RequestCsvFile { get; set; }
    }
}
