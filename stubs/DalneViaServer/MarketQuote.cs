using System;
using System.Collections.Generic;

namespace DalneViaServer
{
    /// <summary>
    /// The live state of one symbol in the stand-in's market: last trade, inside quote, the day's
    /// range and volume, and the count of trades so far.
    /// </summary>
    public class MarketQuote
    {
        public MarketQuote(string symbol, decimal price, decimal previousClose, string exchange)
        {
            Symbol = symbol;
            Exchange = exchange;
            PreviousClose = previousClose;
            Open = High = Low = Last = price;
            TradeSize = 100;
            BidSize = AskSize = 100;
            TradeTimeUtc = QuoteTimeUtc = DateTime.UtcNow;
            SetInside(price);
        }

        public string Symbol { get; }
        public string Exchange { get; }
        public decimal PreviousClose { get; }
        public decimal Open { get; }
        public decimal High { get; private set; }
        public decimal Low { get; private set; }
        public decimal Last { get; private set; }
        public int TradeSize { get; private set; }
        public long Volume { get; private set; }
        public decimal Bid { get; private set; }
        public decimal Ask { get; private set; }
        public int BidSize { get; private set; }
        public int AskSize { get; private set; }
        public DateTime TradeTimeUtc { get; private set; }
        public DateTime QuoteTimeUtc { get; private set; }
        public int TradeSequence { get; private set; }

        /// <summary>
        /// Records a trade at the price and moves the inside quote around it, one cent each side.
        /// </summary>
        public void Trade(decimal price, int size, int bidSize, int askSize)
        {
            Last = price;
            TradeSize = size;
            Volume += size;
            High = Math.Max(High, price);
            Low = Math.Min(Low, price);
            BidSize = bidSize;
            AskSize = askSize;
            TradeTimeUtc = QuoteTimeUtc = DateTime.UtcNow;
            TradeSequence++;
            SetInside(price);
        }

        private void SetInside(decimal price)
        {
            Bid = Math.Max(0.01m, price - 0.01m);
            Ask = price + 0.01m;
        }

        /// <summary>
        /// The positional row of a trade-quote message (type 53): symbol, trade time, size, price,
        /// quote time, bid size, bid, ask size, ask, two fields the client does not read, trade
        /// time in UTC, previous close, halt status and time, bid and ask exchange, four
        /// participant figures and the trade sequence. All times are UTC.
        /// </summary>
        public List<object> Row()
        {
            return new List<object>
            {
                Symbol, TradeTimeUtc, TradeSize, Last, QuoteTimeUtc, BidSize, Bid, AskSize, Ask,
                null, null,
                TradeTimeUtc, PreviousClose, null, null,
                Exchange, Exchange, 1, BidSize, 1, AskSize,
                TradeSequence
            };
        }
    }
}
