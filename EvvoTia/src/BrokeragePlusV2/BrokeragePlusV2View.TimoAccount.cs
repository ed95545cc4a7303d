using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What the TIGmo status window reads of one account from the ver2 engine when no session
    /// tells it: holdings, riders, the day total, the day's names and the fills for the tape.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>The engine's positions in the named account; empty without an engine.</summary>
        private static List<Position> PositionsIn(string accountName)
        {
            BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
            if (engine == null || string.IsNullOrEmpty(accountName))
                return new List<Position>();
            return engine.AllPositions().Where(p => p.Account?.Name == accountName).ToList();
        }

        /// <summary>The account's open holdings, each with the price of its newest working stop.</summary>
        internal static List<TimoAnswers.Holding> HoldingsFor(string accountName)
        {
            BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
            var holdings = new List<TimoAnswers.Holding>();
            foreach (Position p in PositionsIn(accountName).Where(p => p.Shares != 0))
            {
                TradeOrder stop = engine?.WorkingStops(p).FirstOrDefault();
                holdings.Add(new TimoAnswers.Holding
                {
                    Symbol = p.Symbol,
                    Shares = (double)Math.Abs(p.Shares),
                    Short = p.Shares < 0,
                    Profit = (double)(p.UnrealizedProfit ?? 0m),
                    Stop = stop?.StopPrice.HasValue == true ? (double?)(double)stop.StopPrice.Value : null
                });
            }
            return holdings;
        }

        /// <summary>The account's open positions as riders, for when no session is running.</summary>
        internal static List<TimoStatus.Rider> RidersFor(string accountName)
        {
            return PositionsIn(accountName).Where(p => p.Shares != 0).Select(p => new TimoStatus.Rider
            {
                Symbol = p.Symbol,
                Shares = (double)Math.Abs(p.Shares),
                Entry = (double)p.AverageCost,
                Last = (double)p.Last,
                Short = p.Shares < 0,
                Profit = (double)(p.UnrealizedProfit ?? 0m),
                Strategy = p.StrategyName,
                EnteredAt = p.Executions.Count > 0 ? p.Executions.Min(e => e.FillTime) : (DateTime?)null
            }).ToList();
        }

        /// <summary>The account's profit today over all its positions; null without an engine or
        /// positions.</summary>
        internal static double? DayTotalFor(string accountName)
        {
            List<Position> positions = PositionsIn(accountName);
            if (positions.Count == 0)
                return null;
            return Math.Round((double)positions.Sum(p => p.TodayProfit), 2);
        }

        /// <summary>
        /// The day's names in the account, as the recap tells them: each symbol once, open or
        /// closed that day, its profit today, what it banked, and whether it came from an
        /// earlier day.
        /// </summary>
        internal static List<TimoRecap.Name> DayNamesFor(string accountName, DateTime day)
        {
            var names = new List<TimoRecap.Name>();
            var positions = PositionsIn(accountName).Where(p => p.Shares != 0
                || (p.CloseDate.HasValue && p.CloseDate.Value.Date == day.Date)
                || p.Executions.Any(e => e.FillTime.Date == day.Date));
            foreach (var group in positions.GroupBy(p => p.Symbol ?? "", StringComparer.OrdinalIgnoreCase))
            {
                bool open = group.Any(p => p.Shares != 0);
                double realized = (double)group.Sum(p => p.TodayRealizedProfit);
                names.Add(new TimoRecap.Name
                {
                    Symbol = group.Key,
                    Open = open,
                    Today = Math.Round((double)group.Sum(p => p.TodayProfit), 2),
                    Realized = open && realized == 0 ? (double?)null : Math.Round(realized, 2),
                    // Shares held with no fill of the day, or a first fill before it, came from
                    // an earlier day.
                    HeldOvernight = group.Any(p => p.Shares != 0
                        && (p.Executions.Count == 0 || p.Executions.Min(e => e.FillTime).Date < day.Date)),
                    Shares = (double)group.Sum(p => p.Shares)
                });
            }
            return names;
        }

        /// <summary>The day's fills in the account, by symbol, for rebuilding the tape; a closed
        /// name's exit is its last fill.</summary>
        internal static Dictionary<string, CalrarelTapeRebuild.Source> TapeSourcesFor(string accountName, DateTime day)
        {
            var sources = new Dictionary<string, CalrarelTapeRebuild.Source>(StringComparer.OrdinalIgnoreCase);
            BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
            if (engine == null || string.IsNullOrEmpty(accountName))
                return sources;
            foreach (TradeExecution e in engine.ExecutionsList.ToList())
            {
                if (e == null || e.Account?.Name != accountName || e.FillTime.Date != day.Date || string.IsNullOrEmpty(e.Symbol))
                    continue;
                CalrarelTapeRebuild.Source source;
                if (!sources.TryGetValue(e.Symbol, out source))
                    sources[e.Symbol] = source = new CalrarelTapeRebuild.Source();
                source.Fills.Add(new CalrarelTapeRebuild.Fill
                {
                    At = e.FillTime,
                    Symbol = e.Symbol,
                    IsBuy = e.IsBuy,
                    Shares = (double)Math.Abs(e.Shares),
                    Price = e.Price,
                    Commission = e.Commission
                });
            }
            var open = new HashSet<string>(PositionsIn(accountName).Where(p => p.Shares != 0).Select(p => p.Symbol ?? ""),
                StringComparer.OrdinalIgnoreCase);
            foreach (var pair in sources)
            {
                if (!open.Contains(pair.Key))
                    pair.Value.ExitAt = pair.Value.Fills.Max(f => f.At);
            }
            return sources;
        }
    }
}
