namespace CyleNia.TIProData
{
    /// <summary>
    /// The market's breadth over the session so far and over the last 15 and 5 minutes; a stretch the
    /// server sent nothing for is null.
    /// </summary>
    public class MarketSnapshotWindows
    {
        /// <summary>
        /// Since the open.
        /// </summary>
        public MarketSnapshotWindow Session { get; set; }

        /// <summary>
        /// The last 15 minutes.
        /// </summary>
        public MarketSnapshotWindow Last15m { get; set; }

        /// <summary>
        /// The last 5 minutes.
        /// </summary>
        public MarketSnapshotWindow Last5m { get; set; }
    }
}
