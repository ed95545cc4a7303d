namespace CyleNia.TIProData
{
    /// <summary>
    /// The breadth of the market over one stretch of time: the share of symbols that rose (bullish) and
    /// fell (bearish), in percent, and how many made new highs and new lows. A value the server did not
    /// send is null.
    /// </summary>
    public class MarketSnapshotWindow
    {
        /// <summary>
        /// The percent of symbols that rose.
        /// </summary>
        public double? BullishPercent { get; set; }

        /// <summary>
        /// The percent of symbols that fell.
        /// </summary>
        public double? BearishPercent { get; set; }

        /// <summary>
        /// How many symbols made a new high.
        /// </summary>
        public double? NewHighs { get; set; }

        /// <summary>
        /// How many symbols made a new low.
        /// </summary>
        public double? NewLows { get; set; }
    }
}
