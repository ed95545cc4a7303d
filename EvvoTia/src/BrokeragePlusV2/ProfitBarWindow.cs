using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// When the profit-per-bar sample may be taken.
    /// </summary>
    public static class ProfitBarWindow
    {
        /// <summary>Allowance for timers that fire a little off the minute.</summary>
        public static readonly TimeSpan Grace = TimeSpan.FromMinutes(1);

        /// <summary>
        /// True until the end of the post-market, allowing for Grace.
        /// </summary>
        public static bool IsOpen(DateTime now, DateTime postMarketEnd)
            => now <= postMarketEnd + Grace;

        /// <summary>
        /// True once the engine has dated its outputs for this morning, or has
        /// never had any asked of it at all.
        /// </summary>
        public static bool EngineHasRolledTo(DateTime enginePremarketStart,
                                             DateTime currentPremarketStart)
            => enginePremarketStart == default(DateTime)
            || enginePremarketStart == currentPremarketStart;

        /// <param name="currentPremarketStart">
        /// The premarket start of the session the engine is operating on.
        /// </param>
        public static bool Records(DateTime now, DateTime postMarketEnd,
                                   DateTime currentPremarketStart,
                                   DateTime enginePremarketStart)
            => IsOpen(now, postMarketEnd)
            && EngineHasRolledTo(enginePremarketStart, currentPremarketStart);
    }
}
