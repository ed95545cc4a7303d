namespace CyleNia.TIProGUI.AI
{
    /// <summary>
    /// Which historical AI trades a strategy trades window asks for. The default value is the
    /// signals that closed in the money (min_profit 0); SignalsOut are the losing ones (max_profit
    /// 0), All every trade, and None is live mode, which asks for no history.
    /// </summary>
    public enum HistoryMode
    {
        SignalsIn = 0,
        None,
        SignalsOut,
        All
    }
}
