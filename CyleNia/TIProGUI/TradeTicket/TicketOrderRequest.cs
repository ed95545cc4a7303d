namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// An order as the ticket asks the backend to send it.
    /// </summary>
    public class TicketOrderRequest
    {
        public string Symbol { get; set; }
        public string AccountKey { get; set; }
        public bool Buy { get; set; }
        public decimal Shares { get; set; }
        public TicketOrderKind Kind { get; set; }

        /// <summary>The limit; only for a limit order.</summary>
        public decimal? LimitPrice { get; set; }

        /// <summary>"DAY" or "GTC".</summary>
        public string TimeInForce { get; set; } = "DAY";

        /// <summary>May fill in the pre- and post-market (limit orders only).</summary>
        public bool PrePost { get; set; }

        public TradeOrderSource? Source { get; set; } = TradeOrderSource.BPlusV2;
    }
}
