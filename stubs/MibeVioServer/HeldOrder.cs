// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;
using System.Collections.Generic;

namespace MibeVioServer
{
    /// <summary>
    /// An order the stand-in's brokerage holds: what was placed, its state ("OPEN", "EXECUTED",
    /// "CANCELLED"), its fill and the events it went through, with their times (UTC).
    /// </summary>
    public sealed class HeldOrder
    {
        public long Id { get; set; }
        public string ClientOrderId { get; set; }
        public string Symbol { get; set; }
        /// <summary>BUY, SELL, SELL_SHORT or BUY_TO_COVER.</summary>
        public string Action { get; set; }
        public int Quantity { get; set; }
        /// <summary>MARKET, LIMIT, STOP, STOP_LIMIT or TRAILING_STOP_CNST.</summary>
        public string PriceType { get; set; }
        public decimal? LimitPrice { get; set; }
        public decimal? StopPrice { get; set; }
        /// <summary>The trailing stop's distance from the best price since it was placed.</summary>
        public decimal? OffsetValue { get; set; }
        /// <summary>The trailing stop's price now.</summary>
        public decimal? TrailPrice { get; set; }
        public string Term { get; set; }
        public string Session { get; set; }
        public string Status { get; set; }
        public bool StopTriggered { get; set; }
        public int Filled { get; set; }
        public decimal? AveragePrice { get; set; }
        public DateTime Placed { get; set; }
        public DateTime? Executed { get; set; }
        public List<Tuple<string, DateTime>> Events { get; } = new List<Tuple<string, DateTime>>();

        public bool IsBuy => Action == "BUY" || Action == "BUY_TO_COVER";

        public bool IsOpen => Status == "OPEN";
    }
}
