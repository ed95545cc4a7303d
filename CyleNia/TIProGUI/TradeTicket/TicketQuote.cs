using System;

namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// The market of one symbol for the ticket: inside quote, last trade and previous close.
    /// </summary>
    public class TicketQuote
    {
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
        public decimal Last { get; set; }
        public decimal PreviousClose { get; set; }
        public int BidSize { get; set; }
        public int AskSize { get; set; }

        /// <summary>The number of market participants at the bid and at the ask.</summary>
        public int BidCount { get; set; }
        public int AskCount { get; set; }

        /// <summary>The time of the last trade; null when unknown.</summary>
        public DateTime? TradeTime { get; set; }
        public int TradeSize { get; set; }
    }
}
