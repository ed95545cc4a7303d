namespace CyleNia.TIProGUI
{
    /// <summary>
    /// An account that a chart may trade in (GuiEnvironment.ChartTradeAccounts), as the Robot
    /// knows it.
    /// </summary>
    public class ChartTradeAccount
    {
        public int UserAccountId { get; set; }

        /// <summary>The name the user sees (the privacy name while privacy is on).</summary>
        public string DisplayName { get; set; }

        /// <summary>The broker's name of the account.</summary>
        public string Name { get; set; }

        public double RealizedProfit { get; set; }

        public bool EnablePrivacy { get; set; }

        public string PrivateName { get; set; }

        public string PrivacyName { get; set; }
    }
}
