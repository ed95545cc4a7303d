namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// An order of a symbol still working at the broker, for the ticket's list.
    /// </summary>
    public class TicketWorkingOrder
    {
        public string OrderId { get; set; }
        public string AccountKey { get; set; }
        public bool Buy { get; set; }
        public decimal Shares { get; set; }
        public decimal? LimitPrice { get; set; }
        public decimal? StopPrice { get; set; }

        /// <summary>A stop that protects a position.</summary>
        public bool IsProtective { get; set; }

        /// <summary>A plain market or limit order, which "cancel all" may take.</summary>
        public bool CanBulkCancel { get; set; }

        /// <summary>Cancelling it also drops the protective stop its bracket holds.</summary>
        public bool CancelTakesProtective { get; set; }

        /// <summary>That protective stop in words ("its stop at $9.50"); null when none.</summary>
        public string ProtectiveSaid { get; set; }
        public decimal ProtectiveShares { get; set; }
    }
}
