namespace CyleNia.TIProGUI
{
    /// <summary>
    /// What a chart needs before it may send a trade (GuiEnvironment.TradeRequirements): a
    /// connected broker, the Brokerage Plus window, and a long and a short chart strategy, each
    /// with an account. The Robot keeps it up to date.
    /// </summary>
    public class ChartTradeRequirements
    {
        public bool IsBrokerConnected { get; set; }
        public bool IsBPWindowPresent { get; set; }
        public bool ChartLongStrategyConfigured { get; set; }
        public bool ChartShortStrategyConfigured { get; set; }
        public bool IsAccountLongConfigured { get; set; }
        public bool IsAccountShortConfigured { get; set; }
        public string LongAccountName { get; set; } = "";
        public string ShortAccountName { get; set; } = "";

        /// <summary>
        /// Forgets everything, as when the Robot disconnects.
        /// </summary>
        public void SetAllFalse()
        {
            IsBrokerConnected = false;
            IsBPWindowPresent = false;
            ChartLongStrategyConfigured = false;
            ChartShortStrategyConfigured = false;
            IsAccountLongConfigured = false;
            IsAccountShortConfigured = false;
            LongAccountName = "";
            ShortAccountName = "";
        }
    }
}
