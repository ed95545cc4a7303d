namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The largest STOP PERCENT a Money Machine order is ever PLACED with
    /// </summary>
    public static class MoneyMachineStops
    {
        /// <summary>
        /// The wanted stop percent, held to the cap - a cap of zero or less means no cap
        /// </summary>
        public static decimal CapStopPercent(decimal wantedPercent, decimal maxPercent)
        {
            // Zero or a negative cap turns capping off, so the wanted percent goes through
            // unchanged.
            if (0 >= maxPercent) return wantedPercent;
            return wantedPercent <= maxPercent ? wantedPercent : maxPercent;
        }

        /// <summary>
        /// The cap as typed - the stored one where the text is not a number or is negative
        /// </summary>
        public static decimal ReadCap(string text, decimal stored, out bool rejected)
        {
            decimal parsed;
            // Parsing uses the current culture. Text that is not a number, or is negative, keeps
            // the stored cap and sets rejected. Zero is accepted and means no cap.
            rejected = !decimal.TryParse(text, out parsed) || 0 > parsed;
            return rejected ? stored : parsed;
        }

        /// <summary>
        /// Sets the cap on the strategy's settings
        /// </summary>
        public static MoneyMachineSettingsClass CapFor(MoneyMachineSettingsClass strategy, decimal cap)
        {
            // A null strategy is passed back unchanged.
            if (null != strategy) strategy.MaxStopPercent = cap;
            return strategy;
        }

        /// <summary>
        /// Was the wanted stop percent cut down by the cap
        /// </summary>
        public static bool WasCapped(decimal wantedPercent, decimal maxPercent) { return maxPercent > 0 && wantedPercent > maxPercent; }
    }
}
