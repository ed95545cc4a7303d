namespace CyleNia.TIProGUI.HollyV2
{
    /// <summary>
    /// The paid services behind the AI windows.
    /// </summary>
    public enum HollyAccess
    {
        /// <summary>The AI strategies ("ai").</summary>
        PremiumAi,
        /// <summary>The RBI and GBI end-of-candle alerts ("rbi_gbi").</summary>
        PremiumRbi
    }
}
