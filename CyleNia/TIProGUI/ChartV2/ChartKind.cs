namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// How a chart draws its bars.
    /// </summary>
    public enum ChartKind
    {
        Line,
        Area,
        Bars,
        Candles
    }
}
