namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The span of daily bars a picture-in-picture chart shows; PipMath gives each its label and size.
    /// </summary>
    public enum PipRange
    {
        OneMonth,
        ThreeMonths,
        SixMonths,
        OneYear,
        TwoYears,
        FiveYears
    }
}
