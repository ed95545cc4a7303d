namespace CyleNia.TIProData
{
    /// <summary>
    /// A money machine trading rule: a ready-made set of entry and exit settings that the server lists in the
    /// global settings (MONEY_MACHINE/TRADING_RULES). Choosing a rule copies its values into the money machine
    /// settings.
    /// </summary>
    public class MoneyMachineTradingRule
    {
        /// <summary>
        /// The rule's key, kept in the money machine settings.
        /// </summary>
        public string RuleName { get; set; }

        /// <summary>
        /// The rule's name as lists show it.
        /// </summary>
        public string RuleTitle { get; set; }

        /// <summary>
        /// The top list or alert config the rule enters from; "[FILTER_CODE]" stands for FilterCode.
        /// </summary>
        public string Config { get; set; }

        /// <summary>
        /// The cloud link of the race the rule enters from, when UseRaceForEntry is set.
        /// </summary>
        public string CloudLink { get; set; }

        /// <summary>
        /// The filter the list is ranked by.
        /// </summary>
        public string FilterCode { get; set; }

        /// <summary>
        /// How many of the top symbols are entered.
        /// </summary>
        public int EntrySymbolPositions { get; set; }

        /// <summary>
        /// The most symbols held at once.
        /// </summary>
        public int MaxSymbolPositions { get; set; }

        /// <summary>
        /// Minutes before a symbol exited by hand is entered again.
        /// </summary>
        public int ManualExitReentryTimeoutMinutes { get; set; }

        /// <summary>
        /// True when the rule enters from alerts rather than a top list.
        /// </summary>
        public bool UseAlertsForEntry { get; set; }

        /// <summary>
        /// True when the rule enters from price alerts.
        /// </summary>
        public bool UsePriceAlertsForEntry { get; set; }

        /// <summary>
        /// True when the rule enters from a race.
        /// </summary>
        public bool UseRaceForEntry { get; set; }

        /// <summary>
        /// True when falling out of the race exits a position.
        /// </summary>
        public bool UseRaceForExit { get; set; }

        /// <summary>
        /// True for the rule a race launches with.
        /// </summary>
        public bool RaceDefault { get; set; }

        /// <summary>
        /// True when positions opened by hand join the session.
        /// </summary>
        public bool AutoAddManualPositions { get; set; }

        /// <summary>
        /// True when the trade wave service gives entries and exits.
        /// </summary>
        public bool UseTradeWave { get; set; }

        /// <summary>
        /// The time frame of the trade wave.
        /// </summary>
        public string TradeWaveTimeFrame { get; set; }

        /// <summary>
        /// Trade wave exit rule: a close above the top band.
        /// </summary>
        public bool TradeWaveCloseAboveTop { get; set; }

        /// <summary>
        /// Trade wave exit rule: a close above the bottom band.
        /// </summary>
        public bool TradeWaveCloseAboveBottom { get; set; }

        /// <summary>
        /// Trade wave exit rule: a close below the top band.
        /// </summary>
        public bool TradeWaveCloseBelowTop { get; set; }

        /// <summary>
        /// Trade wave exit rule: a close below the bottom band.
        /// </summary>
        public bool TradeWaveCloseBelowBottom { get; set; }

        /// <summary>
        /// No entry this far (percent) above the top band.
        /// </summary>
        public double TradeWaveExcludeDistanceAboveTopPercent { get; set; }

        /// <summary>
        /// No entry when the bands are this close.
        /// </summary>
        public decimal TradeWaveExcludeDistanceBetweenBands { get; set; }

        /// <summary>
        /// Minutes before a trade wave exit may be entered again.
        /// </summary>
        public int TradeWaveReentryTimeoutMinutes { get; set; }

        /// <summary>
        /// The protective stop's distance in percent.
        /// </summary>
        public double PriceDropBufferPercent { get; set; }

        /// <summary>
        /// The protective stop's least distance in dollars.
        /// </summary>
        public decimal PriceDropMinimumDollars { get; set; }

        /// <summary>
        /// The forced protective stop's distance in percent.
        /// </summary>
        public double ForcedPriceDropBufferPercent { get; set; }

        /// <summary>
        /// The forced protective stop's least distance in dollars.
        /// </summary>
        public decimal ForcedPriceDropMinimumDollars { get; set; }

        /// <summary>
        /// Minutes before a stopped-out symbol may be entered again.
        /// </summary>
        public int ForcedExitReentryTimeoutMinutes { get; set; }

        /// <summary>
        /// Minutes between rank adjustments.
        /// </summary>
        public int RankAdjustmentMinutes { get; set; }

        /// <summary>
        /// Positions changed by one rank adjustment.
        /// </summary>
        public int RankAdjustmentPositions { get; set; }

        /// <summary>
        /// True when a protective stop reverses the position.
        /// </summary>
        public bool ProtectiveStopReverse { get; set; }

        /// <summary>
        /// How often a protective stop may reverse.
        /// </summary>
        public int ProtectiveStopReverseTimes { get; set; }

        /// <summary>
        /// The rise in percent that starts the trailing stop.
        /// </summary>
        public double TrailingStopPriceIncreaseActivationPercent { get; set; }

        /// <summary>
        /// The trailing stop's first distance in percent.
        /// </summary>
        public double TrailingStopInitialPercent { get; set; }

        /// <summary>
        /// The rise in percent after which the stop is tightened.
        /// </summary>
        public double TrailingStopPriceIncreaseAdjustPercent { get; set; }

        /// <summary>
        /// How much the stop is tightened, in percent.
        /// </summary>
        public decimal TrailingStopTightenPercent { get; set; }

        /// <summary>
        /// The trailing stop's least distance in percent.
        /// </summary>
        public double TrailingStopMinimumPercent { get; set; }

        /// <summary>
        /// True when the trailing stop reverses the position.
        /// </summary>
        public bool TrailingStopReverse { get; set; }

        /// <summary>
        /// How often the trailing stop may reverse.
        /// </summary>
        public int TrailingStopReverseTimes { get; set; }

        /// <summary>
        /// How many positions the trailing stop watches.
        /// </summary>
        public int TrailingStopSymbolPositions { get; set; }

        /// <summary>
        /// The pullback in percent that hits the trailing stop.
        /// </summary>
        public double TrailingStopPullbackPercent { get; set; }

        /// <summary>
        /// A symbol is entered again only this far (percent) above its exit price.
        /// </summary>
        public double ReentryAboveExitPricePercent { get; set; }

        /// <summary>
        /// True when a re-entry may exceed MaxSymbolPositions.
        /// </summary>
        public bool ReentryExceedsMaxPositions { get; set; }
    }
}
