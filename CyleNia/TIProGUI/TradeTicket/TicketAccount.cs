namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// An account the ticket may send to, as the trading backend describes it.
    /// </summary>
    public class TicketAccount
    {
        /// <summary>The account's identity for the backend (broker code and name).</summary>
        public string Key { get; set; }

        /// <summary>The name the user sees.</summary>
        public string Name { get; set; }

        public bool IsSim { get; set; }
        public bool Connected { get; set; }

        public override string ToString()
        {
            return (Name ?? Key ?? "") + (IsSim ? " (SIM)" : "") + (Connected ? "" : " - not connected");
        }
    }
}
