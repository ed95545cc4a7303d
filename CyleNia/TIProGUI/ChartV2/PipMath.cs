namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The labels and bar counts of the picture-in-picture ranges.
    /// </summary>
    public static class PipMath
    {
        /// <summary>The short label of a range, as its menu and caption show it ("3M").</summary>
        public static string LabelOf(PipRange range)
        {
            switch (range)
            {
                case PipRange.OneMonth: return "1M";
                case PipRange.ThreeMonths: return "3M";
                case PipRange.SixMonths: return "6M";
                case PipRange.OneYear: return "1Y";
                case PipRange.TwoYears: return "2Y";
                case PipRange.FiveYears: return "5Y";
                default: return range.ToString();
            }
        }

        /// <summary>The number of daily bars (trading days) a range covers.</summary>
        public static int DaysOf(PipRange range)
        {
            switch (range)
            {
                case PipRange.OneMonth: return 21;
                case PipRange.ThreeMonths: return 63;
                case PipRange.SixMonths: return 126;
                case PipRange.OneYear: return 252;
                case PipRange.TwoYears: return 504;
                default: return 1260;
            }
        }
    }
}
