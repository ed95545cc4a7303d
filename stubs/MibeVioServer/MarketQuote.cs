// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;

namespace MibeVioServer
{
    /// <summary>
    /// One symbol's price in the stand-in's market: a last trade on a random walk in cents, the
    /// bid a cent below it and the ask a cent above, with the day's high, low, volume and the
    /// previous close (the price the symbol started at).
    /// </summary>
    public sealed class MarketQuote
    {
        public MarketQuote(string symbol, decimal price)
        {
            Symbol = symbol;
            PreviousClose = price;
            Last = High = Low = price;
        }

        public string Symbol { get; }
        public decimal PreviousClose { get; }
        public decimal Last { get; private set; }
        public decimal High { get; private set; }
        public decimal Low { get; private set; }
        public long Volume { get; private set; }
        public decimal Bid => Last - 0.01m;
        public decimal Ask => Last + 0.01m;

        /// <summary>Moves the last trade by up to a tenth of a percent either way, in round lots.</summary>
        public void Step(Random random)
        {
            var moved = Math.Round(Last * (1m + (decimal)((random.NextDouble() - 0.5) * 0.002)), 2);
            Last = Math.Max(0.02m, moved);
            High = Math.Max(High, Last);
            Low = Math.Min(Low, Last);
            Volume += 100 * random.Next(1, 11);
        }
    }
}
