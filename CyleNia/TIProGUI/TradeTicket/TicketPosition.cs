namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// The open position of a symbol in an account, for the ticket.
    /// </summary>
    public class TicketPosition
    {
        public string Symbol { get; set; }
        public string AccountKey { get; set; }

        /// <summary>Positive for long, negative for short.</summary>
        public decimal Shares { get; set; }
        public decimal AverageCost { get; set; }
        public decimal TodayProfit { get; set; }
    }
}
