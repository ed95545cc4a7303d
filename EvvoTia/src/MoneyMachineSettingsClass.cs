/*
 * Holds one strategy's settings as plain settable properties and is serialized with
 * Newtonsoft.Json, which skips TimoLiveStart. Most properties are auto-properties whose
 * initializers act as defaults. A JSON reader that builds the object first and then sets only the
 * keys it finds leaves those defaults in place. Four Timo flags are stored in private fields and
 * read as true only while BrokerInternalCode is "PAP". Because that check runs at get time, the
 * broker code and the flags can be set in any order. Many property names reappear on
 * MoneyMachineSymbolPositionClass, a few of them in singular form.
 */
using System;
using Newtonsoft.Json;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public class MoneyMachineSettingsClass
    {
        public int UserAccountId { get; set; }
        public string RuleName { get; set; }
        public string FilterCode { get; set; }
        public string Config { get; set; }
        public int EntrySymbolPositions { get; set; }
        public int MaxSymbolPositions { get; set; }
        public int ManualExitReentryTimeoutMinutes { get; set; }
        public bool TrailingStopFromStop { get; set; }
        public decimal ProfitTakeMinimumGainDollars1 { get; set; }
        public decimal ProfitTakeMinimumGainDollars2 { get; set; }
        public decimal ProfitTakeMinimumGainDollars3 { get; set; }
        public bool UseLimitEntries { get; set; }
        public bool EntryOrderChosen { get; set; }
        public decimal EntryLimitOffset { get; set; }
        public bool EntryLimitOffsetIsPercent { get; set; }
        public bool FillPrePostMarket { get; set; }
        /// <summary>
        /// Typed as GuiEnvironment.MMPositionSizing. Newtonsoft writes enums as their numeric value
        /// unless a converter is configured, so reordering that enum changes what saved JSON means.
        /// </summary>
        public GuiEnvironment.MMPositionSizing PositionSizingMode { get; set; }
        public int PositionSize { get; set; }
        public string TradeDirection { get; set; }
        public string TradeInitiation { get; set; }
        // Trade wave
        public bool UseTradeWave { get; set; }
        public string TradeWaveTimeFrame { get; set; }
        /// <summary>
        /// Starts at 2 rather than 0, so JSON without this key keeps 2.
        /// </summary>
        public int TradeWaveCloudNumber { get; set; } = 2;
        public bool TradeWaveCloseAboveTop { get; set; }
        public bool TradeWaveCloseAboveBottom { get; set; }
        public decimal TradeWaveExcludeDistanceAboveTopPercent { get; set; }
        public decimal TradeWaveExcludeDistanceBetweenBands { get; set; }
        public bool TradeWaveCloseBelowTop { get; set; }
        public bool TradeWaveCloseBelowBottom { get; set; }
        public int TradeWaveReentryTimeoutMinutes { get; set; }
        public bool TradeWavePreMarket { get; set; }
        public bool TradeWavePostMarket { get; set; }
        // Price drop threshold
        public decimal PriceDropBufferPercent { get; set; }
        public decimal PriceDropMinimumDollars { get; set; }

        // Forced exit threshold
        public decimal ForcedPriceDropBufferPercent { get; set; }
        public decimal ForcedPriceDropMinimumDollars { get; set; }

        // Forced exit
        public int ForcedExitReentryTimeoutMinutes { get; set; }

        // Rank adjustment/ factor
        public int RankAdjustmentMinutes { get; set; }
        public int RankAdjustmentPositions { get; set; }
        public bool ProtectiveStopReverse { get; set; } = false;
        public int ProtectiveStopReverseTimes { get; set; } = 0;

        public decimal ProfitTakeGainPercent1 { get; set; }
        public decimal ProfitTakeSizePercent1 { get; set; }
        public decimal ProfitTakeGainPercent2 { get; set; }
        public decimal ProfitTakeSizePercent2 { get; set; }
        public decimal ProfitTakeGainPercent3 { get; set; }
        public decimal ProfitTakeSizePercent3 { get; set; }

        public decimal TrailingStopPriceIncreaseActivationPercent { get; set; }
        public decimal TrailingStopInitialPercent { get; set; }
        public decimal TrailingStopPriceIncreaseAdjustPercent { get; set; }
        public decimal TrailingStopTightenPercent { get; set; }
        public decimal TrailingStopMinimumPercent { get; set; }
        public bool TrailingStopReverse { get; set; } = false;
        public int TrailingStopReverseTimes { get; set; } = 0;
        public int TrailingStopSymbolPositions { get; set; }
        public decimal TrailingStopPullbackPercent { get; set; }
        public decimal MaxStopPercent { get; set; }
        public decimal MaxLossPerTradeDollars { get; set; }
        public bool SmartEntries { get; set; }
        public decimal EntryMaxSpreadDollars { get; set; }
        public decimal EntryMaxSpreadPercent { get; set; }
        public decimal EntryMaxChasePercent { get; set; }
        public bool EntryFollowDown { get; set; }
        public bool EntryPassiveOffHours { get; set; }
        public decimal DailyLossCheckDollars { get; set; }
        public decimal DailyLossHardStopDollars { get; set; }

        public decimal ReEntryAboveExitPricePercent { get; set; }
        public bool ReEntryExceedsMaxPositions { get; set; }
        public bool UsePriceAlertsForEntry { get; set; }
        public bool UseAlertsForEntry { get; set; }
        public bool UseRaceForEntry { get; set; }
        public bool UseRaceForExit { get; set; }
        public bool RaceDefault { get; set; }
        public string CloudLink { get; set; }
        public bool ExitPositionsOnStop { get; set; }
        public bool AutoAddManualPositions { get; set; }
        /// <summary>
        /// [JsonIgnore] keeps this out of JSON in both directions, so it is false after any load
        /// from JSON.
        /// </summary>
        [JsonIgnore]
        public bool TimoLiveStart { get; set; }

        // Time-decay exit
        public int TimeDecayExitAfterMinutes { get; set; }
        public decimal TimeDecayExitRequiredGainPercent { get; set; }
        public decimal TimeDecayExitRequiredGainDollars { get; set; }
        public int TimeDecayExitReentryTimeoutMinutes { get; set; }
        public int TimeDecayExitPromptTimeoutSeconds { get; set; }

        /// <summary>
        /// Backing field that keeps the value exactly as set; the public getter may still report
        /// false while this is true.
        /// </summary>
        private bool _timoPacing;
        /// <summary>
        /// The getter ANDs the stored flag with TimoMayAct. JSON serialization reads the getter, so
        /// a true flag is written as false while BrokerInternalCode is not "PAP", and loading that
        /// JSON stores false.
        /// </summary>
        public bool TimoPacing
        {
            get { return _timoPacing && TimoMayAct(); }
            set { _timoPacing = value; }
        }

        private bool _timoOpportunityCost;
        /// <summary>
        /// Same gating as TimoPacing: the stored value survives, but reads return false unless the
        /// broker code is "PAP".
        /// </summary>
        public bool TimoOpportunityCost
        {
            get { return _timoOpportunityCost && TimoMayAct(); }
            set { _timoOpportunityCost = value; }
        }

        public bool RecipeHidden { get; set; }

        private bool _timoHedge;
        /// <summary>
        /// Gated the same way as TimoPacing and TimoOpportunityCost.
        /// </summary>
        public bool TimoHedge
        {
            get { return _timoHedge && TimoMayAct(); }
            set { _timoHedge = value; }
        }

        private bool _timoTideSide;
        /// <summary>
        /// Gated the same way as the other Timo flags, with the same effect on serialized output.
        /// </summary>
        public bool TimoTideSide
        {
            get { return _timoTideSide && TimoMayAct(); }
            set { _timoTideSide = value; }
        }

        // Timo features act only on the paper broker.
        private bool TimoMayAct()
        {
            // String == is ordinal and case-sensitive, so "pap" or a null code fails the test.
            return "PAP" == BrokerInternalCode;
        }

        // Time-Based Controls
        public DateTime? StartTime { get; set; }
        public DateTime? EntryCutoffTime { get; set; }

        /// <summary>
        /// Defaults to "PAP", so on a new instance the four Timo flags read as stored until another
        /// code is assigned.
        /// </summary>
        public string BrokerInternalCode { get; set; } = "PAP";
        /// <summary>
        /// Non-zero defaults kept when JSON omits the key: 2 and 1 for the two multiples, and 120
        /// for EntryLimitActiveSeconds.
        /// </summary>
        public decimal TrailingStopActivationMultiple { get; set; } = 2M;
        public decimal TrailingStopTrailMultiple { get; set; } = 1M;
        public int EntryLimitActiveSeconds { get; set; } = 120;
        public bool Updated { get; set; }

        /// <summary>
        /// Defaults to true, the only bool here that does; the others start false.
        /// </summary>
        public bool UseTrailingStop { get; set; } = true;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string CustomStopFilterCode { get; set; } = "";

        public int TestedExitAfterMinutes { get; set; }
        public int TestedExitMinutesBeforeClose { get; set; }
        public decimal TestedExitAtGainPercent { get; set; }

        /// <summary>
        /// These Timo settings start at non-zero defaults: 45, 2, 5, 2, 5, 10 and 8, then 0.5 for
        /// TimoComebackPercent. A JSON document lacking any of them keeps these values.
        /// </summary>
        public int TimoSpacingSeconds { get; set; } = 45;
        public int TimoWaveSize { get; set; } = 2;
        public int TimoWaveMinutes { get; set; } = 5;
        public int TimoStartSlots { get; set; } = 2;
        public int TimoMoreSlotEveryMinutes { get; set; } = 5;
        public int TimoOpenWaitMinutes { get; set; } = 10;
        public int TimoStallMinutes { get; set; } = 8;
        public decimal TimoComebackPercent { get; set; } = 0.5M;
    }
}
