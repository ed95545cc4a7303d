/*
 * Keeps a per-symbol record of exit settings for open positions, and reapplies it when a broker
 * position is adopted. It also remembers the day's halts, looks back at closed trades on a symbol,
 * and moves rows with pending flip watches to the front. Coach and RS requests register watches
 * under their own locks, start a top-list data feed and write a journal line. A later
 * TimoCoachPass turns coach watches into sized long entries. The saved exit map from
 * TimoExitStates is only read or changed while holding _timoExitStatesGate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Globalization;
using LumenWorks.Framework.IO.Csv;
using static EvvoTia.Account;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using static CyleNia.TIProData.TopListRequest;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : Listener
    {

        private void TimoExitStatePass()
        {
            // Exit state is kept only when the opportunity-cost setting is on or the live guard is
            // active; otherwise nothing is captured or written.
            if ((_moneyMachineSettings == null || !_moneyMachineSettings.TimoOpportunityCost) && !TimoLiveGuard) return;

            // Works from a snapshot of positions that have a symbol, so the checks below don't
            // read the live collection while it may change.
            var open = System.Linq.Enumerable.ToList(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.Linq.Enumerable.ToList(_moneyMachineSymbolPositions), delegate(MoneyMachineSymbolPositionClass x) { return x != null && !string.IsNullOrEmpty(x.Symbol); })));
            lock (_timoExitStatesGate)
            {
                var rec = TimoExitStates();
                // Only positions that are open, have a confirmed non-zero share count and a
                // positive entry price are captured; each overwrites that symbol's previous
                // record.
                foreach (var q in System.Linq.Enumerable.Where(open, delegate(MoneyMachineSymbolPositionClass x) { return x.Open && x.EntryPriceUpdated && 0 != x.Shares && x.EntryPrice > 0; }))
                {
                    rec[q.Symbol] = EvvoTia.BrokeragePlusV2.TimoExitState.Capture(q, _timoExtended.Contains(q.Symbol), TimoVolScaleOf(q.Symbol));
                }
                // A record is dropped only when the symbol has positions but none of them is open.
                // Symbols with no position at all keep their record, so saved state can still be
                // picked up by TimoRestoreExitState. Matching ignores case.
                foreach (var k in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(rec.Keys, delegate(string s) { return !System.Linq.Enumerable.Any(open, delegate(MoneyMachineSymbolPositionClass x) { return x.Open && string.Equals(x.Symbol, s, StringComparison.OrdinalIgnoreCase); }) && System.Linq.Enumerable.Any(open, delegate(MoneyMachineSymbolPositionClass x) { return string.Equals(x.Symbol, s, StringComparison.OrdinalIgnoreCase); }); })))
                {
                    rec.Remove(k);
                }
                var json = EvvoTia.BrokeragePlusV2.TimoExitState.Write(rec);
                // The serialized map is compared with the last one written, so the play log gets a
                // new entry only when some record actually changed.
                if (json == _timoExitStatesWritten) return;
                _timoExitStatesWritten = json;
                EvvoTia.MoneyMachine.TimoPlayLog.RecordExitStates(_account == null ? null : _account.Name, rec);
            }
        }

        private bool TimoSavedExitFits(Position position)
        {
            EvvoTia.BrokeragePlusV2.TimoExitState.Record saved;
            lock (_timoExitStatesGate)
            {
                // A null symbol is looked up as the empty string. Only the lookup is done under
                // the lock; the comparison below uses the record it returned.
                if (!TimoExitStates().TryGetValue(position.Symbol??"", out saved)) return false;
            }
            if (EvvoTia.BrokeragePlusV2.TimoExitState.Matches(saved, position.Symbol, position.Shares)) return true;
            // HashSet.Add returns true only the first time, so the mismatch line is journaled once
            // per symbol rather than on every check.
            if (_timoLiveSaid.Add(position.Symbol??"")) _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoLiveSafety.SavedDiffersLine(position.Symbol, saved.Shares, position.Shares));
            return false;
        }

        /// <summary>
        /// Returns a line for the journal, or null when there is nothing to say. It is null when
        /// the feature is off, when the position is missing, or when no record is saved for the
        /// symbol.
        /// </summary>
        private string TimoRestoreExitState(MoneyMachineSymbolPositionClass adopted, decimal brokerShares)
        {
            if ((_moneyMachineSettings == null || !_moneyMachineSettings.TimoOpportunityCost) && !TimoLiveGuard) return null;
            if (adopted == null) return null;
            Dictionary<string, EvvoTia.BrokeragePlusV2.TimoExitState.Record> map; EvvoTia.BrokeragePlusV2.TimoExitState.Record rec; double? last;
            string said;
            lock (_timoExitStatesGate)
            {
                map = TimoExitStates();
                if (!map.TryGetValue(adopted.Symbol??"", out rec)) return null;

                // The record is removed before the share check, so a saved state is used at most
                // once, even when it doesn't match the broker's shares.
                map.Remove(adopted.Symbol);

                if (!EvvoTia.BrokeragePlusV2.TimoExitState.Matches(rec, adopted.Symbol, brokerShares))
                {
                    return EvvoTia.BrokeragePlusV2.TimoExitState.MismatchLine(rec, brokerShares);
                }

                EvvoTia.BrokeragePlusV2.TimoExitState.Apply(rec, adopted);
                last = GetTopListServiceSymbolLastPrice(adopted.Symbol);
                // Falls back to the position's own last price when the top list has none; last
                // stays null if neither is positive, which skips the stop restore.
                if (last == null || last <= 0) last = adopted.LastPrice > 0 ? (double?)adopted.LastPrice : null;
                if (rec.ForcedStopPrice > 0 && adopted.EntryPrice > 0 && last.HasValue)
                {
                    // The saved forced stop is put back only when TimoLetItRun.Safe returns a
                    // value for it, judged against the current price and the position's side.
                    var inband = EvvoTia.BrokeragePlusV2.TimoLetItRun.Safe(rec.ForcedStopPrice, last.Value, adopted.ShortPosition);
                    if (inband.HasValue)
                    {
                        adopted.ForcedStopPrice = rec.ForcedStopPrice;
                        adopted.ForcedStopPriceUpdated = true;
                        var wick = EvvoTia.BrokeragePlusV2.TimoExitState.StopWidth(rec, adopted.EntryPrice);
                        // A buffer the position already has is left alone; the width derived from
                        // the saved stop and entry price is used only when none is set, and then
                        // the play is applied again at the current price.
                        if (adopted.ForcedPriceDropBufferPercent <= 0 && wick > 0)
                        {
                            adopted.ForcedPriceDropBufferPercent = wick;
                            TimoApplyPlay(adopted, _moneyMachineSettings, last.Value);
                        }
                    }
                }
                EvvoTia.BrokeragePlusV2.TimoExitState.RestoreTrail(rec, adopted);
                // Brings the extended-symbol set in line with the saved flag, which
                // TimoExitStatePass reads back the next time it captures this symbol.
                if (rec.Extended) _timoExtended.Add(adopted.Symbol);
                else _timoExtended.Remove(adopted.Symbol);
                if (rec.VolScale > 0) _timoVolScale[adopted.Symbol] = rec.VolScale;

                said = EvvoTia.BrokeragePlusV2.TimoExitState.PickUpLine(rec, EvvoTia.BrokeragePlusV2.TimoExitState.LegCount(adopted));
            }
            return said;
        }

        private void TimoNoteHalted(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            // The halt set holds one calendar day: the first note on a new day clears the earlier
            // day's symbols before adding.
            if (_timoHaltedDay != DateTime.Today) { _timoHaltedToday.Clear(); _timoHaltedDay = DateTime.Today; }
            _timoHaltedToday.Add(symbol);
        }

        private bool TimoHaltedToday(string symbol)
        {
            // Both sets count only once a halt has been noted today; if _timoHaltedDay is an
            // earlier day, this returns false even when _haltedSymbols holds the symbol.
            return _timoHaltedDay == DateTime.Today && (_timoHaltedToday.Contains(symbol) || _haltedSymbols.Contains(symbol));
        }

        private double? RowValue(RowData row, string wire)
        {
            if (row == null || string.IsNullOrEmpty(wire) || !row.Data.ContainsKey(wire)) return null;
            // NaN is passed as the fallback, so a value that doesn't parse turns into null, the
            // same as a missing row or key.
            double v = ParseRowElementValue(row.Data[wire]?.ToString(), double.NaN);
            if (!double.IsNaN(v)) return v;
            return null;
        }

        internal bool TimoShortSide { get { return _createShortPositions; } }

        internal bool TimoAddGoesShort
        {
            get
            {
                // When a reversal is active, adds go to the side opposite the configured one; if
                // that check throws, the configured side is used.
                try { return TimoReverseNow() ? !_createShortPositions : _createShortPositions; }
                catch (Exception ex) { ex.ToString(); return _createShortPositions; }
            }
        }

        private MoneyMachineSymbolPositionClass TimoWinnerRunningAgain(string symbol, double lastPrice)
        {
            if (lastPrice <= 0) return null;
            // Looks at closed trades on this symbol taken on the current side, newest exit first.
            // The first one whose price has run past its exit, as TimoTide.RunningPastExit judges
            // it, is returned. Trades with no exit time sort after the dated ones.
            return System.Linq.Enumerable.ToList(_moneyMachineSymbolPositions)
                .Where(p => p != null && !p.Open && p.ExitPrice.HasValue && p.EntryPrice > 0 && string.Equals(p.Symbol, symbol, StringComparison.OrdinalIgnoreCase) && p.ShortPosition == _createShortPositions)
                .OrderByDescending(p => p.ExitTime)
                .FirstOrDefault(p => EvvoTia.BrokeragePlusV2.TimoTide.RunningPastExit(p.ShortPosition, p.EntryPrice, p.ExitPrice.Value, lastPrice));
        }

        private MoneyMachineSymbolPositionClass TimoShakenOut(string symbol, double lastPrice)
        {
            if (lastPrice <= 0) return null;
            // Only the single newest stop-out on the symbol is considered, whether protective or
            // trailing and whatever its side.
            var stopped = System.Linq.Enumerable.ToList(_moneyMachineSymbolPositions)
                .Where(p => p != null && !p.Open && p.ExitPrice.HasValue && p.EntryPrice > 0 && p.ExitTime.HasValue && (p.ProtectiveStopExit || p.TrailingStopExit) && string.Equals(p.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.ExitTime)
                .FirstOrDefault();
            // If that newest stop-out was on the other side, the result is null; an older
            // same-side stop-out is not searched for.
            if (stopped == null || stopped.ShortPosition != _createShortPositions) return null;
            if (!EvvoTia.BrokeragePlusV2.TimoTide.ShakenOut(stopped.ShortPosition, stopped.EntryPrice, stopped.ExitPrice.Value, lastPrice)) return null;
            return stopped;
        }

        private System.Collections.Generic.List<RowData> TimoWatchFirst(System.Collections.Generic.List<RowData> rows)
        {
            if (rows == null || _timoFlips.Count == 0) return rows;
            // A row is pending when its symbol has a flip watch that hasn't flipped yet.
            var pending = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(rows, delegate(RowData r) { CalrarelFlipWatch t; return r != null && _timoFlips.TryGetValue(CyleNia.TIProData.CommonAlertFields.GetSymbol(r, "") ?? "", out t) && !t.Flipped; }));
            if (pending.Count == 0) return rows;
            // Pending rows come first and the rest follow, each group in its original order: rows
            // A, B, C with only B pending become B, A, C.
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Concat(pending, System.Linq.Enumerable.Where(rows, delegate(RowData r) { return !pending.Contains(r); })));
        }

        internal string TimoTradeRs(string symbol, double support, double resistance, string person)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            // Each refusal returns a reply for the caller instead of throwing, and nothing is
            // registered or journaled in those cases.
            if (!_autoTradingRunning) return "TIGmo isn't driving in " + _account?.Name + " right now.";
            if (!EvvoTia.BrokeragePlusV2.TimoRs.Valid(support, resistance))
            {
                return "Those levels don't make a range - support has to be under resistance. Try again in a few minutes, once today's candles have one.";
            }
            if (EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode))
            {
                return "+TIGmo RS trades in SIM for now, and I'm driving a live account. Switch me to a SIM account, then press it again.";
            }
            // The symbol is trimmed and upper-cased only after the checks, so the watch key and
            // the feed always use the normalized form.
            symbol = symbol.Trim().ToUpperInvariant();
            // A new request for a symbol replaces any earlier support and resistance it had.
            lock (_timoRs) { _timoRs[symbol] = new CalrarelRsWatch { Support = support, Resistance = resistance }; }
            // When no last price is known, the feed starts at the middle of the range, for example
            // support 10 and resistance 12 give 11. A feed failure is swallowed so the start line
            // is still journaled and returned.
            try { CreateSymbolTopListDataFeed(symbol, GetTopListServiceSymbolLastPrice(symbol) ?? (support + resistance) / 2.0); }
            catch (Exception ex) { ex.ToString(); }
            string said = EvvoTia.BrokeragePlusV2.TimoRs.StartLine(person, symbol, support, resistance);
            _journal.Write(_account, "TIGmo says: " + said);
            return said;
        }

        private bool TimoKnows(string symbol)
        {
            // A symbol counts as known if it has been seen, if any position exists for it, open or
            // closed, or if the top list has a last price. Parse uses this to check symbols in the
            // note.
            if (string.IsNullOrEmpty(symbol)) return false;
            lock (_timoSeen) { if (_timoSeen.ContainsKey(symbol)) return true; }
            if (System.Linq.Enumerable.Any(System.Linq.Enumerable.ToList(_moneyMachineSymbolPositions), delegate(MoneyMachineSymbolPositionClass x) { return x != null && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase); })) return true;
            return GetTopListServiceSymbolLastPrice(symbol).HasValue;
        }

        internal string TimoCoachNote(string note, string symbol, string coach)
        {
            if (string.IsNullOrWhiteSpace(note)) return null;
            var pa = EvvoTia.BrokeragePlusV2.TimoCoach.Parse(note, symbol, TimoKnows);
            bool live = EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode);
            // The day is written as yyyy-MM-dd and the time in round-trip format, both in the
            // invariant culture, so the stored text doesn't depend on machine settings.
            var rec = new EvvoTia.BrokeragePlusV2.TimoCoach.Record
            {
                day = DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                at = DateTime.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
                coach = coach,
                symbol = pa.Symbol,
                note = pa.Text,
                kind = pa.Kind.ToString(),
                limit = pa.Limit,
                account = _account?.Name
            };
            // Filling in market context is best effort; if it throws, the note is still stored and
            // answered.
            try { TimoCoachContext(rec); } catch (Exception ex) { ex.ToString(); }
            string said;
            // A note becomes a live watch only when it parses as a watch, auto trading is running
            // and this session owns TIGmo. Every other note is stored as study.
            if (EvvoTia.BrokeragePlusV2.TimoCoach.Kind.Watch == pa.Kind && _autoTradingRunning && TimoOwnsThisSession)
            {
                lock (_timoCoach)
                {
                    _timoCoach[pa.Symbol] = new CalrarelCoachWatch { Limit = pa.Limit, Pullback = pa.Pullback, Coach = coach, Since = DateTime.Now };
                }
                // The feed starts at the last price, or at the note's limit, or at 0 when neither
                // is known. A failure here doesn't stop the watch from being recorded.
                try { CreateSymbolTopListDataFeed(pa.Symbol, GetTopListServiceSymbolLastPrice(pa.Symbol) ?? (pa.Limit ?? 0)); }
                catch (Exception ex) { ex.ToString(); }
                rec.action = "watch";
            }
            else
            {
                rec.action = "study";
            }
            EvvoTia.MoneyMachine.TimoCoachStore.Append(rec);
            said = EvvoTia.BrokeragePlusV2.TimoCoach.Reply(pa, coach, live);
            _journal.Write(_account, "TIGmo says: " + said);
            return said;
        }

        private void TimoCoachContext(EvvoTia.BrokeragePlusV2.TimoCoach.Record r)
        {
            var m = EvvoTia.BrokeragePlusV2.MomentumFeed.Latest;
            // Meter readings are copied only from a real feed update received within the last five
            // minutes; sample or older data leaves them unset.
            if (m != null && !m.Sample && (DateTime.Now - m.Received).TotalMinutes < 5)
            {
                r.meter5 = m.Last5m?.BullishPercent;
                r.meter15 = m.Last15m?.BullishPercent;
                r.meterDay = m.Session?.BullishPercent;
            }
            if (string.IsNullOrEmpty(r.symbol)) return;
            r.last = GetTopListServiceSymbolLastPrice(r.symbol);
            // When the top list has no positive price, a quote from the window is tried, and its
            // last trade is used only if it is positive.
            if (r.last == null || r.last <= 0)
            {
                decimal bid, ask, lastx, vol;
                if (_window != null && _window.TryGetQuote(r.symbol, out bid, out ask, out lastx, out vol) && lastx > 0)
                    r.last = (double)lastx;
            }
            var held = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.ToList(_moneyMachineSymbolPositions), delegate(MoneyMachineSymbolPositionClass x) { return x != null && x.Open && string.Equals(x.Symbol, r.symbol, StringComparison.OrdinalIgnoreCase); });
            if (held != null)
            {
                // Holdings are signed, short as negative: 200 shares short give -200.
                r.heldShares = (double)Math.Abs(held.Shares) * (held.ShortPosition ? -1.0 : 1.0);
                r.heldEntry = held.EntryPrice;
                // The entry price shows at least two decimals, for example "holding 200 short from
                // $12.50".
                r.decision = "holding " + Math.Abs(held.Shares).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + (held.ShortPosition ? " short" : "") + " from $" + held.EntryPrice.ToString("0.00##", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                BrokeragePlusV2.TimoMatrix.Seen s = null;
                lock (_timoSeen) { _timoSeen.TryGetValue(r.symbol, out s); }
                // With no open position, the decision comes from why the symbol was seen but not
                // taken, if it was seen at all.
                if (s != null) r.decision = BrokeragePlusV2.TimoMatrix.NotIn(s).Status;
            }
            var bars = TimoBarsFor(r.symbol);
            if (bars != null && bars.Count > 0)
            {
                r.vwap = EvvoTia.BrokeragePlusV2.TimoPullback.VwapOf(bars);
                r.high = bars.Max(b => b.H);
                r.low = bars.Min(b => b.L);
            }
        }

        private void TimoCoachPass()
        {
            // Runs only while auto trading is on and the market is open. The watch list is copied
            // under the lock, and the loop works on that copy so the lock isn't held during
            // entries.
            if (!_autoTradingRunning || !GuiEnvironment.IsMarketOpenNow()) return;
            List<KeyValuePair<string, CalrarelCoachWatch>> watching;
            lock (_timoCoach) { watching = System.Linq.Enumerable.ToList(_timoCoach); }
            if (watching.Count == 0) return;
            // While closing, every coach watch is dropped instead of acted on.
            if (TimoClosing) { lock (_timoCoach) { _timoCoach.Clear(); } return; }
            foreach (var w in watching)
            {
                string sym = w.Key;
                var watch = w.Value;
                if (System.Linq.Enumerable.Any(System.Linq.Enumerable.ToList(_moneyMachineSymbolPositions), delegate(MoneyMachineSymbolPositionClass x) { return x != null && x.Open && string.Equals(x.Symbol, sym, StringComparison.OrdinalIgnoreCase); }))
                {
                    // A watch on a symbol that already has an open position is removed, not
                    // traded.
                    lock (_timoCoach) { _timoCoach.Remove(sym); }
                    continue;
                }
                var last = GetTopListServiceSymbolLastPrice(sym);
                if (last == null || last <= 0) continue;
                var bars = TimoBarsFor(sym);
                // Current time in Unix seconds, which TimoPullback uses to tell closed bars from
                // the one still forming.
                long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                bool turned;
                if (watch.Limit.HasValue)
                {
                    if (!EvvoTia.BrokeragePlusV2.TimoCoach.NearLimit(last.Value, watch.Limit.Value)) continue;
                    var closed = bars == null ? null : EvvoTia.BrokeragePlusV2.TimoPullback.Closed(bars, now);
                    // With a limit, once the price is near it, the turn counts when there are no
                    // closed bars yet. Otherwise the last closed bar must be green, and the price
                    // must be at or above its close.
                    turned = closed == null || closed.Count == 0 || (closed[closed.Count - 1].C > closed[closed.Count - 1].O && last.Value >= closed[closed.Count - 1].C);
                }
                else
                {
                    if (bars == null) continue;
                    double? fcp = null;
                    if (_timoFcp.TryGetValue(sym, out var fcpValue)) fcp = fcpValue;
                    EvvoTia.BrokeragePlusV2.TimoPullback.Lane lane;
                    var r = EvvoTia.BrokeragePlusV2.TimoPullback.Turn(sym, bars, last.Value, fcp, now, false, out lane);
                    // Without a limit, the watch waits for the pullback lane to reach the Go
                    // state; the first candle price is passed when one is stored.
                    turned = EvvoTia.BrokeragePlusV2.TimoPullback.State.Go == r.State;
                }
                if (!turned) continue;
                if (TimoPaused) continue;
                if (_haltedSymbols.Contains(sym)) continue;
                if (_enteringSymbolPositions.Contains(sym)) continue;
                // Open positions plus working entries must stay under the position cap.
                if (HeldPositionCount + WorkingEntryCount >= PositionCap) continue;
                var settings = _moneyMachineSettings;
                // Shares are position size over price, rounded down: 5000 at 37.20 gives 134.4, so
                // 134 shares.
                decimal shares = Math.Floor((decimal)settings.PositionSize / (decimal)last.Value);
                // The assumed stop is 2% of price but never under six cents: 37.20 gives 0.744,
                // while 2.00 gives 0.04, raised to 0.06.
                double stopWide = Math.Max(last.Value * 0.02, 0.06);
                if (settings.MaxLossPerTradeDollars > 0m)
                {
                    // With a per-trade loss limit set, the share count is capped by what
                    // SharesWithinMaxLoss allows for that stop width.
                    decimal maxShares = EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.SharesWithinMaxLoss(shares, (decimal)stopWide, settings.MaxLossPerTradeDollars);
                    shares = Math.Min(shares, maxShares);
                }
                // A price above the position size yields zero shares, and the watch is kept for a
                // later pass.
                if (shares < 1m) continue;
                // The watch is removed before the order, so each watch leads to at most one entry.
                lock (_timoCoach) { _timoCoach.Remove(sym); }
                TimoKeepEntryFacts(sym, "coach_long", settings.RuleName, last.Value);
                _timoExtended.Remove(sym);
                if (!CalrarelLiveMarketOnly) _timoWideBid.Add(sym);
                _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoCoach.BuyLine(sym, watch.Coach, watch.Limit, last.Value, !CalrarelLiveMarketOnly));
                // The symbol is marked as entering before the position is created, so later passes
                // skip it through the check above.
                _enteringSymbolPositions.Add(sym);
                TakeClaim(settings, sym);
                CreateSymbolPosition(sym, 0, shares, last.Value, false, settings, false, false);
            }
        }
    }
}
