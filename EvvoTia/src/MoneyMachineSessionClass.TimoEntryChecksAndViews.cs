/*
 * Screens top-list symbols for the Timo entry logic and exposes snapshot views of that screening
 * plus trade lists. TimoSawPassDone ends a pass: it tags each unheld symbol with a reason, then
 * publishes the pass dictionary as _timoSeen and starts a new one. The ready-name, planned-entry
 * and matrix views copy _timoSeen's values under its lock and join them with the current position
 * list. The spread, big-cap, short-side and meter helpers decide entry conditions. The trade lists
 * merge banked trades with open positions and, for live brokers, reconcile them against broker
 * fills, using shares carried in from before today.
 */
using System;
using System.Collections.Generic;
using EvvoTia.MoneyMachine.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;
using LumenWorks.Framework.IO.Csv;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        private void TimoSawPassDone(MoneyMachineSettingsClass strategy, List<CyleNia.MiscSupport.RowData> rows)
        {
            // Symbols with open positions are matched case-insensitively, and a null symbol
            // becomes an empty string. Rows for these symbols are skipped below.
            var inPlay = new HashSet<string>((_moneyMachineSymbolPositions.ToList().Where(p => p != null && p.Open).Select(p => p.Symbol ?? ""))
                , StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < rows.Count; i++)
            {
                var symbol = CommonAlertFields.GetSymbol(rows[i], "");
                if (string.IsNullOrEmpty(symbol) || inPlay.Contains(symbol)) continue;
                // The reason depends on the 1-based row rank. With EntrySymbolPositions = 3, the
                // fourth row (i = 3, so 4 > 3) gets Pacing. The first three rows get SeatsFull
                // while entries are paused for loss, and WaitingForSetup otherwise.
                TimoSaw(strategy, symbol, i + 1 > strategy.EntrySymbolPositions ? TimoMatrix.WhyNot.Pacing
                    : _entriesPausedForLoss ? TimoMatrix.WhyNot.SeatsFull : TimoMatrix.WhyNot.WaitingForSetup, rows, rows[i]);
            }
            // Errors in the two summary calls are swallowed so that the pass is still published
            // below.
            try { TimoFloorHoldSay(_timoSeenPass.Values.Select(s => s.Why).ToList()); } catch (Exception e2) { e2.ToString(); }
            try { TimoDiscountSay(); } catch (Exception e3) { e3.ToString(); }
            // Readers lock _timoSeen and copy its values. The fresh dictionary on the next line
            // collects the next pass.
            lock (_timoSeen) _timoSeen = _timoSeenPass;
            _timoSeenPass = new Dictionary<string, TimoMatrix.Seen>(StringComparer.OrdinalIgnoreCase);
        }

        private bool TimoSpreadOkHere(string symbol, MoneyMachineSettingsClass strategy = null)
        {
            // The big-cap rule is checked first, then the live-broker rule. Only if neither
            // applies is the quote-based percentage check used.
            if (TimoBigCap(symbol, strategy)) return TimoSpread.BigCapSpreadOk(TimoSpreadDollars(symbol));
            if (MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode)) return TimoSpread.LiveSpreadOk(TimoSpreadDollars(symbol));
            return TimoSpreadOk(symbol);
        }

        private double? TimoMove15(string symbol, double last)
        {
            var bars = TimoBarsFor(symbol);
            // Start is the close 15 bars before the last bar, so at least 16 bars are needed. With
            // 20 bars, start is bars[4].C. With start 10 and last 10.5 the result is 5 (percent).
            double start = bars != null && bars.Count > 15 ? bars[bars.Count - 16].C : 0;
            if (last <= 0 && bars != null && bars.Count > 0) last = bars[bars.Count - 1].C;
            // The result is null when either price is missing or not positive. The negated
            // comparison also rejects NaN.
            if (!(start > 0) || !(last > 0)) return null;
            return (last - start) / start * 100;
        }

        private bool TimoBigCap(string symbol, MoneyMachineSettingsClass strategy)
        {
            // A symbol counts as big cap if it is a reverse backup, if the strategy is a "TIGmo
            // shorts:" rule, or if it is already in _timoBigCapSeen.
            return TimoReverse.IsBackup(symbol)
                || (strategy?.RuleName ?? "").StartsWith("TIGmo shorts:", StringComparison.Ordinal)
                || (symbol != null && _timoBigCapSeen.ContainsKey(symbol));
        }

        private bool TimoEntryShort(MoneyMachineSettingsClass strategy)
        {
            if ((strategy?.RuleName ?? "").StartsWith("TIGmo shorts:", StringComparison.Ordinal)) return true;
            // When reversal is active, the configured side is flipped.
            return TimoReverseNow() ? !_createShortPositions : _createShortPositions;
        }

        private bool TimoMeterHolds(MoneyMachineSettingsClass strategy)
        {
            // Strategies without the "TIGmo shorts:" prefix use the stored hold flag as is.
            if (!(strategy?.RuleName ?? "").StartsWith("TIGmo shorts:", StringComparison.Ordinal)) return _timoMeterHold;
            var momentum = MomentumFeed.Latest;
            // Momentum is used only if it is not a sample and arrived less than 5 minutes ago.
            // Otherwise both bullish percents passed on are null.
            bool fresh = momentum != null && !momentum.Sample && (DateTime.Now - momentum.Received).TotalMinutes < 5;
            bool shortSide = TimoReverseNow() ? !_createShortPositions : _createShortPositions;
            double? last15 = fresh ? momentum.Last15m?.BullishPercent : null;
            double? last5 = fresh ? momentum.Last5m?.BullishPercent : null;
            return TimoTide.HoldsEntry(true, shortSide, _timoMeterHold, last15, last5);
        }

        private bool TimoSpreadOk(string symbol)
        {
            try
            {
                decimal bid, ask, last, volume;
                if (_window != null && _window.TryGetQuote(symbol, out bid, out ask, out last, out volume))
                    return TimoMatrix.SpreadOk((double)bid, (double)ask,
                        GuiEnvironment.IsMarketOpenNow() ? TimoTuning.Current.MaxSpreadPercent : 5);
            }
            catch (Exception e) { e.ToString(); }
            // With no quote, or after an exception, the check passes and entry is not blocked.
            return true;
        }

        private bool TimoComebacksUsed(string symbol)
        {
            lock (_timoComebacks)
            {
                int count;
                // A symbol is out of comebacks after two. A symbol with no entry counts as zero.
                return _timoComebacks.TryGetValue(symbol, out count) && count >= 2;
            }
        }

        internal List<TimoAnswers.ReadyName> TimoReadyNames(out string stance)
        {
            bool reversed = false;
            try { reversed = TimoReverseNow(); } catch (Exception e) { e.ToString(); }
            // The side is short when exactly one of short mode and reversal is on.
            bool shortSide = _createShortPositions != reversed;
            // The stance is null when the session is neither reversed nor short.
            stance = reversed ? "I've switched tactics because of how today has gone - I'm taking the other side of my usual entries."
                : _createShortPositions ? "The market's turned, so I'm on the short side." : null;
            List<TimoMatrix.Seen> seen;
            lock (_timoSeen) seen = _timoSeen.Values.ToList();
            // Only symbols seen in the last 3 minutes and not currently held are offered.
            var fresh = DateTime.Now.AddMinutes(-3);
            var held = new HashSet<string>(_moneyMachineSymbolPositions.ToList().Where(p => p != null && p.Open).Select(p => p.Symbol),
                StringComparer.OrdinalIgnoreCase);
            return seen
                .Where(s => s != null && !string.IsNullOrEmpty(s.Symbol) && s.At >= fresh && !held.Contains(s.Symbol))
                .Where(s => s.Why == TimoMatrix.WhyNot.Pacing || s.Why == TimoMatrix.WhyNot.SeatsFull
                    || s.Why == TimoMatrix.WhyNot.AtHighWaitingForDip || s.Why == TimoMatrix.WhyNot.WaitingForSetup
                    || s.Why == TimoMatrix.WhyNot.LateDayNeedsBigPullback)
                .OrderBy(s => s.Rank)
                .Select(s => new TimoAnswers.ReadyName
                {
                    Symbol = s.Symbol,
                    Short = shortSide,
                    Watching = s.Why != TimoMatrix.WhyNot.Pacing && s.Why != TimoMatrix.WhyNot.SeatsFull
                })
                .ToList();
        }

        internal List<TimoMatrix.Seen> TimoPlannedEntries()
        {
            List<TimoMatrix.Seen> seen;
            lock (_timoSeen) seen = _timoSeen.Values.ToList();
            // Pacing entries are names blocked only by the entry-count limit, listed in rank
            // order.
            return seen.Where(s => s != null && s.Why == TimoMatrix.WhyNot.Pacing).OrderBy(s => s.Rank).ToList();
        }

        internal List<TimoMatrix.Row> TimoMatrixRows()
        {
            var rows = new List<TimoMatrix.Row>();
            var now = DateTime.Now;
            // Adding this local-minus-market offset turns a market-time entry time into local
            // clock time.
            var marketOffset = now - GuiEnvironment.GetNowInMarketTimeZone();
            var positions = _moneyMachineSymbolPositions.ToList().Where(p => p != null).ToList();
            // Rows come in three lanes: open riders by profit (highest first), then closed
            // positions (latest exit first), then screened symbols by rank.
            foreach (var rider in TimoRiders().OrderByDescending(x => x.Profit))
            {
                var position = positions.FirstOrDefault(x => x.Open && x.Symbol == rider.Symbol);
                rows.Add(TimoMatrix.In(rider, TimoPlanFor(rider.Symbol), now,
                    position != null ? position.EntryTime + marketOffset : (DateTime?)null));
            }
            var open = new HashSet<string>(positions.Where(x => x.Open).Select(x => x.Symbol ?? ""), StringComparer.OrdinalIgnoreCase);
            // A closed position is left out when the same symbol is open again.
            foreach (var closed in positions
                .Where(x => !x.Open && x.ExitTime.HasValue && x.ExitPrice.HasValue && !open.Contains(x.Symbol ?? ""))
                .OrderByDescending(x => x.ExitTime))
            {
                var topListLast = GetTopListServiceSymbolLastPrice(closed.Symbol);
                // The last price falls back from the top-list price, to the position's last price,
                // to the exit price.
                double last = topListLast.HasValue ? topListLast.Value
                    : closed.LastPrice > 0 ? closed.LastPrice : closed.ExitPrice.Value;
                int comebacks;
                lock (_timoComebacks) _timoComebacks.TryGetValue(closed.Symbol, out comebacks);
                bool pacing = _moneyMachineSettings?.TimoPacing ?? false;
                // A come-back price is given only for opportunity exits while auto trading is
                // running and pacing is off. Remaining comebacks are 2 minus those used, so one
                // used gives 1.
                double? comeBackPrice = closed.TimoOpportunityExit && AutoTradingRunning && !pacing
                    ? TimoOpportunity.ComeBackPrice(!closed.ShortPosition, closed.ExitPrice.Value, closed.TimoComebackPercent, closed.TimoMark?.BestPrice)
                    : (double?)null;
                rows.Add(TimoMatrix.Out(TimoTradeOf(closed), last, comeBackPrice, 2 - comebacks, now, closed.TimoOpportunityExit && pacing));
            }
            List<TimoMatrix.Seen> seen;
            lock (_timoSeen) seen = _timoSeen.Values.ToList();
            var exited = new HashSet<string>(rows.Where(r => r.Lane == TimoMatrix.Lane.Out).Select(r => r.Symbol), StringComparer.OrdinalIgnoreCase);
            foreach (var s in seen.OrderBy(x => x.Rank))
            {
                if (open.Contains(s.Symbol)) continue;
                // A symbol already in the Out lane that is waiting to come back is not listed
                // again.
                if (exited.Contains(s.Symbol) && s.Why == TimoMatrix.WhyNot.WaitingToComeBack) continue;
                rows.Add(TimoMatrix.NotIn(s));
            }
            return rows;
        }

        internal List<CalrarelTape.Sample> TimoTapeSamples()
        {
            return _timoTape.Samples();
        }

        internal List<CalrarelTrade> TimoTrades()
        {
            List<CalrarelTrade> trades;
            // Banked trades are copied under their lock. Positions join only once their entry
            // price is set and positive.
            lock (_timoBankedTrades) trades = _timoBankedTrades.ToList();
            foreach (var position in _moneyMachineSymbolPositions.ToList())
            {
                if (position != null && position.EntryPriceUpdated && position.EntryPrice > 0)
                    trades.Add(TimoTradeOf(position));
            }
            // Only live brokers are reconciled against broker fills. On error, or when there are
            // no fills, the merged list is returned unchanged.
            if (MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode))
            {
                try
                {
                    var fills = TimoBrokerFills();
                    if (fills.Count > 0)
                        trades = TimoBrokerTrades.Reconcile(trades, fills, TimoStudyStore.TradedSymbols(DateTime.Today, _account?.Name), TimoCarriedFor());
                }
                catch (Exception e) { e.ToString(); }
            }
            return trades;
        }

        internal List<CalrarelTrade> TimoAccountTrades()
        {
            var trades = TimoTrades();
            if (!MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode)) return trades;
            try
            {
                var fills = TimoBrokerFills();
                if (fills.Count == 0) return trades;
                // These are the symbols the session itself traded, excluding trades marked as
                // Person.
                var ours = new HashSet<string>(trades.Where(t => t != null && t.Symbol != null && !t.Person).Select(t => t.Symbol),
                    StringComparer.OrdinalIgnoreCase);
                var held = _positions?.Open(SessionAccount) ?? new List<Position>();
                // Looks up a held broker position by symbol, ignoring case. This lookup supplies
                // both the price and the share count below.
                Func<string, Position> pos = s => held.FirstOrDefault(p => p != null && string.Equals(p.Symbol, s, StringComparison.OrdinalIgnoreCase));
                return TimoBrokerTrades.Account(fills, ours, TimoIsPersons,
                    s =>
                    {
                        var position = pos(s);
                        // A positive position last price is preferred. Otherwise the top-list
                        // price is used.
                        if (position == null || !(position.Last > 0)) return GetTopListServiceSymbolLastPrice(s);
                        return (double)position.Last;
                    },
                    s =>
                    {
                        var position = pos(s);
                        return position != null ? (double)position.Shares : 0;
                    },
                    TimoCarriedFor());
            }
            catch (Exception e)
            {
                e.ToString();
                return trades;
            }
        }

        private List<TimoBrokerTrades.Holding> TimoHeldFromBefore()
        {
            var holdings = new List<TimoBrokerTrades.Holding>();
            string accountName = _account?.Name;
            if (string.IsNullOrEmpty(accountName)) return holdings;
            foreach (var position in BrokeragePlusV2Engine.Existing?.AllPositions() ?? new List<Position>())
            {
                if (position.Instrument == null || string.IsNullOrEmpty(position.Symbol)) continue;
                if (!string.Equals(position.Account?.Name, accountName, StringComparison.OrdinalIgnoreCase)) continue;
                // Shares carried from before today equal current shares minus net shares traded
                // today. For example, 300 held with 100 bought today gives 200.
                double shares = (double)(position.Shares - position.GetNetSharesTradedToday());
                if (shares == 0) continue;
                holdings.Add(new TimoBrokerTrades.Holding
                {
                    Symbol = position.Symbol,
                    Shares = shares,
                    Price = position.YesterdayClose > 0 ? (double)position.YesterdayClose : (double)position.AverageCost
                });
            }
            return holdings;
        }

        private Func<string, double> TimoCarriedFor()
        {
            // If a symbol appears more than once, the later holding overwrites the earlier one.
            // The returned function gives 0 for symbols not held.
            var carried = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var holding in TimoHeldFromBefore())
                carried[holding.Symbol] = holding.Shares;
            return s =>
            {
                double shares;
                return carried.TryGetValue(s, out shares) ? shares : 0;
            };
        }
    }
}
