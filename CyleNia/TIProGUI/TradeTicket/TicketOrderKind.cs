namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// The order types the ticket sends.
    /// </summary>
    public enum TicketOrderKind
    {
        Market,
        Limit
    }
}
