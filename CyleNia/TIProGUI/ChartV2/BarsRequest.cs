namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// What bars a chart asks its data source for (IChartDataSource.RequestBars).
    /// </summary>
    public class BarsRequest
    {
        public string Symbol { get; set; } = "";

        /// <summary>The bar size in minutes; 0 asks for daily bars.</summary>
        public int Minutes { get; set; }

        /// <summary>Include the pre- and post-market.</summary>
        public bool Extended { get; set; }

        /// <summary>The most bars wanted, the newest ones.</summary>
        public int RowCount { get; set; } = 200;

        /// <summary>Only bars that start before this time (UTC epoch seconds); null for up to now.</summary>
        public long? BeforeTimeT { get; set; }
    }
}
