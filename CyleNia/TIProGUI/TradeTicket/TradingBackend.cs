namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// The backend every trade ticket uses; null until a robot that trades has loaded.
    /// </summary>
    public static class TradingBackend
    {
        public static ITradingBackend Current { get; set; }
    }
}
