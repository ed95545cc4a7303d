namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Who put a Money Machine stop line on the charts.
    /// </summary>
    public enum MoneyMachineChartPositionSource
    {
        /// <summary>The Money Machine session placed it.</summary>
        MoneyMachine,
        /// <summary>The pending orders panel placed it.</summary>
        PendingOrdersPanel,
        /// <summary>It is a stop saved by a session and watched softly (no order at the broker).</summary>
        SavedStopOrder
    }
}
