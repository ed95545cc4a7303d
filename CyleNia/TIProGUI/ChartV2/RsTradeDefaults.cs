namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// What a Trade RS pair is sized and protected with, from the Money Machine's settings
    /// (ChartV2Environment.RsDefaultsSource): the SIM account, the size, the stop and the exits.
    /// </summary>
    public class RsTradeDefaults
    {
        public string AccountName { get; set; } = "";

        /// <summary>The account as the user sees it.</summary>
        public string AccountLabel { get; set; } = "";

        /// <summary>No usable settings were found; the chart's own fallbacks size the trade.</summary>
        public bool UsingFallbacks { get; set; }

        /// <summary>Size is dollars per trade, not shares.</summary>
        public bool SizeInDollars { get; set; }

        public double Size { get; set; }

        /// <summary>The stop's distance from the entry, in percent.</summary>
        public double StopPercent { get; set; }

        /// <summary>The stop is at least this many dollars from the entry.</summary>
        public double StopMinimumDollars { get; set; }

        /// <summary>The stop is never more than this percent from the entry; 0 for no cap.</summary>
        public double MaxStopPercent { get; set; }

        /// <summary>The gains, in percent, at which the profit steps are taken.</summary>
        public double[] TargetGainPercents { get; set; } = new double[0];

        /// <summary>The share of the position, in percent, each profit step takes.</summary>
        public double[] TargetSizePercents { get; set; } = new double[0];

        public bool Trailing { get; set; }
        public double TrailActivatePercent { get; set; }
        public double TrailPercent { get; set; }
    }
}
