namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// What became of a ticket's order: sent, or refused with the reason.
    /// </summary>
    public class TicketSendResult
    {
        private TicketSendResult(bool sent, string message)
        {
            Sent = sent;
            Message = message ?? "";
        }

        public bool Sent { get; }

        /// <summary>What to tell the user.</summary>
        public string Message { get; }

        public static TicketSendResult Ok(string message)
        {
            return new TicketSendResult(true, message);
        }

        public static TicketSendResult Refused(string reason)
        {
            return new TicketSendResult(false, reason);
        }
    }
}
