namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A stop line of a Money Machine position on the charts
    /// (GuiEnvironment.MoneyMachineChartPositionDataList). Removing the line from the list asks
    /// the session of its account to act on it.
    /// </summary>
    public class MoneyMachineChartPositionData
    {
        public string Symbol { get; set; }
        public string AccountName { get; set; }
        public double StopPrice { get; set; }

        /// <summary>The furthest the stop may be moved to, when limited.</summary>
        public double? MinMaxStopPrice { get; set; }

        public TradeStopLossType? StopType { get; set; }
        public MoneyMachineChartPositionSource Source { get; set; }
    }
}
