/*
 * Tracks the state of one symbol's position under one strategy as settable properties with no
 * logic of its own. It holds identity, fill prices and times, stop levels, reversal bookkeeping
 * and per-feature flags. Many names repeat those of MoneyMachineSettingsClass, some in singular
 * form (UseAlertForEntry, UsePriceAlertForEntry, ExitPositionOnStop), next to runtime values such
 * as prices, counts and timestamps. Prices are double or double?, while shares and percent
 * settings are decimal. C# has no implicit conversion between the two, so code mixing them must
 * cast. The debug control serializes a whole instance to JSON for display.
 */
using System;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public class MoneyMachineSymbolPositionClass
    {
        public string Symbol { get; set; }
        public string StrategyName { get; set; }

        public int Rank { get; set; }
        public bool Open { get; set; }
        public decimal Shares { get; set; }
        public double LastPrice { get; set; }
        public double EntryPrice { get; set; }
        public bool ShortPosition { get; set; }

        /// <summary>
        /// Nullable high/low pairs: null means no value has been recorded, which is distinct from a
        /// price of 0.
        /// </summary>
        public double? CurrentHigh { get; set; }
        public double? CurrentLow { get; set; }
        public double? PreviousHigh { get; set; }
        public double? PreviousLow { get; set; }

        /// <summary>
        /// EntryTime is non-nullable and reads DateTime.MinValue until assigned, while
        /// EntryFilledTime stays null until set, so the two can disagree.
        /// </summary>
        public DateTime EntryTime { get; set; }
        public DateTime? EntryFilledTime { get; set; }
        public bool EntryPriceUpdated { get; set; }

        /// <summary>
        /// Null means no stop price is held; 0 would be taken as a real price.
        /// </summary>
        public double? StopPrice { get; set; }

        /// <summary>
        /// Nullable levels here are paired with separate ...Updated booleans (EntryPriceUpdated,
        /// ForcedStopPriceUpdated, ExitPriceUpdated, TrailingStopAmountUpdated,
        /// TradeWaveStopPriceUpdated). Nothing in this class keeps a flag in step with its value.
        /// </summary>
        public double? ForcedStopPrice { get; set; }
        public bool ForcedStopPriceUpdated { get; set; }

        public bool ForcedStopExit { get; set; }
        public bool ProtectiveStopExit { get; set; }

        public bool NeverReverse { get; set; }

        public bool ReversalFromTrailingStop { get; set; }

        /// <summary>
        /// Counter starting at 0; nothing in this class caps it or resets it.
        /// </summary>
        public int ProtectiveStopReversedCount { get; set; }

        public double? ExitPrice { get; set; }
        public DateTime? ExitTime { get; set; }
        public bool ExitPriceUpdated { get; set; }

        /// <summary>
        /// TrailingStopPercent is decimal? while the activation and trail amounts are double?, so
        /// these three differ in type as well as meaning.
        /// </summary>
        public double? TrailingStopActivationAmount { get; set; }
        public bool TrailingStopActivated { get; set; }
        public decimal? TrailingStopPercent { get; set; }
        public bool TrailingStopPercentRecalculated { get; set; }
        public double? TrailingStopAmount { get; set; }
        public bool TrailingStopAmountUpdated { get; set; }
        public bool TrailingStopExit { get; set; }

        /// <summary>
        /// Defaults to true, matching the settings class default.
        /// </summary>
        public bool UseTrailingStop { get; set; } = true;

        public bool ReEntryBlocked { get; set; }

        public int TrailingStopReversedCount { get; set; }

        public bool ManualExit { get; set; }

        public int ManualExitReentryTimeoutMinutes { get; set; }

        // Trade wave
        public bool UseTradeWave { get; set; }
        public string TradeWaveTimeFrame { get; set; }
        /// <summary>
        /// Defaults to 2, the same default as the settings class.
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
        public double? TradeWaveStopPrice { get; set; }
        public bool TradeWaveStopPriceUpdated { get; set; }

        // Price drop threshold
        public decimal PriceDropBufferPercent { get; set; }
        public decimal PriceDropMinimumDollars { get; set; }

        // Forced exit threshold
        public decimal ForcedPriceDropBufferPercent { get; set; }
        public decimal ForcedPriceDropMinimumDollars { get; set; }

        // Forced exit
        public int ForcedExitReentryTimeoutMinutes { get; set; }

        // Max loss per trade
        public decimal MaxLossPerTradeDollars { get; set; }
        public decimal StopCappedAtPercent { get; set; }

        public double TakenProfitDollars { get; set; }

        // Smart limit state
        public decimal SmartSignalPrice { get; set; }
        public decimal SmartWorkingPrice { get; set; }
        public DateTime SmartLastMove { get; set; }
        public bool SmartCancelSent { get; set; }
        public bool SmartGivingUp { get; set; }

        // Rank adjustment/ factor
        public int RankAdjustmentMinutes { get; set; }
        public int RankAdjustmentPositions { get; set; }
        public bool ProtectiveStopReverse { get; set; } = false;
        public int ProtectiveStopReverseTimes { get; set; } = 0;
        public decimal EntryShares { get; set; }
        public int ProfitTakesTaken { get; set; } = 0;

        // Reversal state
        public bool AwaitingExitFillBeforeEntry { get; set; } = false;
        public string ReversalExitOrderKey { get; set; }
        public bool ReversalEntryPending { get; set; } = false;
        public DateTime ReversalEntryPendingSince { get; set; }

        public decimal ProfitTakeGainPercent1 { get; set; }
        public decimal ProfitTakeSizePercent1 { get; set; }
        public decimal ProfitTakeGainPercent2 { get; set; }
        public decimal ProfitTakeSizePercent2 { get; set; }
        public decimal ProfitTakeGainPercent3 { get; set; }
        public decimal ProfitTakeSizePercent3 { get; set; }
        public decimal ProfitTakeMinimumGainDollars1 { get; set; }
        public decimal ProfitTakeMinimumGainDollars2 { get; set; }
        public decimal ProfitTakeMinimumGainDollars3 { get; set; }

        public decimal TrailingStopPriceIncreaseActivationPercent { get; set; }
        public decimal TrailingStopInitialPercent { get; set; }
        public decimal TrailingStopPriceIncreaseAdjustPercent { get; set; }
        public decimal TrailingStopTightenPercent { get; set; }
        public decimal TrailingStopMinimumPercent { get; set; }
        public bool TrailingStopReverse { get; set; } = false;
        public int TrailingStopReverseTimes { get; set; } = 0;
        public int TrailingStopSymbolPositions { get; set; }
        public decimal TrailingStopPullbackPercent { get; set; }
        public decimal ReEntryAboveExitPricePercent { get; set; }
        public bool ReEntryExceedsMaxPositions { get; set; }
        public bool ExitPositionOnStop { get; set; }

        public bool UsePriceAlertForEntry { get; set; }
        public bool UseAlertForEntry { get; set; }
        public bool UseRaceForEntry { get; set; }
        public bool UseRaceForExit { get; set; }

        // Time-decay exit
        public int TimeDecayExitAfterMinutes { get; set; }
        public decimal TimeDecayExitRequiredGainPercent { get; set; }
        public decimal TimeDecayExitRequiredGainDollars { get; set; }
        public bool TimeDecayExit { get; set; }

        public int TestedExitAfterMinutes { get; set; }
        public int TestedExitMinutesBeforeClose { get; set; }
        public decimal TestedExitAtGainPercent { get; set; }

        public int TimeDecayExitReentryTimeoutMinutes { get; set; }
        /// <summary>
        /// Null until a response time is recorded.
        /// </summary>
        public DateTime? TimeDecayExitStayInPositionRespondedTime { get; set; }

        public bool TimoOpportunityCost { get; set; }
        public int TimoStallMinutes { get; set; }
        public decimal TimoComebackPercent { get; set; }
        public bool TimoOpportunityExit { get; set; }
        public bool TimoRunner { get; set; }
        public bool TimoInR { get; set; }
        public double? TimoRunnerFloor { get; set; }
        public int TimoScaleCuts { get; set; }
        public double? TimoScaleFirstStop { get; set; }
        public DateTime? TimoScaleFirstCutAt { get; set; }
        /// <summary>
        /// Lane and Mark are types nested in BrokeragePlusV2 classes, which define their members.
        /// </summary>
        public BrokeragePlusV2.TimoPullback.Lane TimoLane { get; set; }
        public double? TimoLaneTarget { get; set; }
        public double TimoThirdsHigh { get; set; }
        public double TimoThirdsLow { get; set; }
        public int TimoThirdsBought { get; set; }
        public bool TimoThirdsRunning { get; set; }
        public decimal TimoThirdsDollars { get; set; }
        public bool TimoReversed { get; set; }
        public bool TimoTopCall { get; set; }
        /// <summary>
        /// Initialized to a new Mark, so a fresh instance does not hold null here, though the
        /// setter still accepts null.
        /// </summary>
        public BrokeragePlusV2.TimoOpportunity.Mark TimoMark { get; set; } = new BrokeragePlusV2.TimoOpportunity.Mark();
    }
}
