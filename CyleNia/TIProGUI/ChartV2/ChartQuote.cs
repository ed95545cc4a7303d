namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// A live quote of one symbol, as IChartDataSource.SubscribeQuotes hands it on.
    /// </summary>
    public class ChartQuote
    {
        public string Symbol { get; set; } = "";
        public double Last { get; set; }
        public double PreviousClose { get; set; }
    }
}
