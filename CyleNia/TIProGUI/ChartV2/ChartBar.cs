namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// One bar (candle) of a chart: its start time in UTC epoch seconds and its prices and volume.
    /// </summary>
    public class ChartBar
    {
        /// <summary>The bar's start, in seconds since 1970-01-01 UTC.</summary>
        public long TimeT { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }
    }
}
