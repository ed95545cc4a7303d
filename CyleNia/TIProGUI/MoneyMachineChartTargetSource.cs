namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Who keeps a profit-take level drawn on the charts (MoneyMachineChartTarget.Source).
    /// </summary>
    public enum MoneyMachineChartTargetSource
    {
        /// <summary>Brokerage Plus ver2's own trail of a position.</summary>
        Engine,
        /// <summary>A Money Machine session.</summary>
        Session
    }
}
