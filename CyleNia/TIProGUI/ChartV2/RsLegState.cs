namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// Where one leg (the buy at support or the short at resistance) of a Trade RS pair stands.
    /// </summary>
    public enum RsLegState
    {
        Working,
        Partial,
        Filled,
        Cancelled,
        Rejected
    }
}
