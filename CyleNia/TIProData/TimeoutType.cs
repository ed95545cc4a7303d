namespace CyleNia.TIProData
{
    /// <summary>
    /// When an OddsMaker trade is left at the latest.
    /// </summary>
    public enum TimeoutType
    {
        /// <summary>A number of minutes after the signal.</summary>
        MinutesAfterSignal,
        /// <summary>A number of minutes before the close.</summary>
        MinutesBeforeClose,
        /// <summary>At the open a number of days ahead.</summary>
        MarketOpenOnDayCount,
        /// <summary>At the close a number of days ahead.</summary>
        MarketCloseOnDayCount
    }
}
