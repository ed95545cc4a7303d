using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// How a small chart (a tile showing one trade, say) is drawn: a snapshot (no live updates),
    /// the number of bars shown, the empty space kept right of the last bar, the time the view
    /// ends at, and whether the AI trade of the chart's row data is marked.
    /// </summary>
    public class PrimitiveChartSettings
    {
        /// <summary>
        /// The bars are loaded once and not updated with live quotes.
        /// </summary>
        public bool SnapshotMode { get; set; }

        /// <summary>
        /// The number of bars shown.
        /// </summary>
        public int TotalBarCount { get; set; } = 100;

        /// <summary>
        /// The empty space right of the last bar, as a part of the bars shown (0.33 is a third).
        /// </summary>
        public double PaddingBarPercent { get; set; }

        /// <summary>
        /// The view shows the bars up to this time (and the padding after it); null for the
        /// newest bars.
        /// </summary>
        public DateTime? ZoomChartTime { get; set; }

        /// <summary>
        /// Mark the AI trade (entry time, long or short) of the row data the symbol came with.
        /// </summary>
        public bool IsAIDataEnabled { get; set; }
    }
}
