using System;

namespace CyleNia.TIProGUI
{
    public partial class Charts
    {
        /// <summary>
        /// One candle of a candle chart, as the chart hands it to the click-to-trade handlers
        /// (EvvoTia.ICandleDataHandler): the chart's symbol, its start time and its prices and volume.
        /// </summary>
        public class TIDataPoint
        {
            public string Symbol { get; set; }
            public DateTime Time { get; set; }
            public double Open { get; set; }
            public double High { get; set; }
            public double Low { get; set; }
            public double Close { get; set; }
            public long Volume { get; set; }
        }
    }
}
