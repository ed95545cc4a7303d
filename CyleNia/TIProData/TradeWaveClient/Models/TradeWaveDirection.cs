namespace CyleNia.TIProData.TradeWaveClient.Models
{
    /// <summary>
    /// Which side a trade wave question is about: entering (Buy, Sell) or holding a position that is long
    /// (Up) or short (Down).
    /// </summary>
    public enum TradeWaveDirection
    {
        /// <summary>Entering long.</summary>
        Buy,
        /// <summary>Entering short.</summary>
        Sell,
        /// <summary>Holding a long position.</summary>
        Up,
        /// <summary>Holding a short position.</summary>
        Down
    }
}
