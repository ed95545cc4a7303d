using System;

namespace CyleNia.TIProData
{
    /// <summary>
    /// One push of the market snapshot feed. A push without data (HasData false) only says the feed is
    /// alive.
    /// </summary>
    public class MarketSnapshotPayload
    {
        /// <summary>
        /// When the figures were taken (UTC); default when the server did not say.
        /// </summary>
        public DateTime AsOf { get; set; }

        /// <summary>
        /// The market's state as the server names it (e.g. "open", "closed"); empty when not sent.
        /// </summary>
        public string MarketState { get; set; } = "";

        /// <summary>
        /// True when the push carries figures.
        /// </summary>
        public bool HasData { get; set; }

        /// <summary>
        /// The figures; null without data.
        /// </summary>
        public MarketSnapshotWindows Data { get; set; }
    }
}
