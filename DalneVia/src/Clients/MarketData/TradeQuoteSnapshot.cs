/*
 * Holds one market data snapshot for a symbol, with the last trade, open, high and low, bid and
 * ask, and volumes; it is a plain data holder.
 */
using System;

namespace DalneVia.Clients.MarketData
{
    public class TradeQuoteSnapshot
    {
        public DateTime Time { get; set; }
        public string Type { get; set; }
        public string Symbol { get; set; }
        public string ReportingExchange { get; set; }
        public decimal Last { get; set; }
        public int Size { get; set; }
        public int TickVolume { get; set; }
        /// <summary>
        /// TotalVolume is a long while Size and TickVolume are int.
        /// </summary>
        public long TotalVolume { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public int BidSize { get; set; }
        public decimal Bid { get; set; }
        public int AskSize { get; set; }
        public decimal Ask { get; set; }
    }
}
