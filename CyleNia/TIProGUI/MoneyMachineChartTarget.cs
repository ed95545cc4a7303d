namespace CyleNia.TIProGUI
{
    /// <summary>
    /// One profit-take level of a Money Machine position, drawn on the charts of its symbol
    /// (GuiEnvironment.MoneyMachineChartTargets).
    /// </summary>
    public class MoneyMachineChartTarget
    {
        public string Symbol { get; set; } = "";
        public string AccountName { get; set; } = "";

        /// <summary>The level's number, 1 for the first.</summary>
        public int Index { get; set; }

        public double Price { get; set; }
        public decimal Shares { get; set; }

        /// <summary>The level has been taken.</summary>
        public bool Taken { get; set; }

        /// <summary>The level is switched off.</summary>
        public bool Off { get; set; }

        /// <summary>Who keeps the level.</summary>
        public MoneyMachineChartTargetSource Source { get; set; }
    }
}
