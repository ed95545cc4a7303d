/*
 * Holds the starting values for a new plan, builds that plan with its risk exits filled in, and
 * lists the reasons a plan cannot start yet.
 */
using System;
using System.Collections.Generic;
using static CyleNia.TIProGUI.GuiEnvironment;

namespace EvvoTia.BrokeragePlusV2
{
    public static class MmDefaults
    {
        public static readonly int[] SizeChoices = { 500, 1000, 2500, 5000 };

        public const int SizeDollars = 1000;
        public const int OneAtATime = 1;
        public const int SeveralAtOnce = 4;
        public const int EntryRank = 5;
        public const MmEntryMode EntryMode = MmEntryMode.Green;
        public const string Direction = "Long";

        /// <summary>
        /// Never returns less than 5 or less than the cap, so the entry rank never falls below the
        /// number of trades allowed. A cap of 1 gives 5, and a cap of 8 gives 8.
        /// </summary>
        public static int EntryRankFor(int cap)
        {
            return Math.Max(cap, EntryRank);
        }

        public static MoneyMachineSettingsClass NewPlan()
        {
            var s = new MoneyMachineSettingsClass
            {
                PositionSizingMode = default(MMPositionSizing),
                PositionSize = SizeDollars,
                MaxSymbolPositions = OneAtATime,
                EntrySymbolPositions = EntryRankFor(OneAtATime),
                TradeDirection = Direction
            };
            // The risk exits are preset from the sizing fields already set above, and then
            // MmRiskAuto.ApplyAll runs on the result.
            MmRiskExits.Preset(true, s, MmKeptValues.Parse(""), MmFieldSourceMap.Parse(""));
            MmRiskAuto.ApplyAll(s);
            return s;
        }

        // The reasons a machine cannot start yet. Empty means it is ready.
        public static List<string> WhyNotStart(MoneyMachineSettingsClass s, bool needsSomethingToScan = true)
        {
            var missing = new List<string>();
            // A null plan gives this one reason only, and no other check runs.
            if (s == null)
            {
                missing.Add("I have no plan yet - pick a stock or a strategy");
                return missing;
            }
            if (s.PositionSize <= 0) missing.Add("tell me how much to put in each trade");
            if (s.MaxSymbolPositions <= 0) missing.Add("tell me how many trades I may hold at once (at least 1)");
            // A plan using the trade wave is exempt from the entry-rank check.
            if (s.EntrySymbolPositions <= 0 && !s.UseTradeWave) missing.Add("tell me how far down the list I may buy (at least 1)");
            if (needsSomethingToScan)
            {
                // When there is neither a scan, a price alert, a race nor manual positions, the
                // plan has nothing to trade. Otherwise a plan that has a scan but no alert, price
                // alert or race entry and no FilterCode still needs something to rank by. A
                // one-stock plan passes because MmOneStock.Apply sets FilterCode to "FCP".
                if (!MmOneStock.HasStrategy(s) && !s.AutoAddManualPositions)
                    missing.Add("tell me what to trade - a stock, a strategy or a list");
                else if (!string.IsNullOrWhiteSpace(s.Config) && !s.UseAlertsForEntry && !s.UsePriceAlertsForEntry
                    && !s.UseRaceForEntry && string.IsNullOrWhiteSpace(s.FilterCode))
                    missing.Add("tell me what to rank the list by");
            }
            // An empty list means the plan is ready.
            return missing;
        }
    }
}
