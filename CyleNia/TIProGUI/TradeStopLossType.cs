namespace CyleNia.TIProGUI
{
    /// <summary>
    /// How a strategy's stop loss, trailing stop, target or scale-out price is given. The
    /// parts spell the same kind in several ways; each spelling is an alias with the value of
    /// its kind, so that a value set under one spelling compares equal under the others.
    /// </summary>
    public enum TradeStopLossType
    {
        /// <summary>No stop.</summary>
        None = 0,

        /// <summary>An offset in dollars from the reference price, or an absolute price.</summary>
        Dollars = 1,
        Price = Dollars,
        ticks = Dollars,
        StopLossDollars = Dollars,
        TradeStopLossTypeDollars = Dollars,

        /// <summary>An offset in percent of the reference price.</summary>
        Percent = 2,
        Percentage = Percent,
        percent = Percent,
        StopLossPercent = Percent,
        TradeStopLossTypePercent = Percent,

        /// <summary>The price is read from a column (filter) of the alert's row.</summary>
        Filter = 3,
        filter = Filter,
        StopLossFilter = Filter,
        TriggerFilter = Filter,

        /// <summary>The price is computed by a formula.</summary>
        Formula = 4,

        /// <summary>An order that is sent when the price is touched.</summary>
        IfTouched = 5
    }
}
