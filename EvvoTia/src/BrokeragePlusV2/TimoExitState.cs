using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The graded exit plan of a held position, saved per ticker so that a restarted session
    /// taking the position over again picks up its stop, trail and profit steps where they were.
    /// </summary>
    public static class TimoExitState
    {
        /// <summary>One ticker's saved plan.</summary>
        public sealed class Record
        {
            public string Symbol;
            /// <summary>Shares held; short shares are negative.</summary>
            public decimal Shares;
            public double EntryPrice;
            public double ForcedStopPrice;
            /// <summary>The stop's distance from the entry, in percent.</summary>
            public decimal StopWidthPercent;
            public bool Extended;
            public double VolScale;
            public bool TrailingStopActivated;
            public double? TrailingStopAmount;
            public decimal? TrailingStopPercent;
            public double? CurrentHigh;
            public double? CurrentLow;
            public int ProfitTakesTaken;
            public double TakenProfitDollars;
            public int ScaleCuts;
            public TimoPullback.Lane Lane;
            public bool Runner;
            public double? RunnerFloor;
            public DateTime SavedAt;
        }

        /// <summary>The plan of an open position as it stands now.</summary>
        public static Record Capture(MoneyMachineSymbolPositionClass p, bool extended, double volScale)
        {
            return new Record
            {
                Symbol = p.Symbol,
                Shares = p.ShortPosition ? -Math.Abs(p.Shares) : Math.Abs(p.Shares),
                EntryPrice = p.EntryPrice,
                ForcedStopPrice = p.ForcedStopPrice ?? 0,
                StopWidthPercent = p.ForcedPriceDropBufferPercent,
                Extended = extended,
                VolScale = volScale,
                TrailingStopActivated = p.TrailingStopActivated,
                TrailingStopAmount = p.TrailingStopAmount,
                TrailingStopPercent = p.TrailingStopPercent,
                CurrentHigh = p.CurrentHigh,
                CurrentLow = p.CurrentLow,
                ProfitTakesTaken = p.ProfitTakesTaken,
                TakenProfitDollars = p.TakenProfitDollars,
                ScaleCuts = p.TimoScaleCuts,
                Lane = p.TimoLane,
                Runner = p.TimoRunner,
                RunnerFloor = p.TimoRunnerFloor,
                SavedAt = DateTime.Now
            };
        }

        public static string Write(IDictionary<string, Record> records)
        {
            return JsonConvert.SerializeObject(records ?? new Dictionary<string, Record>());
        }

        public static Dictionary<string, Record> Read(string json)
        {
            var read = string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<Dictionary<string, Record>>(json);
            return new Dictionary<string, Record>(read ?? new Dictionary<string, Record>(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>True when the saved plan is for this ticker and exactly these shares, on the same side.</summary>
        public static bool Matches(Record record, string symbol, decimal shares)
        {
            return record != null && string.Equals(record.Symbol, symbol, StringComparison.OrdinalIgnoreCase)
                && record.Shares == shares;
        }

        public static string MismatchLine(Record record, decimal brokerShares)
        {
            return "I saved a plan for " + Math.Abs(record.Shares).ToString("0", CultureInfo.InvariantCulture) + " "
                + record.Symbol + " but the broker shows " + brokerShares.ToString("0", CultureInfo.InvariantCulture)
                + " - I'm starting that one fresh.";
        }

        /// <summary>Puts the saved profit steps, scale-outs and lane back on the position.</summary>
        public static void Apply(Record record, MoneyMachineSymbolPositionClass p)
        {
            if (record == null || p == null) return;
            p.ProfitTakesTaken = Math.Max(p.ProfitTakesTaken, record.ProfitTakesTaken);
            p.TakenProfitDollars = record.TakenProfitDollars;
            p.TimoScaleCuts = Math.Max(p.TimoScaleCuts, record.ScaleCuts);
            p.TimoLane = record.Lane;
            p.TimoRunner = record.Runner;
            p.TimoRunnerFloor = record.RunnerFloor;
        }

        /// <summary>The saved stop's width in percent of the entry; 0 when there is none.</summary>
        public static decimal StopWidth(Record record, double entryPrice)
        {
            if (record == null) return 0m;
            if (record.StopWidthPercent > 0) return record.StopWidthPercent;
            if (record.ForcedStopPrice <= 0 || entryPrice <= 0) return 0m;
            return Math.Round((decimal)(Math.Abs(entryPrice - record.ForcedStopPrice) / entryPrice * 100.0), 2);
        }

        /// <summary>Puts a trail that was running back on the position.</summary>
        public static void RestoreTrail(Record record, MoneyMachineSymbolPositionClass p)
        {
            if (record == null || p == null || !record.TrailingStopActivated) return;
            p.TrailingStopActivated = true;
            p.TrailingStopAmount = record.TrailingStopAmount;
            p.TrailingStopPercent = record.TrailingStopPercent;
            if (record.CurrentHigh.HasValue) p.CurrentHigh = Math.Max(p.CurrentHigh ?? record.CurrentHigh.Value, record.CurrentHigh.Value);
            if (record.CurrentLow.HasValue) p.CurrentLow = Math.Min(p.CurrentLow ?? record.CurrentLow.Value, record.CurrentLow.Value);
        }

        /// <summary>How many legs of the position have been sold: profit steps and scale-outs.</summary>
        public static int LegCount(MoneyMachineSymbolPositionClass p)
        {
            return p == null ? 0 : p.ProfitTakesTaken + p.TimoScaleCuts;
        }

        public static string PickUpLine(Record record, int legs)
        {
            string stop = record.ForcedStopPrice > 0 ? " with its stop at $" + record.ForcedStopPrice.ToString("0.00##", CultureInfo.InvariantCulture) : "";
            string sold = legs > 0 ? ", " + legs + (legs == 1 ? " leg" : " legs") + " already sold" : "";
            string trail = record.TrailingStopActivated ? ", trailing" : "";
            return "I picked " + record.Symbol + " back up where I left it" + stop + sold + trail + ".";
        }
    }
}
