/*
 * Decides whether a symbol closed earlier today gets one second entry, and keeps a bounded
 * per-symbol history of the market facts seen at each entry. It builds a trade record for each
 * trip, writing it once as "in" when the position fills and once as "out" when it closes. Both
 * writes share one id and the same stop and target. Partial profit-take legs are logged as they
 * happen, summed by trip id, and subtracted when the finished trip is journaled. Each closed trade
 * is journaled once, keyed by symbol, entry minute and price; a live account does this on a
 * background task guarded by an interlocked flag. Today's exit states are cached and reloaded when
 * the day changes.
 */
using System;
using System.Collections.Generic;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvoTia.MoneyMachine;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>A second chance on a company fine up the lists and cheap back down — taken once,
        /// on what is logged.</summary>
        private bool TimoDiscountBack(MoneyMachineSettingsClass strategy, string symbol, double lastPrice)
        {
            // Each early return means no second chance: pacing is off, the market is closed, the
            // price is not positive, or the symbol's comebacks are used up.
            if (strategy?.TimoPacing != true) return false;
            if (!CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow()) return false;
            if (lastPrice <= 0) return false;
            if (TimoComebacksUsed(symbol)) return false;
            // A closed position from this session with an exit price is used first;
            // TimoSoldEarlier is asked only when there is none.
            var closed = _moneyMachineSymbolPositions.Find(
                x => x != null && x.Symbol == symbol && !x.Open && x.ExitPrice != null);
            var prior = closed == null ? TimoSoldEarlier(symbol) : null;
            if (closed == null && prior == null) return false;
            // The closed trip's side must match the side this session opens, so a session opening
            // longs never reconsiders a short that closed.
            if ((closed != null ? closed.ShortPosition : prior.Short) != _createShortPositions) return false;
            // This key ties the chance to one specific exit, e.g. symbol ABC exited at ticks N
            // gives "ABC@N". A closed position without an exit time uses 0.
            var throughDay = symbol + "@"
                + (closed == null ? prior.Out.Ticks : (closed.ExitTime.HasValue ? closed.ExitTime.Value.Ticks : 0));
            // The key is checked here but added only after a Go verdict, so a trip that is refused
            // now can still be tried on a later call.
            lock (_timoDiscountUsed)
                if (_timoDiscountUsed.Contains(throughDay)) return false;
            var bars = TimoBarsFor(symbol);
            if (bars == null) return false;
            double fcp;
            // The stored change percent is passed only when one is held for the symbol; otherwise
            // null.
            var verdict = BrokeragePlusV2.TimoPullback.Turn(symbol, bars, lastPrice,
                _timoFcp.TryGetValue(symbol, out fcp) ? (double?)fcp : null, TimoNowSec(), _createShortPositions,
                out BrokeragePlusV2.TimoPullback.Lane lane);
            // For any verdict other than Go, a second-chance line is written once per exit key,
            // using the "second-" prefix. Its price is the mark's best price when there is one,
            // otherwise the exit price.
            if (verdict.State != BrokeragePlusV2.TimoPullback.State.Go)
            {
                string closedForm = "second-" + throughDay;
                string sym = symbol;
                bool toShort = _createShortPositions;
                double price = closed == null ? prior.Exit : ((double?)closed.TimoMark?.BestPrice ?? closed.ExitPrice.Value);
                double? vwap = BrokeragePlusV2.TimoPullback.VwapOf(bars);
                TimoSayOnce(closedForm, BrokeragePlusV2.TimoPullback.SecondChanceLine(sym, toShort, price, vwap));
                return false;
            }
            // The pending lane stored next is what TimoRecordSnapshot attaches to the entry
            // record, and only within five minutes.
            lock (_timoDiscountUsed) _timoDiscountUsed.Add(throughDay);
            _timoLanePending[symbol] = new CalrarelLanePending
            {
                Read = verdict,
                At = DateTime.Now,
                Lane = lane
            };
            return true;
        }

        /// <summary>Keeps the facts of the latest report as the entry that may turn out to be a
        /// trip. <paramref name="rule"/> set = an entry said WHICH rule opened it; its facts are
        /// taken now, and the earlier report's list and change are used only while still fresh.</summary>
        private void TimoKeepEntryFacts(string symbol, string rule = null, string listName = null, double? last = null)
        {
            // If a rule is given, the facts are built fresh from current data. Without a rule, the
            // facts already stored in _timoEntryFacts are reused, and nothing happens if there are
            // none.
            CalrarelEntryFacts facts;
            if (!string.IsNullOrEmpty(rule))
            {
                if (!(_moneyMachineSettings?.TimoPacing ?? false) || string.IsNullOrEmpty(symbol)) return;
                try
                {
                    _timoEntryFacts.TryGetValue(symbol, out CalrarelEntryFacts seen);
                    bool fresh = seen != null && (DateTime.Now - seen.At).TotalMinutes <= TimoGuardAckSeconds;
                    facts = new CalrarelEntryFacts
                    {
                        At = DateTime.Now,
                        Rule = rule,
                        RecordOnly = true,
                        List = listName ?? (fresh ? seen.List : null),
                        ChangePercent = _timoFcp.TryGetValue(symbol, out double fcp) ? fcp : (fresh ? seen.ChangePercent : null),
                        SpreadPercent = TimoSpreadPercent(symbol),
                        Extended = _timoExtended.Contains(symbol),
                        MinutesSinceOpen = TimoMinutesSinceOpen(),
                        Last = last
                    };
                }
                catch (Exception exception)
                {
                    // Any failure while building the facts drops this call without adding a run.
                    exception.ToString();
                    return;
                }
            }
            else if (!_timoEntryFacts.TryGetValue(symbol, out facts)) return;

            BrokeragePlusV2.TimoTradeRecord snapshot = null;
            try
            {
                // If the snapshot throws, the run below is still added with a null Record.
                snapshot = TimoRecordSnapshot(symbol, facts);
            }
            catch (Exception exception)
            {
                exception.ToString();
            }
            lock (_timoEntries)
            {
                // Each symbol's run list is created on first use and read under the same lock by
                // TimoRecordFor and TimoJournalClosedTrades.
                if (!_timoEntries.TryGetValue(symbol, out List<CalrarelEntryFacts> runs))
                    _timoEntries[symbol] = runs = new List<CalrarelEntryFacts>();
                // A new run object is built from the facts' fields plus the snapshot. The list
                // keeps at most 20 runs, oldest first, so the 21st add drops the run at index 0.
                runs.Add(new CalrarelEntryFacts
                {
                    At = DateTime.Now,
                    ChangePercent = facts.ChangePercent,
                    SpreadPercent = facts.SpreadPercent,
                    Market15m = facts.Market15m,
                    MarketDay = facts.MarketDay,
                    MinutesSinceOpen = facts.MinutesSinceOpen,
                    List = facts.List,
                    Extended = facts.Extended,
                    Record = snapshot,
                    Rule = facts.Rule,
                    RecordOnly = facts.RecordOnly
                });
                while (runs.Count > 20) runs.RemoveAt(0);
            }
        }

        private BrokeragePlusV2.TimoTradeRecord TimoRecordSnapshot(string symbol, CalrarelEntryFacts f)
        {
            var momentum = BrokeragePlusV2.MomentumFeed.Latest;
            // Momentum counts only if it is not a sample and arrived under five minutes ago.
            // Otherwise M5 is null, and M15 and MDay come only from the facts.
            bool live = momentum != null && !momentum.Sample && (DateTime.Now - momentum.Received).TotalMinutes < 5;
            var record = new BrokeragePlusV2.TimoTradeRecord
            {
                Symbol = symbol,
                List = f != null ? f.List : null,
                Extended = f != null ? f.Extended : false,
                M5 = live ? momentum.Last5m?.BullishPercent : null,
                M15 = (f != null ? f.Market15m : null) ?? (live ? momentum.Last15m?.BullishPercent : null),
                MDay = (f != null ? f.MarketDay : null) ?? (live ? momentum.Session?.BullishPercent : null),
                Minutes = (f != null ? f.MinutesSinceOpen : null) ?? TimoMinutesSinceOpen(),
                Fcp = (f != null ? f.ChangePercent : null),
                Spread = (f != null ? f.SpreadPercent : null)
            };
            // The lane from TimoDiscountBack is attached as the enum's lowercase name, and only
            // when it was set within five minutes.
            if (_timoLanePending.TryGetValue(symbol, out CalrarelLanePending pending)
                && (DateTime.Now - pending.At).TotalMinutes <= 5)
                record.Lane = pending.Lane.ToString().ToLowerInvariant();
            double? last = f != null ? (double?)f.Last : null;
            // If the facts carry no price, the top-list last price is used. Bars are read only for
            // a positive price.
            if (!last.HasValue) last = GetTopListServiceSymbolLastPrice(symbol);
            if (last.HasValue && last.Value > 0)
                record.ReadBars(TimoBarsFor(symbol), last.Value);
            return record;
        }

        /// <summary>The record form of a trip this account actually made: what the learning
        /// account said when it held the name, what the market was doing, and what happened to
        /// the trip. <paramref name="pairKey"/> pins the same identity the entry line already
        /// wrote, so the follow-up enriches that row instead of adding a duplicate.</summary>
        private BrokeragePlusV2.TimoTradeRecord TimoRecordFor(string symbol, bool isShort, double shares, double entry,
            DateTime enteredAt, double? stop, double? target, bool reversed = false, string pairKey = null)
        {
            // The run taken is the latest one whose time LookBelongsTo the trip's entry time.
            CalrarelEntryFacts look = null;
            lock (_timoEntries)
                if (_timoEntries.TryGetValue(symbol, out List<CalrarelEntryFacts> runs))
                    look = runs.LastOrDefault(x => BrokeragePlusV2.TimoTradeRecord.LookBelongsTo(x.At, enteredAt));
            // The result starts from that run's snapshot, or from a bare record with symbol and
            // list. It is edited as a Copy, not as the stored snapshot.
            var record = look?.Record ?? new BrokeragePlusV2.TimoTradeRecord { Symbol = symbol, List = look?.List };
            record = record.Copy();
            record.Kind = TimoLive ? "live" : "practice";
            // A live account passes no account name to LabelFor; a practice account passes its own
            // name.
            record.AccountLabel = BrokeragePlusV2.TimoTradeRecord.LabelFor(TimoLive ? null : _account?.Name, TimoBrokerLabel);
            // The given pairKey keeps the "in" and "out" writes under one id. Without it, the id
            // is built from symbol, side and entry time, then scoped to the account label.
            record.Id = BrokeragePlusV2.TimoTradeRecord.ScopedId(
                pairKey ?? BrokeragePlusV2.TimoTradeRecord.IdFor(symbol, isShort, enteredAt), record.AccountLabel);
            record.Rule = TimoRuleFor(symbol, isShort, reversed, look);
            record.Symbol = symbol;
            record.Short = isShort;
            record.Shares = shares;
            record.Entry = entry;
            record.In = enteredAt;
            // Stop and target are set only when positive, so null or zero leaves whatever the
            // copied record held.
            if (stop.HasValue && stop.Value > 0) record.Stop = stop;
            if (target.HasValue && target.Value > 0) record.Target = target;
            return record;
        }

        /// <summary>The record name of the rule that opened a trip; QQQ trips and trips on a
        /// person's pick are told apart from list trips.</summary>
        private string TimoRuleFor(string symbol, bool isShort, bool reversed, CalrarelEntryFacts look)
        {
            try
            {
                // QQQ is matched case-insensitively. Any exception from RuleFor makes the rule
                // "other".
                return BrokeragePlusV2.TimoTradeRecord.RuleFor(
                    look?.Rule, look != null, isShort, reversed,
                    string.Equals(symbol, "QQQ", StringComparison.OrdinalIgnoreCase), TimoIsPersons(symbol));
            }
            catch (Exception exception)
            {
                exception.ToString();
                return "other";
            }
        }

        private string TimoListRule(MoneyMachineSettingsClass strategy, bool isShort)
        {
            // In reverse mode the rule is "reverse_flip" unless the strategy's rule name starts
            // with "TIGmo shorts:" (exact case); a missing rule name counts as empty.
            if (TimoReverseNow() && !(strategy?.RuleName ?? "").StartsWith("TIGmo shorts:", StringComparison.Ordinal))
                return "reverse_flip";
            return isShort ? "list_short" : "list_long";
        }

        /// <summary>Writes a newly opened trip to the account's record.</summary>
        private void TimoRecordFill(MoneyMachineSymbolPositionClass p)
        {
            if (p == null || !(_moneyMachineSettings?.TimoPacing ?? false)) return;
            try
            {
                // The gap is the local clock minus the market-zone clock, added to EntryTime. E.g.
                // local 10:00 and market 13:00 give −3h, so an entry at 13:05 becomes 10:05.
                var gap = DateTime.Now - CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone();
                // A forced stop takes precedence over the ordinary stop price.
                double? stop = p.ForcedStopPrice ?? p.StopPrice;
                // Target from the first profit-take percent, e.g. entry 50 at 4% gives 52 long or
                // 48 short. Null when the percent or the entry price is not positive.
                double? target = p.ProfitTakeGainPercent1 > 0 && p.EntryPrice > 0
                    ? (double?)(p.EntryPrice * (1 + (p.ShortPosition ? -1 : 1) * (double)p.ProfitTakeGainPercent1 / 100.0)) : null;
                // Entry shares are used when positive; otherwise the absolute current share count.
                double shares = (double)(p.EntryShares > 0 ? p.EntryShares : Math.Abs(p.Shares));
                var enteredAt = p.EntryTime + gap;
                // TimoRecordExit and TimoWriteLeg rebuild this id from the same fields to find
                // this trip's plan and legs.
                string id = BrokeragePlusV2.TimoTradeRecord.IdFor(p.Symbol, p.ShortPosition, enteredAt);
                var fill = TimoRecordFor(p.Symbol, p.ShortPosition, shares, p.EntryPrice, enteredAt,
                    stop, target, p.TimoReversed, id);
                // A later write of the same trip (the exit) must carry the same two levels, or it
                // would overwrite what the entry line said.
                _timoRecordPlans[id] = new double?[] { fill.Stop, fill.Target };
                TimoTradeRecordLog.Write(fill, "in");
            }
            catch (Exception exception)
            {
                exception.ToString();
            }
        }

        /// <summary>The finished trip now in the account's record.</summary>
        private void TimoRecordExit(BrokeragePlusV2.CalrarelTrade t)
        {
            if (t == null || !(_moneyMachineSettings?.TimoPacing ?? false)) return;
            try
            {
                // The exact id is tried first. Otherwise entry times from −2 to +2 minutes are
                // tried, and the first match both supplies the plan and replaces the id, so the
                // "out" row pairs with the "in" row.
                string id = BrokeragePlusV2.TimoTradeRecord.IdFor(t.Symbol, t.Short, t.EnteredAt);
                if (!_timoRecordPlans.TryGetValue(id, out double?[] plan))
                {
                    for (int off = -2; plan == null && off <= 2; off++)
                    {
                        string near = BrokeragePlusV2.TimoTradeRecord.IdFor(t.Symbol, t.Short, t.EnteredAt.AddMinutes(off));
                        if (_timoRecordPlans.TryGetValue(near, out plan)) id = near;
                    }
                }
                // With no plan found, stop and target are null, so the record keeps the snapshot's
                // values.
                var record = TimoRecordFor(t.Symbol, t.Short, t.Shares, t.Entry, t.EnteredAt,
                    plan?[0], plan?[1], t.Reversed, id);
                record.Exit = t.Exit;
                record.Out = t.ExitedAt;
                record.Profit = t.Profit;
                record.Why = t.Why;
                record.MaxUp = t.MaxUpPercent;
                record.MaxDown = t.MaxDownPercent;
                TimoTradeRecordLog.Write(record, "out");
            }
            catch (Exception exception)
            {
                exception.ToString();
            }
        }

        /// <summary>Minutes since the market opened.</summary>
        private static double TimoMinutesSinceOpen()
            => (CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone().TimeOfDay - new TimeSpan(9, 30, 0)).TotalMinutes;

        /// <summary>
        /// A spread is returned only for a quote with a positive bid and an ask at or above it. Any
        /// other case, or an exception, gives null.
        /// </summary>
        private double? TimoSpreadPercent(string symbol)
        {
            try
            {
                if (_window != null && _window.TryGetQuote(symbol, out decimal bid, out decimal ask, out decimal _, out decimal _)
                    && bid > 0 && ask >= bid)
                    return BrokeragePlusV2.TimoMatrix.SpreadPercent((double)bid, (double)ask);
            }
            catch (Exception exception) { exception.ToString(); }
            return null;
        }

        private void TimoWriteLeg(MoneyMachineSymbolPositionClass p, double shares, double price)
        {
            // Nothing is logged unless pacing is on and shares, price and entry price are all
            // positive.
            if (p == null || !(_moneyMachineSettings?.TimoPacing ?? false) || shares <= 0 || price <= 0 || p.EntryPrice <= 0) return;
            try
            {
                var gap = DateTime.Now - CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone();
                var enteredAt = p.EntryTime + gap;
                // Signed, rounded profit of this leg, e.g. long entry 10, leg price 11, 100 shares
                // gives 100; the same leg on a short gives −100.
                double profit = Math.Round((p.ShortPosition ? -1 : 1) * (price - p.EntryPrice) * shares, 2);
                string id = BrokeragePlusV2.TimoTradeRecord.IdFor(p.Symbol, p.ShortPosition, enteredAt);
                // Legs add up per trip id as [shares, profit], e.g. 50 shares +25 then 30 shares
                // +15 give [80, 40]. TimoLegsOf later removes this sum.
                _timoLegsWritten.AddOrUpdate(id, new[] { shares, profit },
                    (k, had) => new[] { had[0] + shares, had[1] + profit });
                // Each leg is also logged as its own trade, with Leg set and the reason "profit
                // take".
                MoneyMachine.TimoPlayLog.RecordTrade(_account?.Name, new BrokeragePlusV2.TimoReview.Trade
                {
                    Symbol = p.Symbol,
                    Short = p.ShortPosition,
                    Shares = shares,
                    Entry = p.EntryPrice,
                    Exit = price,
                    EnteredAt = enteredAt,
                    ExitedAt = DateTime.Now,
                    Profit = profit,
                    Why = "profit take",
                    Leg = true,
                    Reversed = p.TimoReversed,
                    TopCall = p.TimoTopCall
                });
            }
            catch (Exception exception) { exception.ToString(); }
        }

        private double[] TimoLegsOf(BrokeragePlusV2.CalrarelTrade t)
        {
            // Entry-time offsets are tried in the order 0, +1, −1, +2, −2 minutes. TryRemove means
            // a trip's legs are handed out at most once.
            for (int off = 0; off <= 2; off++)
                foreach (int dir in new[] { 1, -1 })
                    if (_timoLegsWritten.TryRemove(BrokeragePlusV2.TimoTradeRecord.IdFor(t.Symbol, t.Short,
                        t.EnteredAt.AddMinutes(dir * off)), out double[] legs)) return legs;
            return null;
        }

        /// <summary>Cannot be filed yet: a live account's trip closed less than three minutes ago
        /// and its fills did not come from the broker. It is filed at a later check, once the
        /// broker's record of the fills is in hand.</summary>
        private bool TimoAwaitsBrokerFills(BrokeragePlusV2.CalrarelTrade t)
            => !t.FromBroker && t.ExitedAt.HasValue && (DateTime.Now - t.ExitedAt.Value).TotalMinutes < 3
               && BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode);

        /// <summary>
        /// Symbol, entry time to the minute, and entry price to four decimals identify a trade for
        /// journaling, so a trade seen on several passes is written once.
        /// </summary>
        private static string TimoJournalKey(BrokeragePlusV2.CalrarelTrade t)
            => $"{t.Symbol}|{t.EnteredAt:yyyyMMddHHmm}|{t.Entry:0.####}";

        private bool TimoHasClosedTradeToJournal(List<BrokeragePlusV2.CalrarelTrade> trades)
        {
            if (trades == null) return false;
            // This is a pre-check with the same filters as TimoJournalClosedTrades, so a
            // background task starts only when a trade would actually be written.
            lock (_timoTradesJournaled)
                return trades.Any(t => t != null && !t.Open && !string.Equals(t.Symbol, "QQQ", StringComparison.OrdinalIgnoreCase)
                    && !TimoAwaitsBrokerFills(t) && !_timoTradesJournaled.Contains(TimoJournalKey(t)));
        }

        private void TimoJournalClosedTrades(List<BrokeragePlusV2.CalrarelTrade> trades)
        {
            if (trades == null) return;
            foreach (var t in trades)
            {
                if (t == null || t.Open || string.Equals(t.Symbol, "QQQ", StringComparison.OrdinalIgnoreCase)) continue;
                if (TimoAwaitsBrokerFills(t)) continue;
                string key = TimoJournalKey(t);
                // The key is added before writing; a trade whose write below fails is not retried.
                lock (_timoTradesJournaled)
                    if (!_timoTradesJournaled.Add(key)) continue;
                CalrarelEntryFacts entry = null;
                lock (_timoEntries)
                    if (_timoEntries.TryGetValue(t.Symbol, out List<CalrarelEntryFacts> runs))
                        entry = runs.LastOrDefault(x => x.At <= t.EnteredAt.AddMinutes(1) && !x.RecordOnly);
                var legs = TimoLegsOf(t);
                // Legs already logged are taken out, e.g. 100 shares with profit 60 and legs [80,
                // 40] leave 20 shares and profit 20, with Rest set. Shares are floored at zero.
                MoneyMachine.TimoPlayLog.RecordTrade(_account?.Name, new BrokeragePlusV2.TimoReview.Trade
                {
                    Symbol = t.Symbol,
                    Short = t.Short,
                    Shares = Math.Max(0, t.Shares - (legs != null ? legs[0] : 0)),
                    Entry = t.Entry,
                    Exit = t.Exit,
                    EnteredAt = t.EnteredAt,
                    ExitedAt = t.ExitedAt,
                    Profit = Math.Round(t.Profit - (legs != null ? legs[1] : 0), 2),
                    Why = t.Why,
                    Rest = legs != null,
                    ChangePercent = entry?.ChangePercent,
                    SpreadPercent = entry?.SpreadPercent,
                    List = entry?.List,
                    Market15m = entry?.Market15m,
                    MarketDay = entry?.MarketDay,
                    Extended = entry != null && entry.Extended,
                    MinutesSinceOpen = entry?.MinutesSinceOpen,
                    Reversed = t.Reversed,
                    TopCall = t.TopCall,
                    MaxUpPercent = t.MaxUpPercent,
                    MaxDownPercent = t.MaxDownPercent
                });
                // The same finished trip, in its full form with the rule that opened it.
                TimoRecordExit(t);
            }
        }

        /// <summary>Writes any closed trades to the player's log. The training account writes
        /// them at once; a live account writes them on a background thread, and a pass already
        /// running takes this one's place.</summary>
        private void TimoJournalClosedTradesPass(List<BrokeragePlusV2.CalrarelTrade> trades)
        {
            // The training session journals on the calling thread.
            if (IsTimoSession)
            {
                TimoJournalClosedTrades(trades);
                return;
            }
            if (!TimoHasClosedTradeToJournal(trades)) return;
            // The flag goes from 0 to 1 only when no pass is running. Otherwise this call returns,
            // and its trades stay unjournaled until a later pass sees them.
            if (Interlocked.CompareExchange(ref _timoLiveSaveRunning, 1, 0) != 0) return;
            try
            {
                // The task's finally clears the flag. The outer catch clears it too, in case
                // Task.Run itself throws.
                Task.Run(() =>
                {
                    try { TimoJournalClosedTrades(trades); }
                    catch (Exception exception) { exception.ToString(); }
                    finally { Interlocked.Exchange(ref _timoLiveSaveRunning, 0); }
                });
            }
            catch (Exception exception) { exception.ToString(); Interlocked.Exchange(ref _timoLiveSaveRunning, 0); }
        }

        /// <summary>Writes any late-closed trades to the player's log once the wait after a stop
        /// has passed.</summary>
        private void TimoJournalClosedTradesAfterTheWait()
        {
            // After the delay, the session's full trade list from TimoTrades is journaled without
            // the running flag. Duplicates are still blocked by the journal keys.
            Task.Delay(BrokeragePlusV2.TimoLiveSafety.LateFlushAfterStop).ContinueWith(_ =>
            {
                try { TimoJournalClosedTrades(TimoTrades()); }
                catch (Exception exception) { exception.ToString(); }
            });
        }

        private void TimoSaySavedDayNotApplied()
        {
            // The account and limits are read before the task starts, so the background line uses
            // the values at call time. A limit counts as 0 when settings are missing.
            var account = _account;
            decimal checkAt = _moneyMachineSettings?.DailyLossCheckDollars ?? 0m;
            decimal hardAt = _moneyMachineSettings?.DailyLossHardStopDollars ?? 0m;
            Task.Run(() =>
            {
                try
                {
                    _journal.Write(account, BrokeragePlusV2.TimoLiveSafety.SavedDayNotAppliedLine(
                        MoneyMachine.TimoPlayLog.LoadTradesToday(account?.Name), checkAt, hardAt));
                }
                catch (Exception exception) { exception.ToString(); }
            });
        }

        private Dictionary<string, BrokeragePlusV2.TimoExitState.Record> TimoExitStates()
        {
            // The cache is reloaded when empty or when the calendar day has changed; each reload
            // also writes the states and keeps Write's result.
            if (_timoExitStates == null || _timoExitStatesDay != DateTime.Today)
            {
                _timoExitStatesDay = DateTime.Today;
                _timoExitStates = MoneyMachine.TimoPlayLog.ExitStatesToday(_account?.Name);
                _timoExitStatesWritten = BrokeragePlusV2.TimoExitState.Write(_timoExitStates);
            }
            return _timoExitStates;
        }
    }
}
