namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// Where a Trade RS pair rests its limits relative to the levels (RsEntryModes).
    /// </summary>
    public enum RsEntryMode
    {
        /// <summary>On the levels themselves.</summary>
        AtLevels,
        /// <summary>A little inside the range, so they fill sooner.</summary>
        Inside,
        /// <summary>A little outside the range, for a better price.</summary>
        Outside
    }
}
